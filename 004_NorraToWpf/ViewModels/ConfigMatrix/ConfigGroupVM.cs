/*
 * View model for one group of matrix cells in configuration mode, built on the shared group base
 * with ConfigMatrixItemVM items. Its click and drop commands just raise events. UpdateData merges
 * a freshly built group into this instance in place: it copies layout fields, reconciles the item
 * list by position, renumbers the items and raises Changed when anything besides Index changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.DragDrop;
using NorraTo.Wpf.ViewModels.Operator.Base;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public class ConfigGroupVM : GroupBaseVM<ConfigMatrixItemVM>
    {
        protected int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        /// <summary>
        /// True when at least one item has CanBeAccept set. It is computed on every read, and this
        /// class never raises a change notification for it.
        /// </summary>
        public bool HasAccept => Items.Where(i => i.CanBeAccept).Any();

        public delegate void OnClickedDelegate(ConfigGroupVM sender);
        public event OnClickedDelegate OnClicked;
        public ICommand ClickCommand { get; set; }

        public delegate void OnDroppedDelegate();
        public event OnDroppedDelegate OnDropped;
        public ICommand DroppedCommand { get; set; }

        /// <summary>
        /// The setter replaces the whole collection and always raises Items, even for the same
        /// instance, because it bypasses SetProperty.
        /// </summary>
        public override ObservableCollection<ConfigMatrixItemVM> Items
        {
            get => _items;
            set
            {
                _items = value; 
                OnPropertyChanged(nameof(Items));
            }
        }

        public ConfigGroupVM()
        {
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
            DroppedCommand = new DelegateCommand(_ => OnDropped?.Invoke());
        }

        public ConfigGroupVM(SolidColorBrush color, string name, Group group, int index, ObservableCollection<ConfigMatrixItemVM> matrixItems) : base(color, name, group, matrixItems)
        {
            Index = index;
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
            DroppedCommand = new DelegateCommand(_ => OnDropped?.Invoke());
        }

        /// <summary>
        /// Creates a new preview control on every read.
        /// </summary>
        public DragDropPreviewBase PreviewControlList => new DragPreviewMatrixItemListControl();

        public delegate void ChangedDelegate(ConfigGroupVM sender);
        public event ChangedDelegate Changed;

        /// <summary>
        /// Returns true only if a group field other than Index changed or items were added or
        /// removed. Changes inside existing items, made by their own UpdateData, do not count
        /// toward the result.
        /// </summary>
        public bool UpdateData(ConfigGroupVM data)
        {
            var result = false;
            if (OffsetHorizontal != data.OffsetHorizontal)
            {
                OffsetHorizontal = data.OffsetHorizontal;
                result = true;
            }
            if (OffsetVertical != data.OffsetVertical)
            {
                OffsetVertical = data.OffsetVertical;
                result = true;
            }
            if (Name != data.Name)
            {
                Name = data.Name;
                result = true;
            }
            if (Color != data.Color)
            {
                Color = data.Color;
                result = true;
            }
            if (FontSize != data.FontSize)
            {
                FontSize = data.FontSize;
                result = true;
            }
            if (Height != data.Height)
            {
                Height = data.Height;
                result = true;
            }
            if (TitlePadding != data.TitlePadding)
            {
                TitlePadding = data.TitlePadding;
                result = true;
            }
            if (Width != data.Width)
            {
                Width = data.Width;
                result = true;
            }
            if (HeightGroupTitleText != data.HeightGroupTitleText)
            {
                HeightGroupTitleText = data.HeightGroupTitleText;
                result = true;
            }
            // Index is copied without marking a change, so a group whose only difference is its
            // Index does not raise Changed.
            if (Index != data.Index)
            {
                Index = data.Index;
            }
            // A null or empty incoming list clears all items; the result becomes true only if
            // there was something to clear.
            if (data.Items == null || data.Items.Count == 0)
            {
                if (Items.Count > 0)
                    result = true;
                Items.Clear();
                if (result)
                    Changed?.Invoke(this);
                return result;
            }

            var loopIndex = 0;
            var removed = new List<ConfigMatrixItemVM>();
            
            // Positional merge. Slots present in both lists are updated in place, and surplus
            // slots are collected and removed after the loop, so the collection is not changed
            // while indexed. loopIndex ends equal to the old item count, or 0 if there were no
            // items.
            for (var i = 0; i < Items.Count; i++)
            {
                loopIndex = i + 1;
                if (i >= data.Items.Count)
                    removed.Add(Items[i]);
                else
                    Items[i].UpdateData(data.Items[i]);
            }

            if (removed.Count > 0)
            {
                result = true;
                foreach (var item in removed)
                {
                    RemoveItem(item);
                }
            }
            
            // Example: 2 existing and 4 incoming items give loopIndex 2, so incoming items 2 and 3
            // are added. With 5 existing and 3 incoming, items 3 and 4 were removed and nothing is
            // added.
            if (loopIndex < data.Items.Count)
            {
                result = true;
                for (var i = loopIndex; i < data.Items.Count; i++)
                {
                    var newItem = data.Items[i];
                    AddItem(newItem);
                }
            }

            // Renumbers after removals and additions so each Index matches its position and each
            // IndexGroup matches this group's possibly updated Index.
            for (var i = 0; i < Items.Count; i++)
            {
                Items[i].Index = i;
                Items[i].IndexGroup = Index;
            }
            
            if (result)
                Changed?.Invoke(this);

            return result;
        }
    }
}
