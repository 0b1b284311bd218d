/*
 * Adds a drawer image view model to the report display and keeps it in step with the data grid's
 * current row. Both constructors create the image model and subscribe to the grid's selection
 * event, and Dispose removes that subscription before the base class disposes. On each selection
 * change, the row's event id is read and passed to the image model, or null when the row has no
 * value.
 */
using System.Data;
using ToolControlReports;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public abstract class AbstractReportDisplayWithDrawerImageVM : AbstractReportDisplayVM
    {
        protected AbstractReportDisplayWithDrawerImageVM(IDisplayManagerInfo info, AbstractReport singleReport,
            bool initialIsSelected = true)
            : base(info, singleReport, initialIsSelected)
        {
            ToolDrawerImage = new ToolDrawerImageVM(mInfo);
            DataGridData.CurrentSelectionChanged += OnDataGridDataSelectionChanged;
        }

        protected AbstractReportDisplayWithDrawerImageVM(IDisplayManagerInfo info, ReportTypes reportType,
            bool listenForReportUpdates = false)
            : base(info, reportType, listenForReportUpdates)
        {
            ToolDrawerImage = new ToolDrawerImageVM(mInfo);
            DataGridData.CurrentSelectionChanged += OnDataGridDataSelectionChanged;
        }

        public override void Dispose()
        {
            // Unsubscribing first stops the grid from calling back into this object while the base
            // class tears down.
            DataGridData.CurrentSelectionChanged -= OnDataGridDataSelectionChanged;
            base.Dispose();
        }

        public override object CreateView()
        {
            return new ReportDisplayViewWithDrawerImage {DataContext = this};
        }

        public ToolDrawerImageVM ToolDrawerImage { get; }

        private void OnDataGridDataSelectionChanged(DataRowView view)
        {
            if (ToolDrawerImage == null) return;
            // The out value decides which branch runs: a row with an event id sends that id to the
            // image, and a row without one clears the image by sending null.
            int? eventId = DataGridData.GetRowValue<int?>(view, ReportHeadersEnum.EventId, out int? rowValue);

            if (rowValue.HasValue)
            {
                ToolDrawerImage.OnSelectedEventDisplayChanged(eventId);
            }
            else
            {
                ToolDrawerImage.OnSelectedEventDisplayChanged(null);
            }
        }
    }
}
