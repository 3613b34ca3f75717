/*
 * Describes a grid of monitoring fields: row and column counts, the total number of fields, the
 * list of VuAbonents ids, a mode and a title. Changes are reported through the Changed event of
 * the OperatorBoard given to SetParentBoard; until a parent is set, edits are stored without any
 * notification. Setters skip the event when the value is unchanged, except SetNewVuAbonents, which
 * raises it on every call.
 */
namespace NorraTo.Domain.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ControlBoard
	{
		private OperatorBoard _parent;
		public int RowsCount { get; private set; }
		public int ColumnsCount { get; private set; }
		public int TotalElementsCount { get; private set; }
		public List<string> VuAbonents { get; private set; } = new List<String>();
		public ControlBoardMode Mode { get; private set; }
		public string Title { get; private set; }

		public ControlBoard(int rowsCount, int columnsCount, int totalElementsCount, List<String> vuAbonents, ControlBoardMode mode, string title)
		{
			// All three counts must be positive; the total is not checked against rows times
			// columns.
			if (rowsCount <= 0) throw new ArgumentException("Количество строк должно быть больше 0", nameof(rowsCount));
			if (columnsCount <= 0) throw new ArgumentException("Количество столбцов должно быть больше 0", nameof(columnsCount));
			if (totalElementsCount <= 0) throw new ArgumentException("Общее число полей контроля на доске должно быть больше 0", nameof(totalElementsCount));
			this.RowsCount = rowsCount;
			this.ColumnsCount = columnsCount;
			this.TotalElementsCount = totalElementsCount;
			// Stores the caller's list as given, replacing the empty initializer, whereas
			// SetNewVuAbonents makes a copy.
			this.VuAbonents = vuAbonents;
			this.Mode = mode;
			this.Title = title;
		}

		public void Resize(int rowsCount, int columnsCount, int totalElementsCount)
		{
			if (rowsCount <= 0) throw new ArgumentException("Количество строк должно быть больше 0", nameof(rowsCount));
			if (columnsCount <= 0) throw new ArgumentException("Количество столбцов должно быть больше 0", nameof(columnsCount));
			if (totalElementsCount <= 0) throw new ArgumentException("Общее число полей контроля на доске должно быть больше 0", nameof(totalElementsCount));
			// One Changed is raised for the whole resize, and only when at least one of the three
			// counts differs.
			if (RowsCount == rowsCount && ColumnsCount == columnsCount && TotalElementsCount == totalElementsCount) return;
			RowsCount = rowsCount;
			ColumnsCount = columnsCount;
			TotalElementsCount = totalElementsCount;
			_parent?.Changed.Raise(EventArgs.Empty);
		}

		internal void SetParentBoard(OperatorBoard parent)
		{
			_parent = parent;
		}

		public override bool Equals(object obj)
		{
			var board = obj as ControlBoard;
			// VuAbonents ids must match in the same order, so a reordered list is not equal.
			return board != null &&
				   this.RowsCount == board.RowsCount &&
				   this.ColumnsCount == board.ColumnsCount &&
				   this.TotalElementsCount == board.TotalElementsCount &&
				   this.VuAbonents.SequenceEqual(board.VuAbonents) &&
				   this.Mode == board.Mode &&
				   this.Title == board.Title;
		}

		public override int GetHashCode()
		{
			int hashCode = 2136887565;
			hashCode = hashCode * -1521134295 + RowsCount.GetHashCode();
			hashCode = hashCode * -1521134295 + ColumnsCount.GetHashCode();
			hashCode = hashCode * -1521134295 + TotalElementsCount.GetHashCode();
			// Only the list's count enters the hash, which keeps it consistent with the
			// order-sensitive comparison in Equals.
			hashCode = hashCode * -1521134295 + (VuAbonents?.Count ?? 0);
			hashCode = hashCode * -1521134295 + Mode.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title);
			return hashCode;
		}

		public void SetNewVuAbonents(List<string> vuAbonents)
		{
			this.VuAbonents = new List<string>(vuAbonents);
			this._parent?.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeMode(ControlBoardMode mode)
		{
			if (this.Mode == mode) return;
			this.Mode = mode;
			this._parent?.Changed.Raise(EventArgs.Empty);
		}

		public void ChangeTitle(string title)
		{
			if (this.Title == title) return;
			this.Title = title;
			this._parent?.Changed.Raise(EventArgs.Empty);
		}
	}
}
