/*
 * Forwards mouse enter and leave on an operator subscriber button to its MatrixItemVM's hover and
 * clear-hover commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorraTo.Wpf.ViewModels.Operator;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Группа кнопок абонентов матрицы оператора (OperatorGroupVM)
    /// </summary>
    public partial class OperatorGroupControl : UserControl
    {
        public OperatorGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Elements whose DataContext is not a MatrixItemVM are ignored; the commands receive a
        /// null parameter.
        /// </summary>
        private void Item_MouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as MatrixItemVM)?.HoverCommand.Execute(null);
        }

        private void Item_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as MatrixItemVM)?.ClearHoverCommand.Execute(null);
        }
    }
}
