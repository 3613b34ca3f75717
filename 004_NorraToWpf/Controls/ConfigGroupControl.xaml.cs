using System.Windows.Controls;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Группа ячеек матрицы в режиме конфигурации (ConfigGroupVM)
    /// </summary>
    public partial class ConfigGroupControl : UserControl
    {
        /// <summary>
        /// Layout and bindings are defined in XAML only.
        /// </summary>
        public ConfigGroupControl()
        {
            InitializeComponent();
        }
    }
}
