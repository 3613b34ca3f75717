/*
 * Adds click and scroll-request behaviour to a group of matrix buttons from GroupBaseVM.
 * ClickCommand raises OnClicked with this group. ScrollIntoView raises OnScrollIntoView for
 * whichever view subscribed to move the matrix to the group.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.Operator.Base;

namespace NorraTo.Wpf.ViewModels.Operator
{
    /// <summary>
    /// Группа кнопок абонентов в матрице оператора
    /// </summary>
    public class OperatorGroupVM : GroupBaseVM<MatrixItemVM>
    {
        public delegate void OnClickedDelegate(OperatorGroupVM sender);
        public event OnClickedDelegate OnClicked;
        public ICommand ClickCommand { get; set; }

        public delegate void OnScrollIntoViewDelegate();
        public event OnScrollIntoViewDelegate OnScrollIntoView;

        public OperatorGroupVM()
        {
            // Both constructors build the same command, so a group is clickable whichever
            // constructor is used.
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
        }

        public OperatorGroupVM(SolidColorBrush color, string name, Group group, ObservableCollection<MatrixItemVM> items) : base(color, name, group, items)
        {
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
        }

        /// <summary>
        /// Прокрутить матрицу к группе
        /// </summary>
        public void ScrollIntoView()
        {
            OnScrollIntoView?.Invoke();
        }
    }
}
