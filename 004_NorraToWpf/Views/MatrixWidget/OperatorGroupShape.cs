/*
 * Represents one operator group as a virtualized child of a VirtualCanvas, giving the canvas a
 * fixed rectangle and building the on-screen control only when asked. The rectangle is set at
 * construction from the group view model's offsets and width, and the view model's
 * scroll-into-view event is wired to the parent canvas. CreateVisual builds and caches a
 * transparent canvas holding an OperatorGroupControl bound to the view model, and DisposeVisual
 * drops that cache so the next call builds a fresh one.
 */
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.ViewModels.Operator;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NorraTo.Wpf.Views.MatrixWidget
{
    public class OperatorGroupShape : IVirtualChild
    {
        private Rect _bounds;
        private UIElement _visual;
        private VirtualCanvas _parent;
        public OperatorGroupVM VM { get; set; }

        public OperatorGroupShape(OperatorGroupVM groupVM, VirtualCanvas parent)
        {
            var offsetHorizontal = groupVM.OffsetHorizontal;
            var offsetVertical = groupVM.OffsetVertical;
            Point pos = new Point(offsetHorizontal, offsetVertical);

            // Height is the matrix item height plus the group height; the rect is not recomputed
            // later, so later changes to the view model's offsets or width do not reach Bounds.
            Size size = new Size(groupVM.Width, MatrixItemSorter.HeightMatrixItem + MatrixItemSorter.GetHeightGroup());
            Rect rect = new Rect(pos, size);

            this.VM = groupVM;
            _bounds = rect;
            _parent = parent;

            // The handler captures this shape, so raising OnScrollIntoView makes the parent canvas
            // scroll to these bounds.
            VM.OnScrollIntoView += () => { _parent.ScrollToChild(this); };
        }


        public UIElement Visual
        {
            get { return _visual; }
        }

        public UIElement CreateVisual(VirtualCanvas parent)
        {
            if (_visual == null)
            {
                Canvas canvas = new Canvas();
                canvas.Background = Brushes.Transparent;
                OperatorGroupControl operatorGroup = new OperatorGroupControl();
                operatorGroup.DataContext = VM;
                operatorGroup.Width = canvas.Width = _bounds.Width;
                operatorGroup.Height = canvas.Height = _bounds.Height;
                canvas.Children.Add(operatorGroup);
                _visual = canvas;
            }
            return _visual;
        }

        public void DisposeVisual()
        {
            _visual = null;
        }

        public Rect Bounds
        {
            get { return _bounds; }
        }

        public bool NotSetCanvasLocation
        {
            get { return false; }
        }

        public void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
