/*
 * Supplies fixed layout sizes and measures the live matrix layout by walking the main window's
 * visual tree with ControlFinder. Each measuring method finds the first MatrixControl under
 * Application.Current.MainWindow, then the first Grid or a named ScrollViewer inside it, and reads
 * the ActualWidth or ActualHeight of a grid column, grid row or scroll bar. Any element that
 * cannot be found makes the method return 0. The two max-size properties keep their result in
 * static fields, so they give real values only once layout has run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NorraTo.Wpf.Controls;

namespace NorraTo.Wpf.ViewModels
{
    public class Dimensions
    {
        /// <summary>
        /// Read once, when the class is first used, from the system's vertical scroll bar width.
        /// </summary>
        public static double _scrollBarWidth = SystemParameters.VerticalScrollBarWidth;
        public static double ScrollBarWidth => _scrollBarWidth;

        public static int _itemSize = 65;
        public static int ItemSize => _itemSize;

        public static int _itemDeviceSize = 25;
        public static int ItemDeviceSize => _itemDeviceSize;

        public static int _fakeScrollWidth = 15;
        public static int FakeScrollWidth => _fakeScrollWidth;
        /// <summary>
        /// Zero means not computed yet; the MatrixContentMaxWidth getter fills it.
        /// </summary>
        public static double _matrixContentMaxWidth = 0;

        public static double MatrixContentMaxWidth
        {
            get
            {
                // Only a nonzero result is kept, so if the matrix is not in the tree yet, 0 is
                // returned and the next read tries again.
                if (_matrixContentMaxWidth == 0)
                {
                    _matrixContentMaxWidth = GetMatrixContentMaxWidth();
                }

                return _matrixContentMaxWidth;
            }
        }

        public static double _matrixContentMaxHeight = 0;

        public static double MatrixContentMaxHeight
        {
            get
            {
                // Unlike GetMatrixContentMaxHeight, this subtracts a fixed 55 instead of the
                // horizontal scroll bar allowance, and keeps the result.
                if (_matrixContentMaxHeight == 0)
                {
                    var mainUserControl = ControlFinder
                            .FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow)
                            .FirstOrDefault();

                    if (mainUserControl == null)
                    {
                        return 0;
                    }

                    var grid = ControlFinder
                            .FindVisualChildren<Grid>(mainUserControl)
                            .FirstOrDefault();

                    // At least three rows are needed, because row index 2 is read.
                    if (grid == null || grid.RowDefinitions.Count <= 2)
                    {
                        return 0;
                    }

                    // Example: a third row 600 high stores 545.
                    _matrixContentMaxHeight = grid.RowDefinitions[2].ActualHeight - 55;
                }

                return _matrixContentMaxHeight;
            }
        }

        /// <summary>
        /// Returns FakeScrollWidth (15) when the vertical scroll bar inside the ScrollViewer named
        /// FakeHeaderVerticalScroll has a positive ActualWidth, and 0 otherwise.
        /// </summary>
        public static double GetVerticalScrollActualWidth()
        {
            var mainUserControl = ControlFinder
                .FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow)
                .FirstOrDefault();

            if (mainUserControl == null)
            {
                return 0;
            }

            var fakeScrollViewer = ControlFinder.FindVisualChild<ScrollViewer>(mainUserControl, "FakeHeaderVerticalScroll");

            if (fakeScrollViewer == null)
            {
                return 0;
            }

            var scrollBar = ControlFinder
                .FindVisualChildren<ScrollBar>(fakeScrollViewer)
                .Where(i => i.Orientation == Orientation.Vertical)
                .FirstOrDefault();

            if (scrollBar == null)
            {
                return 0;
            }

            // The fixed 15 is returned, not the measured bar width.
            return scrollBar.ActualWidth > 0 ? FakeScrollWidth : 0;
        }

        public static double GetMatrixContentMaxWidth()
        {
            var mainUserControl = ControlFinder
                .FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow)
                .FirstOrDefault();

            if (mainUserControl == null)
            {
                return 0;
            }

            var grid = ControlFinder
                .FindVisualChildren<Grid>(mainUserControl)
                .FirstOrDefault();

            // Column index 2 is read, so three columns are required.
            if (grid == null || grid.ColumnDefinitions.Count <= 2)
            {
                return 0;
            }

            // Example: a third column 800 wide with the fake scroll bar showing gives 800 - 15 =
            // 785.
            return grid.ColumnDefinitions[2].ActualWidth - GetVerticalScrollActualWidth();
        }

        /// <summary>
        /// Searches the first Grid anywhere in the main window, not only inside MatrixControl, and
        /// returns its first column width minus the fake scroll allowance.
        /// </summary>
        public static double GetMarginLeftFakeScroll()
        {
            var mainGrid = ControlFinder
                   .FindVisualChildren<Grid>(System.Windows.Application.Current.MainWindow)
                   .FirstOrDefault();

            if (mainGrid == null || mainGrid.ColumnDefinitions.Count == 0)
            {
                return 0;
            }

            return mainGrid.ColumnDefinitions[0].ActualWidth - GetVerticalScrollActualWidth();
        }

        /// <summary>
        /// Returns 15 when the horizontal scroll bar of the ScrollViewer named Scroller has a
        /// positive ActualHeight, and 0 otherwise. The allowance is the same as for the vertical
        /// bar.
        /// </summary>
        public static double MarginBottomVerticalHeaderPanel()
        {
            var mainUserControl = ControlFinder
                .FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow)
                .FirstOrDefault();

            if (mainUserControl == null)
            {
                return 0;
            }

            var scroller = ControlFinder.FindVisualChild<ScrollViewer>(mainUserControl, "Scroller");

            if (scroller == null)
            {
                return 0;
            }

            var scrollBar = ControlFinder
                .FindVisualChildren<ScrollBar>(scroller)
                .Where(i => i.Orientation == Orientation.Horizontal)
                .FirstOrDefault();

            if (scrollBar == null)
            {
                return 0;
            }

            return scrollBar.ActualHeight > 0 ? FakeScrollWidth : 0;
        }

        /// <summary>
        /// Recomputed on every call, with no caching. Example: a third row 600 high with the
        /// horizontal bar showing gives 585.
        /// </summary>
        public static double GetMatrixContentMaxHeight()
        {
            var mainUserControl = ControlFinder
                .FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow)
                .FirstOrDefault();

            if (mainUserControl == null)
            {
                return 0;
            }

            var grid = ControlFinder
                .FindVisualChildren<Grid>(mainUserControl)
                .FirstOrDefault();

            if (grid == null || grid.RowDefinitions.Count <= 2)
            {
                return 0;
            }

            return grid.RowDefinitions[2].ActualHeight - MarginBottomVerticalHeaderPanel();
        }
        public static int _heightConnectedGroup = 20;
        public static int HeightConnectedGroup => _heightConnectedGroup;

        public static int _minHeightProgressBarBlock = 175;
        public static int MinHeightProgressBarBlock => _minHeightProgressBarBlock;
    }
}
