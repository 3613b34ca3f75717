using NorraTo.Wpf.ViewModels.DragDrop;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Образ переносимых элементов поля абонентов.
    /// </summary>
    public partial class DragPreviewMatrixItemListControl : DragDropPreviewBase
    {
        /// <summary>
        /// Layout is defined in XAML only.
        /// </summary>
        public DragPreviewMatrixItemListControl()
        {
            InitializeComponent();
        }
    }
}
