/*
 * Drives one report tab: it builds a report, downloads its rows through a throttled background
 * refresh, and hands them to the data grid view model, along with sticky filter nodes, hot-link
 * state, permission checks and export. Callers such as the constructors, filter changes, the
 * refresh button or a custom report selection either request a rebuild, which sets a flag and
 * forces an immediate refresh, or just a refresh. One lazily created Throttler runs the refresh
 * action. That action rebuilds the report if flagged, checks permission, serializes the request
 * and blocks until the downloader calls back. Flags shared between callers and the throttler are
 * guarded by mRequestRefreshLock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;
using Database;
using Database.Update;
using GuiShared;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// Base view model for report tabs. Subclasses supply GetFilterNodes and may override the
    /// hot-link, pre-refresh, sorting and permission hooks.
    /// </summary>
    public abstract class AbstractReportDisplayVM : NotifyPropertyChangedBase, IAdminTabItem, IStandardOverlayContent, IDisposable
    {
        /// <summary>
        /// Set true when a download returns no data. While it is true, refresh requests that do not
        /// clear it are dropped unless the service connection has failed.
        /// </summary>
        private bool mCanceled;

        public event Action UpdateInfoRequested;

        public bool Canceled
        {
            get { return mCanceled; }
            set
            {
                mCanceled = value;
                OnPropertyChanged("Canceled");
            }
        }
        #region Data Context Properties

        /// <summary>
        /// Picks the mode: a fixed single report, or a report type with a custom report selector.
        /// The mode decides the request XML, the root node, the title and whether filter nodes are
        /// allowed.
        /// </summary>
        public AbstractReportDisplayInfo ReportInfo { get; private set; }

        protected readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Single-report mode. mIsSelected and mAutoRefreshDefault are set before the background
        /// rebuild starts, because the throttler created by that first refresh copies both values
        /// into its suspend flags. With mAutoRefreshDefault false, only immediate refreshes run.
        /// </summary>
        protected AbstractReportDisplayVM(IDisplayManagerInfo info, AbstractReport singleReport, bool initialIsSelected = true) : this(info)
        {
            ReportInfo = new SingleReportMode(info, singleReport);
            mIsSelected = initialIsSelected;
            mAutoRefreshDefault = false;
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(RequestReportRebuild);
        }
        /// <summary>
        /// Multi-report mode. The selector manager receives RequestReportRebuild as its callback,
        /// so a change it reports rebuilds the report rather than only refetching data.
        /// </summary>
        protected AbstractReportDisplayVM(IDisplayManagerInfo info, ReportTypes reportType, bool listenForReportUpdates = false) : this(info)
        {
            ReportInfo = new MultiReportSelectMode(info, reportType, new CustomReportsSelectorManager(mInfo, reportType, RequestReportRebuild, listenForReportUpdates));
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(RequestReportRebuild);
        }

        private bool mAutoRefreshDefault = true;

        private string mFilteredBy;

        /// <summary>
        /// Format passed to the grid when the export command runs.
        /// </summary>
        public ReportAttachmentTypes ExportType { get; set; } = ReportAttachmentTypes.Pdf;

        /// <summary>
        /// Shared setup for both modes. The grid receives the two virtual hooks as delegates, so
        /// subclass overrides take effect even though they are bound here.
        /// </summary>
        private AbstractReportDisplayVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            DataGridData = new ReportDataGridVM(info, AdditionalHotLinkCallback, PreRefreshInfoCallback);

            ClearAllFiltersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportDisplayClearAllFilters)
                                         {
                                             CanExecuteDelegate = x => ClearAllFiltersCommandCanExecute,
                                             ExecuteDelegate = x => ClearFilters()
                                         };

            RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportDisplayRefresh)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => UserRequestedRefresh()
            };
            ExportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportDisplayExport)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ExportCommandExecute()
            };
        }

        public virtual object CreateView()
        {
            return new AbstractReportDisplayView() {DataContext = this};
        }

        public string FilteredBy
        {
            get { return mFilteredBy; }
            private set
            {
                mFilteredBy = value;
                OnPropertyChanged("FilteredBy");
            }
        }

        private string mRunTime;
        public string RunTime
        {
            get { return mRunTime; }
            private set
            {
                mRunTime = value;
                OnPropertyChanged("RunTime");
            }
        }

        public ReportDataGridVM DataGridData { get; }

        /// <summary>
        /// Default adds no extra hot-link options for the selected rows.
        /// </summary>
        protected virtual IEnumerable<HotLinkOption> AdditionalHotLinkCallback(List<DataRowView> dataRows, bool isSingleSelection)
        {
            return new List<HotLinkOption>(0);
        }

        /// <summary>
        /// Default gives no primary or secondary rows and still lets the pre-refresh event fire.
        /// </summary>
        protected virtual (DataRowView primaryDataRow, IEnumerable<DataRowView> secondaryDataRows, bool firePreRefreshEvent) PreRefreshInfoCallback(IEnumerable<DataRowView> dataRows)
        {
            return (null, null, true);
        }

        private object mCustomControl;
        public object CustomControl
        {
            get { return mCustomControl; }
            protected set
            {
                mCustomControl = value;
                OnPropertyChanged("CustomControl");
            }
        }

        /// <summary>
        /// Disposes the mode, which disposes its selector manager, then the throttler, which is
        /// nulled so no later refresh request reuses it, then the grid.
        /// </summary>
        public virtual void Dispose()
        {
            ReportInfo?.Dispose();
            RefreshThrottler?.Dispose();
            RefreshThrottler = null;
            DataGridData?.Dispose();
        }

        /// <summary>
        /// Forwards a pushed report update to the selector. In single-report mode the manager is
        /// null, so this does nothing.
        /// </summary>
        public void OnReportUpdated(WcfReport report)
        {
            ReportInfo.CustomReportsSelectorManager?.OnReportUpdated(report);
        }

        #endregion

        #region Refresh CommandData

        public ICommand RefreshCommand
        {
            get;
        }

        /// <summary>
        /// Replaced only by RemakeReport. Subclasses read its node tree in GetFilterNodes.
        /// </summary>
        protected AbstractReport mCurrentReport;

        /// <summary>
        /// Set by RequestReportRebuild and consumed (read and cleared) inside the throttled action,
        /// so several rebuild requests before one run collapse into a single rebuild.
        /// </summary>
        private bool mRemakeRequested;

        private readonly object mRequestRefreshLock = new object();

        /// <summary>
        /// The flag is set before the refresh is requested, so the throttled run that follows sees
        /// it and calls RemakeReport.
        /// </summary>
        public void RequestReportRebuild()
        {
            lock (mRequestRefreshLock)
            {
                mRemakeRequested = true;
            }
            RequestImmediateRefresh(true);
        }

        /// <summary>
        /// Runs the work on a background task so the UI thread that executes the command is not
        /// blocked on the lock or on the downloader.
        /// </summary>
        private void UserRequestedRefresh()
        {
            lock (mRequestRefreshLock)
            {
                if (mRefreshThrottler?.ActionActive == true)
                {
                    // kind of a hack, but we are going to convert this into a retry refetch over comm fail if a real user clicks the refresh button in that state.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mReportDataDownloader?.LaunchIfNotAlready());
                }
                else
                {
                    // No refresh is running, so this requests one and clears any earlier cancel,
                    // letting a user restart a cancelled report.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => RequestImmediateRefresh(true));
                }
            }
        }

        /// <summary>
        /// Immediate refresh that skips the throttler's wait. With clearUserCancel true, it runs
        /// even after a cancel.
        /// </summary>
        public void RequestImmediateRefresh(bool clearUserCancel = false)
        {
            RequestRefresh(true, clearUserCancel);
        }

        /// <summary>
        /// Non-immediate refresh. It is ignored after a user cancel, and it is held back while the
        /// throttler suspends non-immediate actions (single-report mode).
        /// </summary>
        public void RequestRefresh()
        {
            RequestRefresh(false, false);
        }

        /// <summary>
        /// Non-null only while DownloadReportData is waiting on a download, so calls that launch
        /// through it do nothing at other times.
        /// </summary>
        private ReportDataDownloadVM mReportDataDownloader;

        /// <summary>
        /// Carries an immediate request made while no downloader existed over to the next
        /// downloader DownloadReportData creates, which then gets launched.
        /// </summary>
        private bool mImmediateRefreshPending;

        private Throttler mRefreshThrottler;

        /// <summary>
        /// Example: Canceled true, ServiceConnectionFailure false, clearUserCancel false returns at
        /// once. If the connection had failed, the same call proceeds so the fetch can be retried.
        /// </summary>
        private void RequestRefresh(bool immediate, bool clearUserCancel)
        {
            lock (mRequestRefreshLock)
            {
                if (Canceled && !ServiceConnectionFailure && !clearUserCancel)
                {
                    return;
                }
                if (immediate)
                {
                    // Pushes a download already in progress to launch now instead of waiting for
                    // it.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mReportDataDownloader?.LaunchIfNotAlready());
                    mImmediateRefreshPending = true;
                }
                // The throttler is created on the first request and then reused. The 15000
                // argument and the action below are fixed at that moment.
                if (RefreshThrottler == null)
                {
                    RefreshThrottler = new Throttler(() =>
                                                         {

                                                             bool rebuildReport = false;
                                                             lock (mRequestRefreshLock)
                                                             {
                                                                 // Read and cleared in one step under the lock, so a
                                                                 // rebuild requested during this run is kept for the
                                                                 // next run rather than lost.
                                                                 rebuildReport = mRemakeRequested;
                                                                 mRemakeRequested = false;
                                                             }
                                                             if (rebuildReport)
                                                             {
                                                                 RemakeReport();
                                                             }

                                                             var systemTimeZone = TimeZoneInfo.Local;
                                                             var currentDateTimeString = FormatHelper.RunTimeGetter(systemTimeZone);
                                                             RunTime = FormatHelper.RunTimeFormattedGetter(currentDateTimeString);

                                                             // Checked on every run, not just once, so a
                                                             // permission change shows as an error grid in place
                                                             // of the data.
                                                             if (!VerifyPermission())
                                                             {
                                                                 DataGridData.CreateSingleElementDataGrid(GUIStrings.PermissionError, GUIStrings.NoToolViewPermissions, mCurrentReport);
                                                                 return;
                                                             }

                                                             // The request XML is refreshed just before the
                                                             // download, so it reflects the current single report
                                                             // or selected custom report.
                                                             ReportInfo.UpdateRequestSerialization();

                                                             // Get the report data
                                                             List<string[]> reportData = DownloadReportData(rebuildReport);

                                                             // Null means the download ended without data, either
                                                             // from a service failure or from a cancel. The grid
                                                             // is emptied and Canceled set, which stops plain
                                                             // refreshes until one clears it.
                                                             if (reportData == null)
                                                             {
                                                                 Log.Write("Got null reportData.  " + (mServiceConnectionFailure ? "No service connection available" : "They must have canceled") + ".");
                                                                 DataGridData.ClearData();
                                                                 Canceled = true;
                                                                 return;
                                                             }

                                                             // A successful download resets Canceled so later
                                                             // timed refreshes resume.
                                                             Canceled = false;
                                                             DataGridData.HandleReportData(reportData, mCurrentReport, 3, DecendingDefaultSorts);
                                                         },
                                                         15000)
                                       {
                                           // A tab that is not selected starts suspended.
                                           // Non-immediate runs are suspended when auto refresh is
                                           // off.
                                           SuspendAction = !IsSelected,
                                           SuspendNonImmediateAction = !mAutoRefreshDefault
                                       };
                }
                // Made inside the lock so it cannot run against a throttler that another thread is
                // still creating.
                RefreshThrottler.RequestAction(immediate);
            }
        }

        /// <summary>
        /// Turns the callback-based downloader into a blocking call that runs on the throttler's
        /// thread. The rebuildReport argument is not used by this base version.
        /// </summary>
        protected virtual List<string[]> DownloadReportData(bool rebuildReport)
        {
            List<string[]> reportData = null;

            // use a bit of extra complexity here to make our interrupt-able report refresh into a synchronous call.
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                // The callback stores the rows and the connection-failure state, then releases the
                // wait below. The rows stay null if the downloader reports none.
                mReportDataDownloader = new ReportDataDownloadVM(ReportInfo.Request, mInfo,
                                                                 (rd, scf) =>
                                                                     {
                                                                         reportData = rd;
                                                                         ServiceConnectionFailure = scf;
                                                                         resetEvent.Set();
                                                                     }, (ReportInfo.CustomReportsSelectorManager?.Selector?.SelectedCustom?.Data == null) ? (AbstractReport) mCurrentReport : null);

                mReportDataDownloader.Execute();

                lock (mRequestRefreshLock)
                {
                    // Handles an immediate request that arrived before this downloader existed.
                    // The flag is cleared under the same lock that RequestRefresh sets it under.
                    if (mImmediateRefreshPending)
                    {
                        mImmediateRefreshPending = false;
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mReportDataDownloader?.LaunchIfNotAlready());
                    }
                }

                // Blocks until the downloader's callback signals, which the using block needs
                // before it disposes the event.
                resetEvent.WaitOne();
            }
            // Cleared so later refresh requests stop trying to launch a finished downloader.
            mReportDataDownloader = null;

            return reportData;
        }

        /// <summary>
        /// This is a list of header columns that you would like to be sorted in descending order by default, regardless of whether you're using the normal
        /// UI API or the Drill command.  You need to call <see cref="AbstractReport.ApplySortingOnDefaultNodes" /> when loading the report.
        ///  </summary> 
        protected virtual List<ReportHeadersEnum> DecendingDefaultSorts => null;

        /// <summary>
        /// Public, with change notification, so the view can bind to throttler state. It is set
        /// only in RequestRefresh and Dispose.
        /// </summary>
        public Throttler RefreshThrottler
        {
            get { return mRefreshThrottler; }
            set
            {
                mRefreshThrottler = value;
                OnPropertyChanged("RefreshThrottler");
            }
        }

        /// <summary>
        /// Opens a fresh database connection for each check and tests the current employee at the
        /// current location against RequiredPermission.
        /// </summary>
        private bool VerifyPermission()
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                return new LocationTreeDb(dbConnection).PermissionCheck(mInfo.CurrentEmployee.Id, mInfo.CurrentLocation.Id, RequiredPermission);
            }
        }

        /// <summary>
        /// Subclasses raise or change the permission needed to view this report. The default is
        /// tool viewing.
        /// </summary>
        protected virtual Permissions RequiredPermission => Permissions.ViewTools;

        /// <summary>
        /// Builds a new report from the request and the mode's root node. It then updates the
        /// sticky-filter caption and reloads filter nodes from the new report's tree.
        /// </summary>
        private void RemakeReport()
        {
            // The location is set again on each rebuild, so a location change since construction
            // is reflected in the request.
            ReportInfo.Request.CurrentLocationId = mInfo.CurrentLocation.Id;

            mCurrentReport = ReportFactory.CreateReport(ReportInfo.Request, ReportInfo.GetRootNode(), true);

            var filteredBy = FormatHelper.FilteredByGetter(mInfo.CurrentLocation, mCurrentReport.RootNode, null);
            FilteredBy = "Sticky Filters: " + filteredBy;

            LoadFilterNodes();
        }

        #endregion

        #region FilterData


        /// <summary>
        /// Filter nodes come from the freshly built mCurrentReport, so they are replaced on each
        /// rebuild. Callbacks are attached only after PresetFilters, so presets do not trigger
        /// OnFilterChanged's refresh.
        /// </summary>
        protected virtual void LoadFilterNodes()
        {
            if (ReportInfo.AllowFilterNodes)
            {
                mFilterNodes = GetFilterNodes();
                PresetFilters();

                mFilterNodes.ForEach(fn => fn.SetIsChangedCallback(OnFilterChanged));

                OnPropertyChanged("FilterNodes");
                EnableFilterNodes = true;
            }
            else
            {
                // When filters are not allowed, for example in single-report mode or when a custom
                // report is selected, the previous nodes are deselected and their filters cleared.
                ClearFilterNodes();
                EnableFilterNodes = false;
            }
        }

        /// <summary>
        /// when the user (not software) manipulates the filter UI, this is the method that is invoked.  Refresh if you need to, otherwise ignore.
        /// </summary>
        protected virtual void OnFilterChanged(bool isChanged)
        {
            // Refetches data without setting mRemakeRequested, so the existing report, with its
            // changed filter nodes, is downloaded again rather than rebuilt.
            RequestImmediateRefresh(true);
        }

        private bool mServiceConnectionFailure;

        /// <summary>
        /// Set by the downloader callback. It lets timed refreshes continue after a cancel so a
        /// lost connection can recover on its own.
        /// </summary>
        public bool ServiceConnectionFailure
        {
            get { return mServiceConnectionFailure; }
            private set
            {
                if (mServiceConnectionFailure != value)
                {
                    mServiceConnectionFailure = value;
                    OnPropertyChanged("ServiceConnectionFailure");
                }
            }
        }

        /// <summary>
        /// Class (tool type) should implement this method to pre-set filters. Be careful not to call RequestReportRebuild here to avoid infinite recursion.
        /// </summary>
        public virtual void PresetFilters()
        {
        }

        /// <summary>
        /// Called only from LoadFilterNodes after RemakeReport, so mCurrentReport is already built
        /// when subclasses search its tree.
        /// </summary>
        protected abstract List<ReportTreeNode> GetFilterNodes();

        #endregion

        #region ClearFilters CommandData

        public ICommand ClearAllFiltersCommand
        {
            get;
        }

        public IEnumerable<ReportTreeNode> FilterNodes => mFilterNodes;

        #endregion

        #region ClearFilters Command

        protected List<ReportTreeNode> mFilterNodes;

        private bool mEnableFilterNodes;

        public bool EnableFilterNodes
        {
            get { return mEnableFilterNodes; }
            set
            {
                if (mEnableFilterNodes != value)
                {
                    mEnableFilterNodes = value;
                    OnPropertyChanged("EnableFilterNodes");
                }
            }
        }

        /// <summary>
        /// Null-safe because no nodes exist before the first allowed load.
        /// </summary>
        private void ClearFilterNodes()
        {
            mFilterNodes?.ForEach(fn =>
                                      {
                                          fn.FilterSelected = false;
                                          fn.FilterInfo.ClearFilter();
                                      });
        }

        #endregion

        #region IStandardOverlayContent StubOuts - Normally used for configuration tabs.

        /// <summary>
        /// Report tabs have nothing to save, so these overlay members always report success and no
        /// changes.
        /// </summary>
        public bool SaveChanges() => true;
        public bool SaveChanges(Action delaySuccessCallback) => SaveChanges();

        public void ClearChanges()
        { }

        public bool IsChanged => false;
        public bool IsChangedWithInfo(out string changeType)
        {
            changeType = default;
            return IsChanged;
        }

        #endregion

        #region IsFiltered CommandData

        /// <summary>
        /// Counts as filtered only when filters are clearable and the view was not reached through
        /// a hot link.
        /// </summary>
        public bool IsFiltered => ClearAllFiltersCommandCanExecute && mHotLinkInfo == null;

        /// <summary>
        /// True if the grid has its own filters, or a custom report is selected, or any filter node
        /// is clearable. It returns false only when none of these hold.
        /// </summary>
        public bool ClearAllFiltersCommandCanExecute
        {
            get
            {
                if (!DataGridData.IsFiltered)
                {
                    if (ReportInfo.CustomReportsSelectorManager?.Selector?.SelectedCustom == null)
                    {
                        if (mFilterNodes?.Any(fn => IsFilterNodeClearable(fn)) != true)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Default treats a node as clearable when its filter is selected. Subclasses may use other
        /// rules.
        /// </summary>
        protected virtual bool IsFilterNodeClearable(ReportTreeNode filterNode)
        {
            return filterNode.FilterSelected;
        }

        #endregion

        #region ClearFilters

        public void ClearFilters()
        {
            ClearFilters(false);
        }

        /// <summary>
        /// Clears the hot link, the grid filters and the custom selection. The rebuild then
        /// recreates the report and its filter nodes. Callers pass true to batch this with their
        /// own rebuild.
        /// </summary>
        public void ClearFilters(bool suppressRefresh)
        {
            mHotLinkInfo = null;
            DataGridData.ClearFilters();
            ReportInfo.CustomReportsSelectorManager?.Selector?.UpdateSelectedCustom(null);
            if (!suppressRefresh)
            {
                RequestReportRebuild();
            }
        }

        #endregion

        #region Hotlinks

        /// <summary>
        /// Read by IsFiltered. Cleared by ClearFilters and whenever the tab is deselected.
        /// </summary>
        protected HotLinkNavigationInfo mHotLinkInfo;

        public virtual void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
        }

        #endregion

        #region Tab Selection

        private bool mIsSelected;

        /// <summary>
        /// Keeps the throttler's suspension in step with tab selection so hidden tabs do not
        /// refresh. Before the throttler exists, the value is picked up when it is created.
        /// </summary>
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    if (mRefreshThrottler != null)
                    {
                        mRefreshThrottler.SuspendAction = !value;
                    }
                    if (!value)
                    {
                        mHotLinkInfo = null;
                    }
                }
            }
        }

        #endregion

        #region Export Logic

        public ICommand ExportCommand
        {
            get;
        }

        /// <summary>
        /// Exports the grid under the mode's title, which is null in multi-report mode when no
        /// custom report is selected.
        /// </summary>
        private void ExportCommandExecute()
        {
            DataGridData.Export(ReportInfo.GetTitle(), ExportType);
        }

        #endregion

        #region Stub out

        private bool mSubTabSelected;

        /// <summary>
        /// Stub members for the admin tab interface. Finish and cancel are always allowed and
        /// always succeed.
        /// </summary>
        public bool SubTabSelected
        {
            get { return mSubTabSelected; }
            set
            {
                if (mSubTabSelected != value)
                {
                    mSubTabSelected = value;
                    OnPropertyChanged("SubTabSelected");
                }
            }
        }

        public bool CanFinish => true;

        public bool FinishRequest()
        {
            return true;
        }

        public bool CanCancel => true;

        public bool CancelRequest()
        {
            return true;
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// Holds the request sent to the service, together with mode-specific rules for building
        /// and titling the report.
        /// </summary>
        public abstract class AbstractReportDisplayInfo : IDisposable
        {
            public abstract bool AllowFilterNodes { get; }

            protected AbstractReportDisplayInfo(IDisplayManagerInfo info, ReportTypes reportType, string serializedRootNode = null)
            {
                // The request uses the invariant culture name, the local time zone id and the
                // current location. The serialized root node is optional.
                Request = new WcfReportRequestData(reportType, info.DbConnectionString, System.Globalization.CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id,
                                                   info.CurrentLocation.Id, serializedRootNode, 0);
            }

            public WcfReportRequestData Request { get; set; }
            public abstract void UpdateRequestSerialization();
            public abstract ReportTreeNode GetRootNode();
            public abstract string GetTitle();
            public CustomReportsSelectorManager CustomReportsSelectorManager { get; protected set; }

            public void Dispose()
            {
                this.CustomReportsSelectorManager?.Dispose();
                this.CustomReportsSelectorManager = null;
            }
        }

        /// <summary>
        /// Fixed report mode. The request starts from the report's serialized nodes, and filter
        /// nodes are never offered.
        /// </summary>
        private class SingleReportMode : AbstractReportDisplayInfo
        {
            private AbstractReport mSingleReport;
            public SingleReportMode(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport.ReportType, singleReport.DataContractSerializeReportNodes())
            {
                mSingleReport = singleReport;

                CustomReportsSelectorManager = null;
            }

            public override bool AllowFilterNodes => false;

            /// <summary>
            /// Re-serializes the report on each refresh, so changes made to its nodes after
            /// construction are sent.
            /// </summary>
            public override void UpdateRequestSerialization()
            {
                this.Request.ReportXmlString = mSingleReport?.DataContractSerializeReportNodes();
            }

            /// <summary>
            /// Rebuilds the root from the request XML, so RemakeReport works from a copy rather
            /// than from mSingleReport's own nodes.
            /// </summary>
            public override ReportTreeNode GetRootNode()
            {
                return AbstractReport.DataContractDeserializeReportNodes(this.Request.ReportXmlString);
            }

            public override string GetTitle()
            {
                return mSingleReport.Name;
            }
        }

        /// <summary>
        /// Report-type mode. A custom report chosen in the selector overrides the default layout
        /// and disables filter nodes.
        /// </summary>
        private class MultiReportSelectMode : AbstractReportDisplayInfo
        {
            public MultiReportSelectMode(IDisplayManagerInfo info, ReportTypes reportType, CustomReportsSelectorManager selectionManager) : base(info, reportType)
            {
                this.CustomReportsSelectorManager = selectionManager;
            }

            public override bool AllowFilterNodes => this.CustomReportsSelectorManager?.Selector?.SelectedCustom == null; // if we allow filtering on this report type then don't allow it if a custom report is selected.

            /// <summary>
            /// Null XML when nothing is selected, leaving the downloader to use the passed current
            /// report.
            /// </summary>
            public override void UpdateRequestSerialization()
            {
                this.Request.ReportXmlString = this.CustomReportsSelectorManager?.Selector?.SelectedCustom?.Data;
            }

            /// <summary>
            /// Returns null when no custom report is selected, which lets ReportFactory build the
            /// report type's default tree.
            /// </summary>
            public override ReportTreeNode GetRootNode()
            {
                if (this.CustomReportsSelectorManager?.Selector?.SelectedCustom != null) {
                    return AbstractReport.DataContractDeserializeReportNodes(this.CustomReportsSelectorManager.Selector.SelectedCustom.Data);
                }

                return null;
            }

            public override string GetTitle()
            {
                return this.CustomReportsSelectorManager?.Selector?.SelectedCustom?.Name;
            }
        }

        #endregion
    }

}
