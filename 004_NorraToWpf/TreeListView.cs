/*
 * Extends TreeView with a list of GridView columns, a column-reorder flag and a bindable copy of
 * the selected item, all stored as dependency properties. The constructor gives each instance its
 * own column collection and listens for selection changes. Each change copies the new selection
 * into SelectedItemExt, so bindings can follow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorraTo.Wpf
{
    public class TreeListView : TreeView
    {
        /// <summary>
        /// Registered under the name "SelectedItemExt" to match the CLR wrapper below. It has no
        /// change callback, so setting SelectedItemExt from outside does not change the tree's
        /// selection.
        /// </summary>
        public static readonly DependencyProperty SelectedItem_Property =
            DependencyProperty.Register("SelectedItemExt",
                typeof(object),
                typeof(TreeListView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty AllowsColumnReorderProperty =
            DependencyProperty.Register("AllowsColumnReorder",
                typeof(bool),
                typeof(TreeListView),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns",
                typeof(GridViewColumnCollection),
                typeof(TreeListView),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Makes the control look up its default style by its own type instead of TreeView's.
        /// </summary>
        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public TreeListView() : base()
        {
            // Each instance gets its own collection here because the registered default is null.
            Columns = new GridViewColumnCollection();
            this.SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(OnSelectedItemChanged);
        }

        private void OnSelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // A cleared selection (null) is not copied, so SelectedItemExt keeps the last selected
            // item.
            if (SelectedItem != null)
            {
                base.SetValue(SelectedItem_Property, SelectedItem);
            }
        }

        public object SelectedItemExt
        {
            get { return GetValue(SelectedItem_Property); }
            set { SetValue(SelectedItem_Property, value); }
        }

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public bool AllowsColumnReorder
        {
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
            set { SetValue(AllowsColumnReorderProperty, value); }
        }
    }

    /// <summary>
    /// Adds nothing to ToggleButton, but as its own type a style can target it.
    /// </summary>
    public class TreeListViewExpander : System.Windows.Controls.Primitives.ToggleButton
    {
    }
}
