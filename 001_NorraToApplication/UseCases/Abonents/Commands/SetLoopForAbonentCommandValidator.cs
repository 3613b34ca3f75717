/*
 * Checks a request to switch an abonent's loop mode against the abonents in the DomainStore. An
 * empty id and an unknown id each get one message. For an existing abonent, enabling requires loop
 * and loop-back both to be off, and disabling requires loop to be on.
 */
using FluentValidation;
using MediatR;
using NorraTo.Application.Store;
using System.Linq;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Валидатор для <see cref="SetLoopForAbonentCommand" />
    /// </summary>
    public class SetLoopForAbonentCommandValidator : AbstractValidator<SetLoopForAbonentCommand>
    {
        private readonly DomainStore _domainStore;

        public SetLoopForAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");

            // Guarded by When so an empty id is reported only once; the dependent rules run only
            // when the abonent is found.
            RuleFor(x => x.AbonentId)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.AbonentId))
                .WithMessage("Абонент с заданным идентификатором не найден")
                .DependentRules(() =>
                {
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasLoop))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента уже включен режим петли");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && o.HasLoop))
                        .When(x => !x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента не включен режим петли");

                    // Loop and loop-back exclude each other: this rule blocks enabling loop while
                    // loop-back is on, and SetLoopBackForAbonentCommandValidator blocks the
                    // reverse.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasLoopBack))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим обратной петли");
                });
        }
    }
}
