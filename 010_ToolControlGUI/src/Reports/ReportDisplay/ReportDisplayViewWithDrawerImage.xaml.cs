/*
 * Collapses and restores the drawer image row of a two-row report grid when its expander toggles.
 * Collapsing saves both row heights and the grid height, sizes the image row to Auto and disables
 * the splitter; expanding re-enables the splitter and restores the saved heights only if the grid
 * height is unchanged, otherwise it splits the rows evenly at 1* each. Exceptions are logged, not
 * rethrown.
 */
using System;
using System.Windows.Controls;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public partial class ReportDisplayViewWithDrawerImage : UserControl
    {
        /// <summary>
        /// Starts at -1, which an ActualHeight never equals, so an expand before any collapse
        /// always takes the even split.
        /// </summary>
        private double mTotalHeight = -1;
        private System.Windows.GridLength mImageRowHeight;
        private System.Windows.GridLength mReportDataGridRowHeight;

        public ReportDisplayViewWithDrawerImage()
        {
            InitializeComponent();
            DrawerImageGridSplitter.IsEnabled = false;
        }

        private void Expander_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                mImageRowHeight = ImageRow.Height;
                mReportDataGridRowHeight = ReportDataGridRow.Height;

                mTotalHeight = FullReportGrid.ActualHeight;
                ImageRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                DrawerImageGridSplitter.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex.Message);
            }
        }

        private void Expander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DrawerImageGridSplitter.IsEnabled = true;
                // Example: the grid was 600 high at collapse and is 600 now, so the saved heights
                // return; after a window resize to 700 both rows become 1*.
                if (mTotalHeight == FullReportGrid.ActualHeight)
                {
                    ImageRow.Height = mImageRowHeight;
                    ReportDataGridRow.Height = mReportDataGridRowHeight;
                }
                else
                {
                    ImageRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                    ReportDataGridRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                }
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex.Message);
            }
        }
    }
}
