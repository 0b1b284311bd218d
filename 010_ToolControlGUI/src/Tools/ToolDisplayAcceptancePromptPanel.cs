/*
 * Lays out a main item and a device preview item, side by side or stacked according to
 * Orientation. Horizontally the main item keeps at least its MinWidth and the preview gets the
 * rest; vertically the main item takes its desired height at the top and the preview fills the
 * space below. A hidden preview gives the whole area to the main item, and any child count other
 * than two measures as empty and arranges nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
	public class ToolDisplayAcceptancePromptPanel : Panel
	{
		public static readonly DependencyProperty OrientationProperty;

		static ToolDisplayAcceptancePromptPanel()
		{
			// Defaults to vertical; a change remeasures because the split between the children
			// changes.
			OrientationProperty = DependencyProperty.Register("Orientation",
					typeof(Orientation),
					typeof(ToolDisplayAcceptancePromptPanel),
					new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));
		}

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		protected override bool HasLogicalOrientation => true;
		protected override Orientation LogicalOrientation => this.Orientation;

		protected override Size MeasureOverride(Size availableSize)
		{
			bool isHorizontal = this.Orientation == Orientation.Horizontal;
			Size previewSize = availableSize;
			// Child 0 is the main item and child 1 the preview; both are cast to FrameworkElement.
			if (InternalChildren.Count == 2)
			{
				var mainItem = (FrameworkElement)InternalChildren[0];
				var devicePreviewItem = (FrameworkElement)InternalChildren[1];
				if (devicePreviewItem.IsVisible)
				{
					if (isHorizontal)
					{
						// The preview is measured first against the width left after the main
						// item's MinWidth. E.g. width 1000 and MinWidth 600 give the preview up to
						// 400; if it wants 300, the main item is measured with 700.
						var minSizeforMain = new Size(Math.Max(0.0, availableSize.Width - mainItem.MinWidth), availableSize.Height);
						devicePreviewItem.Measure(minSizeforMain);
						previewSize.Width -= devicePreviewItem.DesiredSize.Width;
						mainItem.Measure(previewSize);
						return new Size(Math.Min(availableSize.Width, devicePreviewItem.DesiredSize.Width + mainItem.DesiredSize.Width),
										Math.Min(Math.Max(devicePreviewItem.DesiredSize.Height, mainItem.DesiredSize.Height), availableSize.Height));
					}
					else
					{
						// Stacked: the main item is measured first and the preview gets only the
						// leftover height.
						mainItem.Measure(availableSize);
						previewSize.Height -= mainItem.DesiredSize.Height;
						devicePreviewItem.Measure(previewSize);
						return new Size(availableSize.Width,
										Math.Min(devicePreviewItem.DesiredSize.Height + mainItem.DesiredSize.Height, availableSize.Height));
					}
				}
				mainItem.Measure(availableSize);
				// Measuring the hidden preview at zero size keeps it from reserving space.
				devicePreviewItem.Measure(new Size());
				return new Size(mainItem.DesiredSize.Width, mainItem.DesiredSize.Height);
			}
			return new Size();
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (InternalChildren.Count == 2)
			{
				var mainItem = (FrameworkElement)InternalChildren[0];
				var devicePreviewItem = (FrameworkElement)InternalChildren[1];
				if (devicePreviewItem.Visibility == Visibility.Visible)
				{
					if (this.Orientation == Orientation.Horizontal)
					{
						// If the preview plus the main MinWidth exceed the width, the main item
						// keeps its MinWidth and the preview gets the rest, floored at zero. E.g.
						// width 900, preview 400 and MinWidth 600 give main 600 and preview 300.
						double arrangeWidth = ((devicePreviewItem.DesiredSize.Width + mainItem.MinWidth > finalSize.Width) ?
												mainItem.MinWidth : (finalSize.Width - devicePreviewItem.DesiredSize.Width));
						Rect mainItemRect = new Rect(0.0, 0.0, arrangeWidth, finalSize.Height);
						Rect devicePreviewItemRect = new Rect(arrangeWidth, 0.0, Math.Max(0.0, finalSize.Width - arrangeWidth), finalSize.Height);
						mainItem.Arrange(mainItemRect);
						devicePreviewItem.Arrange(devicePreviewItemRect);
					}
					else
					{
						double requestedHeight = mainItem.DesiredSize.Height;
						mainItem.Arrange(new Rect(0.0, 0.0, finalSize.Width, requestedHeight));
						devicePreviewItem.Arrange(new Rect(0.0, requestedHeight, finalSize.Width, finalSize.Height - requestedHeight));
					}
				}
				else
				{
					mainItem.Arrange(new Rect(0.0, 0.0, finalSize.Width, finalSize.Height));
					devicePreviewItem.Arrange(new Rect(0.0, 0.0, 0.0, 0.0));
				}
			}
			return finalSize;
		}
	}
}
