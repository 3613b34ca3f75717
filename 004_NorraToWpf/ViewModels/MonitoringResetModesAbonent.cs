/*
 * Clears the operator mode and test modes of abonents through mediator commands, optionally asking
 * the user first with a message box. The list overload handles a batch of slots, such as those
 * dropped from the panel. The single-abonent overload acts only when the abonent is no longer on
 * the panel, or holds its last slot just before that slot is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MediatR;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    public class MonitoringResetModesAbonent<TItem> 
        where TItem : MonitoringItemBaseVM<Abonent>
    {
        /// <summary>
        /// Mediator для работы с CQRS
        /// </summary>
        protected IMediator Mediatr { get; }

        public MonitoringResetModesAbonent(IMediator mediatr)
        {
            Mediatr = mediatr;
        }

        public async Task Execute(List<TItem> items, bool showNotification = false)
        {
            // Slots with no domain object are skipped.
            var domainAbonents = items.Select(item => item.DomainObject)
                .Where(n => n != null)
                .ToList();
            // Each flag is true when any abonent has the mode; the tone flag covers both tone
            // properties.
            var allHasTone = domainAbonents.Any(item => item.HasTone || item.HasTone2);
            var allHasLoop = domainAbonents.Any(item => item.HasLoop);
            var allHasLoopBack = domainAbonents.Any(item => item.HasLoopBack);
            var isTestModes = allHasTone || allHasLoop || allHasLoopBack;
            // Without a prompt, test modes are cleared for every abonent, even one with none set.
            // With a prompt, they are cleared only when some mode is on and the user answers Yes.
            bool isResetTestModes = !showNotification;
            if (showNotification)
            {
                var testModes = new List<string>();
                if (allHasTone)
                {
                    testModes.Add("\"тон\"");
                }
                if (allHasLoop)
                {
                    testModes.Add("\"петля\"");
                }
                if (allHasLoopBack)
                {
                    testModes.Add("\"обратная петля\"");
                }
                isResetTestModes = isTestModes && MessageBox.Show(
                    $"В панели контроля имеются абоненты, для которых включены режимы {string.Join(", ", testModes)}. Сбросить эти режимы?",
                    SystemSettings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }

            foreach (var abonent in domainAbonents)
            {
                // The operator mode is cleared whatever the answer, and only for abonents not
                // already at None; the commands are awaited one after another.
                if (abonent.OperatorMode != OperatorToAbonentMode.None)
                {
                    await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = abonent.Id, Mode = OperatorToAbonentMode.None });
                }

                if (!isResetTestModes)
                {
                    continue;
                }

                await Mediatr.Send(new ChangeAbonentTestModesCommand
                    {
                        AbonentId = abonent.Id,
                        RemoveModes = AbonentTestMode.All
                    });
            }
        }

        public async Task Execute(Abonent abonent, List<TItem> items, bool showNotification = true, bool isBeforeDelete = false)
        {
            var abonentId = abonent?.Id;
            // Expected number of slots still holding the abonent: 0 normally, 1 when called before
            // its slot is overwritten. Example: before a delete with the abonent in two slots, the
            // count is 2, so nothing is reset because another slot still shows it.
            int indexNotification = isBeforeDelete ? 1 : 0;
            // A null abonent or an empty Id skips all resets.
            if (!string.IsNullOrEmpty(abonentId)
                && items.Where(it => it.DomainObject?.Id == abonentId).Count() == indexNotification)
            {
                if (abonent.OperatorMode != OperatorToAbonentMode.None)
                {
                    await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = abonentId, Mode = OperatorToAbonentMode.None });
                }
                var testModes = new List<string>();
                if (abonent.HasTone)
                {
                    testModes.Add("\"тон\"");
                }
                if (abonent.HasTone2)
                {
                    testModes.Add("\"тон\"");
                }
                if (abonent.HasLoop)
                {
                    testModes.Add("\"петля\"");
                }
                if (abonent.HasLoopBack)
                {
                    testModes.Add("\"обратная петля\"");
                }

                // && binds tighter than ||, so test modes are removed when any are on and either
                // the user confirms or no prompt is wanted.
                if (showNotification && testModes.Count > 0 && MessageBox.Show(
                    $"Вы хотите сбросить режим {string.Join(", ", testModes)}?",
                    SystemSettings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                    || (!showNotification && testModes.Count > 0))
                {
                    await Mediatr.Send(new ChangeAbonentTestModesCommand { AbonentId = abonentId, RemoveModes = AbonentTestMode.All });
                }
            }
        }
    }
}
