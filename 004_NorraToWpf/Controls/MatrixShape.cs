/*
 * Represents one admin-matrix cell on VirtualCanvas, holding the cell's ContentItem, its bounds
 * and the owning MatrixVM. It builds a Canvas with a border rectangle and a centred circle only
 * when the panel asks for one, and forgets those elements when the panel releases it. UpdateVisual
 * repaints from the ContentItem's flags and does nothing while no visual exists. The panel
 * attaches the Canvas's MouseDown to Canvas_MouseDown, which passes left clicks to the matrix.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.ViewModels.Admin;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Ячейка матрицы администратора на VirtualCanvas.
    /// </summary>
    public class MatrixShape : IVirtualChild
    {
        /// <summary>
        /// Position and size in the panel's content coordinates; the panel uses it for visibility
        /// tests and placement, and the visual is built at its size.
        /// </summary>
        private readonly Rect _bounds;
        private readonly MatrixVM _matrix;
        private Canvas _visual;
        private Rectangle _cell;
        private Ellipse _connection;

        public ContentItem ContentItem { get; }

        public MatrixShape(ContentItem contentItem, Rect bounds, MatrixVM matrix)
        {
            ContentItem = contentItem;
            _bounds = bounds;
            _matrix = matrix;
        }

        public Rect Bounds => _bounds;

        public UIElement Visual => _visual;

        public bool NotSetCanvasLocation => false;

        /// <summary>
        /// Repeated calls return the same Canvas until DisposeVisual clears it.
        /// </summary>
        public UIElement CreateVisual(VirtualCanvas parent)
        {
            if (_visual == null)
            {
                _visual = new Canvas { Width = _bounds.Width, Height = _bounds.Height, Background = Brushes.Transparent };
                // The transparent background makes the whole cell area receive MouseDown, not just
                // the drawn shapes.
                _cell = new Rectangle { Width = _bounds.Width, Height = _bounds.Height, Stroke = Brushes.LightGray, StrokeThickness = 0.5 };
                // The circle's diameter is half the shorter side and it is centred: bounds 40x20
                // give diameter 10, left 15, top 5.
                var diameter = System.Math.Min(_bounds.Width, _bounds.Height) / 2;
                _connection = new Ellipse { Width = diameter, Height = diameter };
                Canvas.SetLeft(_connection, (_bounds.Width - diameter) / 2);
                Canvas.SetTop(_connection, (_bounds.Height - diameter) / 2);
                _visual.Children.Add(_cell);
                _visual.Children.Add(_connection);
                UpdateVisual();
            }

            return _visual;
        }

        /// <summary>
        /// Only drops the references; removing the Canvas from the panel's Children is done by the
        /// caller beforehand.
        /// </summary>
        public void DisposeVisual()
        {
            _visual = null;
            _cell = null;
            _connection = null;
        }

        /// <summary>
        /// Перерисовывает ячейку по состоянию ContentItem.
        /// </summary>
        public void UpdateVisual()
        {
            // Without a visual there is nothing to paint; the next CreateVisual paints from the
            // current state.
            if (_visual == null)
            {
                return;
            }

            var item = ContentItem;
            // The flags are checked in priority order, so a cell that is both selected and a
            // device is painted as selected.
            if (item.IsSelected)
            {
                _cell.Fill = Brushes.LightSkyBlue;
            }
            else if (item.IsSame)
            {
                _cell.Fill = Brushes.DarkGray;
            }
            else if (item.IsHighlighted)
            {
                _cell.Fill = Brushes.AliceBlue;
            }
            else if (item.IsDevice)
            {
                _cell.Fill = Brushes.Gainsboro;
            }
            else
            {
                _cell.Fill = Brushes.White;
            }

            // The circle's colour reflects IsBlocked, but it is shown only when IsConnected;
            // Hidden keeps its place in the layout.
            _connection.Fill = item.IsBlocked ? Brushes.OrangeRed : Brushes.Green;
            _connection.Visibility = item.IsConnected ? Visibility.Visible : Visibility.Hidden;
        }

        public void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button selects; other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                _matrix.contentItem_Click(ContentItem);
            }
        }
    }
}
