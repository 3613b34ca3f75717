/*
 * Sizes the groups canvas of the configuration matrix so that scrolling covers the whole matrix.
 * When the DataContext changes, its handlers move from the old ConfigMatrixVM to the new one.
 * RecreateGroupList raises the started event, recomputes the size and then raises the finished
 * event. ChangedGroupList only recomputes the size.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.ViewModels.ConfigMatrix;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Матрица поля в режиме конфигурации (ConfigMatrixVM)
    /// </summary>
    public partial class ConfigMatrixControl : UserControl
    {
        public delegate void OnMatrixRecreateDelegate();

        /// <summary>
        /// Матрица начала перестраиваться по новой геометрии
        /// </summary>
        public event OnMatrixRecreateDelegate OnMatrixRecreateStarted;

        /// <summary>
        /// Матрица перестроена
        /// </summary>
        public event OnMatrixRecreateDelegate OnMatrixRecreateFinished;

        public ConfigMatrixControl()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old view model stops it from resizing this control after the
            // DataContext has changed.
            if (e.OldValue is ConfigMatrixVM oldVM)
            {
                oldVM.RecreateGroupList -= MatrixRecreate;
                oldVM.ChangedGroupList -= UpdateHeight;
            }

            if (e.NewValue is ConfigMatrixVM newVM)
            {
                newVM.RecreateGroupList += MatrixRecreate;
                newVM.ChangedGroupList += UpdateHeight;
            }
        }

        /// <summary>
        /// Started is raised before the size changes and Finished after, so listeners bracket the
        /// whole resize.
        /// </summary>
        private void MatrixRecreate()
        {
            OnMatrixRecreateStarted?.Invoke();
            UpdateHeight();
            OnMatrixRecreateFinished?.Invoke();
        }

        /// <summary>
        /// Высота холста групп - по нижней строке матрицы, чтобы работала прокрутка
        /// </summary>
        private void UpdateHeight()
        {
            var groups = (DataContext as ConfigMatrixVM)?.Groups;
            // With no view model or no groups, the previous size is kept.
            if (groups == null || groups.Count == 0)
            {
                return;
            }

            // Height runs from the top to the lowest group's offset plus one item row and one
            // group height; width is the sum of the widths of the groups in the top row, e.g.
            // top-row widths 100, 120 and 80 give 300.
            GroupsList.Height = groups.Max(g => g.OffsetVertical) + MatrixItemSorter.HeightMatrixItem + MatrixItemSorter.GetHeightGroup();
            GroupsList.Width = groups.Where(g => g.OffsetVertical == 0).Sum(g => g.Width);
        }
    }
}
