/*
 * A scrolling panel that virtualizes IVirtualChild items. It tracks an extent from the children's
 * bounds, a viewport from the size layout offers and a scroll offset. During measure it creates
 * visuals only for children whose Bounds meet the visible rectangle, and removes the rest. Arrange
 * places each realized visual at its bounds shifted by the offset, and every removal unhooks
 * MouseDown and calls DisposeVisual. All ScrollViewer scroll commands go through SetOffset, which
 * clamps the offset and triggers a new measure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Панель, которая располагает IVirtualChild по их Bounds и создаёт визуальные элементы
    /// только для видимых. Прокручивается ScrollViewer-ом через IScrollInfo (CanContentScroll="True").
    /// </summary>
    public class VirtualCanvas : Panel, IScrollInfo
    {
        public delegate void RebuildVisualsDelegate();

        /// <summary>
        /// Начало перестроения элементов (назначен новый список VirtualChildren).
        /// </summary>
        public event RebuildVisualsDelegate OnStartRebuildVisuals;

        /// <summary>
        /// Элементы перестроены и расположены.
        /// </summary>
        public event RebuildVisualsDelegate OnRebuiltVisuals;

        /// <summary>
        /// Replaced only through the VirtualChildren setter, which moves the CollectionChanged
        /// handler to the new collection.
        /// </summary>
        private ObservableCollection<IVirtualChild> _virtualChildren = new ObservableCollection<IVirtualChild>();
        /// <summary>
        /// Children whose visuals are currently in the panel's Children; every add and remove of a
        /// visual updates this list with it.
        /// </summary>
        private readonly List<IVirtualChild> _realized = new List<IVirtualChild>();
        /// <summary>
        /// Size from the origin to the furthest right and bottom edges of all children.
        /// </summary>
        private Size _extent;
        private Size _viewport;
        private Point _offset;

        public ObservableCollection<IVirtualChild> VirtualChildren
        {
            get => _virtualChildren;
            set
            {
                // Raised before anything is cleared, so handlers still see the old visuals.
                OnStartRebuildVisuals?.Invoke();

                // Detaching from the old collection first means later edits to it no longer reach
                // this panel.
                _virtualChildren.CollectionChanged -= VirtualChildren_CollectionChanged;
                ClearVisuals();
                // A null value becomes an empty collection, so the getter never returns null.
                _virtualChildren = value ?? new ObservableCollection<IVirtualChild>();
                _virtualChildren.CollectionChanged += VirtualChildren_CollectionChanged;
                UpdateExtent();

                InvalidateMeasure();
                // Queued at Loaded priority, below layout and render, so the finished event runs
                // after the pending layout pass has realized the new children.
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => OnRebuiltVisuals?.Invoke()));
            }
        }

        private void VirtualChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change rebuilds everything: all visuals are dropped and the next measure
            // realizes the visible ones again.
            ClearVisuals();
            UpdateExtent();
            InvalidateMeasure();
        }

        private void UpdateExtent()
        {
            // Starting from a zero rect at the origin, the union always includes (0,0): children
            // at (100,50,40,20) and (0,0,10,10) give an extent of 140x70, and no children give
            // 0x0.
            var extent = new Rect();
            foreach (var child in _virtualChildren)
            {
                extent.Union(child.Bounds);
            }

            _extent = extent.IsEmpty ? new Size() : new Size(extent.Right, extent.Bottom);
            InvalidateScrollInfo();
        }

        private void ClearVisuals()
        {
            // RemoveVisual does not touch _realized, so the list is cleared once after the loop.
            foreach (var child in _realized)
            {
                RemoveVisual(child);
            }

            _realized.Clear();
        }

        private void RemoveVisual(IVirtualChild child)
        {
            if (child.Visual != null)
            {
                if (child.Visual is Canvas canvas)
                {
                    // Mirrors the subscription made in RealizeVisibleChildren, which hooks only
                    // Canvas visuals.
                    canvas.MouseDown -= child.Canvas_MouseDown;
                }

                Children.Remove(child.Visual);
                // DisposeVisual comes after Children.Remove because it clears the Visual reference
                // that removal needs.
                child.DisposeVisual();
            }
        }

        /// <summary>
        /// Создаёт визуальные элементы видимых детей и удаляет невидимые.
        /// </summary>
        private void RealizeVisibleChildren()
        {
            // The visible area in content coordinates: offset (200,0) with viewport 300x400 covers
            // x 200..500.
            var visible = new Rect(_offset, _viewport);

            // Walking backwards keeps RemoveAt from shifting entries not yet visited.
            for (int i = _realized.Count - 1; i >= 0; i--)
            {
                var child = _realized[i];
                if (!child.Bounds.IntersectsWith(visible))
                {
                    RemoveVisual(child);
                    _realized.RemoveAt(i);
                }
            }

            foreach (var child in _virtualChildren)
            {
                // Children that already have a visual are skipped, so a child is never realized
                // twice.
                if (child.Visual == null && child.Bounds.IntersectsWith(visible))
                {
                    var visual = child.CreateVisual(this);
                    if (visual is Canvas canvas)
                    {
                        canvas.MouseDown += child.Canvas_MouseDown;
                    }

                    Children.Add(visual);
                    _realized.Add(child);
                }
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // When layout offers unlimited space, as without a scrolling owner, the viewport
            // becomes the full extent and everything is visible.
            var viewport = new Size(
                double.IsInfinity(availableSize.Width) ? _extent.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? _extent.Height : availableSize.Height);
            // The ScrollViewer is notified only when the viewport really changes.
            if (viewport != _viewport)
            {
                _viewport = viewport;
                InvalidateScrollInfo();
            }

            // Clamps the offset again after the viewport or extent changed, without invalidating
            // the layout again from inside measure: extent height 500, viewport 400 and offset 300
            // give offset 100.
            SetOffset(_offset.X, _offset.Y, false);
            RealizeVisibleChildren();

            foreach (var child in _realized)
            {
                child.Visual.Measure(child.Bounds.Size);
            }

            // The desired size equals the viewport, so the panel fills what it is offered.
            return viewport;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in _realized)
            {
                var bounds = child.Bounds;
                // A child with NotSetCanvasLocation is placed at the shifted origin and positions
                // its content itself; others go to their bounds minus the offset.
                var location = child.NotSetCanvasLocation
                    ? new Point(-_offset.X, -_offset.Y)
                    : new Point(bounds.X - _offset.X, bounds.Y - _offset.Y);
                child.Visual.Arrange(new Rect(location, bounds.Size));
            }

            return finalSize;
        }

        /// <summary>
        /// Прокручивает так, чтобы ребёнок был виден.
        /// </summary>
        public void ScrollToChild(IVirtualChild child)
        {
            // Per axis, a child not fully inside the viewport is aligned to its left or top edge:
            // viewport width 300 at offset 0 and a child spanning 350..400 give x 350, then
            // SetOffset clamps it.
            var bounds = child.Bounds;
            var x = _offset.X;
            var y = _offset.Y;
            if (bounds.Left < x || bounds.Right > x + _viewport.Width)
            {
                x = bounds.Left;
            }

            if (bounds.Top < y || bounds.Bottom > y + _viewport.Height)
            {
                y = bounds.Top;
            }

            SetOffset(x, y, true);
        }

        /// <summary>
        /// Public so owners can push a new extent to the ScrollViewer after replacing children.
        /// </summary>
        public void InvalidateScrollInfo()
        {
            ScrollOwner?.InvalidateScrollInfo();
        }

        private void SetOffset(double x, double y, bool invalidate)
        {
            // The largest offset is extent minus viewport, and Max(0, ...) covers an extent
            // smaller than the viewport: extent 1000 and viewport 400 turn 700 into 600 and -20
            // into 0.
            x = Math.Max(0, Math.Min(x, _extent.Width - _viewport.Width));
            y = Math.Max(0, Math.Min(y, _extent.Height - _viewport.Height));
            var offset = new Point(x, y);
            // An unchanged offset raises no notifications and no new layout pass.
            if (offset == _offset)
            {
                return;
            }

            _offset = offset;
            InvalidateScrollInfo();
            // MeasureOverride passes false because it is already inside a layout pass.
            if (invalidate)
            {
                InvalidateMeasure();
                InvalidateArrange();
            }
        }

        #region IScrollInfo

        /// <summary>
        /// A line step is 16 units and a wheel notch three lines, 48 units.
        /// </summary>
        private const double LineSize = 16;
        private const double WheelSize = 3 * LineSize;

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public double ExtentWidth => _extent.Width;

        public double ExtentHeight => _extent.Height;

        public double ViewportWidth => _viewport.Width;

        public double ViewportHeight => _viewport.Height;

        public double HorizontalOffset => _offset.X;

        public double VerticalOffset => _offset.Y;

        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp() => SetVerticalOffset(VerticalOffset - LineSize);

        public void LineDown() => SetVerticalOffset(VerticalOffset + LineSize);

        public void LineLeft() => SetHorizontalOffset(HorizontalOffset - LineSize);

        public void LineRight() => SetHorizontalOffset(HorizontalOffset + LineSize);

        public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);

        public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);

        public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);

        public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);

        public void MouseWheelUp() => SetVerticalOffset(VerticalOffset - WheelSize);

        public void MouseWheelDown() => SetVerticalOffset(VerticalOffset + WheelSize);

        public void MouseWheelLeft() => SetHorizontalOffset(HorizontalOffset - WheelSize);

        public void MouseWheelRight() => SetHorizontalOffset(HorizontalOffset + WheelSize);

        public void SetHorizontalOffset(double offset) => SetOffset(offset, _offset.Y, true);

        public void SetVerticalOffset(double offset) => SetOffset(_offset.X, offset, true);

        /// <summary>
        /// Returns the rectangle without changing the offset, so bring-into-view requests leave the
        /// scroll position unchanged; ScrollToChild is the way to scroll to a child.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        #endregion
    }
}
