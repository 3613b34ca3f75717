/*
 * Requires a SetToneServerForAbonentCommand to carry a non-empty AbonentId; null and the empty
 * string both fail with the "not specified" message. Whether that abonent exists, and its current
 * modes, are not checked by this validator.
 */
using FluentValidation;
using JetBrains.Annotations;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Валидатор к команде <c>SetToneServerForAbonentCommand</c>
    /// </summary>
    [UsedImplicitly]
    public class SetToneServerForAbonentCommandValidator: AbstractValidator<SetToneServerForAbonentCommand>
    {
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public SetToneServerForAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");
        }
    }
}
