/*
 * Lays out list box items in a single row. Items before the selected one stack from the left edge,
 * items after it stack from the right edge, and the selected item stretches across the gap between
 * them. Measuring reports the summed child widths and the tallest child height. Arranging places
 * children by those desired sizes, so it depends on a prior measure pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    public class CustomListBoxPanel : StackPanel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            double width = 0;
            foreach (UIElement childElement in InternalChildren)
            {
                if (childElement != null)
                {
                    // Each child is offered the whole available size rather than what is left, so
                    // the summed desired width can exceed the space given.
                    childElement.Measure(availableSize);
                    height = Math.Max(height, childElement.DesiredSize.Height);
                    width = width + childElement.DesiredSize.Width;
                }
            }
            return new Size(width, height);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            double startLeftingAt = 0;
            var leftRect = new Rect(finalSize);
            var selectedRect = new Rect(finalSize);
            foreach (ListBoxItem lbi in InternalChildren)
            {
                if (lbi != null)
                {
                    if (lbi.IsSelected)
                        break;
                    leftRect.X = startLeftingAt;
                    selectedRect.X = leftRect.X;
                    selectedRect.Width = lbi.DesiredSize.Width;
                    startLeftingAt = startLeftingAt + lbi.DesiredSize.Width;
                    leftRect.Height = Math.Max(finalSize.Height, lbi.DesiredSize.Height);
                    lbi.Arrange(selectedRect);
                }
            }
            // leftRect.Width is still the full panel width here, because the first pass only moves
            // its X.
            double startRightingFrom = leftRect.Width;
            // Walks children backwards from the right edge, e.g. a panel of 500 with trailing
            // widths 100 and 80 places the last item at X 420 and the one before it at 320.
            for (int i = InternalChildren.Count; i > 0; i--)
            {
                if (InternalChildren[i - 1] is ListBoxItem)
                {
                    var lbi = (ListBoxItem)InternalChildren[i - 1];
                    if (lbi.IsSelected)
                    {
                        leftRect.X = startLeftingAt;
                        // The selected item takes the gap left between both sides, e.g. panel 500,
                        // left items 120, right items 180 gives width 200; this is clamped at zero if
                        // the items overflow.
                        leftRect.Width = Math.Max(0, startRightingFrom - startLeftingAt);
                        lbi.Arrange(leftRect);
                        break;
                    }
                    startRightingFrom = startRightingFrom - lbi.DesiredSize.Width;
                    leftRect.X = startRightingFrom;
                    leftRect.Width = lbi.DesiredSize.Width;
                    leftRect.Height = Math.Max(finalSize.Height, lbi.DesiredSize.Height);
                    lbi.Arrange(leftRect);
                    leftRect.X = startRightingFrom;
                }
            }
            // The panel claims all the space offered, whatever its children asked for.
            return finalSize;
        }
    }
}
