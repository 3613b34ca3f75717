/*
 * Checks a CreateBoardCommand with FluentValidation rules. The title must be non-empty and must
 * not already be used by a board in the DomainStore. The switch-board and control-board sizes must
 * be above zero, and the placeholder list must be present. A cross-field rule ties the
 * control-board row count to the mode and to the switch-board flag.
 */
using FluentValidation;
using NorraTo.Domain.Models;
using NorraTo.Application.Store;
using System.Linq;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class CreateBoardCommandValidator : AbstractValidator<CreateBoardCommand>
    {
        private readonly DomainStore _store;

        public CreateBoardCommandValidator(DomainStore store)
        {
            _store = store;

            RuleFor(x => x.Title).NotEmpty()
                .WithMessage("Не указано название конфигурации поля");
            // Reads the store's boards at validation time and compares titles with exact,
            // case-sensitive string equality, so a title that differs only in letter case passes.
            RuleFor(x => x.Title).Must(x => !_store.Boards.Any(b => b.Title == x))
                .WithMessage("Уже существует конфигурация поля с таким названием");

            RuleFor(x => x.SwitchBoardRowsCount).GreaterThan(0).WithMessage("Количество строк коммутационного поля должно быть больше 0");
            RuleFor(x => x.SwitchBoardColumnsCount).GreaterThan(0).WithMessage("Количество столбцов коммутационного поля должно быть больше 0");
            RuleFor(x => x.SwitchBoardAbonentPlaceHolders).NotNull().WithMessage("Не указан список расположений абонентов");

            RuleFor(x => x.ControlBoardRowsCount).GreaterThan(0).WithMessage("Количество строк поля контроля должно быть больше 0");
            RuleFor(x => x.ControlBoardColumnsCount).GreaterThan(0).WithMessage("Количество столбцов поля контроля должно быть больше 0");
            RuleFor(x => x.ControlBoardTotalElementsCount).GreaterThan(0).WithMessage("Количество элементов на поле контроля должно быть больше 0");


            // Declared on the whole command because the rule needs the mode, the row count and the
            // switch flag together. OverridePropertyName reports the error under
            // ControlBoardRowsCount.
            RuleFor(x => x).Must(ValidateControlBoardRowsCount)
                .WithMessage("Если коммутационное поле доступно, то в расширенном режиме контрольного поля не может " +
                    "быть более одного ряда. Измените параметры контрольного поля или отключите коммутационное поле")
                .OverridePropertyName(x => x.ControlBoardRowsCount);
        }
        /// <summary>
        /// Levels mode always passes. In any other mode a row count of 1 passes, and so does a
        /// disabled switch board. For example, 2 rows with the switch board enabled fails, while 2
        /// rows with it disabled passes. SpecialBoardValidator repeats this logic, so both copies
        /// need to change together.
        /// </summary>
        private bool ValidateControlBoardRowsCount(CreateBoardCommand cmd)
        {
            if (cmd.ControlBoardMode == ControlBoardMode.Levels)
                return true;

            return cmd.ControlBoardRowsCount == 1 ||
                !cmd.EnableSwitchBoard;
        }
    }
}
