/*
 * Builds the admin matrix cells from MatrixVM's row and column headers and keeps them current.
 * Per-matrix state (the last visible rows and columns, and the headers marked as changed) lives in
 * a ConditionalWeakTable, so it exists only as long as its MatrixVM. UpdateContent either
 * refreshes the existing shapes or lays out a new grid of MatrixShape objects and hands it to the
 * matrix. AddUpdatedHeader marks headers, and UpdateExistsContent then refreshes only the cells on
 * those headers. It falls back to a layout pass when a marked header's visibility no longer
 * matches the last layout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using NorraTo.Wpf.Controls;

namespace NorraTo.Wpf.ViewModels.Admin
{
    /// <summary>
    /// Строит и обновляет ячейки (MatrixShape) матрицы администратора по заголовкам MatrixVM.
    /// </summary>
    public static class AdminMatrixContentUpdater
    {
        private class MatrixState
        {
            public HashSet<HeaderItem> UpdatedHeaders { get; } = new HashSet<HeaderItem>();

            public List<HeaderItem> VisibleVertical { get; set; } = new List<HeaderItem>();

            public List<HeaderItem> VisibleHorizontal { get; set; } = new List<HeaderItem>();
        }

        private static readonly ConditionalWeakTable<MatrixVM, MatrixState> _states = new ConditionalWeakTable<MatrixVM, MatrixState>();

        private static MatrixState GetState(MatrixVM matrix)
        {
            // State is created on first use for each matrix.
            return _states.GetValue(matrix, m => new MatrixState());
        }

        private static double GetSize(HeaderItem header)
        {
            // Abonent rows and columns use ItemSize; device rows and columns use ItemDeviceSize.
            return header.IsAbonent ? Dimensions.ItemSize : Dimensions.ItemDeviceSize;
        }

        /// <summary>
        /// Перестраивает ячейки матрицы. Если видимые заголовки не изменились и allContentUpdating = false,
        /// только обновляет состояние существующих ячеек.
        /// </summary>
        public static void UpdateContent(MatrixVM matrix, bool allContentUpdating)
        {
            var state = GetState(matrix);
            var visibleVertical = matrix.VerticalHeader.Where(h => !h.IsHidden).ToList();
            var visibleHorizontal = matrix.HorizontalHeader.Where(h => !h.IsHidden).ToList();

            // Fast path: the same visible headers in the same order. Every existing shape is
            // recalculated and redrawn in place, and no content update event is raised.
            if (!allContentUpdating
                && visibleVertical.SequenceEqual(state.VisibleVertical)
                && visibleHorizontal.SequenceEqual(state.VisibleHorizontal))
            {
                foreach (MatrixShape shape in matrix.ContentReal)
                {
                    UpdateContentItem(matrix, shape.ContentItem, false);
                    shape.UpdateVisual();
                }

                // Pending marks are dropped because every cell was just recalculated.
                state.UpdatedHeaders.Clear();
                // Removes any cursor override, so this path ends with the normal pointer.
                Mouse.OverrideCursor = null;
                return;
            }

            state.VisibleVertical = visibleVertical;
            state.VisibleHorizontal = visibleHorizontal;
            // Marks are cleared because every cell is rebuilt below.
            state.UpdatedHeaders.Clear();

            var shapes = new List<IVirtualChild>();
            // Cells are laid out row by row. y grows by each row's height, and x restarts at 0 for
            // each row and grows by column widths. For example, a device column followed by an
            // abonent column puts the second cell at x = ItemDeviceSize.
            double y = 0;
            foreach (var vertical in visibleVertical)
            {
                // Indexes come from the full header lists, so hidden headers still count and an
                // index can exceed the cell's visual position.
                var indexVertical = matrix.VerticalHeader.IndexOf(vertical);
                var height = GetSize(vertical);
                double x = 0;
                foreach (var horizontal in visibleHorizontal)
                {
                    var width = GetSize(horizontal);
                    var contentItem = new ContentItem
                    {
                        VerticalHeaderItem = vertical,
                        HorizontalHeaderItem = horizontal,
                        IndexVertical = indexVertical,
                        IndexHorizontal = matrix.HorizontalHeader.IndexOf(horizontal)
                    };
                    // No per-cell notification; the whole new list is announced once below.
                    UpdateContentItem(matrix, contentItem, false);
                    shapes.Add(new MatrixShape(contentItem, new Rect(x, y, width, height), matrix));
                    x += width;
                }

                y += height;
            }

            // ContentReal is assigned before the rebuild is announced, so the stored list and the
            // announced list are the same.
            matrix.ContentReal = shapes;
            matrix.AllContentUpdateGo(shapes);
        }

        /// <summary>
        /// Запоминает заголовок, ячейки которого нужно обновить.
        /// </summary>
        public static void AddUpdatedHeader(MatrixVM matrix, HeaderItem header)
        {
            GetState(matrix).UpdatedHeaders.Add(header);
        }

        /// <summary>
        /// Полностью перестраивает ячейки (после изменения состава или порядка заголовков).
        /// </summary>
        public static void UpdateContentCache(MatrixVM matrix)
        {
            UpdateContent(matrix, true);
        }

        /// <summary>
        /// Пересчитывает состояние ячейки по её заголовкам.
        /// </summary>
        public static void UpdateContentItem(MatrixVM matrix, ContentItem item, bool notify)
        {
            var vertical = item.VerticalHeaderItem;
            var horizontal = item.HorizontalHeaderItem;

            // A cell is a device cell when either of its headers is a device.
            item.IsDevice = !vertical.IsAbonent || !horizontal.IsAbonent;
            // Only two abonent headers for the same Abonent form a same-abonent cell.
            item.IsSame = vertical.IsAbonent && horizontal.IsAbonent && vertical.Abonent == horizontal.Abonent;
            // A cell counts as selected only when both headers are selected and neither is a
            // device.
            item.IsSelected = !item.IsDevice && vertical.Selected && horizontal.Selected;
            // Any selected abonent header highlights its whole row or column, device cells
            // included.
            item.IsHighlighted = (vertical.Selected && vertical.IsAbonent) || (horizontal.Selected && horizontal.IsAbonent);
            // A same-abonent cell is never shown as connected.
            item.IsConnected = !item.IsSame && vertical.IsConnected(horizontal);
            // Blocking is read from the row header's abonent only, so a cell whose row is a device
            // is never marked blocked.
            item.IsBlocked = item.IsConnected && vertical.IsAbonent && vertical.Abonent.Communication?.IsBlocked == true;

            if (notify)
            {
                // Notification sends an update containing just this one cell.
                matrix.ContentUpdateGo(new ContentUpdatedEventArgs(new List<ContentItem> { item }));
            }
        }

        /// <summary>
        /// Обновляет ячейки запомненных заголовков; если изменилась видимость заголовков - перестраивает матрицу.
        /// </summary>
        public static void UpdateExistsContent(MatrixVM matrix)
        {
            var state = GetState(matrix);
            // The layout changed if a marked header is hidden now but was visible in the last
            // layout, or the reverse. For example, a row now hidden that is still in
            // VisibleVertical gives true == true.
            var layoutChanged = state.UpdatedHeaders.Any(h =>
                h.IsHidden == (h.HeaderType == HeaderTypeValue.Vertical
                    ? state.VisibleVertical.Contains(h)
                    : state.VisibleHorizontal.Contains(h)));
            if (layoutChanged)
            {
                // Without forcing, UpdateContent sees different visible lists and rebuilds; it
                // also clears the marks.
                UpdateContent(matrix, false);
                return;
            }

            var updated = new List<ContentItem>();
            foreach (MatrixShape shape in matrix.ContentReal)
            {
                var item = shape.ContentItem;
                // Only cells lying on a marked row or column are recalculated and redrawn.
                if (state.UpdatedHeaders.Contains(item.VerticalHeaderItem) || state.UpdatedHeaders.Contains(item.HorizontalHeaderItem))
                {
                    UpdateContentItem(matrix, item, false);
                    shape.UpdateVisual();
                    updated.Add(item);
                }
            }

            state.UpdatedHeaders.Clear();
            // The event is raised even when no cell matched.
            matrix.ContentUpdateGo(new ContentUpdatedEventArgs(updated));
        }
    }
}
