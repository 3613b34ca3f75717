/*
 * Rejects a ChangeAbonentIntercomConnectionCommand whose Id equals the Id of no abonent in
 * DomainStore.Abonents. No other property of the command is checked here.
 */
using System.Linq;
using FluentValidation;
using JetBrains.Annotations;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Валидатор к команде <c>ChangeAbonentIntercomConnectionCommand</c>
    /// </summary>
    [UsedImplicitly]
    public class ChangeAbonentIntercomConnectionValidator: AbstractValidator<ChangeAbonentIntercomConnectionCommand>
    {
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public ChangeAbonentIntercomConnectionValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            // The store is queried inside the Must lambda, so each validation sees the abonent
            // list as it stands at that moment rather than when the validator was built.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .WithMessage("Абонент с заданным идентификатором не найден");
        }
    }
}
