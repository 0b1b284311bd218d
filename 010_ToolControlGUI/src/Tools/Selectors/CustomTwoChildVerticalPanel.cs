/*
 * Stacks exactly two children vertically: the lower child is sized first, and the upper child gets
 * whatever height remains. With any other child count, nothing is measured or arranged and
 * measuring reports a zero size.
 */
using System.Windows;
using System.Windows.Controls;


namespace ToolControlGUI.Tools.Selectors
{
    public class CustomTwoChildVerticalPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            Size panelDesiredSize = availableSize;

            if (InternalChildren.Count != 2)
            {
                return new Size();
            }

            UIElement upperPanel = InternalChildren[0];
            UIElement lowerPanel = InternalChildren[1];
            
            // The lower child may use all the height except the upper child's MinHeight. With 600
            // available and MinHeight 200, it is measured against 400; if it wants 150, the upper
            // child is then measured against 450.
            Size lowerDesiredSize = new Size(availableSize.Width, 
                                                System.Math.Max(0, availableSize.Height - ((FrameworkElement)upperPanel).MinHeight));
            lowerPanel.Measure(lowerDesiredSize);
            panelDesiredSize.Height -= lowerPanel.DesiredSize.Height;
            upperPanel.Measure(panelDesiredSize);

            // The desired size is the wider child's width and the summed heights, each capped at
            // the available size.
            return new Size(
                System.Math.Min(
                    System.Math.Max(upperPanel.DesiredSize.Width, lowerPanel.DesiredSize.Width), 
                    availableSize.Width),
                System.Math.Min(
                    upperPanel.DesiredSize.Height + lowerPanel.DesiredSize.Height,
                    availableSize.Height)
            );            
        }

        /// <summary>
        /// The lower child gets its measured height at the bottom and the upper child gets the rest,
        /// whatever its own desired height.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (InternalChildren.Count != 2)
            {
                return finalSize;
            }

            FrameworkElement upperPanel = (FrameworkElement)InternalChildren[0];
            FrameworkElement lowerPanel = (FrameworkElement)InternalChildren[1];

            // Continuing the example with a final height of 600, the upper child is arranged over
            // 0 to 450 and the lower child over 450 to 600.
            double upperHeight = finalSize.Height - lowerPanel.DesiredSize.Height;

            upperPanel.Arrange(new Rect(0, 0, finalSize.Width, upperHeight));
            lowerPanel.Arrange(new Rect(0, upperHeight, finalSize.Width, finalSize.Height - upperHeight));
            return finalSize;
        }
    }
}
