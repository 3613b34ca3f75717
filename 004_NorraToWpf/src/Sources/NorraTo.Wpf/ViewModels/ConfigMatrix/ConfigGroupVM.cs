using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.Operator.Base;
using NorraTo.Wpf.ViewModels.Operator.MonitoringUserControl;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    /// <summary>
    ///  Группа для представления матрицы абонентов в представлении Конфигурации. Используется для определения изменений в геометрии матрицы
    /// </summary>
    public class ConfigGroupVM: GroupBaseVM<MatrixItemBaseVM>
    {
        public int? Id { get; set; }

        public ConfigGroupVM()
        {
            Items = new ObservableCollection<MatrixItemBaseVM>();
        }

        public ConfigGroupVM(SolidColorBrush color, string name, int? id = null)
        {
            Id = id;
            Color = color;
            Name = name;
            Items = new ObservableCollection<MatrixItemBaseVM>();
        }
    }
}
