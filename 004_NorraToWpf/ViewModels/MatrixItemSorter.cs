/*
 * Flows matrix groups into rows of a fixed column count for the operator window. The static sizes
 * and margins are shared layout settings. GetSortedGroupMatrix measures the window's first Grid
 * and overwrites the item width, height and font size fields from that space. GetSortedGroup then
 * applies those sizes to every item, splits groups that cross a row end and gives each piece pixel
 * offsets. When asked, GetGroupByCountItem first trims or pads the groups to an exact item count;
 * in the margin arrays, indexes 0 and 2 feed widths and 1 and 3 feed heights.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.ViewModels.ConfigMatrix;
using NorraTo.Wpf.ViewModels.Operator.Base;

namespace NorraTo.Wpf.ViewModels
{
    public class MatrixItemSorter
    {
        /// <summary>
        /// Added twice, once per side, in the width and height sums below; at its default of zero
        /// it adds nothing.
        /// </summary>
        private static int _widthEasyBorder = 0;

        public static int WidthEasyBorder
        {
            get => _widthEasyBorder;
            set => _widthEasyBorder = value;
        }

        /// <summary>
        /// The default is overwritten by each GetSortedGroupMatrix call, so readers see the last
        /// computed value.
        /// </summary>
        private static int _widthMatrixItem = 55;

        public static int WidthMatrixItem
        {
            get => _widthMatrixItem;
            set => _widthMatrixItem = value;
        }

        private static int _heightMatrixItem = 55;

        public static int HeightMatrixItem
        {
            get => _heightMatrixItem;
            set => _heightMatrixItem = value;
        }

        private static int _heightGroupTitleText = 15;

        public static int HeightGroupTitleText
        {
            get => _heightGroupTitleText;
            set => _heightGroupTitleText = value;
        }

        /// <summary>
        /// Indexes 0 and 2 feed GetHeightGroup; indexes 0 and 1 also widen placeholder groups in
        /// GetGroupByCountItem.
        /// </summary>
        private static int[] _heightGroupTitlePadding = { 2, 0, 2, 2 };

        public static int[] HeightGroupTitlePadding
        {
            get => _heightGroupTitlePadding;
            set => _heightGroupTitlePadding = value;
        }

        private static int _fontSizeMatrixItem = 12;
        public static int FontSizeMatrixItem
        {
            get => _fontSizeMatrixItem;
            set => _fontSizeMatrixItem = value;
        }

        /// <summary>
        /// Indexes 0 and 2 are subtracted from each item's width; indexes 1 and 3 go into the row
        /// overhead in GetHeightGroup.
        /// </summary>
        private static int[] _widthMatrixItemMargin = { 1, 1, 1, 1 };

        public static int[] WidthMatrixItemMargin
        {
            get => _widthMatrixItemMargin;
            set => _widthMatrixItemMargin = value;
        }

        /// <summary>
        /// Entries 0 and 2 plus two borders become the groupPadding that GetSortedGroup adds to
        /// each item's share of a group's width.
        /// </summary>
        private static int[] _widthMatrixGroupMargin = { 1, 0, 1, 0 };

        public static int[] WidthMatrixGroupMargin
        {
            get => _widthMatrixGroupMargin;
            set => _widthMatrixGroupMargin = value;
        }

        /// <summary>
        /// Joined with commas into each placeholder item's BorderTextMargin, giving "5,5,5,5" with
        /// the defaults.
        /// </summary>
        private static int[] _matrixItemBorderNameTextMargin = { 5, 5, 5, 5 };

        public static int[] MatrixItemBorderNameTextMargin
        {
            get => _matrixItemBorderNameTextMargin;
            set => _matrixItemBorderNameTextMargin = value;
        }

        /// <summary>
        /// Keeps the first countItem items across the groups in order and pads any shortfall with
        /// one-item placeholder groups, so a non-negative countItem yields exactly that many items.
        /// Kept groups are the input objects with their Items replaced by the trimmed collection.
        /// Example: groups of 3 and 4 with countItem 5 keep the first whole and cut the second to
        /// 2; countItem 9 keeps all 7 and appends 2 placeholders.
        /// </summary>
        private static ObservableCollection<T> GetGroupByCountItem<T, K>(ObservableCollection<T> matrixByGroups, 
            int countItem)
            where T : GroupBaseVM<K>, new()
            where K : MatrixItemBaseVM, new()
        {
            var result = new ObservableCollection<T>();
            var run = false;
            var countItemRun = 0;

            foreach (var item in matrixByGroups)
            {
                // Once an earlier group met the quota, stop; a group whose first item already
                // exceeds it ends with an empty currentGroup and is not added.
                if (run)
                    break;
                var currentGroup = new ObservableCollection<K>();
                foreach (var item2 in item.Items)
                {
                    if (countItemRun < countItem)
                    {
                        currentGroup.Add(item2);
                        countItemRun++;
                    }
                    else
                    {
                        run = true;
                        break;
                    }
                }

                if (currentGroup.Count > 0)
                {
                    item.Items = currentGroup;
                    result.Add(item);
                }
            }

            // Each placeholder is one column wide, e.g. 55 + 2 + 0 + 0 = 57 with the defaults, and
            // holds a single item given an AbonentPlaceHolder through Replace.
            while (countItemRun < countItem)
            {
                var null_abonent = new T();
                null_abonent.Color = Brushes.White;
                null_abonent.Name = "";
                null_abonent.Width = WidthMatrixItem +
                                     HeightGroupTitlePadding[0] +
                                     HeightGroupTitlePadding[1] +
                                     WidthEasyBorder * 2;
                null_abonent.Items = new ObservableCollection<K>();
                var emptyItem = new K();
                emptyItem.BorderTextMargin = string.Join(",", MatrixItemBorderNameTextMargin);
                emptyItem.Replace(new Domain.Models.AbonentPlaceHolder());
                null_abonent.Items.Add(emptyItem);
                result.Add(null_abonent);
                countItemRun++;
            }

            return result;
        }

        /// <summary>
        /// Returns the groups unsized and unplaced, though already trimmed when useItemCount is
        /// set, if no OperatorWindow is open or it has no Grid. SingleOrDefault throws when more
        /// than one OperatorWindow is open.
        /// </summary>
        public static ObservableCollection<T> GetSortedGroupMatrix<T, K>(ObservableCollection<T> matrixByGroups,
            int countAbonentPlaceHolders, GeometryBaseVM geometryMatrix,
            OperatorMatrixModeValue mode, int matrixRowCount, bool useItemCount = false)
            where T : GroupBaseVM<K>, new()
            where K : MatrixItemBaseVM, new()
        {
            if (geometryMatrix == null)
            {
                throw new ArgumentException("GeometryMatrix");
            }

            if (useItemCount)
            {
                matrixByGroups = GetGroupByCountItem<T, K>(matrixByGroups, geometryMatrix.CountItem);
            }

            var operatorWindow = System.Windows.Application.Current.Windows
                .OfType<System.Windows.Window>()
                .Where(w => w.GetType() == typeof(OperatorWindow))
                .SingleOrDefault();

            if (operatorWindow == null)
            {
                return matrixByGroups;
            }

            var gridMatrix = operatorWindow.FindVisualChildren<Grid>().FirstOrDefault();
            if (gridMatrix == null)
            {
                return matrixByGroups;
            }

            // Sums the first matrixRowCount row heights from the last WPF layout pass; any count
            // other than 2, 3 or 4 leaves 0.
            double gridHeight = 0;
            switch (matrixRowCount)
            {
                case 2:
                    gridHeight = gridMatrix.RowDefinitions[0].ActualHeight + gridMatrix.RowDefinitions[1].ActualHeight;
                    break;
                case 3:
                    gridHeight = gridMatrix.RowDefinitions[0].ActualHeight + gridMatrix.RowDefinitions[1].ActualHeight +
                                 gridMatrix.RowDefinitions[2].ActualHeight;
                    break;
                case 4:
                    gridHeight = gridMatrix.RowDefinitions[0].ActualHeight + gridMatrix.RowDefinitions[1].ActualHeight +
                                 gridMatrix.RowDefinitions[2].ActualHeight + gridMatrix.RowDefinitions[3].ActualHeight;
                    break;
            }
            var gridWidth = gridMatrix.ColumnDefinitions[0].ActualWidth;

            // A scroll bar is assumed when the items exceed the cells; for example, 45 items in a
            // 10 × 4 grid reserve its width.
            bool scrollBar = false;
            if (useItemCount)
            {
                scrollBar = geometryMatrix.CountItem > geometryMatrix.CountColumn * geometryMatrix.CountRow;
            }
            else
            {
                scrollBar = countAbonentPlaceHolders > geometryMatrix.CountColumn * geometryMatrix.CountRow;
            }
            if (scrollBar)
            {
                gridWidth -= Dimensions.ScrollBarWidth;
            }

            var rawCountItem = geometryMatrix.CountColumn;

            // Example: 600 px and 10 columns with default margins and no border give 600 / 10 - 1
            // - 1 = 58, truncated by the cast.
            _widthMatrixItem = (int)(gridWidth / rawCountItem - WidthMatrixItemMargin[0]
                                      - WidthMatrixItemMargin[2] - WidthEasyBorder * 2);

            // Example: 400 px over 5 rows gives 80 - 21 = 59.
            _heightMatrixItem = (int)(gridHeight / geometryMatrix.CountRow - GetHeightGroup());

            // Integer division: height 59 gives 590 / 55 = 10, and heights from 116 up would
            // exceed 20, so they are capped.
            _fontSizeMatrixItem = (HeightMatrixItem * 10) / 55;
            if (_fontSizeMatrixItem > 20)
                _fontSizeMatrixItem = 20;

            // The group height is passed as 0, and groupPadding is 2 with the defaults.
            return GetSortedGroup<T, K>(matrixByGroups, rawCountItem,
                WidthMatrixItem,
                HeightMatrixItem,
                FontSizeMatrixItem,
                WidthMatrixGroupMargin[0] + WidthMatrixGroupMargin[2] + WidthEasyBorder * 2, 0);
        }

        /// <summary>
        /// Per-row overhead beside the item: its vertical margins, the title text, the title's top
        /// and bottom padding each with a border, and two more borders, which is 1 + 1 + 15 + 2 + 2
        /// = 21 with the defaults.
        /// </summary>
        public static int GetHeightGroup()
        {
            return WidthMatrixItemMargin[1] + WidthMatrixItemMargin[3] + HeightGroupTitleText +
                   (HeightGroupTitlePadding[0] + WidthEasyBorder) +
                   (HeightGroupTitlePadding[2] + WidthEasyBorder) + WidthEasyBorder * 2;
        }

        /// <summary>
        /// runColumn counts the columns used in the current row, and the offsets hold the next
        /// piece's pixel position. A group that fits is added as is; otherwise it is rebuilt as new
        /// T pieces, one per row it touches, each copying Color and Name.
        /// </summary>
        private static ObservableCollection<T> GetSortedGroup<T, K>(ObservableCollection<T> groups, int rawCountItem,
            int width, int height, int fontSize, int groupPadding, int heightGroup)
            where T : GroupBaseVM<K>, new()
            where K : MatrixItemBaseVM, new()
        {
            var runColumn = 0;
            var result = new ObservableCollection<T>();
            var offsetHorizontal = 0;
            var offsetVertical = 0;
            foreach (var group in groups)
            {
                foreach (var item in group.Items)
                {
                    if (item.WidthItem != width)
                    {
                        item.WidthItem = width;
                    }

                    if (item.HeightItem != height)
                    {
                        item.HeightItem = height;
                    }

                    if (item.FontSize != fontSize)
                    {
                        item.FontSize = fontSize;
                    }
                }

                // A row is left full only by a split in the previous group; row pitch uses the
                // static HeightMatrixItem, not the height argument.
                if (runColumn == rawCountItem)
                {
                    runColumn = 0;
                    offsetHorizontal = 0;
                    offsetVertical += HeightMatrixItem + GetHeightGroup();
                }

                // The comparison is strict, so a group exactly filling the row goes through the
                // split branch and returns as one new piece.
                if ((rawCountItem - runColumn) > group.Items.Count)
                {
                    group.OffsetHorizontal = offsetHorizontal;
                    group.OffsetVertical = offsetVertical;

                    // Example: 3 items × (58 + 2) = 180.
                    group.Width = group.Items.Count * (width + groupPadding);
                    group.Height = heightGroup;
                    group.FontSize = fontSize;
                    group.FirstInRow = (runColumn == 0);
                    result.Add(group);
                    offsetHorizontal += group.Width;
                    runColumn += group.Items.Count;
                }
                else
                {
                    // Example: with 10 columns, 6 used and a 7-item group, the first piece takes 4
                    // items and fills the row; the row then wraps and the second piece takes 3
                    // with FirstInRow set.
                    var countAbonentsInGroup = 0;
                    do
                    {
                        if (runColumn == rawCountItem)
                        {
                            runColumn = 0;
                            offsetHorizontal = 0;
                            offsetVertical += HeightMatrixItem + GetHeightGroup();
                        }

                        var countFor = rawCountItem - runColumn;
                        if ((countAbonentsInGroup + countFor) > group.Items.Count)
                        {
                            countFor = group.Items.Count - countAbonentsInGroup;
                        }

                        var newGroup = new T();
                        newGroup.FirstInRow = (runColumn == 0);
                        newGroup.Color = group.Color;
                        newGroup.Name = group.Name;

                        for (var j = countAbonentsInGroup; j < countAbonentsInGroup + countFor; j++)
                        {
                            var item = group.Items[j];
                            newGroup.AddItem(item);
                        }

                        countAbonentsInGroup += countFor;
                        newGroup.Width = newGroup.Items.Count * (width + groupPadding);
                        newGroup.OffsetHorizontal = offsetHorizontal;
                        newGroup.OffsetVertical = offsetVertical;
                        newGroup.Height = heightGroup;
                        newGroup.FontSize = fontSize;
                        result.Add(newGroup);
                        offsetHorizontal += newGroup.Width;
                        runColumn += countFor;
                    } while (group.Items.Count > countAbonentsInGroup);
                }
            }

            // Flags the first and last item of each placed group, giving a one-item group both
            // flags; the walk stops at the first group with null Items.
            foreach (var group in result)
            {
                if (group.Items == null)
                    break;
                for (int i = 0; i < group.Items.Count; i++)
                {
                    if (i == 0)
                    {
                        group.Items[i].FirstInGroup = true;
                    }


                    if (i == (group.Items.Count - 1))
                    {
                        group.Items[i].LastInGroup = true;
                    }
                var margin = group.Items[i].WidthMargin;
                }
            }

            return result;
        }
    }
}
