/*
 * Validates a SetBoardForUseCommand: BoardId must be non-empty and must match the Id of a board
 * held in the DomainStore.
 */
using FluentValidation;

using NorraTo.Application.Store;
using NorraTo.Domain.Models;

using System.Linq;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class SetBoardForUseCommandValidator : AbstractValidator<SetBoardForUseCommand>
    {
        private readonly DomainStore _domainStore;

        public SetBoardForUseCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            RuleFor(x => x.BoardId)
                .NotEmpty().WithMessage("Не указан идентификатор конфигурации поля");

            // The existence check is skipped for a null or empty id, so such a command reports
            // only the missing-id message and not both.
            RuleFor(x => x.BoardId).Must(x => _domainStore.Boards.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.BoardId))
                .WithMessage("Конфигурация поля с заданным идентификатором не найдена");
        }
    }
}
