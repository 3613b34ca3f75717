/*
 * When a configuration-matrix cell's button is about to open its context menu, this code has the
 * cell's view model prepare the menu and then refreshes the menu's item source.
 */
using System.Windows.Controls;
using System.Windows.Data;
using NorraTo.Wpf.ViewModels.ConfigMatrix;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Ячейка матрицы в режиме конфигурации (ConfigMatrixItemVM)
    /// </summary>
    public partial class ConfigItemControl : UserControl
    {
        public ConfigItemControl()
        {
            InitializeComponent();
        }

        private void Button_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var button = (Button)sender;
            (button.DataContext as ConfigMatrixItemVM)?.OpenMenuCommand.Execute(null);
            // UpdateTarget re-reads ItemsSource from its source, so the menu shows the items
            // OpenMenuCommand has just prepared; the ?. skips this when ItemsSource has no
            // binding.
            BindingOperations.GetBindingExpression(button.ContextMenu, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
        }
    }
}
