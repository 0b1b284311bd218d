/*
 * Owns the custom report selector for one report type and rebuilds it when a relevant report
 * changes. The constructor builds the first selector and, if asked, subscribes to report update
 * events on a background thread. Each update loads the report by id from the database and passes
 * it to the public OnReportUpdated. That method rebuilds the selector for visible reports and runs
 * the selection callback when the selected report was the one changed.
 */
using System;
using System.Data.Common;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class CustomReportsSelectorManager : NotifyPropertyChangedBase, IDisposable
    {
        public CustomReportsSelectorManager(IDisplayManagerInfo info, ReportTypes reportType,
            Action selectionChangedCallback, bool listenForReportUpdates)
        {
            mInfo = info;
            mReportType = reportType;
            mSelectionChangedCallback = selectionChangedCallback;

            CreateCustomReportsSelector();

            if (listenForReportUpdates)
            {
                // The handler runs on a background thread, so the database lookup in
                // OnReportUpdated does not block the UI.
                mInfo.EventManager.GetEvent<ReportUpdateEvent>()
                    .Subscribe(OnReportUpdated, ThreadOption.BackgroundThread, true);
            }
        }

        public void Dispose()
        {
            // This unsubscribe runs whether or not listenForReportUpdates was set.
            mInfo.EventManager.GetEvent<ReportUpdateEvent>().Unsubscribe(OnReportUpdated);

            mSelectionChangedCallback = null;
            mSelector?.Dispose();
            mSelector = null;
        }

        public CustomReportsSelectorVM Selector
        {
            get => mSelector;
            set
            {
                if (!ReferenceEquals(mSelector, value))
                {
                    mSelector = value;
                    OnPropertyChanged(nameof(Selector));
                }
            }
        }

        private void CreateCustomReportsSelector()
        {
            // The selected id is read before the old selector is disposed, so the new one starts
            // on the same report; with report 7 selected, the rebuilt selector preselects 7 if it
            // is still listed.
            int? selectedReportId = Selector?.SelectedCustom?.Id;
            Selector?.Dispose();
            Selector = new CustomReportsSelectorVM(mInfo, mReportType, mSelectionChangedCallback, selectedReportId);
        }

        private void OnReportUpdated(int id)
        {
            // Serializes overlapping update events, so lookups and selector rebuilds happen one at
            // a time.
            lock (mCustomerReportUpdatedLock)
            {
                WcfReport wcfReport;
                using (DbConnection db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    db.Open();
                    wcfReport = new WcfReportGetter(db).GetByPrimaryKey(id);
                }

                OnReportUpdated(wcfReport);
            }
        }

        public void OnReportUpdated(WcfReport report)
        {
            // Computed before the rebuild, because CreateCustomReportsSelector replaces Selector
            // and its selection.
            bool isSelectedReportUpdated = report != null && report.Id == Selector?.SelectedCustom?.Id;
            // Only reports that pass the type and owner filter cause a rebuild; others are
            // ignored.
            if (Selector.IsCustomReportVisible(report))
            {
                CreateCustomReportsSelector();
            }

            if (isSelectedReportUpdated)
            {
                // The callback runs on a background task after any rebuild, so it sees the new
                // selector.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(mSelectionChangedCallback);
            }
        }

        private readonly IDisplayManagerInfo mInfo;
        private readonly ReportTypes mReportType;
        private readonly object mCustomerReportUpdatedLock = new object();
        private Action mSelectionChangedCallback;
        private CustomReportsSelectorVM mSelector;
    }
}
