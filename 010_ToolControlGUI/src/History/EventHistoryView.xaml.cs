/*
 * Collapsing the expander saves both row heights and the grid's total height, sizes the image row
 * to its content and disables the splitter. Expanding restores the saved heights only if the
 * grid's height has not changed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.History
{
	/// <summary>
	/// Interaction logic for EventHistoryView.xaml
	/// </summary>
	public partial class EventHistoryView : UserControl
	{
		private GridLength mImageRowHeight;
		private GridLength mEventGridRowHeight;
		/// <summary>
		/// -1 never equals an ActualHeight, so an expand before any collapse takes the equal-split
		/// path.
		/// </summary>
		private double mTotalHeight = -1;

		public EventHistoryView()
		{
			InitializeComponent();
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			mImageRowHeight = ImageRow.Height;
			mEventGridRowHeight = EventDataGridRow.Height;
			mTotalHeight = EventHistoryViewGrid.ActualHeight;

			ImageRow.Height = new GridLength(1, GridUnitType.Auto);
			ArchiveImageGridsplitter.IsEnabled = false;
		}

		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			ArchiveImageGridsplitter.IsEnabled = true;

			// A different height means the saved sizes may no longer fit, so both rows fall back
			// to equal star shares.
			if (mTotalHeight == EventHistoryViewGrid.ActualHeight)
			{
				ImageRow.Height = mImageRowHeight;
				EventDataGridRow.Height = mEventGridRowHeight;
			}
			else
			{
				ImageRow.Height = new GridLength(1, GridUnitType.Star);
				EventDataGridRow.Height = new GridLength(1, GridUnitType.Star);
			}
		}
	}
}
