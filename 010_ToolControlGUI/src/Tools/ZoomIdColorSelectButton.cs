/*
 * Holds one color slot of a color tag entry: the tag color, its brush and its integer value.
 * Change replaces all three and raises a change notification with an empty property name, which
 * tells bindings that every property may have changed.
 */
using Common;
using System.Windows.Media;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
	// Used as an input for keypressed color codes button
	public class ZoomIdColorSelectButton : NotifyPropertyChangedBase
	{
		public Brush ColorBrush { get; private set; }
		public TagColors ZoomIdColor { get; private set; }
		public int ZoomIdNumber { get; private set; }

		public bool IsEdgeCode { get; }

		public ZoomIdColorSelectButton(TagColors zoomColor, bool isEdgeCode = false)
		{
			ZoomIdColor = zoomColor;
			ColorBrush = TagValueToColorConverter.GetColorBrush(zoomColor);
			ZoomIdNumber = (int)ZoomIdColor;
			IsEdgeCode = isEdgeCode;
		}

		public void Change(TagColors zoomColor)
		{
			ZoomIdColor = zoomColor;
			ColorBrush = TagValueToColorConverter.GetColorBrush(zoomColor);
			ZoomIdNumber = (int)ZoomIdColor;

			OnPropertyChanged(string.Empty);
		}
	}
}
