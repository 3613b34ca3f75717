/*
 * Reshapes the operator panel's groups and keeps abonent modes in step with the slots that change.
 * ReBuildGroups refills a fresh set of empty groups slot by slot, and DataConsistentForGeometry
 * fits the groups to the geometry. BuildConnectedGroups regroups slots so that adjacent abonents
 * of the same connected group within one row share a group. Slot changes go through
 * AppendAbonentToItem, which runs OperatorMonitoringItemAppendCommand, and the reset methods wrap
 * MonitoringResetModesAbonent over all slots of the given groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace NorraTo.Wpf.ViewModels
{
    public class OperatorMonitoringGroupsRebuilder
    {

        /// <summary>
        /// Mediator для работы с CQRS
        /// </summary>
        protected IMediator Mediatr { get; }

        /// <summary>
        /// Выводит логи приложения
        /// </summary>
        protected ILogger<OperatorMonitoringVM> Logger { get; }

        /// <summary>
        /// Фабрика для работы с группами
        /// </summary>
        protected OperatorMonitoringGroupVMFactory OperatorMonitoringGroupVMFactory { get; }

        public OperatorMonitoringGroupsRebuilder(
            IMediator mediatr,
                ILogger<OperatorMonitoringVM> logger,
                OperatorMonitoringGroupVMFactory operatorMonitoringGroupVMFactory)
        {
            Mediatr = mediatr;
            Logger = logger;
            OperatorMonitoringGroupVMFactory = operatorMonitoringGroupVMFactory;
        }

        /// <summary>
        /// Переместить все элементы в заново созданные группы
        /// </summary>
        public async Task<ObservableCollection<OperatorMonitoringGroupVM>> ReBuildGroups(
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups,
            MonitoringGeometryVM geometryVM)
        {
            // Slot i of the old layout maps to slot i of the new empty layout, so slot order is
            // kept. Notifications are off, so no prompt or mode reset happens while copying.
            var result = new ObservableCollection<OperatorMonitoringGroupVM>(GetEmptyGroups(geometryVM.CountItem));
            var listForIndex = result.SelectMany(gr => gr.Items).ToList();
            var items = actualGroups.SelectMany(group => group.Items).ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var x = items[i];
                var item = listForIndex[i];
                await AppendAbonentToItem(result, item, x.DomainObject, geometryVM, false);
            }

            return result;
        }
        
        /// <summary>
        /// Метод для отрисовки связанных групп, связанными считаются
        /// абоненты, находящиеся рядом в одной строке и связанные с группой с одинаковым Id
        /// </summary>
        public ObservableCollection<OperatorMonitoringGroupVM> BuildConnectedGroups(
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups,
            MonitoringGeometryVM geometryVM)
        {
            var abonents = actualGroups.SelectMany(g => g.Items).ToList();
            // Requires exactly one slot per position of the geometry; otherwise an exception is
            // thrown.
            if (abonents.Count != geometryVM.CountItem)
            {
                throw new Exception("Количество слотов абонентов на панели контроля не соответствует установленному в ее геометрии");
            }

            // проверка на конец строки
            Func<int, bool> isStartOfColumn = (col) => (col + 1) % geometryVM.CountColumn == 0;

            // проверка что абонент connected
            Func<int, int, bool> isConnectedClosely = (a, b) =>
                abonents[a].ConnectedAbonentGroup != null &&
                abonents[b].ConnectedAbonentGroup != null &&
                abonents[a].ConnectedAbonentGroup.Id == abonents[b].ConnectedAbonentGroup.Id;

            var newActualGroups = new ObservableCollection<OperatorMonitoringGroupVM>();
            var currentGroupItems = new List<OperatorMonitoringItemVM>();
            for (int i = 0; i < abonents.Count; i++)
            {
                currentGroupItems.Add(abonents[i]);
                // A group closes at the last slot, at a row end, or where the next slot is not in
                // the same connected group. Index i + 1 is only read when i is not last, because
                // the first test short-circuits. Example with CountColumn 4: (i + 1) % 4 is 0 at i
                // = 3, 7 and so on, so a connected run never crosses rows.
                if (abonents.Count - 1 == i
                    || isStartOfColumn(i)
                    || !isConnectedClosely(i, i + 1))
                {
                    // The group takes the connected group of its first slot, which can be null for
                    // an unconnected slot.
                    var currentGroup = currentGroupItems.First().ConnectedAbonentGroup;
                    var operatorMonitoringGroupVM = OperatorMonitoringGroupVM.CreateForGroupWithItems(
                        currentGroup, currentGroupItems);
                    operatorMonitoringGroupVM.SetGroup(currentGroup);
                    newActualGroups.Add(operatorMonitoringGroupVM);
                    currentGroupItems.Clear();
                }
            }

            return newActualGroups;
        }

        public async Task AppendAbonentToItem(
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups,
            OperatorMonitoringItemVM item,
            Domain.Models.Abonent abonent,
            MonitoringGeometryVM geometryVM,
            bool showNotification = true)
        {
            var domainAbonent = item.DomainObject;
            // When the slot's current abonent is being replaced by a different object (compared by
            // reference), that abonent's modes are reset first. isBeforeDelete makes this happen
            // only if the slot is its last one.
            if (!ReferenceEquals(domainAbonent, abonent) && showNotification)
            {
                await ResetModesDeleteAbonent(domainAbonent, actualGroups, isBeforeDelete: true);
            }

            var command = new OperatorMonitoringItemAppendCommand(
                    actualGroups, item, abonent, geometryVM, OperatorMonitoringGroupVMFactory);
            command.Execute();
        }

        private async Task ResetModesDeleteAbonent(
            Domain.Models.Abonent abonent,
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups, bool showNotification = true, bool isBeforeDelete = false)
        {
            // Counts over every slot of all groups, so the same abonent in another slot is taken
            // into account.
            await new MonitoringResetModesAbonent<OperatorMonitoringItemVM>(Mediatr).Execute(
                abonent, actualGroups.SelectMany(gr => gr.Items).ToList(), showNotification, isBeforeDelete);
        }

        public async Task ResetModesForAbonents(ObservableCollection<OperatorMonitoringGroupVM> list)
        {
            // Prompts once for the whole panel before clearing test modes.
            await new MonitoringResetModesAbonent<OperatorMonitoringItemVM>(Mediatr).Execute(
                list.SelectMany(gr => gr.Items).ToList(), true);
        }

        public async Task DataConsistentForGeometry(
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups, MonitoringGeometryVM geometryVM)
        {
            // Groups are trimmed or extended in place. Each dropped slot that has an abonent then
            // gets its modes cleared with no prompt.
            var removeItems = new MonitoringDataConsistent<OperatorMonitoringGroupVM, OperatorMonitoringItemVM>(
                actualGroups, geometryVM, Mediatr, Logger, new OperatorMonitoringGroupVMFactory(Logger, Mediatr)).Execute();
            await new MonitoringResetModesAbonent<OperatorMonitoringItemVM>(Mediatr).Execute(removeItems);
        }

        public List<OperatorMonitoringGroupVM> GetEmptyGroups(int count)
        {
            var result = new List<OperatorMonitoringGroupVM>();
            while (count != 0)
            {
                // A new factory is made for each group; a count of zero returns an empty list.
                result.Add(new OperatorMonitoringGroupVMFactory(Logger, Mediatr).CreateEmpty());
                count--;
            }
            return result;
        }
    }
}
