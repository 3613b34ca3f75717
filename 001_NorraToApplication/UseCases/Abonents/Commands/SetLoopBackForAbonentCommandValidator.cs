/*
 * Checks a request to switch an abonent's loop-back mode against the abonents in the DomainStore,
 * reading the store each time validation runs. An empty AbonentId gets its own message and an
 * unknown one gets another. Only for an existing abonent do the dependent rules compare Enable
 * with its current flags. Enabling requires loop-back, tone, tone2, direct loop and operator mode
 * all to be off; disabling requires loop-back to be on.
 */
using FluentValidation;
using NorraTo.Application.Store;
using System.Linq;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class SetLoopBackForAbonentCommandValidator : AbstractValidator<SetLoopBackForAbonentCommand>
    {
        private readonly DomainStore _domainStore;

        public SetLoopBackForAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");

            // The When guard stops an empty id from also failing this lookup. DependentRules run
            // only after this rule passes, so the rules below can rely on the abonent existing.
            RuleFor(x => x.AbonentId)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.AbonentId))
                .WithMessage("Абонент с заданным идентификатором не найден")
                .DependentRules(() =>
                {
                    // Rules target the whole command so they can read AbonentId and Enable
                    // together, and OverridePropertyName reports them under Enable. For example,
                    // Enable true for an abonent already in loop-back fails here.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasLoopBack))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента уже включен режим обратной петли");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && o.HasLoopBack))
                        .When(x => !x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента не включен режим обратной петли");

                    // All with o.Id != x.AbonentId || !flag ignores the other abonents and tests
                    // only this one. Each conflicting mode adds its own error, so an abonent with
                    // tone and direct loop both on gets two errors.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasTone))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим режим тона");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasTone2))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим режим тона2");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasLoop))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим режим прямой петли");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || o.OperatorMode == OperatorToAbonentMode.None))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим связи с оператором");
                });
        }
    }
}
