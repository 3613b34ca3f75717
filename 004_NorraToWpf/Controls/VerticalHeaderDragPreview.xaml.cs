using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.ViewModels.DragDrop;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Образ переносимого заголовка строки матрицы (DataContext - HeaderItem).
    /// </summary>
    public partial class VerticalHeaderDragPreview : DragDropPreviewBase
    {
        public VerticalHeaderDragPreview(MatrixVM matrix)
        {
            InitializeComponent();
            // The preview takes the widest vertical header's width, so the dragged image matches
            // the header column.
            PreviewBorder.Width = matrix.MatrixHeaderVerticalMaxWidth;
        }
    }
}
