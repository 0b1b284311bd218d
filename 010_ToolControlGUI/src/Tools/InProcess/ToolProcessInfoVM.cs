/*
 * Shows one tool process history entry in an overlay, with an ID card for the tool or personal
 * tool and a report grid limited to that process. LaunchInOverlay opens the overlay and then calls
 * Activate. Activate runs in the background: it first loads the item's info and checks the
 * ToolsView permission at the owning location. Only if that check passes does it request the
 * report. The selected tool display and condition view are set only for tool processes that are
 * not yet complete. DataGridData, created in the constructor, ends up showing report rows, a
 * cancellation row, or a permissions error row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolProcessInfoVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
    {
        #region Constructors

        public ToolProcessInfoVM(IDisplayManagerInfo info, WcfToolProcessHistory toolProcessHistory)
        {
            mInfo = info;
            ToolProcessHistory = toolProcessHistory;
            DataGridData = new ReportDataGridVM(info, null);
        }

        #endregion

        #region Tool Process History

        public WcfToolProcessHistory ToolProcessHistory { get; }

        public event Action UpdateInfoRequested;

        #endregion

        #region Overlay Creation

        public StandardOverlayVM LaunchInOverlay(Action overlayCallback = null)
        {
            // A history entry with a CompletionTime gets the title "Process: Complete"; one
            // without gets "Info: Tool In Process".
            var overlayTitle = ToolProcessHistory.CompletionTime.HasValue
                ? $"{GUIStrings.Process}: {GUIStrings.Complete}"
                : $"{GUIStrings.Info}: {GUIStrings.ToolInProcess}";

            // The overlay is launched before Activate, so data loading starts once the overlay
            // exists. The result passed to the close callback is ignored; only overlayCallback,
            // when given, is invoked.
            StandardOverlayVM StandardOverlayCreation()
            {
                var standardOverlayVm = new StandardOverlayVM(mInfo, overlayTitle, this, false, HelpMenuKey.Undefined, false, 0, true, r => overlayCallback?.Invoke());
                standardOverlayVm.Launch();

                Activate();

                return standardOverlayVm;
            }

            return StandardOverlayCreation();
        }

        #endregion

        #region Activation

        public void Activate()
        {
            // Tool info and the report are loaded off the UI thread with the display handler. A
            // failed permission check returns false, so the report request is skipped.
            ThreadHelper.BackgroundTaskWithDisplayHandler(
                ConditionLocations.ToolProcessLogFinishableOverlayVM_StreamData,
                mInfo,
                () =>
                {
                    if (RequestToolInfo())
                    {
                        RequestReportData();
                    }
                });
        }

        #endregion

        #region Tool Data

        private bool RequestToolInfo()
        {
            using (var conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                // This local helper shares conn with its caller. On denial it both fills the grid
                // with an error row and shows a message overlay, so callers only need to return
                // false.
                bool CheckPermissionAtLocation(int locationId)
                {
                    var hasPermission = new Database.Update.LocationTreeDb(conn).PermissionCheck(mInfo.CurrentEmployee.Id, locationId, Permissions.ToolsView);
                    if (!hasPermission)
                    {
                        DataGridData.CreateSingleElementDataGrid(GUIStrings.Error, GUIStrings.InsufficientPermissions);
                        new MessageOverlayVM(GUIStrings.InsufficientPermissions, mInfo).Launch();
                    }

                    return hasPermission;
                }

                // The connection must be open before the helper or any getter uses it.
                conn.Open();

                var dbSync = new GuiShared.ServiceInterface.DbSyncer(mInfo);

                // A history entry refers to either a tool through ToolID or a personal tool. The
                // else branch reads PersonalToolID.Value and relies on it being set whenever
                // ToolID is null.
                if (ToolProcessHistory.ToolID != null)
                {
                    var toolInfo = dbSync.StreamItem<WcfToolDisplay>(ToolProcessHistory.ToolID.Value);
                    // For a tool, permission is checked at the tool's home location, and the ID
                    // card is filled only after the check passes.
                    if (!CheckPermissionAtLocation(toolInfo.HomeLocation.Id))
                    {
                        return false;
                    }

                    var toolVM = new ToolIdCardVM(mInfo);
                    IdCard = toolVM;
                    toolVM.ChangeSelection(toolInfo.MasterTool, toolInfo.HomeLocationPath);

                    // The ToolDisplay and condition view are built only while the process is still
                    // open. issuedAtLocation is fixed to false and the trailing flags are all
                    // false.
                    if (!ToolProcessHistory.CompletionTime.HasValue)
                    {
                        SelectedToolDisplay = ToolDisplayFactory.CreateToolDisplay(toolInfo, new Database.DisplayClasses.ToolDisplayCache(conn, mInfo.UserDefinedFieldCache), null);

                        var issuedAtLocation = false;
                        var isIssuedReturnable = SelectedToolDisplay.IsIssuedReturnable;
                        var isIssuedNonReturnable = SelectedToolDisplay.IsIssuedNonReturnable;
                        ConditionViewCondition = ConditionViewHelper.UpdateConditionView(issuedAtLocation, SelectedToolDisplay.IsManagedOutOfBox, isIssuedReturnable, isIssuedNonReturnable, false, false, false, false, false);
                    }
                }
                else
                {
                    var personalToolInfo = dbSync.StreamItem<WcfPersonalTool>(ToolProcessHistory.PersonalToolID.Value);
                    // If the personal tool can no longer be found, a placeholder with the same Id
                    // and "Personal Tool"/"Deleted" labels keeps the card displayable.
                    if (personalToolInfo == null)
                    {
                        personalToolInfo = new WcfPersonalTool
                        {
                            Id = ToolProcessHistory.PersonalToolID.Value, PartNumber = GUIStrings.PersonalTool, Description = GUIStrings.Deleted
                        };
                    }

                    var userGetter = new Database.Getters.WcfEmployeeGetter(conn);
                    var pToolUser = userGetter.GetByPrimaryKey(ToolProcessHistory.OriginatorID);
                    // For a personal tool, permission is checked at the originator's home
                    // location. The card path is that location path with the originator's display
                    // name appended after a slash.
                    var homeLocPath = new Database.Update.LocationTreeDb(conn).GetLocationPath(pToolUser.HomeLocationId, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);

                    if (!CheckPermissionAtLocation(pToolUser.HomeLocationId))
                    {
                        return false;
                    }

                    var personalToolVM = new PersonalToolIdCardVM(mInfo);
                    IdCard = personalToolVM;
                    personalToolVM.ChangeSelection(personalToolInfo, $"{homeLocPath}/{pToolUser.DisplayName}");
                }
            }

            return true;
        }

        #endregion

        #region Overlay Properties

        private readonly IDisplayManagerInfo mInfo;

        private ToolDisplay mSelectedToolDisplay;
        /// <summary>
        /// This setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }

        private ConditionViewTypes mConditionViewCondition;
        public ConditionViewTypes ConditionViewCondition
        {
            get => mConditionViewCondition;
            private set
            {
                // Unlike the other setters, this one skips the notification when the condition
                // view is unchanged.
                if (value == mConditionViewCondition)
                {
                    return;
                }

                mConditionViewCondition = value;
                OnPropertyChanged(nameof(ConditionViewCondition));
            }
        }

        private AbstractIdCard mIdCard;
        public AbstractIdCard IdCard
        {
            get => mIdCard;
            private set
            {
                mIdCard = value;
                OnPropertyChanged(nameof(IdCard));
            }
        }

        #endregion

        #region UI Methods

        /// <summary>
        /// Builds a ToolsInProcess report limited to this process: leaf columns are selected only
        /// if they are listed below, and ProcessID is filtered to equal this history entry's Id.
        /// </summary>
        private void RequestReportData()
        {
            // The request is built with the invariant culture, the local time zone id and the root
            // location id.
            var reportRequestData = new WcfReportRequestData(ReportTypes.ToolsInProcess, mInfo.DbConnectionString, System.Globalization.CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, null, 0, true);
            var currentReport = ReportFactory.CreateReport(reportRequestData);
            var desiredColumns = new List<ReportHeadersEnum>
            {
                ReportHeadersEnum.ToolPartNumber,
                ReportHeadersEnum.ToolSerialNumber,
                ReportHeadersEnum.UDF_Date1,
                ReportHeadersEnum.UDF_Employee1,
                ReportHeadersEnum.UDF_Budget1,
                ReportHeadersEnum.Timestamp,
                ReportHeadersEnum.ToolProcessStatus,
                ReportHeadersEnum.ToolProcessWorkOrder
            };
            // Only leaf nodes change: group nodes are recursed into and skipped. Every leaf is set
            // to selected or deselected, so the report shows exactly the listed leaves that exist
            // in the tree.
            void SelectColumnsRecursive(ObservableCollectionRange<ToolControlReports.Nodes.ReportTreeNode> nodes)
            {
                foreach (var node in nodes)
                {
                    if (node.Children?.Count > 0)
                    {
                        SelectColumnsRecursive(node.Children);
                        continue;
                    }

                    node.ColumnSelected = desiredColumns.Contains(node.ColumnHeader);
                }
            }

            SelectColumnsRecursive(currentReport.RootNode.Children);
            // ProcessId is looked up among the top-level nodes only, and First throws if it is
            // missing. It is selected and filtered, and marked not usable in the report.
            var processIdRow = currentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.ProcessId);
            processIdRow.ColumnSelected = true;
            processIdRow.FilterSelected = true;
            processIdRow.UsableInReport = false;
            // The filter keeps rows whose process ID equals this history entry's Id. Any filter
            // type other than an int filter makes it impossible to narrow the report, so the
            // method throws.
            if (processIdRow.FilterInfo is ToolControlReports.Nodes.ReportIntFilter processFilter)
            {
                processFilter.FilterValue = ToolProcessHistory.Id;
                processFilter.ReportComparator = (int)ReportComparatorOptions.Equal;
            }
            else
            {
                throw new NotSupportedException("Expected ProcessID to have an int filter!");
            }

            // Any filter on the top-level part number node is cleared, so only the process ID
            // filter narrows the rows.
            var pnNode = currentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.ToolPartNumber);
            pnNode.ClearFilterCommand.Execute(null);

            void ReportReceived(List<string[]> data, bool serviceConnectionFailure)
            {
                ExceptionHelper.ExceptionDisplayHandler(
                    ConditionLocations.ToolProcessLogFinishableOverlayVM_GetReport,
                    mInfo,
                    () =>
                    {
                        // Null data is treated as a cancelled download and shown as a single
                        // "Report: Cancelled" row.
                        if (data == null)
                        {
                            DataGridData.CreateSingleElementDataGrid(GUIStrings.Report, GUIStrings.Cancelled);
                        }
                        else
                        {
                            // 1 in this case indicates the page number, as this is the first page.
                            DataGridData.HandleReportData(data, currentReport, 1, null);
                        }
                    });
            }

            // The download overlay calls ReportReceived when it finishes; the grid is filled only
            // inside that callback.
            new ReportDataDownloadVM(reportRequestData, mInfo, ReportReceived, currentReport).Launch();
        }

        #endregion

        #region IStandardOverlayContent

        public ReportDataGridVM DataGridData { get; }

        /// <summary>
        /// Finish and cancel are always allowed and do no work, so the overlay closes immediately
        /// either way.
        /// </summary>
        public bool CanFinish => true;
        public bool CanCancel => true;

        public bool CancelRequest()
        {
            return true;
        }

        public void Dispose()
        {
        }

        public bool FinishRequest()
        {
            return true;
        }

        #endregion
    }
}
