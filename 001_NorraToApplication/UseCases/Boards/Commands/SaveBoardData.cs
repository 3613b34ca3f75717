/*
 * Holds the board settings that SpecialBoardValidator's control-board row rule reads, apart from
 * any full create command.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class SaveBoardData
    {
        public int ControlBoardRowsCount { get; set; }
        public bool EnableControlBoard { get; set; }
        public bool EnableSwitchBoard { get; set; }
        public ControlBoardMode ControlBoardMode { get; set; }
    }
}
