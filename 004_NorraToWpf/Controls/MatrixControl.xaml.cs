/*
 * Hosts a matrix drawn on a VirtualCanvas and keeps it in step with a MatrixVM and with the header
 * scrollers. On load, the control takes the MatrixVM from DataContext and fills the canvas from
 * its ContentReal. It refills the canvas whenever the view model raises OnAllContentUpdated. When
 * the canvas starts rebuilding its visuals while the control is visible, a wait cursor stays up
 * until the canvas reports the rebuild finished. Scroll events of the header, fake header and main
 * scrollers are mirrored onto each other. Header size changes and each finished rebuild push
 * measured widths, heights and a left margin back into the view model.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorraTo.Wpf.ViewModels;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using NorraTo.Wpf.ViewModels.Operator;
using System.Collections.Generic;
using System.Windows.Media;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for MatrixControl.xaml
    /// </summary>
    public partial class MatrixControl : UserControl
    {
        /// <summary>
        /// The VirtualCanvas named Graph in XAML, assigned once in the constructor and used for
        /// every rebuild.
        /// </summary>
        VirtualCanvas grid;
        MatrixVM _vm;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Created for each rebuild that starts while the control is visible, and completed by
        /// OnRebuiltVisuals.
        /// </summary>
        TaskCompletionSource<object> loadTask;

        public MatrixControl()
        {
            InitializeComponent();

            grid = Graph;
            grid.OnStartRebuildVisuals += OnStartRebuildVisuals;
        }

        private void OnStartRebuildVisuals()
        {
            // A hidden control attaches no one-shot handler and leaves the cursor unchanged.
            if (this.IsVisible)
            {
                // Subscribed here and removed in OnRebuiltVisuals, so it runs once for each
                // rebuild that started while visible.
                grid.OnRebuiltVisuals += OnRebuiltVisuals;
                loadTask = new TaskCompletionSource<object>();
                ShowWaitingScreen("Пожалуйста, подождите", loadTask.Task);
            }
        }
        private void OnRebuiltVisuals()
        {
            grid.OnRebuiltVisuals -= OnRebuiltVisuals;
            // TrySetResult does not throw if the task has already completed.
            loadTask.TrySetResult(null);
            // Clears the wait cursor set in ShowWaitingScreen, so the default cursor returns.
            Mouse.OverrideCursor = null;
        }
        private void ShowWaitingScreen(string message, Task work)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            _worker.DoWork += (o, e) =>
            {
                Task.WaitAll(work);
            };
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so the previous
            // view model's handler is detached first. A changed DataContext is picked up here.
            if (_vm != null)
                _vm.OnAllContentUpdated -= Items_Rebuild;
            _vm = this.DataContext as MatrixVM;

            if (_vm != null)
            {
                _vm.OnAllContentUpdated += Items_Rebuild;
                // Fills the canvas at once. Later refills come through Items_Rebuild.
                AllocateNodes(_vm.ContentReal);
            }

            // Each handler below is removed before it is added, so repeated Loaded events leave
            // exactly one subscription per event.
            headerV.SizeChanged -= ResizeHeaderColumn;
            headerV.SizeChanged += ResizeHeaderColumn;

            // Нахождение и присоединение дочерних элементов управления
            // Scroller - основной скроллер таблицы.
            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderVerticalScroll").ScrollChanged -= ScrollChangedSync;
            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderVerticalScroll").ScrollChanged += ScrollChangedSync;
            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderHorizontalScroll").ScrollChanged -= ScrollChangedSync;
            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderHorizontalScroll").ScrollChanged += ScrollChangedSync;
            ControlFinder.FindVisualChild<ScrollViewer>(this, "FakeHeaderVerticalScroll").ScrollChanged -= ScrollChangedSync;
            ControlFinder.FindVisualChild<ScrollViewer>(this, "FakeHeaderVerticalScroll").ScrollChanged += ScrollChangedSync;

            ControlFinder.FindVisualChild<VirtualizingStackPanel>(this, "VerticalHeaderPanel").SizeChanged -= ResizeVerticalHeaderPanel;
            ControlFinder.FindVisualChild<VirtualizingStackPanel>(this, "VerticalHeaderPanel").SizeChanged += ResizeVerticalHeaderPanel;

            if (grid != null)
            {
                grid.OnRebuiltVisuals -= grid_Loaded;
                // grid_Loaded runs after every visual rebuild, not only the first one.
                grid.OnRebuiltVisuals += grid_Loaded;
            }
        }

        /// <summary>
        /// Ресайз заголовков по вертикали.
        /// </summary>
        private void ResizeHeaderColumn(object sender, SizeChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.MatrixContentMaxWidth = Dimensions.GetMatrixContentMaxWidth();
                // The header width comes straight from the event, while both content limits are
                // recomputed by Dimensions on every header resize.
                _vm.MatrixHeaderVerticalMaxWidth = e.NewSize.Width;
                _vm.MatrixContentMaxHeight = Dimensions.GetMatrixContentMaxHeight();
            }
        }

        /// <summary>
        /// Ресайз панели заголовков по вертикали.
        /// </summary>
        private void ResizeVerticalHeaderPanel(object sender, SizeChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.MatrixContentMaxHeight = Dimensions.GetMatrixContentMaxHeight();
            }
        }

        private void Items_CurrentUpdate()
        {
            grid.InvalidateArrange();
            grid.InvalidateMeasure();
            grid.InvalidateScrollInfo();
        }
        private void Items_Rebuild(List<IVirtualChild> shapes)
        {
            AllocateNodes(shapes);
        }
        private void AllocateNodes(List<IVirtualChild> shapes)
        {
            if (grid != null)
            {
                // Detaches each current child's mouse-down handler from its Canvas visual before
                // the collection is replaced, so old visuals stop calling into their children.
                // Children with no visual, or with a visual that is not a Canvas, are skipped.
                foreach (var child in grid.VirtualChildren)
                {
                    if (child.Visual != null)
                    {
                        if (child.Visual is Canvas canvas)
                        {
                            canvas.MouseDown -= child.Canvas_MouseDown;
                        }
                    }
                }

                // The new collection copies the items of shapes, so later changes to the caller's
                // list do not reach the canvas. A null list throws ArgumentNullException.
                grid.VirtualChildren = new ObservableCollection<IVirtualChild>(shapes);
            }
        }

        // Устанавливает синхронизацию прокрутки для всех скроллеров.
        private void ScrollChangedSync(object sender, ScrollChangedEventArgs e)
        {
            if (sender is ScrollViewer scroll)
            {
                // Dispatches on the viewer's Name, and unknown names do nothing. A vertical move
                // in either header scroller goes to Scroller and to the other header. A horizontal
                // header move goes only to Scroller. Scroller pushes both axes back to the
                // headers. A viewer set to the offset it already has raises no new ScrollChanged,
                // so the mirroring settles after one round.
                switch (scroll.Name)
                {
                    case "HeaderVerticalScroll":
                        {
                            Scroller.ScrollToVerticalOffset(e.VerticalOffset);
                            ControlFinder.FindVisualChild<ScrollViewer>(this, "FakeHeaderVerticalScroll").ScrollToVerticalOffset(e.VerticalOffset);
                            break;
                        }

                    case "HeaderHorizontalScroll":
                        {
                            Scroller.ScrollToHorizontalOffset(e.HorizontalOffset);
                            break;
                        }

                    case "FakeHeaderVerticalScroll":
                        {
                            Scroller.ScrollToVerticalOffset(e.VerticalOffset);
                            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderVerticalScroll").ScrollToVerticalOffset(e.VerticalOffset);
                            break;
                        }

                    case "Scroller":
                        {
                            ControlFinder.FindVisualChild<ScrollViewer>(this, "FakeHeaderVerticalScroll").ScrollToVerticalOffset(e.VerticalOffset);
                            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderVerticalScroll").ScrollToVerticalOffset(e.VerticalOffset);
                            ControlFinder.FindVisualChild<ScrollViewer>(this, "HeaderHorizontalScroll").ScrollToHorizontalOffset(e.HorizontalOffset);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Срабатывает при полной отрисовке матрицы.
        /// </summary>
        private void grid_Loaded()
        {
            _vm.MatrixContentMaxWidth = Dimensions.GetMatrixContentMaxWidth();
            _vm.MatrixContentMaxHeight = Dimensions.GetMatrixContentMaxHeight();
            // Formatted as a Thickness string with only the left side set. The int cast truncates,
            // so a margin of 37.8 becomes "37,0,0,0".
            _vm.MarginFakeScroll = $"{(int)Dimensions.GetMarginLeftFakeScroll()},0,0,0";
        }
    }
}
