/*
 * Validates an UpdateBoardCommand against the DomainStore and against value limits. The Id must
 * name an existing board, and the Title must be non-empty and not used by a different board. Every
 * size and count must be positive, and the placeholder list must be present. Mode and visibility
 * combinations go to SpecialBoardValidator.
 */
using FluentValidation;

using NorraTo.Application.Store;

using System.Linq;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class UpdateBoardCommandValidator : AbstractValidator<UpdateBoardCommand>
    {
        private readonly DomainStore _store;

        public UpdateBoardCommandValidator(DomainStore store)
        {
            _store = store;
            RuleFor(x => x.Id)
                .NotEmpty().WithMessage("Не указан идентификатор конфигурации поля");

            // Guarded by When so that an empty Id yields only the missing-id message.
            RuleFor(x => x.Id).Must(x => _store.Boards.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.Id))
                .WithMessage("Конфигурация поля с заданным идентификатором не найдена");

            RuleFor(x => x.Title)
                .NotEmpty().WithMessage("Не указано название конфигурации поля");

            // A board may keep its own title, because boards with the same Id are excluded.
            // Renaming board 1 to a title already used by board 2 fails.
            RuleFor(x => x)
                .Must(x => !_store.Boards.Any(b => b.Title == x.Title && b.Id != x.Id))
                .WithMessage("Уже существует конфигурация поля с таким названием");

            RuleFor(x => x.SwitchBoardRowsCount)
                .GreaterThan(0)
                .WithMessage("Количество строк коммутационного поля должно быть больше 0");

            RuleFor(x => x.SwitchBoardColumnsCount)
                .GreaterThan(0)
                .WithMessage("Количество столбцов коммутационного поля должно быть больше 0");

            // Only null is rejected; an empty placeholder list passes.
            RuleFor(x => x.SwitchBoardAbonentPlaceHolders)
                .NotNull()
                .WithMessage("Не указан список расположений абонентов");

            RuleFor(x => x.ControlBoardRowsCount)
                .GreaterThan(0)
                .WithMessage("Количество строк поля контроля должно быть больше 0");

            RuleFor(x => x.ControlBoardColumnsCount)
                .GreaterThan(0)
                .WithMessage("Количество столбцов поля контроля должно быть больше 0");

            RuleFor(x => x.ControlBoardTotalElementsCount)
                .GreaterThan(0)
                .WithMessage("Количество элементов на поле контроля должно быть больше 0");

            // Only the control board mode, row count and the two visibility flags are copied into
            // SaveBoardData, so SpecialBoardValidator judges the command on those four values
            // alone.
            RuleFor(x => new SaveBoardData()
            {
                ControlBoardMode = x.ControlBoardMode,
                ControlBoardRowsCount = x.ControlBoardRowsCount,
                EnableControlBoard = x.EnableControlBoard,
                EnableSwitchBoard = x.EnableSwitchBoard
            }).SetValidator(new SpecialBoardValidator());
        }
    }
}
