using System.Windows;
using System.Windows.Controls;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Selector для выбора шаблона ячейки в матрице у администратора в режиме мониторинга.
    /// </summary>
    public class AdminMonitoringTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Выбирает темплейт исходя из типа дочернего элемента.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Null is returned when the container is not a FrameworkElement, the item is null, or
            // the item matches neither monitoring view-model type.
            var element = container as FrameworkElement;
            if (element != null && item != null)
            {
                // FindResource throws if the key is not found; a resource of another type becomes
                // null through as.
                if (item is ViewModels.AdminAbonentMonitoringItemVM)
                    return element.FindResource("AdminAbonentMonitoringTemplate") as DataTemplate;
                else
                  if (item is ViewModels.AdminDeviceMonitoringItemVM)
                    return element.FindResource("AdminDeviceMonitoringTemplate") as DataTemplate;
            }
            return null;
        }
    }
}
