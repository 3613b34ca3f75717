/*
 * Forwards mouse events from a header border in this resource dictionary to the HeaderItem in its
 * DataContext. Entering and leaving the border set IsOvered, and releasing the left button runs
 * ClickCommand.
 */
using System.Windows;
using System.Windows.Input;
using NorraTo.Wpf.ViewModels.Admin;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Стиль HeaderBorderControl: наведение и щелчок по заголовку передаются в HeaderItem.
    /// </summary>
    public partial class HeaderBorderControlStyle : ResourceDictionary
    {
        public HeaderBorderControlStyle()
        {
            InitializeComponent();
        }

        private void HeaderBorderControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Senders that are not FrameworkElements, or whose DataContext is not a HeaderItem,
            // are ignored.
            if ((sender as FrameworkElement)?.DataContext is HeaderItem headerItem)
            {
                headerItem.IsOvered = true;
            }
        }

        private void HeaderBorderControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is HeaderItem headerItem)
            {
                headerItem.IsOvered = false;
            }
        }

        /// <summary>
        /// The click acts on button release, not press, and calls Execute directly with a null
        /// parameter.
        /// </summary>
        private void HeaderBorderControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is HeaderItem headerItem)
            {
                headerItem.ClickCommand.Execute(null);
            }
        }
    }
}
