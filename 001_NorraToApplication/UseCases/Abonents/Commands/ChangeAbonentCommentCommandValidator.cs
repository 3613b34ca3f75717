/*
 * Rejects a comment change whose Id matches no abonent in the DomainStore. It does this by
 * scanning every stored abonent for one with an equal Id, so an unknown id fails with the
 * not-found message.
 */
using FluentValidation;

using NorraTo.Application.Store;

using System.Linq;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class ChangeAbonentCommentCommandValidator : AbstractValidator<ChangeAbonentCommentCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeAbonentCommentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .WithMessage("Абонент с заданным идентификатором не найден");
        }
    }
}
