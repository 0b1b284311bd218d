/*
 * Displays the event history report and keeps it current as new event log rows arrive, while
 * showing an image panel for the selected row. Construction subscribes to event-log insert
 * notifications, location changes and grid selection changes, and Dispose removes those
 * subscriptions. A full download records the highest event log ID it received. Later notifications
 * query only newer rows, queue them in mPendingEvents and request a refresh, and the next
 * non-rebuild DownloadReportData appends them. mReportDataLock guards the report data, the pending
 * list and the force-download flag. Selection and focus are saved by EventLogIds string before
 * each refresh and matched back to the new rows in PreRefreshInfoCallback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Common;
using Common.EventAggregator.Events;
using Database;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.History;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// Extension of <see cref="AbstractReportDisplayVM"/> to handle 'EventHistory' Report display functionality specific to 
    /// event log history: Support for auto-refreshing report data with updates from Event Log Subscription notifications.
    /// </summary>
    public class EventHistoryVM : AbstractReportDisplayVM
    {
        /// <summary>
        /// Critical section lock for <see cref="EventImage"/>
        /// </summary>
        private readonly object mImageRefreshLock = new object();

        /// <summary>
        /// Constructor to setup the view model for displaying the <see cref="EventHistoryReport"/>.
        /// </summary>
        /// <param name="info">Interface providing common GUI functionality</param>
        public EventHistoryVM(IDisplayManagerInfo info) : base(info, ReportTypes.EventHistory, true)
        {
            // Both constructors share this setup, so the subscriptions and the selection handler
            // are attached the same way whichever one is used.
            EventImage = GetImageHandlerAndFinishSetup();
        }

        /// <summary>
        /// Constructor to setup the view model for displaying the <see cref="EventHistoryReport"/> within
        /// its own window for cases such as an asynchronous open of a report for a serial number.
        /// </summary>
        /// <param name="info">Interface providing common GUI functionality</param>
        /// <param name="singleReport"><see cref="AbstractReport"/> containing the data to display.</param>
        public EventHistoryVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport, true)
        {
            EventImage = GetImageHandlerAndFinishSetup();
        }

        /// <inheritdoc cref="IDisplayManager.CreateView"/>
        public override object CreateView() { return new EventHistoryView { DataContext = this }; }

        /// <summary>
        /// Construct the <see cref="EventImage"/>, start <see cref="EventImage"/> setup, and register
        /// to receive <see cref="EventUpdateEvent"/> and <see cref="CurrentLocationUpdatedEvent"/>.
        /// </summary>
        /// <returns>The new <see cref="EventImageVM"/></returns>
        private EventImageVM GetImageHandlerAndFinishSetup()
        {
            // The image view model is built first and returned, so the caller assigns EventImage
            // only after the subscriptions below are in place.
            EventImageVM tmp = new EventImageVM(mInfo);

            // Both handlers run on a background thread, so they take their own locks instead of
            // relying on the UI thread.
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);

            // Selection changes drive the image panel through OnCurrentSelectionChanged.
            DataGridData.CurrentSelectionChanged += OnCurrentSelectionChanged;

            return tmp;
        }

        /// <summary>
        /// Current image display, which is the center of the <see cref="AbstractReportDisplayVM.ReportCustomControl"/>
        /// </summary>
        public EventImageVM EventImage { get; }

        /// <inheritdoc cref="AbstractReportDisplayVM.Dispose"/>
        /// <remarks>Cleanup <see cref="EventImage"/> related stuff.</remarks>
        public override void Dispose()
        {
            // Removes every handler that GetImageHandlerAndFinishSetup attached, before the base
            // class tears down the shared state.
            DataGridData.CurrentSelectionChanged -= OnCurrentSelectionChanged;
            
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);

            base.Dispose();
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.RequiredPermission"/>
        protected override Permissions RequiredPermission { get => Permissions.LOG_TRANSACTION | Permissions.LOG_EVENT_OTHER | Permissions.LOG_ACCESS_DENIED | Permissions.TesterOperation; }

        /// <summary>
        /// Since GUI's are unable to receive asynchronous requests for report data (like server notifications) we implemented
        /// our own mechanism to provide hot-swaps of images where the Event Logs update notifications for either the current event log
        /// or the session id / device id of the current event log.  It makes use of an active <see cref="EventImageVM"/> to
        /// display the active image data.
        /// </summary>
        /// <param name="drv"><inheritdoc cref="AbstractReportDisplayVM.OnCurrentSelectionChanged"/></param>
        private void OnCurrentSelectionChanged(DataRowView drv)
        {
            // Serialises image refreshes, so two quick selection changes cannot update EventImage
            // at the same time.
            lock (mImageRefreshLock)
            {
                // A handler that was queued for an older selection quits here, so only the row
                // still selected reaches the image panel.
                if (DataGridData.CurrentSelection != drv)
                {
                    return;
                }

                // Null means the row lacks EventLogIds or InTime, and the image panel then keeps
                // what it already shows.
                EventHistoryReport.EventLogIds selectedEventDisplay = ExtractEventLogIds(drv);
                if (selectedEventDisplay != null)
                {
                    // The session lookup may call the service on a cache miss, and it runs while
                    // the image lock is held.
                    EventImage.OnSelectedEventDisplayChanged(selectedEventDisplay, GetSessionInfo(selectedEventDisplay));
                }
            }
        }

        /// <summary>
        /// <see cref="CurrentLocationUpdatedEvent"/> is published when the active location has changed.  Rebuild and 
        /// requery the <see cref="EventHistoryReport"/>
        /// </summary>
        /// <param name="location"><see cref="WcfLocation"/></param>
        private void OnCurrentLocationUpdate(WcfLocation location) { RequestReportRebuild(); }

        /// <summary>
        /// Override this class's <see cref="AbstractReportDisplayVM.DecendingDefaultSorts"/> with
        /// <see cref="ReportHeadersEnum.InTime"/> descending.
        /// </summary>
        protected override List<ReportHeadersEnum> DecendingDefaultSorts => new List<ReportHeadersEnum> { ReportHeadersEnum.InTime };

        /// <summary>
        /// Used to extract event log identifiers from the selected event log info in the <paramref name="drv"/>
        /// </summary>
        /// <param name="drv"><see cref="DataRowView"/> for the selected event log info.</param>
        /// <returns><see cref="EventHistoryReport.EventLogIds"/> or <b>null</b></returns>
        private EventHistoryReport.EventLogIds ExtractEventLogIds(DataRowView drv)
        {
            // A cleared selection yields null, so callers skip the image update.
            if (drv == null) { return null; }

            int? eventLogIdCol;
            // The column index comes back null when the EventLogIds column is missing from the
            // grid, which separates a missing column from an empty value.
            var eventLogIds = GetEventLogIdsString(drv, out eventLogIdCol);

            int? inTimeIdx;
            var inTime = DataGridData.GetRowValue<DateTime?>(drv, ReportHeadersEnum.InTime, out inTimeIdx);

            // The IDs string and the in-time are both required; the drawer number is optional and
            // may be passed on as null.
            if (eventLogIdCol != null && inTimeIdx != null && eventLogIds != null && inTime != null)
            {
                int? drawerNum;
                // The in-time is converted to UTC before it is stored with the IDs.
                var selectedEventDisplay = new EventHistoryReport.EventLogIds(eventLogIds, 
                    DataGridData.GetRowValue<int?>(drv, ReportHeadersEnum.DrawerNum, out drawerNum),inTime.Value.ToUniversalTime());

                return selectedEventDisplay;
            }

            // Logs the column indexes so a missing column shows up as an empty value in the debug
            // message.
            Log.Write(Log.Type.Debug, $"Missing expected columns: IDs={eventLogIdCol}; Time={inTimeIdx}; ");
            return null;
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.DownloadReportData"/>
        protected override List<string[]> DownloadReportData(bool rebuildReport)
        {
            // Shared with OnEventUpdate and OnFilterChanged, so a merge, a queued notification or
            // a forced-download request cannot interleave with this download.
            lock (mReportDataLock)
            {
                // A full download runs when the caller rebuilds or a filter or hotlink change set
                // mForceDownload; otherwise only the queued notification rows are merged.
                if (rebuildReport || mForceDownload)  // Full report download
                {
                    // A pending forensics hotlink switches the report into forensics mode and
                    // shows its custom control; the stored drawer number is passed on minus one.
                    if (mForensicsInfo != null)
                    {
                        CustomControl = (mCurrentReport as EventHistoryReport).ActivateForensicsMode(mForensicsInfo.ForensicsType,
                            mForensicsInfo.Id, mForensicsInfo.Drawer - 1, mForensicsInfo.LocationId, mForensicsInfo.DeviceLocationType,
                            mForensicsInfo.DisplayName, () => { mForensicsInfo = null; 
                                // When forensics mode is left, the hotlink info is cleared and
                                // OnFilterChanged(false) runs in the background, which sets
                                // mForceDownload so the next download is a normal full one.
                                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => OnFilterChanged(false)); });
                    }
                    else
                    {
                        // Without forensics info any earlier custom control is removed.
                        CustomControl = null;
                    }

                    // Custom reports require complete request to get the sorts and filters from report.
                    if (ReportInfo.CustomReportsSelectorManager?.Selector?.SelectedCustom?.Data != null)
                    {
                        // When a custom report is selected, the request carries the serialized
                        // report nodes so the download uses the report's own sorts and filters.
                        ReportInfo.Request.ReportXmlString = mCurrentReport.DataContractSerializeReportNodes();
                    }

                    // Cleared before the download, so a filter change made while the download runs
                    // sets it again and causes a further full download.
                    mForceDownload = false;
                    mReportData = base.DownloadReportData(rebuildReport);

                    var (reportHeaders, _, _) = DataGridData.GetReportHeaderInfo(mCurrentReport);
                    // Freezes the leading InTime/OutTime columns: with headers hidden A(0),
                    // InTime(1), OutTime(2), User(3), the loop skips A, sets 2 and then 3, stops
                    // at User, and three columns are frozen.
                    var eventLogIdsIdx = 0;
                    foreach (var (rptHeader, idx) in reportHeaders)
                    {
                        // Hidden headers are skipped but still count in idx, so the frozen count
                        // is a raw column position.
                        if (rptHeader.NotForDisplay) { continue; }
                        if (rptHeader.Name == ReportHeadersEnum.InTime || rptHeader.Name == ReportHeadersEnum.OutTime)
                        {
                            eventLogIdsIdx = idx + 1;
                            continue;
                        }
                        // The first displayed column that is not a time column ends the scan; if
                        // it comes first, nothing is frozen.
                        break;
                    }

                    DataGridData.FrozenColumnCount = eventLogIdsIdx;

                    // Sets the ID threshold that OnEventUpdate uses to decide which notified
                    // events are new.
                    RefreshDownloadedEventLogIdMax(mReportData);
                }
                else  // MERGE pending Event notifications
                {
                    // Rows queued by OnEventUpdate are appended to the list kept from the last
                    // full download, so no database query is made here.
                    mReportData.AddRange(mPendingEvents);
                }

                // The selection is saved as EventLogIds strings because the DataRowView objects
                // are replaced on refresh; PreRefreshInfoCallback uses these strings to find the
                // rows again.
                mPreRefreshSelectionEventLogId = GetEventLogIdsString(DataGridData.CurrentSelection);
                mPreRefreshSelectionEventLogIds = DataGridData.CurrentSelections?.Select(GetEventLogIdsString).ToList();
                mPreRefreshIsFocused = DataGridData.IsFocused;
                // Cleared under the lock after they are merged, or dropped when a full download
                // already covers them, so queued rows are never appended twice.
                mPendingEvents.Clear();
            }

            // The same list instance is returned on every call and grows with each merge until the
            // next full download replaces it.
            return mReportData;
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.PreRefreshInfoCallback"/>
        protected override (DataRowView, IEnumerable<DataRowView>, bool) PreRefreshInfoCallback(IEnumerable<DataRowView> dataRows)
        {
            DataRowView currentSelection = null;
            List<DataRowView> currentSelections = null;

            // Pairs each new row with its EventLogIds string and drops rows whose string is blank,
            // so they can never match a saved selection.
            var eventLogInfo = (from indx in dataRows.Select((drv, idx) => new { drv, idx })
                                let elid = GetEventLogIdsString(indx.drv)
                                where !string.IsNullOrWhiteSpace(elid)
                                select new { row = indx.drv, eventLogIds = elid, Index = indx.idx }).ToList();

            if (mPreRefreshSelectionEventLogId != null)
            {
                // The first row whose string equals the saved single selection becomes current; if
                // none matches, the current selection is null.
                currentSelection = eventLogInfo.FirstOrDefault(info => info.eventLogIds == mPreRefreshSelectionEventLogId)?.row;
            }

            if (mPreRefreshSelectionEventLogIds != null)
            {
                // Multiple selections keep the saved order, and saved IDs that no longer appear in
                // the data are dropped.
                currentSelections = (from elid in mPreRefreshSelectionEventLogIds
                                     select eventLogInfo.FirstOrDefault(x => x.eventLogIds == elid)?.row into drv
                                     where drv != null
                                     select drv).ToList();

            }

            // The focus flag captured before the refresh is passed back, so the grid regains focus
            // only if it had it before.
            return (currentSelection, currentSelections, mPreRefreshIsFocused);
        }

        /// <summary>
        /// Convenience wrapper that simply drops the columnIndex out parameter.
        /// </summary>
        /// <param name="drv">Data row to extract the info from.</param>
        /// <returns>The string value from the EventLogIds column in <paramref name="drv"/> or <b>null</b>.</returns>
        /// <remarks><inheritdoc cref="GetEventLogIdsString(DataRowView, out int?)"/></remarks>
        private string GetEventLogIdsString(DataRowView drv) { return GetEventLogIdsString(drv, out _); }

        /// <summary>
        /// Centralized f/x to extract the resolved <see cref="ReportHeadersEnum.EventLogIds"/> string from
        /// <see cref="DataRowView"/>.
        /// </summary>
        /// <param name="drv"><see cref="DataRowView"/> containing the string data.</param>
        /// <param name="columnIndex">(out) The raw (<see cref="DataGridData"/> aware) index into <paramref name="drv"/></param>
        /// <returns>The string value from the EventLogIds column in <paramref name="drv"/> or <b>null</b>.</returns>
        private string GetEventLogIdsString(DataRowView drv, out int? columnIndex)
        {
            // Every EventLogIds lookup in this class goes through here, so the column is resolved
            // the same way for selection, refresh and hotlinks.
            return DataGridData.GetRowValue<string>(drv, ReportHeadersEnum.EventLogIds, out columnIndex);
        }

        /// <summary>
        /// Used to extract the maximum <see cref="EventHistoryReport.EventLogIds.EventLogId"/> from the <paramref name="downloadedReportData"/>.
        /// </summary>
        /// <param name="downloadedReportData">The data collection returned from the last download</param>
        private void RefreshDownloadedEventLogIdMax(List<string[]> downloadedReportData)
        {
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Any failure here, including a missing EventLogIds header or an empty set of IDs,
            // falls to the catch and sets the threshold to -1.
            try
            {
                // Determine column index of the 'EventLogIds' Report Header.
            var eventLogIdsHeaderIdx = mCurrentReport.GetReportHeaders(false, true, out string _)
                .Select((hdr, idx) => new { ReportHeader = hdr, Index = idx })
                .First(x => x.ReportHeader.Name == ReportHeadersEnum.EventLogIds).Index;

            // Device GUIs use -1, so every notified event with a non-negative ID passes the filter
            // in OnEventUpdate.
            if (mInfo.GuiType.IsDevice())
            {
                    mDownloadedEventLogIdMax = -1;
            }
            else
            {
                // The index comes from the full header list, so it points into the raw downloaded
                // string arrays and not into the grid's displayed columns.
                var eventLogIds = downloadedReportData
                    .Select(row => row[eventLogIdsHeaderIdx])
                        .Select(idString => new EventHistoryReport.EventLogIds(idString, null, DateTime.UtcNow))
                        .Select(elids => elids.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.ID])
                    .ToList();
                
                // Max over an empty sequence throws, so a download with no parseable IDs ends in
                // the catch and a threshold of -1.
                mDownloadedEventLogIdMax = eventLogIds.Where(id => id.HasValue)
                        .Select(id => id.Value).Max();
                }
            }
            catch (Exception e)
            {
                // With -1 later notifications are not filtered by ID, and the report query in
                // OnEventUpdate decides what is shown.
                mDownloadedEventLogIdMax = -1;
                Log.Write(e);
            }
            stopwatch.Stop();
            // The elapsed time is logged whether or not the scan succeeded.
            Log.Write($"Completed: {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// <see cref="EventUpdateEvent"/> is a notification from Local or Coordinator Server that new events 
        /// were inserted.  The events are validated against our report.
        /// If the notification contains events newer that what we displayed at current -> DataGrid reloading is 
        /// triggered and the new events are added.
        /// </summary>
        /// <param name="events">new Event Log rows</param>
        private void OnEventUpdate(WcfEventLog[] events)
        {
            // Runs on a background thread; exceptions are caught and logged by the wrapper instead
            // of reaching the event aggregator.
            BaseExceptionHelper.ExceptionCatchAndLog(() =>
            {
                // Held until the rows are queued, so DownloadReportData cannot clear
                // mPendingEvents between the query and the append.
                lock(mReportDataLock)
                {
                var currentReport = mCurrentReport as EventHistoryReport;
                // The report can be absent or of another type, for example during a rebuild, and
                // the notification is then logged and ignored.
                if (currentReport == null)
                {
                        Log.Write(Log.Type.Information, $"Current report is NULL or unexpected type {mCurrentReport?.GetType().ToString() ?? "NULL"}"); return;
                    }

                    // The filter keeps only events newer than the last full download; while
                    // mDownloadedEventLogIdMax is still null, the lifted comparison is false and
                    // every event is dropped.
                    var eventsToDisplay = events.Where(evt => evt.ID > mDownloadedEventLogIdMax).ToArray();
                    // With nothing new there is no database work and no refresh.
                    if(eventsToDisplay.Length == 0) { return; }
                    var newEvents = new List<string[]>();

                    try
                {
                        // A connection is opened per notification and disposed when the query
                        // returns or throws.
                        using (var c = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                            c.Open();
                            // The wrapper adjusts the report around the notified events while the
                            // normal report query runs, so only rows matching the current filters
                            // and sorts come back.
                            currentReport.EventLogUpdateWrapper(eventsToDisplay, () =>
                        {
                            // This call silently adapts the [Filter/Sort]s in the report to the updated filter State.
                            newEvents.AddRange(ReportFactory.GetReportData(ReportInfo.Request, mCurrentReport, c));
                        });
                        }
                    }
                    finally
                    {
                        // Rows collected before a failure are still queued, and a refresh is
                        // requested only when there is at least one.
                        if (newEvents?.Count > 0)
                    {
                            mPendingEvents.AddRange(newEvents);
                            // Started as a background task, so the refresh's DownloadReportData
                            // takes mReportDataLock once this handler releases it and merges the
                            // queued rows.
                            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(RequestRefresh);
                        }
                }
            }
            });
        }

        /// <summary>
        /// Set by ExecuteHotLink and read by the next full download to enter forensics mode; it is
        /// cleared when forensics mode is left.
        /// </summary>
        private ForensicsHotLinkNavigationInfo mForensicsInfo;

        /// <summary>
        /// Set when the filters changed so the next <see cref="DownloadReportData"/> does a full download.
        /// </summary>
        private bool mForceDownload;
        /// <summary>
        /// Whether the data grid had focus before the refresh.
        /// </summary>
        private bool mPreRefreshIsFocused;
        /// <summary>
        /// Maximum <see cref="EventHistoryReport.EventLogIds.EventLogId"/> of the last full download.
        /// </summary>
        private int? mDownloadedEventLogIdMax;

        /// <summary>
        /// Critical section so the 2 download edit functions can't concurrently update the same list
        /// </summary>
        private readonly object mReportDataLock = new object();
        /// <inheritdoc cref="AbstractReportDisplayVM.DownloadReportData"/>
        private List<string[]> mReportData = new List<string[]>();
        /// <summary>
        /// Container to save off event critical section for <see cref="OnEventUpdate"/> while <see cref="DownloadReportData"/>
        /// is in process.
        /// </summary>
        private readonly List<string[]> mPendingEvents = new List<string[]>();
        /// <summary>
        /// Info about the selected event log row needed on <see cref="AbstractReportDisplayVM.RequestRefresh"/> 
        /// data returned: <see cref="EventHistoryReport.EventLogIds.EventLogId"/> to help us reselect row.
        /// </summary>
        private string mPreRefreshSelectionEventLogId;
        /// <summary>
        /// Info about the selected event log rows (multiple selections) needed on <see cref="AbstractReportDisplayVM.RequestRefresh"/> 
        /// data returned: <see cref="EventHistoryReport.EventLogIds.EventLogId"/> to help us reselect rows.
        /// </summary>
        private List<string> mPreRefreshSelectionEventLogIds;

        /// <summary>
        /// Critical section to be used around the concurrent update calls to <see cref="mSessionInfoCache"/>.
        /// </summary>
        private readonly object mSessionInfoLock = new object();
        /// <summary>
        /// In-memory copy of <see cref="WcfSession"/> data owned and updated by <see cref="GetSessionInfo"/>.
        /// </summary>
        /// <remarks>
        /// The assumption is that new session infos are added to the end of the cache and older infos are removed
        /// from the front as the size increases.
        /// </remarks>
        private readonly List<WcfSession> mSessionInfoCache = new List<WcfSession>();
        /// <summary>
        /// This is called by <see cref="OnCurrentSelectionChanged"/> and <see cref="AdditionalHotLinkCallback"/> to get
        /// information about the session of interest.
        /// </summary>
        /// <param name="selectedEventDisplay">Info about the current display images.</param>
        /// <remarks>
        /// We keep a small cache of recently used sessions to help with performance.
        /// </remarks>
        private WcfSession GetSessionInfo(EventHistoryReport.EventLogIds selectedEventDisplay)
        {
            // Without both a session ID and a device ID there is nothing to look up, and null is
            // returned before the lock is taken.
            if (selectedEventDisplay?.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.SessionID] == null ||
                selectedEventDisplay?.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.DeviceID] == null)
            {
                return null;
            }
            // Guards the cache, because selection changes and hotlink menus can ask for sessions
            // from different threads.
            lock(mSessionInfoLock)
            {
                // Populate global cache if needed.
                var sessionId = selectedEventDisplay.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.SessionID].Value;
                var deviceID = selectedEventDisplay.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.DeviceID].Value;
                // Entries are matched by session ID and by location ID against the device ID.
                var sessionInfo = mSessionInfoCache.FirstOrDefault(s => s.SessionID == sessionId && s.LocationID == deviceID);
                if (sessionInfo == null)
                {
                    // On a cache miss the service is asked; if that fails, sessionInfo stays null
                    // and nothing is cached.
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.EventImages, () =>
                        sessionInfo = mInfo.ServiceInterface.GetSessionInfo(deviceID, sessionId), false, true);
                }

                // Adjust cache if needed.
                if (sessionInfo != null)
                {
                    // Removing and re-adding moves a hit to the end, so the front always holds the
                    // least recently used entry.
                    mSessionInfoCache.Remove(sessionInfo);
                    mSessionInfoCache.Add(sessionInfo);
                    // The cache holds at most ten sessions: when an eleventh is added, the entry
                    // at index 0 is dropped.
                    while (mSessionInfoCache.Count > 10)
                    {
                        mSessionInfoCache.RemoveAt(0);
                    }
                }

                // The session is returned from inside the lock, so the caller gets the same object
                // that stays in the cache.
                return sessionInfo;
            }
        }

        /// <summary>
        /// Centralized filter node customization.  Selects the <see cref="ReportHeadersEnum.InTime"/>,
        /// <see cref="ReportHeadersEnum.OutTime"/>, and <see cref="ReportHeadersEnum.Duration"/> nodes of
        /// the <see cref="EventHistoryReport"/> that are present.
        /// </summary>
        /// <returns>Container of filter nodes that can be customized for capturing user input.</returns>
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            // Each time header is mapped to the first matching root child, in the order InTime,
            // OutTime, Duration.
            var timeNodes = new List<ReportHeadersEnum>()
            {   // Promoted to filter list in Report base.
                ReportHeadersEnum.InTime,
                ReportHeadersEnum.OutTime,
                ReportHeadersEnum.Duration
            }.Select(hdr => mCurrentReport.RootNode.Children.FirstOrDefault(x => x.ColumnHeader == hdr)).ToList();

            // Headers the report does not contain map to null and are removed, so the list may be
            // shorter than three.
            return timeNodes.Where(node => node != null).ToList();
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.LoadFilterNodes"/>
        /// <remarks>
        /// <b>Event History Specific</b> nodes override clearing to restore the loaded date range.
        /// </remarks>
        protected override void LoadFilterNodes()
        {
            // Without a selected custom report the base loading is used; the steps below apply
            // only to custom reports.
            if(ReportInfo.CustomReportsSelectorManager?.Selector?.SelectedCustom == null)
            {
                base.LoadFilterNodes(); return;
            }

            mFilterNodes = this.GetFilterNodes();

            // Every filter node reports its changes through OnFilterChanged, which forces the next
            // download to be full.
            mFilterNodes.ForEach(fn => fn.SetIsChangedCallback(OnFilterChanged));

            // Restore the loaded InTime filter values on clear.
            var timeNode = mFilterNodes.FirstOrDefault(x => x.ColumnHeader == ReportHeadersEnum.InTime);
            // The InTime filter values are copied into locals now, so clearing restores the values
            // the custom report was loaded with and not the values in effect at clear time.
            if (timeNode?.FilterInfo is ReportDateTimeFilter timeFilter)
            {
                int reportInterval = timeFilter.ReportInterval;
                TimeSpan timeLength = timeFilter.TimeLength;
                DateTime? startDate = timeFilter.StartDate;
                DateTime? endDate = timeFilter.EndDate;
                // The override only copies values into date-time filters; any other filter type is
                // left unchanged.
                timeNode.ClearFilterDefaultOverride = (filter) =>
                {
                    if (filter is ReportDateTimeFilter dateTimeFilter)
                    {
                        dateTimeFilter.ReportInterval = reportInterval;
                        dateTimeFilter.TimeLength = timeLength;
                        dateTimeFilter.StartDate = startDate;
                        dateTimeFilter.EndDate = endDate;
                    }
                };
            }

            // The view is notified because mFilterNodes was replaced with a new list.
            OnPropertyChanged(nameof(FilterNodes));

            EnableFilterNodes = true;
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.OnFilterChanged"/>.  Setup the <see cref="mForceDownload"/> to force
        /// and full re-download.
        protected override void OnFilterChanged(bool isChanged)
        {
            // The flag is set under the data lock so it cannot change in the middle of a download.
            lock (mReportDataLock)
            {
                // The next DownloadReportData performs a full download even when the refresh
                // request is not a rebuild.
                mForceDownload = true;
            }
            base.OnFilterChanged(isChanged);
        }

        /// <summary>
        /// Preserve the <see cref="EventHistoryReport.EventTimeFilterDefault"/> on clear filter for the <see cref="ReportHeadersEnum.InTime"/>
        /// <see cref="ReportDateTimeFilter"/>
        /// </summary>
        /// <param name="filterNode"><see cref="ReportTreeNode"/></param>
        /// <returns><inheritdoc cref="AbstractReportDisplayVM.IsFilterNodeClearable"/></returns>
        protected override bool IsFilterNodeClearable(ReportTreeNode filterNode)
        {
            // Only the InTime filter has a special rule; all other nodes use the base rule.
            if (filterNode.ColumnHeader == ReportHeadersEnum.InTime)
            {
                if (filterNode.FilterInfo is ReportDateTimeFilter filter)
                {
                    // An InTime filter already at the report's default interval and length is not
                    // clearable, since clearing would change nothing.
                    if (filter.ReportInterval == (int)EventHistoryReport.EventTimeFilterDefault.Item1 &&
                        filter.TimeLength == EventHistoryReport.EventTimeFilterDefault.Item2)
                    {
                        return false;
                    }
                }
            }
            return base.IsFilterNodeClearable(filterNode);
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.ExecuteHotLink"/>
        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            // A hotlink of any other type stores null, which also ends any earlier forensics
            // request.
            mForensicsInfo = hotLink as ForensicsHotLinkNavigationInfo;
            // Forces a full download, which activates forensics mode when forensics info is
            // present.
            OnFilterChanged(true);
        }

        /// <inheritdoc cref="AbstractReportDisplayVM.AdditionalHotLinkCallback"/>
        protected override IEnumerable<HotLinkOption> AdditionalHotLinkCallback(List<DataRowView> dataRows, bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            foreach (var drv in dataRows)
            {
                // The signature link is offered only for a single selection; with multiple rows no
                // options are added.
                if (isSingleSelection)
                {
                    var eventLogIds = ExtractEventLogIds(drv);
                    // If the row yields no IDs, GetSessionInfo returns null, so the check below
                    // skips it before eventLogIds is used.
                    var sessionInfo = GetSessionInfo(eventLogIds);
                    // The link is added only when the session lists an employee signature file
                    // among its available files.
                    if (sessionInfo?.FilesAvailable?.Contains(FileTypes.EmployeeSignature) == true)
                    {
                        options.Add(new EmployeeSignatureHotLinkOption(HotLinkMenuGroupTypes.JumpLink,
                            eventLogIds.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.SessionID],
                                eventLogIds.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.ActionID].Value,
                                    eventLogIds.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.DeviceID],
                                        eventLogIds.Items[EventHistoryReport.EventLogIds.EventLogIdColumns.DataType].Value));
                    }
                }
            }

            // The event history links are added after the base class options.
            return base.AdditionalHotLinkCallback(dataRows, isSingleSelection).Concat(options);
        }
    }
}
