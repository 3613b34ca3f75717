/*
 * Models a grid of rows and columns that holds a list of abonent placeholders and reports edits to
 * its owning OperatorBoard. Both sizes must stay above zero. Resize and SetNewAbonentPlaceHolders
 * change state and then raise the parent's Changed event, and that call is skipped until
 * SetParentBoard has run. When locking is on, LockForChange is called on every placeholder the
 * board takes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Domain.Models
{
    public class SwitchBoard
    {
        /// <summary>
        /// Fixed at construction; the public constructor always passes true.
        /// </summary>
        private readonly bool _lockPlaceHolders;
        private List<AbonentPlaceHolder> _abonentPlaceHolders = new List<AbonentPlaceHolder>();
        private OperatorBoard _parent;

        public int RowsCount { get; private set; }
        public int ColumnsCount { get; private set; }
        public virtual IReadOnlyCollection<AbonentPlaceHolder> AbonentPlaceHolders => _abonentPlaceHolders;

        public SwitchBoard(int rowsCount, int columnsCount, IEnumerable<AbonentPlaceHolder> abonentPlaceHolders) : this(rowsCount, columnsCount, abonentPlaceHolders, true) { }

        internal SwitchBoard(int rowsCount, int columnsCount, IEnumerable<AbonentPlaceHolder> abonentPlaceHolders, bool lockPlaceHolders)
        {
            if (rowsCount <= 0)
                throw new ArgumentException("Количество строк должно быть больше 0", nameof(rowsCount));
            if (columnsCount <= 0)
                throw new ArgumentException("Количество столбцов должно быть больше 0", nameof(columnsCount));

            RowsCount = rowsCount;
            ColumnsCount = columnsCount;

            // The given sequence is copied into the board's own list, and a null argument throws
            // before any placeholder is stored.
            this._abonentPlaceHolders.AddRange(abonentPlaceHolders ?? throw new ArgumentNullException(nameof(abonentPlaceHolders)));
            _lockPlaceHolders = lockPlaceHolders;

            LockPlaceHolderIfNesasary();
        }

        public void Resize(int rowsCount, int columnsCount)
        {
            if (rowsCount <= 0)
                throw new ArgumentException("Количество строк должно быть больше 0", nameof(rowsCount));
            if (columnsCount <= 0)
                throw new ArgumentException("Количество столбцов должно быть больше 0", nameof(columnsCount));

            // An unchanged size returns without raising Changed.
            if (RowsCount == rowsCount && ColumnsCount == columnsCount) return;

            RowsCount = rowsCount;
            ColumnsCount = columnsCount;

            _parent?.Changed.Raise(EventArgs.Empty);
        }

        public void SetNewAbonentPlaceHolders(IEnumerable<AbonentPlaceHolder> abonentPlaceHolders)
        {
            // The null check runs before the list is replaced, so a failed call keeps the old
            // placeholders.
            _abonentPlaceHolders = new List<AbonentPlaceHolder>(abonentPlaceHolders ?? throw new ArgumentNullException(nameof(abonentPlaceHolders)));
            LockPlaceHolderIfNesasary();

            _parent?.Changed.Raise(EventArgs.Empty);
        }

        internal void SetParentBoard(OperatorBoard parent)
        {
            _parent = parent;
        }

        private void LockPlaceHolderIfNesasary()
        {
            if (!_lockPlaceHolders) return;

            foreach (var placeHolder in _abonentPlaceHolders)
            {
                placeHolder.LockForChange();
            }
        }

        /// <summary>
        /// Compares the sizes and then each placeholder's Abonent in order, so the same abonents in
        /// a different order are unequal; a null obj returns false before SequenceEqual runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var board = obj as SwitchBoard;
            var thisList = AbonentPlaceHolders?.Select(ap => ap.Abonent).ToList();
            var newList = board?.AbonentPlaceHolders?.Select(ap => ap.Abonent).ToList();

            return board != null
                && RowsCount == board.RowsCount
                && ColumnsCount == board.ColumnsCount
                && thisList.SequenceEqual(newList);
        }

        /// <summary>
        /// Uses only the sizes and the placeholder count, which Equals already requires to match.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -558058283;
            hashCode = hashCode * -1521134295 + RowsCount.GetHashCode();
            hashCode = hashCode * -1521134295 + ColumnsCount.GetHashCode();
            hashCode = hashCode * -1521134295 + _abonentPlaceHolders.Count;
            return hashCode;
        }

        /// <summary>
        /// Returns null while no parent board is set.
        /// </summary>
        public string GetOperatorBoardTitle()
        {
            return _parent?.Title;
        }
    }
}
