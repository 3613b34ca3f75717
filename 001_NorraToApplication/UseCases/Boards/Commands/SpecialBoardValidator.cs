/*
 * Applies the control-board row rule from CreateBoardCommandValidator to a SaveBoardData. The
 * check reads only the mode, the row count and EnableSwitchBoard, and it reports its error under
 * ControlBoardRowsCount.
 */
using FluentValidation;
using FluentValidation.Results;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class SpecialBoardValidator : AbstractValidator<SaveBoardData>
    {
        public SpecialBoardValidator()
        {
            RuleFor(x => x).Must(ValidateControlBoardRowsCount)
                .WithMessage("Если коммутационное поле доступно, то в расширенном режиме контрольного поля не может " +
                    "быть более одного ряда. Измените параметры контрольного поля или отключите коммутационное поле")
                .OverridePropertyName(x => x.ControlBoardRowsCount);
        }

        /// <summary>
        /// Levels mode passes. Otherwise either exactly one row or a disabled switch board is
        /// required, so 3 rows with the switch board enabled fails.
        /// </summary>
        private bool ValidateControlBoardRowsCount(SaveBoardData cmd)
        {
            if (cmd.ControlBoardMode == ControlBoardMode.Levels)
                return true;

            return cmd.ControlBoardRowsCount == 1 ||
                !cmd.EnableSwitchBoard;
        }
    }
}
