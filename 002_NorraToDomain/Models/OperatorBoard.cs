/*
 * Represents an operator workspace that combines one switch board and one control board, with
 * flags for which of them is shown and whether the control board may be edited. The constructor
 * requires both boards and gives each a reference back to this instance through SetParentBoard.
 * Title and flag changes go through methods that raise Changed only on an actual change. Clone
 * rebuilds both boards from their current data, so the copy has boards of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Поле оператора
    /// </summary>
    public class OperatorBoard
    {
        /// <summary>
        /// Уникальный идентификатор поля
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// название поля
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// Поле коммутации
        /// </summary>
        public SwitchBoard SwitchBoard { get; private set; }
        /// <summary>
        /// Поле управления
        /// </summary>
        public ControlBoard ControlBoard { get; private set; }
        /// <summary>
        /// Поле коммутации отображается
        /// </summary>
        public bool EnableSwitchBoard { get; private set; }
        /// <summary>
        /// Поле управления отображается
        /// </summary>
        public bool EnableControlBoard { get; private set; }
        /// <summary>
        /// Поле управления редактируемо
        /// </summary>
        public bool CanControlBoardEdit { get; private set; }

        //--------------------//--------------------

        /// <summary>
        /// Изменились свойства модели, например название или видимость полей
        /// </summary>
        public EventHandlerWithAccumulation<OperatorBoard, EventArgs> Changed { get; private set; }

        /// <summary>
        /// No timeout is passed, so the awaiter waits until the next Changed.
        /// </summary>
        public EventAwaiter<OperatorBoard, EventArgs> CreateChangeAwaiter()
        {
            return new EventAwaiter<OperatorBoard, EventArgs>(s => Changed.Event += s, s => Changed.Event -= s);
        }

        //--------------------//--------------------

        public OperatorBoard(string id, string title, SwitchBoard switchBoard, ControlBoard controlBoard,
            bool enableSwitchBoard, bool enableControlBoard, bool canControlBoardEdit)
        {
            Changed = new EventHandlerWithAccumulation<OperatorBoard, EventArgs>(this);

            // Id and title must be non-empty, and both boards must be non-null; the boards are
            // checked as they are assigned.
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("Не указан идентификатор поля", nameof(id));
            if (string.IsNullOrEmpty(title)) throw new ArgumentException("Не указано название поля", nameof(title));

            Id = id;
            Title = title;
            SwitchBoard = switchBoard ?? throw new ArgumentNullException(nameof(switchBoard));
            // A null board throws before SetParentBoard is reached, so SetParentBoard is only
            // called on a board that has already been stored.
            SwitchBoard.SetParentBoard(this);
            ControlBoard = controlBoard ?? throw new ArgumentNullException(nameof(controlBoard));
            ControlBoard.SetParentBoard(this);
            EnableSwitchBoard = enableSwitchBoard;
            EnableControlBoard = enableControlBoard;
            CanControlBoardEdit = canControlBoardEdit;
        }

        /// <summary>
        /// New SwitchBoard and ControlBoard instances are built rather than passing the existing
        /// ones, because the constructor calls SetParentBoard on whatever boards it receives.
        /// lockPlaceHolders goes only to the new SwitchBoard and is true by default.
        /// </summary>
        public OperatorBoard Clone(bool lockPlaceHolders = true)
        {
            // Each placeholder is replaced by a new AbonentPlaceHolder over the same Abonent. The
            // Select is handed over as a lazy sequence.
            var sb = new SwitchBoard(this.SwitchBoard.RowsCount, this.SwitchBoard.ColumnsCount,
                SwitchBoard.AbonentPlaceHolders.Select(x => new AbonentPlaceHolder(x.Abonent)), lockPlaceHolders);
            // Sizes, element count, mode and title are passed as they are, and the VuAbonents
            // reference given here is the source board's own.
            var cb = new ControlBoard(this.ControlBoard.RowsCount, this.ControlBoard.ColumnsCount, this.ControlBoard.TotalElementsCount,
                this.ControlBoard.VuAbonents, this.ControlBoard.Mode, this.ControlBoard.Title);
            // The copy gets a new Changed wrapper, so no subscribers follow it.
            return new OperatorBoard(Id, Title, sb, cb, EnableSwitchBoard, EnableControlBoard, CanControlBoardEdit);
        }

        /// <summary>
        /// Изменяет название поля
        /// </summary>
        /// <param name="title"></param>
        public void ChangeTitle(string title)
        {
            // No empty-title check is made here, unlike in the constructor. Any differing title,
            // empty or not, is stored and raises Changed.
            if (Title != title)
            {
                Title = title;
                Changed.Raise(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Изменяет видимость доступных полей
        /// </summary>
        /// <param name="controlBoardMode">в табуляциях есть поле управления</param>
        /// <param name="switchBoardMode">в табуляциях есть поле коммутации</param>
        public void ChangeBoardsVisibility(bool controlBoardMode, bool switchBoardMode)
        {
            // Example: with both boards shown, a call (true, true) returns at once, while a call
            // (false, true) hides the control board and raises one Changed.
            if (EnableControlBoard == controlBoardMode && EnableSwitchBoard == switchBoardMode) return;
            // A call (false, false) is dropped silently, leaving the previous flags in place and
            // raising nothing.
            if (!controlBoardMode && !switchBoardMode) return; // всегда одно поле должно быть
            EnableControlBoard = controlBoardMode;
            EnableSwitchBoard = switchBoardMode;
            Changed.Raise(EventArgs.Empty);
        }

        /// <summary>
        /// Изменяет возможность редактирования поля управления
        /// </summary>
        /// <param name="canEdit">можно поставить вручную состояние ВУ</param>
        public void ChangeBoardEditing(bool canEdit)
        {
            if (CanControlBoardEdit != canEdit)
            {
                CanControlBoardEdit = canEdit;
                Changed.Raise(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Board equality is delegated to the Equals of SwitchBoard and ControlBoard through the
        /// default comparer, while titles compare exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is OperatorBoard board &&
                   Id == board.Id &&
                   Title == board.Title &&
                   EnableControlBoard == board.EnableControlBoard &&
                   EnableSwitchBoard == board.EnableSwitchBoard &&
                   CanControlBoardEdit == board.CanControlBoardEdit &&
                   EqualityComparer<SwitchBoard>.Default.Equals(SwitchBoard, board.SwitchBoard) &&
                   EqualityComparer<ControlBoard>.Default.Equals(ControlBoard, board.ControlBoard);
        }

        /// <summary>
        /// Hashes the same seven members that Equals compares, with board hashes taken from each
        /// board's own GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -2021510394;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(EnableControlBoard);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(EnableSwitchBoard);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(CanControlBoardEdit);
            hashCode = hashCode * -1521134295 + EqualityComparer<SwitchBoard>.Default.GetHashCode(SwitchBoard);
            hashCode = hashCode * -1521134295 + EqualityComparer<ControlBoard>.Default.GetHashCode(ControlBoard);
            return hashCode;
        }
    }
}
