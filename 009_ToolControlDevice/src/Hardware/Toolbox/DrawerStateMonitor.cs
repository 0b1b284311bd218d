/*
 * Keeps an in-memory list of per-drawer display states in step with the hardware layer's
 * open/close reports, the database's bad-scan records and several application events.
 * HardwareLayerInitialized must run first. It builds the list from camera calibration data, loads
 * each drawer's bad-scan flag, starts nagging sounds for bad drawers and subscribes to the tool,
 * employee, training-signature and tool-detection events. Close reports decide whether a drawer's
 * scan stays good, turns bad or is cleared, and they drive sounds, access-log entries and the
 * device's BadDrawerState status. Most other events lead into RefreshDrawerConditions, which
 * reloads drawer states from the database through one shared throttler.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.DisplayClasses;
using Database.Update;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using System.Transactions;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Monitors the open/closed state of toolbox drawers and updates condition states when drawers open/close
    /// </summary>
    public class DrawerStateMonitor : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Supplies the event manager, error handler factory, database connection string, device
        /// config and current employee used by every handler.
        /// </summary>
        private readonly IDeviceInfo mInfo;
        /// <summary>
        /// Set by HardwareLayerInitialized. The close handler reads drawer calibration from it, and
        /// Dispose uses it to detach from the drawer change provider.
        /// </summary>
        private IToolboxHAL mHardwareLayer;

        /// <summary>
        /// Created on the first refresh request and shared by all later requests. Dispose clears
        /// it, so a refresh requested after Dispose builds a new one.
        /// </summary>
        private Throttler mRefreshDrawerConditionsThrottler;

        #region Properties

        /// <summary>
        /// Index i holds drawer number i + 1, because the list is built in calibration order with
        /// Id = idx + 1. The whole list is replaced once at initialisation, not edited in place.
        /// </summary>
        public List<DrawerStateDisplay> DrawerStates { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The list starts empty and stays empty until HardwareLayerInitialized finds calibration
        /// data.
        /// </summary>
        public DrawerStateMonitor(IDeviceInfo info)
        {
            mInfo = info;
            DrawerStates = new List<DrawerStateDisplay>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the drawer states when the hardware layer is initialized
        /// </summary>
        /// <param name="hardwareLayer"></param>
        public void HardwareLayerInitialized(IToolboxHAL hardwareLayer)
        {
            mHardwareLayer = hardwareLayer;

            if (mHardwareLayer.DrawerStateChangeProvider != null)
            {
                // This subscription is made before the calibration check. Drawer events can
                // therefore arrive even when the list was never filled.
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
            }

            // Only the first calibration set is used. Without it no drawer states, database rows
            // or event subscriptions are created.
            var calData = mHardwareLayer?.CameraCalibrationDataSet?[0];
            if (calData != null)
            {
                mInfo.ErrorHandlerFactory
                    .Get(delegate
                    {
                        var numDrawers = calData.NumToolboxDrawers;
                        // Calibration may hold more drawer entries than NumToolboxDrawers, so only
                        // the first NumToolboxDrawers positions are taken.
                        var drawerHeights = calData.DrawerCalData.Take(numDrawers).Select(d => d.DrawerPosition);
                        var drawerSpacing = new List<int>();
                        // Each spacing is a position minus the previous one, starting from -1. For
                        // positions 100, 250 and 400, the spacings come out as 101, 150 and 150.
                        int accumulateHeight = -1;
                        foreach (var dh in drawerHeights)
                        {
                            drawerSpacing.Add(dh - accumulateHeight);
                            accumulateHeight = dh;
                        }
                        var newDrawerStates = drawerSpacing.Select(
                            (dh, idx) => new DrawerStateDisplay(idx + 1, dh)).ToList();

                        using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();

                            var drawerDataDb = new DrawerDataDb(conn);
                            foreach (var ds in newDrawerStates)
                            {
                                // A drawer that already has a database row takes its scan state
                                // from the stored BadScan flag. A drawer with no row gets a new
                                // row marked good, so later bad-scan writes always have a row to
                                // update.
                                var dbDrawerData = drawerDataDb.GetByDrawerNumber(ds.Id);
                                if (dbDrawerData != null)
                                {
                                    ds.IsGoodScan = !dbDrawerData.BadScan;
                                }
                                else
                                {
                                    drawerDataDb.Add(new WcfDrawerData(ds.Id) {BadScan = false});
                                }
                            }
                        }

                        // Drawers that were left with a bad scan start nagging again at startup.
                        // Drawer 1 maps to DrawerScanRed_1, and drawer 3 maps to the value two
                        // above it.
                        var drawerStatesWithPendingBadScans = newDrawerStates.Where(ds => !ds.IsGoodScan);
                        foreach (var ds in drawerStatesWithPendingBadScans)
                        {
                            mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo((SoundFiles)((int)SoundFiles.DrawerScanRed_1 - 1 + ds.Id),
                                playOption: SoundInfo.PlayOptions.ForceNag));
                        }

                        // The list is replaced only after the database pass, so the change
                        // notification announces a list whose scan flags are already loaded.
                        DrawerStates = newDrawerStates;

                        OnPropertyChanged("DrawerStates");

                        // In case device initialized after drawers have been opened and general refresh in CompositeCondition has occurred
                        // for the drawer open conditions when device is still initializing.
                        RefreshDrawerConditions();

                        // These four subscriptions run their handlers on a background thread. They
                        // are created only on this successful path, while Dispose unsubscribes all
                        // four regardless.
                        mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread,
                            true);
                        mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated,
                            ThreadOption.BackgroundThread, true);
                        mInfo.EventManager.GetEvent<GuiShared.Events.DrawerTrainingSignaturesUpdatedEvent>().Subscribe(OnDrawerTrainingSignaturesUpdatedEvent,
                            ThreadOption.BackgroundThread, true);
                        mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionDataProcessingCompleteEvent,
                            ThreadOption.BackgroundThread, true);

                    }, ConditionLocations.DrawerWatchStartup, HandlerType.DisplayOverlay_Background
                ).Invoke();                
            }
            else
            {
                Log.Write("No camera calibration data for DrawerStateMonitor, skipping init");
            }
        }

        public void Dispose()
        {
            // The throttler is disposed before the handlers are detached.
            mRefreshDrawerConditionsThrottler?.Dispose();
            mRefreshDrawerConditionsThrottler = null;

            if (mHardwareLayer?.DrawerStateChangeProvider != null)
            {
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mInfo.EventManager.GetEvent<GuiShared.Events.DrawerTrainingSignaturesUpdatedEvent>()
                .Unsubscribe(OnDrawerTrainingSignaturesUpdatedEvent);
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessingCompleteEvent);
        }

        #endregion

        #region Callbacks

        /// <summary>   
        /// Update drawer bool indicating whether currently open or closed.
        /// Also generate a sound if it was closed with a bad or incomplete scan.
        /// Send info to database.
        /// </summary>
        private void OnDrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            mInfo.ErrorHandlerFactory
                .Get(
                    delegate
                    {
                        // Drawer numbers are 1-based, so drawer 1 is index 0. A number outside the
                        // list, or an event arriving while the list is still empty, throws inside
                        // the wrapped delegate.
                        DrawerStateDisplay drawerStateDisplay = DrawerStates[drawerStateChangeData.DrawerNumber - 1];

                        drawerStateDisplay.IsOpen = drawerStateChangeData.IsOpen;

                        List<WcfEventLog> wcfEventLogs = new List<WcfEventLog>();

                        if (drawerStateChangeData.IsOpen)
                        {
                            wcfEventLogs.Add(AccessLogBuilder.DrawerOpen(drawerStateChangeData.DrawerNumber,
                                mInfo.EventInfo));

                        }
                        else
                        {
                            wcfEventLogs.Add(AccessLogBuilder.DrawerClose(drawerStateChangeData.DrawerNumber,
                                mInfo.EventInfo));

                            // The complete-scan threshold is derived from this drawer's fiducial
                            // spacing. A close whose last seen line is at or below the threshold
                            // counts as a complete scan.
                            var lineOffSetForCompleteScanCheck =FoamConstants.GetCompleteScanBackLineInPixels((double)mHardwareLayer.CameraCalibrationDataSet[0].
                                DrawerCalData[drawerStateChangeData.DrawerNumber - 1].FidSpacingInPixels);
                            var isCompleteScan = drawerStateChangeData.LastLineSeen <= lineOffSetForCompleteScanCheck;

                            // Only a bad scan reported by the hardware is logged here. An
                            // incomplete scan on a good drawer is held back as a pending log,
                            // which is written at logout.
                            if (!drawerStateChangeData.IsGoodScan)
                            {
                                wcfEventLogs.Add(AccessLogBuilder.DrawerFailedBadScan(drawerStateChangeData.DrawerNumber,
                                    mInfo.EventInfo));
                            }

                            // A one-shot bad sound plus the drawer's own sound plays in three
                            // cases: the hardware reports a bad scan, an already bad drawer closes
                            // with an incomplete scan, or CompleteDrawerOpenForce is on and the
                            // scan is incomplete.
                            if (!drawerStateChangeData.IsGoodScan
                                || (!drawerStateDisplay.IsGoodScan && !isCompleteScan)
                                || (mInfo.DeviceConfig.CompleteDrawerOpenForce && !isCompleteScan))
                            {
                                mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                    .Publish(new SoundInfo(SoundFiles.DrawerScanBad));

                                mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                    .Publish(new SoundInfo((SoundFiles)((int)SoundFiles.DrawerScanRed_1 - 1 +
                                                                        drawerStateChangeData.DrawerNumber)));
                            }

                            // A drawer that was good can turn bad here. A drawer that was bad is
                            // cleared only by a scan that is both good and complete.
                            if (drawerStateDisplay.IsGoodScan)
                            {
                                // With the force setting on, an incomplete scan marks the drawer
                                // bad even if the hardware reported it good. Example: the hardware
                                // reports good, but the last line is above the threshold, so the
                                // drawer goes bad and a pending incomplete-scan log is kept.
                                if (mInfo.DeviceConfig.CompleteDrawerOpenForce && !isCompleteScan)
                                {
                                    drawerStateDisplay.IsGoodScan = false;

                                    drawerStateDisplay.PendingIncompleteScanEventLog =
                                        AccessLogBuilder.DrawerFailedIncompleteScan(null, drawerStateChangeData.DrawerNumber, mInfo.EventInfo);
                                }
                                else
                                {
                                    drawerStateDisplay.IsGoodScan = drawerStateChangeData.IsGoodScan;
                                }

                                // A drawer that has just gone bad starts a repeating nag. A drawer
                                // that stays good stops any nag left running for it.
                                if (!drawerStateDisplay.IsGoodScan)
                                {
                                    mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                        .Publish(new SoundInfo((SoundFiles)((int)SoundFiles.DrawerScanRed_1 - 1 +
                                                                            drawerStateChangeData.DrawerNumber),
                                        playOption: SoundInfo.PlayOptions.ForceNag));
                                }
                                else
                                {
                                    mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>()
                                        .Publish((SoundFiles)((int)SoundFiles.DrawerScanRed_1 - 1 +
                                                              drawerStateChangeData.DrawerNumber));
                                }
                            }
                            else if (drawerStateChangeData.IsGoodScan)
                            {
                                // A good but incomplete scan leaves a bad drawer bad, and it keeps
                                // its pending log and its nag.
                                if (isCompleteScan)
                                {
                                    drawerStateDisplay.IsGoodScan = true;
                                    drawerStateDisplay.PendingIncompleteScanEventLog = null;

                                    mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>()
                                        .Publish((SoundFiles)((int)SoundFiles.DrawerScanRed_1 - 1 +
                                                              drawerStateChangeData.DrawerNumber));
                                }
                            }
                        }

                        // Refresh runs for open events too, so the open flag set above is shown
                        // even when the scan branch is skipped.
                        drawerStateDisplay.Refresh();

                        try
                        {
                            // The event logs are saved before the device status update. If the
                            // save throws, the status update is skipped for this event.
                            mInfo.SaveEventLogsToDatabase(wcfEventLogs);

                            // The device shows BadDrawerState when at least one drawer reports
                            // GeneratesBadDrawerStateStatus, and the state is cleared when none
                            // do.
                            DeviceStatusHelper.UpdateDeviceStatusState(DrawerStates.Any(ds => ds.GeneratesBadDrawerStateStatus),
                            ToolStatuses.BadDrawerState,
                            mInfo, mInfo.Device.ToolId.Value, true);
                        
                        }
                        catch (System.Data.SQLite.SQLiteException e)
                        {
                            // A busy database only logs a message, and this change is not retried.
                            // Every other SQLite error is rethrown to the surrounding error
                            // handler.
                            if (e.ResultCode == System.Data.SQLite.SQLiteErrorCode.Busy)
                            {
                                Log.Write(Log.Type.Information, "Db busy during OnDrawerStateChange, suppressing error display");
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }, ConditionLocations.DrawerWatchDrawerStateChanged, HandlerType.DisplayOverlay_Background
                ).Invoke();
        }

        /// <summary>
        /// Update pending verify status when an employee logs out
        /// </summary>
        /// <param name="employee"></param>
        private void OnCurrentEmployeeUpdated(WcfEmployee employee)
        {
            // A null employee or a negative employee id means logout. Pending verify flags are
            // cleared, bad-scan flags are saved, and the held-back incomplete-scan logs are
            // written only at this point.
            if (employee == null || employee.Id < 0) // logged out
            {
                // After logout no drawer waits for a verify or confirm by the departed employee.
                foreach (DrawerStateDisplay drawerState in DrawerStates)
                {
                    drawerState.HasPendingVerifyOrConfirm = false;
                }

                // Bad-scan flags are saved to the database before the pending incomplete-scan logs
                // are collected and cleared.
                UpdateBadScanInDb();

                var eventLogList = new List<WcfEventLog>();
                foreach(var drawerStateDisplay in DrawerStates)
                {
                    // Each pending log is written once, then cleared so the next logout does not
                    // write it again.
                    if (drawerStateDisplay.PendingIncompleteScanEventLog != null)
                    {
                        eventLogList.Add(drawerStateDisplay.PendingIncompleteScanEventLog);
                        drawerStateDisplay.PendingIncompleteScanEventLog = null;
                    }
                }

                mInfo.SaveEventLogsToDatabase(eventLogList);
            }

            // This runs for login as well as logout, so drawer conditions are reloaded for the new
            // current employee.
            RefreshDrawerConditions();
        }

        /// <summary>
        /// Refresh when a tool is checked out or returned from a drawer
        /// </summary>
        /// <param name="updates">unused</param>
        private void OnToolUpdateEvent(List<int> updates)
        {
            // Any tool update triggers a full refresh, whatever the list contains.
            RefreshDrawerConditions();
        }

        private void OnDrawerTrainingSignaturesUpdatedEvent(int drawerNumber)
        {
            RefreshDrawerConditions();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Requests from events arrive in bursts, so they all go through one throttler instead of
        /// opening a database connection on each call. The throttler is built with a value of 500.
        /// </summary>
        private void RefreshDrawerConditions()
        {
            if (mRefreshDrawerConditionsThrottler == null)
            {
                mRefreshDrawerConditionsThrottler =
                    new Throttler(() =>
                        {
                            mInfo.ErrorHandlerFactory.Invoke(
                            delegate
                            {
                                try
                                {
                                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                    {
                                        conn.Open();
                                        // States are reloaded from the database for the current
                                        // employee. This dereferences mInfo.CurrentEmployee, so an
                                        // employee object must be present when the throttled
                                        // action runs.
                                        new DrawerDataDb(conn).RefreshDrawerStates(DrawerStates,
                                            mInfo.CurrentEmployee.Id);
                                    }

                                    // Every drawer is refreshed, not just changed ones, because
                                    // the database pass may have changed any of them.
                                    foreach (var drawerStateDisplay in DrawerStates)
                                    {
                                        drawerStateDisplay.Refresh();
                                    }

                                    DeviceStatusHelper.UpdateDeviceStatusState(DrawerStates.Any(ds => ds.GeneratesBadDrawerStateStatus),
                                    ToolStatuses.BadDrawerState,
                                    mInfo, mInfo.Device.ToolId.Value, true);
                                }
                                catch (System.Data.SQLite.SQLiteException e)
                                {
                                    if (e.ResultCode == System.Data.SQLite.SQLiteErrorCode.Busy)
                                    {
                                        Log.Write(Log.Type.Information, "Db busy during drawer monitor refresh, suppressing error display and retrying");
                                        // On a busy database this asks the throttler for another
                                        // run instead of failing, so the refresh repeats until the
                                        // database is free or another error occurs.
                                        this.RefreshDrawerConditions();
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }, ConditionLocations.DrawerWatchRefreshDrawerConditions);
                        }, 500);
            }

            // Only a run is requested here. The work itself runs inside the throttler.
            mRefreshDrawerConditionsThrottler.RequestAction();
        }

        /// <summary>
        /// Copies each drawer's in-memory scan flag to its database row, writing only rows whose
        /// flag differs. Rows with no matching drawer are left alone.
        /// </summary>
        private void UpdateBadScanInDb()
        {
            mInfo.ErrorHandlerFactory
                .Get(
                    delegate
                    {
                        using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();

                            var drawerDataDb = new DrawerDataDb(conn);
                            drawerDataDb.GetListOfAll()
                                .ForEach(d =>
                                    {
                                        var ds = DrawerStates.FirstOrDefault(s => s.Id == d.DrawerNumber);
                                        if (ds != null)
                                        {
                                            if (ds.IsGoodScan && d.BadScan)
                                            {
                                                d.BadScan = false;
                                                drawerDataDb.Update(d);
                                            }
                                            else if (!ds.IsGoodScan && !d.BadScan)
                                            {
                                                // The time is recorded in UTC and only when a row
                                                // turns bad. Clearing the flag leaves the old time
                                                // in place.
                                                d.BadScan = true;
                                                d.BadScanDateTime = DateTime.UtcNow;
                                                drawerDataDb.Update(d);
                                            }
                                        }
                                    });
                        }
                    }, ConditionLocations.DrawerWatchBadScanUpdateInDb, HandlerType.DisplayOverlay_Background
                ).Invoke();
        }

        private void OnToolDetectionDataProcessingCompleteEvent(ToolBoxDrawerProcessingCompleteEventData data)
        {
            // A drawer needs verify or confirm while any of its returns are still unconfirmed.
            UpdatePendingVerifyOrConfirmForDrawer(data.Drawer, !data.AllReturnsConfirmedForDrawer);
        }

        private void UpdatePendingVerifyOrConfirmForDrawer(int drawerNumber, bool newNeedsVerifyOrConfirmState)
        {
            var drawerState = DrawerStates.FirstOrDefault(s => s.Id == drawerNumber);

            // An unknown drawer number is ignored. A refresh is requested only when the flag
            // actually changes, so repeated identical reports cause no database work.
            if (drawerState != null && drawerState.HasPendingVerifyOrConfirm != newNeedsVerifyOrConfirmState)
            {
                drawerState.HasPendingVerifyOrConfirm = newNeedsVerifyOrConfirmState;

                RefreshDrawerConditions();
            }
        }

        #endregion

        #region Debug/Hack

        /// <summary>
        /// Public entry point that marks every drawer as having a bad scan.
        /// </summary>
        public void MarkAllDrawersSuspect()
        {
            MarkAllDrawersBadScan();
        }

        private void MarkAllDrawersBadScan()
        {
            foreach (var ds in DrawerStates)
            {
                ds.IsGoodScan = false;

                // Pending incomplete-scan logs are dropped, so none of them is written at the next
                // logout. Unlike a bad close, no nag sound is started here.
                ds.PendingIncompleteScanEventLog = null;

                ds.Refresh();
            }

            // The status is set to bad directly instead of being computed from the drawers, then
            // the new flags are saved to the database.
            DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.BadDrawerState, mInfo,
            mInfo.Device.ToolId.Value, true);

            UpdateBadScanInDb();
        }

        #endregion
    }
}
