using System.Windows;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Шаблоны панели контроля администратора (для AdminMonitoringTemplateSelector).
    /// </summary>
    public partial class AdminMonitoringTemplates : ResourceDictionary
    {
        /// <summary>
        /// Loads the XAML resources that the template selector looks up.
        /// </summary>
        public AdminMonitoringTemplates()
        {
            InitializeComponent();
        }
    }
}
