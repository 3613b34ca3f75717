/*
 * Exposes an observable collection of groups for binding, and reports whether the operator board's
 * switch board holds more placeholders than its rows times columns. It derives the width from the
 * first row of groups, adding a scroll bar when that overflow occurs.
 */
using System.Collections.ObjectModel;

using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels.Operator.Base;

using Expression = System.Linq.Expressions.Expression;
using System.Windows;

namespace NorraTo.Wpf.ViewModels
{
    public class MatrixBaseVM<T, K> : ViewModelBase where T : GroupBaseVM<K>, new() where K : MatrixItemBaseVM, new()
    {
        protected OperatorBoard _operatorBoard;

        protected ObservableCollection<T> _groups = new ObservableCollection<T>();
        public ObservableCollection<T> Groups
        {
            get { return _groups; }
            set
            {
                _groups = value;

                // Notifies bindings of the new collection; changes within the collection raise
                // their own events.
                OnPropertyChanged("Groups");
            }
        }

        public bool IsOperatorBoardSet
        {
            get { return _operatorBoard != null; }
        }

        public virtual bool MatrixIsOverflow
        {
            // False when no board or switch board is set; for example, 12 placeholders on a 3×3
            // grid (9 cells) gives true.
            get { return _operatorBoard == null || _operatorBoard.SwitchBoard == null ? false : _operatorBoard.SwitchBoard.AbonentPlaceHolders.Count > _operatorBoard.SwitchBoard.ColumnsCount * _operatorBoard.SwitchBoard.RowsCount; }
        }

        public double Width
        {
            get
            {
                double width = 0;
                // Only the first row is summed; index 0 is exempt because the first group may
                // itself be marked first in row.
                for (int i = 0; i < Groups.Count; i++)
                {
                    var group = Groups[i];
                    if (group.FirstInRow && i != 0)
                    {
                        break;
                    }
                    width += group.Width;
                }

                if (MatrixIsOverflow)
                {
                    width += Dimensions.ScrollBarWidth;
                }

                return width;
            }
        }

        private string _margin;
        public string Margin
        {
            get { return _margin; }
            set
            {
                SetProperty(ref _margin, value, "Margin");
            }
        }

        public int RowCount { get; set; }
    }
}
