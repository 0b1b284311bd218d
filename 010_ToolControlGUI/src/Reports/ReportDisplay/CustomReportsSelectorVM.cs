/*
 * Lists the saved custom reports of one report type that the current employee may see, and tracks
 * which one is selected. The constructor reads all reports, keeps the visible ones, wraps them as
 * ReportSelection items and builds the collection view on the UI thread. The starting selection is
 * matched by the id the caller passes. Setting SelectedCustom to a different object raises a
 * change notification and runs the callback on a background task. UpdateSelectedCustom only raises
 * the notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class CustomReportsSelectorVM : NotifyPropertyChangedBase, IDisposable
    {
        public CustomReportsSelectorVM(IDisplayManagerInfo info, ReportTypes reportType,
            Action selectionChangedCallback,
            int? initialCustomReportId)
        {
            mInfo = info;
            mReportType = reportType;
            mSelectionChangedCallback = selectionChangedCallback;

            // The clear command can always run; it sets the selection to null through the
            // property, so the callback fires.
            ClearCustomCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CustomReportsSelector,
                HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { ClearCustomExecute(); }
            };

            List<WcfReport> reports;
            using (DbConnection db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                db.Open();

                reports = new WcfReportGetter(db).GetAll().Where(cr => IsCustomReportVisible(cr)).ToList();
            }

            List<ReportSelection> reportSelections =
                reports.Select(x => new ReportSelection(x.Id, x.ReportType, x.Name, x.Description, x.Owner, x.Data))
                    .ToList();
            // The collection view is created on the UI thread, where WPF expects these objects to
            // be made.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mCustomReportsViewSource = new CollectionViewSource
                {
                    Source = reportSelections.Count == 0 ? null : reportSelections
                };
                CustomReports = mCustomReportsViewSource.View;
            });

            // Set on the field directly, so construction raises no notification and no callback;
            // if no item has that id, nothing is selected.
            mSelectedCustom = reportSelections.FirstOrDefault(rs => rs.Id == initialCustomReportId);
        }

        public void Dispose()
        {
            mSelectionChangedCallback = null;
        }

        public ICollectionView CustomReports { get; private set; }

        public bool IsCustomReportVisible(WcfReport report)
        {
            if (report != null)
            {
                if (report.ReportType == mReportType)
                {
                    // A report is visible when it has no owner or is owned by the current
                    // employee; an owner of 5 is shown to employee 5 and hidden from employee 3.
                    return !report.Owner.HasValue || report.Owner == mInfo.CurrentEmployee.Id;
                }

                return false;
            }

            return false;
        }

        public ReportSelection SelectedCustom
        {
            get => mSelectedCustom;
            set
            {
                // Reference comparison, so assigning the same object again does nothing and does
                // not run the callback.
                if (!ReferenceEquals(mSelectedCustom, value))
                {
                    UpdateSelectedCustom(value);
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(mSelectionChangedCallback);
                }
            }
        }

        /// <summary>
        /// Lets callers change the selection and notify bindings without running the selection
        /// callback.
        /// </summary>
        public void UpdateSelectedCustom(ReportSelection update)
        {
            mSelectedCustom = update;
            OnPropertyChanged(nameof(SelectedCustom));
        }

        public ICommand ClearCustomCommand { get; }

        private void ClearCustomExecute()
        {
            SelectedCustom = null;
        }

        private readonly IDisplayManagerInfo mInfo;
        private readonly ReportTypes mReportType;
        private Action mSelectionChangedCallback;
        protected CollectionViewSource mCustomReportsViewSource;
        private ReportSelection mSelectedCustom;
    }
}
