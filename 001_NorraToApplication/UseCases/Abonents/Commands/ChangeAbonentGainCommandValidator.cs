/*
 * Rejects a ChangeAbonentGainCommand whose Id equals the Id of no abonent in DomainStore.Abonents.
 * This is the only rule, so the gain values themselves are not range-checked here.
 */
using System.Linq;
using FluentValidation;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Валидатор к команде <c>ChangeAbonentGainCommand</c>
    /// </summary>
    public class ChangeAbonentGainCommandValidator : AbstractValidator<ChangeAbonentGainCommand>
    {
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public ChangeAbonentGainCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            
            // The store is read inside the Must lambda each time validation runs, not once in the
            // constructor, so abonents added later are found.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .WithMessage("Абонент с заданным идентификатором не найден");
        }
    }
}
