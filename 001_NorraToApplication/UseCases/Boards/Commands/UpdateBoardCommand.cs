/*
 * Carries the full editable configuration of a board: the switch board size and abonent
 * placeholders, the control board size, element count, VU abonent ids, title and mode, plus the
 * visibility and editing flags. It also defines value equality over these fields. Equals and
 * GetHashCode treat a null list like an empty one and compare list contents in order, so commands
 * built from the same data match. ToString shrinks the placeholders to a count and a list of
 * abonent ids instead of serializing whole objects.
 */
using MediatR;

using Newtonsoft.Json;

using NorraTo.Domain.Models;

using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class UpdateBoardCommand : IRequest
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int SwitchBoardRowsCount { get; set; }
        public int SwitchBoardColumnsCount { get; set; }
        public List<AbonentPlaceHolder> SwitchBoardAbonentPlaceHolders { get; set; }
        public int ControlBoardRowsCount { get; set; }
        public int ControlBoardColumnsCount { get; set; }
        public int ControlBoardTotalElementsCount { get; set; }
        public List<string> ControlBoardVuAbonents { get; set; }
        public bool EnableControlBoard { get; set; }
        public bool EnableSwitchBoard { get; set; }
        public string ControlBoardTitle { get; set; }
        public ControlBoardMode ControlBoardMode { get; set; }
        public bool CanControlBoardEdit { get; set; }

        public override string ToString()
        {
            // Reduces each placeholder to its abonent's id, or null when it has no abonent. For
            // example, three placeholders with abonents "a", none and "b" give ["a", null, "b"]; a
            // null list gives an empty list.
            var switchBoardAbonentPlaceHolders = SwitchBoardAbonentPlaceHolders == null
                ? new List<string>()
                : SwitchBoardAbonentPlaceHolders.Select(p => p.Abonent?.Id).ToList();

            // The anonymous object holds the placeholder count under
            // SwitchBoardAbonentPlaceHolders and the id list under switchBoardAbonentPlaceHolders.
            // The count is null when the list is null.
            var json = JsonConvert.SerializeObject(new
            {
                Id,
                Title,
                SwitchBoardRowsCount,
                SwitchBoardColumnsCount,
                SwitchBoardAbonentPlaceHolders = SwitchBoardAbonentPlaceHolders?.Count,
                ControlBoardRowsCount,
                ControlBoardColumnsCount,
                ControlBoardTotalElementsCount,
                switchBoardAbonentPlaceHolders,
                EnableControlBoard,
                EnableSwitchBoard,
                ControlBoardTitle,
                ControlBoardMode,
                CanControlBoardEdit
            });
            return $"{nameof(UpdateBoardCommand)}: {json}";
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for null or for any other type, so Equals returns false in
            // those cases.
            var command = obj as UpdateBoardCommand;
            return command != null &&
                   Id == command.Id &&
                   Title == command.Title &&
                   SwitchBoardRowsCount == command.SwitchBoardRowsCount &&
                   SwitchBoardColumnsCount == command.SwitchBoardColumnsCount &&
                   ControlBoardRowsCount == command.ControlBoardRowsCount &&
                   ControlBoardColumnsCount == command.ControlBoardColumnsCount &&
                   ControlBoardTotalElementsCount == command.ControlBoardTotalElementsCount &&
                   AreButtonsEqualTo(command.SwitchBoardAbonentPlaceHolders) &&
                   (ControlBoardVuAbonents ?? new List<string>()).SequenceEqual(command.ControlBoardVuAbonents ?? new List<string>()) &&
                   EnableControlBoard == command.EnableControlBoard &&
                   EnableSwitchBoard == command.EnableSwitchBoard &&
                   ControlBoardTitle == command.ControlBoardTitle &&
                   ControlBoardMode == command.ControlBoardMode &&
                   CanControlBoardEdit == command.CanControlBoardEdit;
        }

        /// <summary>
        /// Combines every field that Equals compares, multiplying by a constant before each
        /// addition so that field order affects the result.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1292884393;
            // EqualityComparer<string>.Default returns 0 for a null string, so a null Id or Title
            // hashes without throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title);
            hashCode = hashCode * -1521134295 + SwitchBoardRowsCount.GetHashCode();
            hashCode = hashCode * -1521134295 + SwitchBoardColumnsCount.GetHashCode();
            // Each placeholder's abonent is folded in list order, matching the ordered
            // SequenceEqual in Equals. A null list adds nothing, exactly like an empty one, so
            // equal commands keep equal hashes.
            foreach (var placeHolder in SwitchBoardAbonentPlaceHolders ?? new List<AbonentPlaceHolder>())
                hashCode = hashCode * -1521134295 + EqualityComparer<Abonent>.Default.GetHashCode(placeHolder.Abonent);
            hashCode = hashCode * -1521134295 + ControlBoardRowsCount.GetHashCode();
            hashCode = hashCode * -1521134295 + ControlBoardColumnsCount.GetHashCode();
            hashCode = hashCode * -1521134295 + ControlBoardTotalElementsCount.GetHashCode();
            // VU ids are folded one by one in order, so ["x","y"] and ["y","x"] usually hash
            // differently, as they also compare unequal.
            foreach (var vuAbonent in ControlBoardVuAbonents ?? new List<string>())
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(vuAbonent);
            hashCode = hashCode * -1521134295 + EnableControlBoard.GetHashCode();
            hashCode = hashCode * -1521134295 + EnableSwitchBoard.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ControlBoardTitle);
            hashCode = hashCode * -1521134295 + ControlBoardMode.GetHashCode();
            hashCode = hashCode * -1521134295 + CanControlBoardEdit.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Compares only the Abonent of each placeholder, pairwise and in order, using Abonent
        /// equality. Lists of different lengths are unequal, two placeholders without an abonent
        /// match, and null lists count as empty.
        /// </summary>
        private bool AreButtonsEqualTo(List<AbonentPlaceHolder> buttons)
        {
            var abonentsOnPlaceholders = (SwitchBoardAbonentPlaceHolders ?? new List<AbonentPlaceHolder>()).Select(p => p.Abonent);
            var buttonAbonents = (buttons ?? new List<AbonentPlaceHolder>()).Select(p => p.Abonent);
            return abonentsOnPlaceholders.SequenceEqual(buttonAbonents);
        }
    }
}
