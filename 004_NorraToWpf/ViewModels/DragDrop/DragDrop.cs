/*
 * Implements mouse drag and drop for elements that carry the attached DragCommand property. All
 * drag state is static, so only one drag runs at a time. A press records a start point; a move
 * past the system minimum drag distance creates the single current instance, runs DragCommand with
 * the source's DataContext, places a preview on the window's named Canvas and captures the mouse.
 * Later moves reposition the preview. Releasing the button drops onto the nearest element under
 * the cursor that has DropCommand, while losing capture cancels, and either way the chosen
 * target's DropCommand runs with the target's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorraTo.Wpf.Controls;

namespace NorraTo.Wpf.ViewModels.DragDrop
{
    /// <summary>
    /// Перетаскивание элементов мышью.
    /// Источник: элемент с присоединённым свойством DragCommand (выполняется с DataContext элемента при начале переноса).
    /// Приёмник: ближайший под курсором элемент с DropCommand; если такого нет - DropCommand источника.
    /// Образ переноса (PreviewControl источника или DefaultDragDropPreviewControl) показывается
    /// на Canvas с именем DefaultDragDropContainerName в окне источника.
    /// </summary>
    public class DragDrop
    {
        /// <summary>
        /// The argument is the drag in progress.
        /// </summary>
        public delegate void OnPreviewMouseMoveDoneDelegate(DragDrop dragDrop);

        /// <summary>
        /// Курсор переместился во время переноса.
        /// </summary>
        public static event OnPreviewMouseMoveDoneDelegate OnPreviewMouseMoveDone;

        public delegate void DragDropStartedDelegate(object dataContext);

        /// <summary>
        /// Перенос начат; параметр - DataContext источника.
        /// </summary>
        public static event DragDropStartedDelegate DragDropStarted;

        /// <summary>
        /// Added to the cursor's X when placing the preview: with the cursor at X 100 and an offset
        /// of 10, the preview's left edge is at 110.
        /// </summary>
        public static int CursorOffsetX { get; set; }

        public static int CursorOffsetY { get; set; }

        public static string DefaultDragDropContainerName { get; set; }

        public static string DefaultDragDropTargetName { get; set; }

        public static DragDropPreviewBase DefaultDragDropPreviewControl { get; set; }

        /// <summary>
        /// Set to true when a drag starts and back to false when it finishes.
        /// </summary>
        public static bool IsDragging { get; set; }

        /// <summary>
        /// Setting DragCommand hooks the mouse handlers through DragCommandChanged. DropCommand and
        /// PreviewControl have no change callback and are only read during a drag.
        /// </summary>
        public static readonly DependencyProperty DragCommandProperty =
            DependencyProperty.RegisterAttached("DragCommand", typeof(ICommand), typeof(DragDrop),
                new PropertyMetadata(null, DragCommandChanged));

        public static ICommand GetDragCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DragCommandProperty);
        }

        public static void SetDragCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DragCommandProperty, value);
        }

        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(DragDrop),
                new PropertyMetadata(null));

        public static ICommand GetDropCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DropCommandProperty);
        }

        public static void SetDropCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DropCommandProperty, value);
        }

        public static readonly DependencyProperty PreviewControlProperty =
            DependencyProperty.RegisterAttached("PreviewControl", typeof(DragDropPreviewBase), typeof(DragDrop),
                new PropertyMetadata(null));

        public static DragDropPreviewBase GetPreviewControl(DependencyObject obj)
        {
            return (DragDropPreviewBase)obj.GetValue(PreviewControlProperty);
        }

        public static void SetPreviewControl(DependencyObject obj, DragDropPreviewBase value)
        {
            obj.SetValue(PreviewControlProperty, value);
        }

        /// <summary>
        /// The drag in progress, or null when none is running; shared by every source element.
        /// </summary>
        private static DragDrop _current;
        /// <summary>
        /// Window-relative press position. It is null when no press is pending and once a drag has
        /// started.
        /// </summary>
        private static Point? _startPoint;

        private FrameworkElement _source;
        private Canvas _container;
        private DragDropPreviewBase _preview;

        private static void DragCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
            {
                return;
            }

            // Handlers are removed before being added, so reassigning the command never subscribes
            // twice, and a null value leaves the element unhooked.
            element.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= Source_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= Source_PreviewMouseLeftButtonUp;
            element.LostMouseCapture -= Source_LostMouseCapture;

            if (e.NewValue != null)
            {
                element.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += Source_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += Source_PreviewMouseLeftButtonUp;
                element.LostMouseCapture += Source_LostMouseCapture;
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing null to GetPosition measures against the window's root, the same frame used
            // by the distance check.
            _startPoint = e.GetPosition(null);
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // During a drag every move goes to the active instance, whichever element raised it.
            if (_current != null)
            {
                _current.Move(e);
                return;
            }

            if (!_startPoint.HasValue || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // If both minimum distances were 4 pixels, a move of (3, 2) would be ignored, while
            // (5, 0) would start the drag because one axis reaches its limit.
            var delta = e.GetPosition(null) - _startPoint.Value;
            if (System.Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // Clearing the start point keeps the same press from starting a second drag.
            _startPoint = null;
            var source = (FrameworkElement)sender;
            _current = new DragDrop { _source = source };
            _current.Start(e);
        }

        private static void Source_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _startPoint = null;
            if (_current == null)
            {
                return;
            }

            // Marking the release as handled keeps it from routing further, so ending a drag does
            // not also act as an ordinary release on the source.
            e.Handled = true;
            // The current drag is cleared before Finish because ReleaseMouseCapture inside Finish
            // raises LostMouseCapture. With the current drag already null, that handler returns
            // instead of finishing a second time as a cancel.
            var dragDrop = _current;
            _current = null;
            dragDrop.Finish(true);
        }

        private static void Source_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Only the drag's own source counts. When it loses capture, for example because the
            // window is deactivated, the drag ends without a hit-test.
            if (_current == null || _current._source != sender)
            {
                return;
            }

            var dragDrop = _current;
            _current = null;
            dragDrop.Finish(false);
        }

        private void Start(MouseEventArgs e)
        {
            IsDragging = true;
            var dataContext = _source.DataContext;
            var dragCommand = GetDragCommand(_source);
            // DragCommand runs before the preview appears, using the same DataContext that the
            // preview is later given.
            if (dragCommand != null && dragCommand.CanExecute(dataContext))
            {
                dragCommand.Execute(dataContext);
            }

            DragDropStarted?.Invoke(dataContext);

            var window = Window.GetWindow(_source);
            // If no Canvas with that name is found or no preview is set, the drag still runs, only
            // without a visible preview.
            _container = ControlFinder.FindVisualChild<Canvas>(window, DefaultDragDropContainerName);
            _preview = GetPreviewControl(_source) ?? DefaultDragDropPreviewControl;
            if (_container != null && _preview != null)
            {
                _preview.DataContext = dataContext;
                _preview.IsHitTestVisible = false;
                // An element can have only one parent, and the shared default preview may still
                // sit in a panel, so it is detached before being added.
                if (_preview.Parent is Panel oldParent)
                {
                    oldParent.Children.Remove(_preview);
                }

                _container.Children.Add(_preview);
            }

            // Capture keeps move and release events coming to the source even after the cursor
            // leaves it.
            _source.CaptureMouse();
            // Places the preview at the cursor at once instead of waiting for the next move.
            Move(e);
        }

        private void Move(MouseEventArgs e)
        {
            if (_container != null && _preview != null)
            {
                var position = e.GetPosition(_container);
                // Only X gets an offset; the preview's top edge is at the cursor's Y.
                Canvas.SetLeft(_preview, position.X + CursorOffsetX);
                Canvas.SetTop(_preview, position.Y);
            }

            OnPreviewMouseMoveDone?.Invoke(this);
        }

        private void Finish(bool drop)
        {
            if (_container != null && _preview != null)
            {
                _container.Children.Remove(_preview);
            }

            if (_source.IsMouseCaptured)
            {
                _source.ReleaseMouseCapture();
            }

            // A cancel skips the hit-test. If nothing under the cursor has DropCommand, the source
            // itself becomes the target, so its own DropCommand runs with its own DataContext.
            FrameworkElement target = drop ? FindDropTarget() : null;
            target = target ?? _source;
            var dropCommand = GetDropCommand(target);
            if (dropCommand != null && dropCommand.CanExecute(target.DataContext))
            {
                dropCommand.Execute(target.DataContext);
            }

            IsDragging = false;
            // Clears any cursor override set while dragging.
            Mouse.OverrideCursor = null;
        }

        private FrameworkElement FindDropTarget()
        {
            var window = Window.GetWindow(_source);
            if (window == null)
            {
                return null;
            }

            // The preview is not hit-test visible, so it cannot hide the element beneath the
            // cursor from this test.
            var hit = window.InputHitTest(Mouse.GetPosition(window)) as DependencyObject;
            while (hit != null)
            {
                if (hit is FrameworkElement element && GetDropCommand(element) != null)
                {
                    return element;
                }

                // Visual elements climb through their visual parents, and anything else, such as
                // text content, falls back to its logical parent, so a drop target that contains
                // the hit element is still found.
                hit = hit is Visual || hit is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(hit)
                    : LogicalTreeHelper.GetParent(hit);
            }

            return null;
        }
    }
}
