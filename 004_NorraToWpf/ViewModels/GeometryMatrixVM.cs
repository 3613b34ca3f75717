/*
 * Specialises the geometry view model for a matrix layout: counts are checked against the matrix
 * maxima from SystemSettings with a lower bound of 1. Update defers to the base, then forces the
 * item count and its display text, and raises the change event only when the base reports success.
 */
using NorraTo.Wpf.ViewModels.ConfigMatrix;

namespace NorraTo.Wpf.ViewModels
{
	public class GeometryMatrixVM : GeometryBaseVM
	{
		public GeometryMatrixVM(int rows, int columns, int items) : base(rows, columns, items)
		{
		}

		protected override bool ValidateGeometry(out int? colCount, out int? rowCount, out int? itemCount)
		{
			int maxColCount  = SystemSettings.MaxColCountMatrix;
			int maxRowCount  = SystemSettings.MaxRowCountMatrix;
			int maxItemCount = SystemSettings.MaxItemCountMatrix;
			int minCount = 1;

   			// The base overload does the checking with these bounds, so raising a SystemSettings
   			// maximum widens the accepted range.
   			return ValidateGeometry(maxColCount, maxRowCount, maxItemCount, minCount, out colCount, out rowCount, out itemCount);
		}

		public override bool Update(int rows, int columns, int items)
		{
			bool result = base.Update(rows, columns, items);

			// The item count is overwritten even when the base update fails, so items 5 over a
			// current 3 leaves CountItem 5 and CountItemText "5".
			if (CountItem != items)
			{
				CountItem = items;
			}

			CountItemText = CountItem.ToString();

			if (result)
			{			
				OnChangedEvent();
			}

			return result;
		}

		protected override string GetTextMessageForConfirmDeleteItems(int countDeleted)
		{
			string txt = $"Количество абонентов указано меньше, чем в настоящий момент. После сохранения изменений {countDeleted} абонентов будут удалены. "
					   + $" Вы действительно хотите удалить последние {countDeleted} абонентов ?";
			return txt;
		}

		/// <summary>
		/// These hints read the same SystemSettings maxima used in validation, so the shown range
		/// matches the check.
		/// </summary>
		public override string InfoAboutCountColumnValue { get { return $"Количество столбцов должно быть от 1 до {SystemSettings.MaxColCountMatrix}"; } }
		public override string InfoAboutCountRowValue { get { return $"Количество строк должно быть от 1 до {SystemSettings.MaxRowCountMatrix}"; } }
		public override string InfoAboutCountItemValue { get { return $"Количество абонентов должно быть от 1 до {SystemSettings.MaxItemCountMatrix}"; } }

		public override GeometryBaseVM Copy()
		{
			// Arguments follow the constructor's order: rows, columns, items.
			return new GeometryMatrixVM(CountRow, CountColumn, CountItem);
		}
	}
}
