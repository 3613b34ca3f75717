/*
 * Validates SetTone2ForAbonentCommand in two stages. First, AbonentId must be non-empty and name
 * an abonent in DomainStore. Only then is that abonent's current state checked against Enable:
 * enabling needs Tone2, Tone and loopback all off, and disabling needs Tone2 on.
 */
using System.Linq;
using FluentValidation;
using JetBrains.Annotations;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Валидатор к команде <c>SetTone2ForAbonentCommand</c>
    /// </summary>
    [UsedImplicitly]
    public class SetTone2ForAbonentCommandValidator: AbstractValidator<SetTone2ForAbonentCommand>
    {
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public SetTone2ForAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");
            
            // The When condition skips the existence check for a null or empty id, so such a
            // request gets only the "not specified" message.
            RuleFor(x => x.AbonentId)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.AbonentId))
                .WithMessage("Абонент с заданным идентификатором не найден")
                .DependentRules(() =>
                {
                    // These rules take the whole command because they need both AbonentId and
                    // Enable. OverridePropertyName files their errors under Enable. For example,
                    // Enable=true on an abonent with HasTone on and HasTone2 off fails only the
                    // HasTone rule.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasTone2))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента уже включен тон 2");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && o.HasTone2))
                        .When(x => !x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента не включен тон 2");

                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasTone))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента уже включен тон");

                    // Written with All, this rule passes when no abonent with this id has loopback
                    // on. Because existence was already checked, it gives the same result as the
                    // Any form used above.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasLoopBack))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим обратной петли");
                });
        }
    }
}
