using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    /// <summary>
    /// Editor part listing the scheduled reports of the selected employee, group or location, as
    /// chosen by the filter given at construction. Edits and deletes go to the service at once.
    /// </summary>
    public class ScheduledReportsVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        #region DataMembers
        private readonly IDisplayManagerInfo mInfo;
        private readonly Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> mFilter;
        private readonly ConditionLocations mEditLocation;
        private readonly ConditionLocations mDeleteLocation;
        private int mSelectedId = -1;
        private ScheduledReportDisplay mSelectedReport;
        #endregion

        public ScheduledReportsVM(IDisplayManagerInfo info, Func<WcfScheduledReportGetter, DbConnection, int, List<WcfScheduledReport>> filter,
            ConditionLocations editLocation, ConditionLocations deleteLocation)
        {
            mInfo = info;
            mFilter = filter;
            mEditLocation = editLocation;
            mDeleteLocation = deleteLocation;

            EditReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, editLocation)
            {
                ExecuteDelegate = x => new ScheduleReportVM(mInfo, SelectedReport, SendUpdate).Launch(),
                CanExecuteDelegate = x => SelectedReport != null
            };
            DeleteReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, deleteLocation)
            {
                ExecuteDelegate = x => DeleteReportCommandExecute(),
                CanExecuteDelegate = x => SelectedReport?.CanDelete == true
            };

            mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Subscribe(OnScheduledReportUpdate, ThreadOption.BackgroundThread, true);
        }

        #region Properties
        public ObservableCollection<ScheduledReportDisplay> ScheduledReports { get; } = new ObservableCollection<ScheduledReportDisplay>();

        public ScheduledReportDisplay SelectedReport
        {
            get { return mSelectedReport; }
            set
            {
                mSelectedReport = value;
                OnPropertyChanged(nameof(SelectedReport));
            }
        }

        public ICommand EditReportCommand { get; }
        public ICommand DeleteReportCommand { get; }
        #endregion

        #region Editing
        private void DeleteReportCommandExecute()
        {
            WcfScheduledReport report = SelectedReport.OriginalReport;
            report.Delete = true;
            SendUpdate(report);
        }

        private void SendUpdate(WcfScheduledReport report)
        {
            ExceptionHelper.ExceptionDisplayHandler(report.Delete == true ? mDeleteLocation : mEditLocation, mInfo, () =>
            {
                var updater = new ScheduledReportGuiUpdater(report);
                updater.ValidateUpdate(mInfo);
                updater.SendUpdateToService(mInfo);
                updater.ManageUpdate(new LogInfo(mInfo.DbConnectionString, mInfo.CurrentEmployee.Id, DateTime.UtcNow), mInfo.EventManager, false);
            });
        }

        private void OnScheduledReportUpdate(int reportId)
        {
            Refresh();
        }

        private void Refresh()
        {
            List<ScheduledReportDisplay> displays = new List<ScheduledReportDisplay>();
            if (mSelectedId >= 0)
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    displays = mFilter(new WcfScheduledReportGetter(connection), connection, mSelectedId)
                        .Select(report => new ScheduledReportDisplay(report, connection)).ToList();
                }
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ScheduledReports.Clear();
                displays.ForEach(ScheduledReports.Add);
            });
        }
        #endregion

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            Refresh();
        }

        /// <summary>
        /// A new object has no scheduled reports until it is saved.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            mSelectedId = -1;
            Refresh();
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ScheduledReportUpdateEvent>().Unsubscribe(OnScheduledReportUpdate);
        }
        #endregion
    }
}
