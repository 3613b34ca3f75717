/*
 * Rejects a DeleteBoardCommand if the Id is empty, if no board in the DomainStore has that Id, or
 * if the Id equals the board configured for this workstation in the local settings.
 */
using FluentValidation;
using NorraTo.Application.Services;
using NorraTo.Application.Store;
using System.Linq;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class DeleteBoardCommandValidator : AbstractValidator<DeleteBoardCommand>
    {
        private readonly DomainStore _store;
        private readonly ILocalPersistentSettings _localPersistentSettings;

        public DeleteBoardCommandValidator(DomainStore store, ILocalPersistentSettings localPersistentSettings)
        {
            _store = store;
            _localPersistentSettings = localPersistentSettings;

            RuleFor(x => x.Id).NotEmpty()
                .WithMessage("Не указан идентификатор конфигурации поля");

            // ApplyConditionTo.CurrentValidator skips only this Must when the Id is null or empty.
            // An empty Id then gives just the NotEmpty error and does no store lookup.
            RuleFor(x => x.Id)
                .Must(x => _store.Boards.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.Id), ApplyConditionTo.CurrentValidator)
                .WithMessage("Конфигурация поля с заданным идентификатором не найдена");

            // Blocks deleting the board whose id matches the one returned by
            // GetConfiguredOperatorBoardId, so the board in use at this workstation cannot be
            // removed.
            RuleFor(x => x.Id)
                .Must(x => _localPersistentSettings.GetConfiguredOperatorBoardId() != x)
                .When(x => !string.IsNullOrEmpty(x.Id), ApplyConditionTo.CurrentValidator)
                .WithMessage("Конфигурация поля установлена оператору для использования на текущем рабочем месте");
        }
    }
}
