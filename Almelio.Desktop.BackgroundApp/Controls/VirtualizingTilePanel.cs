/*
 * Each measure pass does four things. It derives the tiles per row and the row count from the item
 * count and updates the scroll extent. It then realizes containers only for the items in the rows
 * that the viewport touches, and gives back every other container. Arrange places each realized
 * child from its item index and the vertical offset. Scrolling is vertical only: a new offset is
 * clamped and invalidates measure, which realizes the newly exposed range.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// Lays tiles of one size (ItemWidth x ItemHeight, inherited from the list that sets them) in
    /// rows as wide as the viewport, and creates containers only for the rows in view. It scrolls
    /// itself (IScrollInfo), so the hosting ScrollViewer needs CanContentScroll.
    /// </summary>
    public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Default width 240. Inherits lets a value set on the ItemsControl reach the panel, and
        /// AffectsMeasure makes a change lay the tiles out again.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.RegisterAttached("ItemWidth", typeof(double), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(240.0, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.RegisterAttached("ItemHeight", typeof(double), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static double GetItemWidth(DependencyObject element) { return (double)element.GetValue(ItemWidthProperty); }
        public static void SetItemWidth(DependencyObject element, double value) { element.SetValue(ItemWidthProperty, value); }
        public static double GetItemHeight(DependencyObject element) { return (double)element.GetValue(ItemHeightProperty); }
        public static void SetItemHeight(DependencyObject element, double value) { element.SetValue(ItemHeightProperty, value); }

        /// <summary>
        /// Pixels scrolled per line step. Wheel steps multiply this by the system's wheel-lines
        /// setting.
        /// </summary>
        private const double LINE_SIZE = 40;
        private Size _extent;
        private Size _viewport;
        private Point _offset;
        /// <summary>
        /// Starts at 1 so Arrange never divides by zero before the first measure.
        /// </summary>
        private int _perRow = 1;

        private Size TileSize
        {
            get { return new Size(GetItemWidth(this), GetItemHeight(this)); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var owner = ItemsControl.GetItemsOwner(this);
            int count = owner == null ? 0 : owner.Items.Count;
            var tile = TileSize;

            // With unbounded width the panel is one tile wide and shows a single column.
            double width = double.IsInfinity(availableSize.Width) ? tile.Width : availableSize.Width;
            // A 1000-pixel width with 240-pixel tiles gives 4 per row; anything narrower than one
            // tile still gives 1.
            _perRow = Math.Max(1, (int)(width / tile.Width));
            // Ceiling division: 10 items at 4 per row give 3 rows, and 0 items give 0 rows.
            int rows = (count + _perRow - 1) / _perRow;
            // With unbounded height the panel asks for the full extent of all rows.
            double height = double.IsInfinity(availableSize.Height) ? rows * tile.Height : availableSize.Height;
            UpdateScrollInfo(new Size(width, height), new Size(width, rows * tile.Height));

            // First item of the topmost visible row. With offset 450, tiles 200 high and 4 per
            // row, that is row 2 and item 8.
            int first = Math.Min(count, (int)(_offset.Y / tile.Height) * _perRow);
            // Last item of the row that holds the bottom edge. Offset 450 and height 500 give
            // ceil(950/200) = 5 rows, so item 19, capped at count - 1. An empty list gives first 0
            // and last -1, so nothing is generated.
            int last = Math.Min(count, (int)Math.Ceiling((_offset.Y + height) / tile.Height) * _perRow) - 1;

            // InternalChildren must be read before the generator is used.
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;
            if (first <= last)
            {
                GeneratorPosition start = generator.GeneratorPositionFromIndex(first);
                // Offset 0 means a realized container already sits at child Index. Otherwise the
                // next new container belongs just after it, at Index + 1.
                int childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
                // allowStartAtRealizedItem is true, so containers already realized come back with
                // isNew false and are not added twice.
                using (generator.StartAt(start, GeneratorDirection.Forward, true))
                {
                    for (int i = first; i <= last; i++, childIndex++)
                    {
                        bool isNew;
                        var child = (UIElement)generator.GenerateNext(out isNew);
                        if (isNew)
                        {
                            // New containers are inserted at the position matching their item
                            // order. This keeps child i at generator position (i, 0), which
                            // Arrange and the cleanup loop rely on.
                            if (childIndex >= children.Count)
                                AddInternalChild(child);
                            else
                                InsertInternalChild(childIndex, child);
                            // Prepared after being added as a child, so the container has a parent
                            // when its item is applied.
                            generator.PrepareItemContainer(child);
                        }
                        // Every realized child is measured at exactly one tile's size.
                        child.Measure(tile);
                    }
                }
            }

            // Containers scrolled out of view are given back.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(position);
                if (index < first || index > last)
                {
                    // The generator entry and the visual child are removed together, keeping child
                    // positions aligned with generator positions.
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }

            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var tile = TileSize;
            IItemContainerGenerator generator = ItemContainerGenerator;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                // Item 9 at 4 per row and 240x200 tiles lands in column 1 and row 2, at x 240 and
                // y 400 minus the offset.
                InternalChildren[i].Arrange(new Rect(index % _perRow * tile.Width, index / _perRow * tile.Height - _offset.Y, tile.Width, tile.Height));
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // The children at the changed position are dropped. Other actions fall through
                    // and are left to the next measure.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        private void UpdateScrollInfo(Size viewport, Size extent)
        {
            if (viewport != _viewport || extent != _extent)
            {
                _viewport = viewport;
                _extent = extent;
                // When the extent shrinks, the offset is pulled back so the view stays filled. An
                // extent of 600 with a viewport of 500 caps the offset at 100.
                if (_offset.Y > Math.Max(0, _extent.Height - _viewport.Height))
                    _offset.Y = Math.Max(0, _extent.Height - _viewport.Height);
                // Tells the hosting ScrollViewer to refresh its scroll bars.
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }
        }

        #region IScrollInfo

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public ScrollViewer ScrollOwner { get; set; }
        public double ExtentWidth { get { return _extent.Width; } }
        public double ExtentHeight { get { return _extent.Height; } }
        public double ViewportWidth { get { return _viewport.Width; } }
        public double ViewportHeight { get { return _viewport.Height; } }
        /// <summary>
        /// Always 0, and the horizontal setters and steps below do nothing.
        /// </summary>
        public double HorizontalOffset { get { return 0; } }
        public double VerticalOffset { get { return _offset.Y; } }

        public void SetVerticalOffset(double offset)
        {
            // Clamped to the range from 0 to extent minus viewport. When everything fits, the
            // upper bound is negative and the offset becomes 0.
            offset = Math.Max(0, Math.Min(offset, _extent.Height - _viewport.Height));
            if (offset != _offset.Y)
            {
                _offset.Y = offset;
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
                // A new offset needs a new measure, which realizes the rows now in view and
                // releases the rest.
                InvalidateMeasure();
            }
        }

        public void SetHorizontalOffset(double offset) { }
        public void LineUp() { SetVerticalOffset(VerticalOffset - LINE_SIZE); }
        public void LineDown() { SetVerticalOffset(VerticalOffset + LINE_SIZE); }
        public void PageUp() { SetVerticalOffset(VerticalOffset - ViewportHeight); }
        public void PageDown() { SetVerticalOffset(VerticalOffset + ViewportHeight); }
        /// <summary>
        /// With a wheel setting of 3 lines, one notch scrolls 120 pixels.
        /// </summary>
        public void MouseWheelUp() { SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines * LINE_SIZE); }
        public void MouseWheelDown() { SetVerticalOffset(VerticalOffset + SystemParameters.WheelScrollLines * LINE_SIZE); }
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }

        /// <summary>
        /// Scrolls just enough to show the whole row of the given child and returns the rectangle
        /// unchanged. Visuals that are not realized children are ignored.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            var child = visual as UIElement;
            int i = child == null ? -1 : InternalChildren.IndexOf(child);
            if (i >= 0)
            {
                int index = ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                // Top of the child's row. Item 9 at 4 per row with 200-pixel tiles gives 400.
                double top = index / _perRow * TileSize.Height;
                if (top < _offset.Y)
                    SetVerticalOffset(top);
                else if (top + TileSize.Height > _offset.Y + _viewport.Height)
                    SetVerticalOffset(top + TileSize.Height - _viewport.Height);
            }
            return rectangle;
        }

        #endregion
    }
}
