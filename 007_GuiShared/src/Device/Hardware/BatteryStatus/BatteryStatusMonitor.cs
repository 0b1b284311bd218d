/*
 * Turns hardware battery reports into an Ok, Low or Critical state and records it. It also logs
 * status and per-slot battery events, runs a self-rescheduling power check, and exposes view-model
 * data for the battery list and battery replace mode. BatteryStatusUpdated is the entry point. It
 * assigns Status, which rebuilds BatteryCollection and the error text. It then logs, plays AC
 * sounds, writes any state change to the database as tool statuses, and runs the shutdown checks.
 * The first update creates both timers. After that the power-check timer re-arms itself in its
 * finally block and may cut a shutdown grace period short. SetHardwareInterface must be called
 * before eject requests can reach hardware. Dispose unsubscribes from log rollover and disposes
 * the timers.
 */
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.ViewModels;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Database;
using Common.Timers;
using Database.Getters;
using Database.ChangeLogging;
using ToolControlSystem.Wcf;
using Database.Validators;
using System.Data.Common;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    /// <summary>
    /// Holds state shared between the hardware callback path and the power-check timer callback:
    /// the cached state, Status, the grace flags and the per-slot event memory.
    /// </summary>
    public class BatteryStatusMonitor : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Ordered from best to worst. Low is stored as the LowBattery tool status and Critical as
        /// BatteryCritical; Ok stores no status.
        /// </summary>
        public enum BatteryStatusStates
        {
            Ok, Low, Critical,
        }

        /// <summary>
        /// Created on the first status update and restarted by LogStatus after every write, so a
        /// timed status log follows 15 minutes after the most recent one.
        /// </summary>
        private OneShotTimer mLogTimer;
        private const int STATUS_LOG_TIMEOUT_MSEC = 15 * 60 * 1000; // 15 minutes

        /// <summary>
        /// Created and started on the first status update. OnPowerCheckTimerElapsed restarts it
        /// with an interval chosen from the current status.
        /// </summary>
        private OneShotTimer mPowerCheckTimer;
        /// <summary>
        /// Shortest and default power-check interval; it is used whenever no branch picks a longer
        /// one.
        /// </summary>
        private const int POWER_CHECK_TIMEOUT_MINIMUM_SEC = 30; // safety net

        private readonly IDeviceInfoBase mInfo;

        /// <summary>
        /// Seeded from the database in the constructor, so the first hardware update writes the
        /// database only if the live state differs from the stored one.
        /// </summary>
        private BatteryStatusStates mCurrentBatteryStatusState = BatteryStatusStates.Ok;
        public BatteryStatusStates BatteryStatus
        {
            get { return mCurrentBatteryStatusState; }
        }
        #region Eject Mode
        /// <summary>
        /// Stays null until SetHardwareInterface is called; while null, every eject request ends as
        /// Failed_SimulatorTool.
        /// </summary>
        private IMainHwInterface mHwInterface;
        public ICommand SetBatteryEjectModeCommand { get; }
        
        /// <summary>
        /// Index into Status.BatteryStatuses. It may point past the end after the battery count
        /// shrinks, in which case SelectedBattery returns null.
        /// </summary>
        private int mSelectedBatteryIndex;
        public ObservableCollectionRangeBase<BatteryDisplay> BatteryCollection { get; }
        /// <summary>
        /// Keeps BatteryCollection in step with Status.BatteryStatuses. Equal counts, for example 4
        /// shown and 4 reported, take the in-place path, which swaps each item and raises a
        /// per-item refresh. Any other count clears the collection and adds the new list. Both
        /// paths put back the index held before the change and then recompute ErrorDisplay.
        /// </summary>
        private void UpdateBatteryCollection()
        {
            if (BatteryCollection?.Count == Status?.BatteryStatuses?.Length)
            {
                // Captured because changing the collection can push a new index through bindings;
                // restoring it also raises SelectedBattery for the new battery object.
                var prevSelectedBatteryIndex = mSelectedBatteryIndex;
                
                // update existing batteries
                BatteryCollection.ModifyCollection(items =>
                {
                    for (var i = 0; i < Status.BatteryStatuses.Length; i++)
                    {
                        var oldBattery = items[i];
                        items[i] = Status.BatteryStatuses[i];
                        // Given both the old and new item so the collection can raise a replace
                        // notice for that one position instead of a full reset.
                        BatteryCollection.RefreshSingleItem(i, oldBattery, Status.BatteryStatuses[i]);
                    }
                });

                // Re-assigning raises SelectedBatteryIndex and SelectedBattery even though the
                // number is unchanged, so bound views pick up the replaced object.
                SelectedBatteryIndex = prevSelectedBatteryIndex;
            }
            else
            {
                var prevSelectedBatteryIndex = mSelectedBatteryIndex;
                
                // add batteries
                BatteryCollection.ClearAndAddRange(Status.BatteryStatuses.ToList());
                
                SelectedBatteryIndex = prevSelectedBatteryIndex;
            }

            // Runs even when the index did not change, because the selected battery's error flags
            // or AC presence may have changed.
            ErrorDisplayRefresh();
        }

        /// <summary>
        /// Read live from Status rather than from BatteryCollection. A null Status or array counts
        /// as length 0, so any index then yields null.
        /// </summary>
        public BatteryDisplay SelectedBattery
        {
            get
            {
                if (mSelectedBatteryIndex < 0 || mSelectedBatteryIndex >= (Status?.BatteryStatuses?.Length ?? 0)) return null;
                return Status?.BatteryStatuses?[mSelectedBatteryIndex];
            }
        }
        public int SelectedBatteryIndex
        {
            get { return mSelectedBatteryIndex; }
            set
            {
                // A value of -1 is ignored and the previous index is kept.
                if (value == -1) return;
                mSelectedBatteryIndex = value;
                OnPropertyChanged("SelectedBatteryIndex");
                OnPropertyChanged("SelectedBattery");
                // Recomputed on every accepted set, so the text always follows the newly selected
                // battery.
                ErrorDisplayRefresh();
            }
        }

        private string mErrorDisplay;
        public string ErrorDisplay
        {
            get { return mErrorDisplay; }
            set
            {
                // Raises ErrorDisplay only on a real change, so the frequent refreshes do not spam
                // the binding.
                if (mErrorDisplay != value)
                {
                    mErrorDisplay = value;
                    OnPropertyChanged("ErrorDisplay");
                }
            }
        }
        /// <summary>
        /// Picks one message for the selected battery by priority. No selection gives null. A
        /// charge error that can be cleared by discharging comes next. Any other error or power
        /// fault gives the support text. Otherwise the message is null. The first matching case
        /// wins, so a battery with both a recoverable charge error and HasError shows only the
        /// recovery text.
        /// </summary>
        private void ErrorDisplayRefresh()
        {
            if (SelectedBattery == null)
            {
                ErrorDisplay = null;
                return;
            }
        
            if (SelectedBattery.CanClearChargeErrorByDischarging)
            {
                // With AC connected the user is told to remove AC power; without it, recovery by
                // discharging is already under way.
                if (Status.AC_Present)
                {
                    ErrorDisplay = GUIStrings.BatteryChargeErrorRemoveACPower;
                }
                else
                {
                    ErrorDisplay = GUIStrings.BatteryChargeErrorRecoveryActive;
                }
                return;
            }

            if (SelectedBattery.HasError || SelectedBattery.BatteryState.HasPowerFault())
            {
                // The phone number is looked up from device resources on each refresh; `as string`
                // yields null for a non-string resource, and concatenation then leaves only the
                // prefix and a space.
                var techSupport = mInfo.GetResource("BrandedPhone_TechSupport") as string;
                ErrorDisplay = GUIStrings.ContactTechSupport + " " + techSupport;
                return;
            }

            ErrorDisplay = null;
        }
        #endregion

        /// <summary>
        /// Opens a details overlay that receives this monitor and the device info.
        /// </summary>
        public ICommand LaunchDetailsScreenCommand { get; }
        
        private bool mIsEjectMode;
        /// <summary>
        /// Label for the replace-mode button: Start while not in eject mode, Cancel while in it.
        /// </summary>
        public string EjectModeCommandString
        {
            get
            {
                if (!mIsEjectMode) return GUIStrings.Start + ": " + GUIStrings.BatteryReplaceMode;
                return GUIStrings.Cancel + ": " + GUIStrings.BatteryReplaceMode;
            }
        }
        public bool IsEjectMode
        {
            get { return mIsEjectMode; }
            set
            {
                // Always raises both notifications, even when the value is unchanged, so the
                // button label is re-read with the mode.
                mIsEjectMode = value;
                OnPropertyChanged("IsEjectMode");
                OnPropertyChanged("EjectModeCommandString");
            }
        }

        /// <summary>
        /// Set before a request goes out and cleared by OnHwSetBatteryEjectModeResult; the command
        /// factory is given this flag and its negation to decide CanExecute.
        /// </summary>
        bool mEjectCommandExecuting;
        public bool EjectCommandExecuting
        {
            get { return mEjectCommandExecuting; }
            set
            {
                mEjectCommandExecuting = value;
                OnPropertyChanged("EjectCommandExecuting");
            }
        }

        private string mSystemInfo;
        public string SystemInfo 
        {
            get { return mSystemInfo; }
            set
            {
                mSystemInfo = value;
                OnPropertyChanged("SystemInfo");
            }
        }

        /// <summary>
        /// Reads the stored battery state from the database, which opens a connection and may
        /// write, before any hardware data arrives. It then subscribes to log rollover, which
        /// Dispose undoes, and builds the collection and both commands from the device's factories.
        /// </summary>
        public BatteryStatusMonitor(IDeviceInfoBase info)
        {
            mInfo = info;

            // Refreshed again on every status update in BatteryStatusUpdated.
            SystemInfo = mInfo.IdAndTimeStamp();

            mCurrentBatteryStatusState = DetermineBatteryStatusStateFromDb();
            Log.Write($"Battery status from db was {mCurrentBatteryStatusState}");

            // Paired with the unsubscribe in Dispose; without it the log would keep this instance
            // alive and call into it.
            Log.LogRolloverEvent += OnLogRolloverEvent;
            #region Eject Mode
            BatteryCollection = mInfo.ObservableCollectionFactory.Create<BatteryDisplay>();

            // Runs the eject toggle in the background overlay handler, with CanExecute driven by
            // EjectCommandExecuting through the selector and negation passed here.
            SetBatteryEjectModeCommand = mInfo.CommandFactory.Create(
                x => SetBatteryEjectModeCommandExecute(),
                this,
                x => x.EjectCommandExecuting,
                x => !x,
                ConditionLocations.BATTERY_EJECT_MODE_COMMAND,
                HandlerType.DisplayOverlay_Background,
                true);

            // A new overlay view model is created on every execution.
            LaunchDetailsScreenCommand = mInfo.CommandFactory.Create(x => new BatteryDetailsOverlayVM(this, mInfo).Launch(),
                ConditionLocations.BATTERY_DETAILS_COMMAND,
                HandlerType.DisplayOverlay_Background,
                true,
                true);
            #endregion
        }

        #region Eject Mode

        /// <summary>
        /// Starts a mode change. The result always arrives through OnHwSetBatteryEjectModeResult,
        /// either from the hardware callback or at once when no hardware is set, and that method
        /// clears EjectCommandExecuting again.
        /// </summary>
        private void SetBatteryEjectModeCommandExecute()
        {
            EjectCommandExecuting = true;
            if (mHwInterface != null)
            {
                // Asks for the opposite of the current mode. IsEjectMode is flipped only when the
                // result is Success, and the command stays disabled while
                // EjectCommandExecuting is true.
                mHwInterface.SetBatteryEjectMode(!mIsEjectMode, true, OnHwSetBatteryEjectModeResult);
            }
            else
            {
                // Simulated Status Update...
                OnHwSetBatteryEjectModeResult(ConditionCodes.Failed_SimulatorTool);
            }
        }

        /// <summary>
        /// On any code but Success, shows an error overlay for that code and leaves the mode
        /// unchanged. On Success, flips IsEjectMode. In both cases it re-enables the command and
        /// raises a change for it so CanExecute is asked again.
        /// </summary>
        private void OnHwSetBatteryEjectModeResult(ConditionCodes result)
        {
            if (result != ConditionCodes.Success)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.INVALID_LOCATION), mInfo).Launch();
            }
            else
            {
                IsEjectMode = !IsEjectMode;
            }
            EjectCommandExecuting = false;
            OnPropertyChanged("SetBatteryEjectModeCommand"); // for CanExecute
        }

        /// <summary>
        /// Can be called at any time; requests made before it fall back to the simulated failure
        /// path.
        /// </summary>
        public void SetHardwareInterface(IMainHwInterface hw)
        {
            mHwInterface = hw;
        }
        #endregion

        // Called at GUI startup
        private BatteryStatusStates DetermineBatteryStatusStateFromDb()
        {
            // The database stores states as tool statuses. BatteryCritical means critical and
            // LowBattery means low. A tool with both is read as critical, and the stale LowBattery
            // status is cleared below, after the connection is closed.
            bool powerFaultPreviouslyDetected = false;

            // Assigned in every branch below, so the compiler's definite-assignment check
            // guarantees a value at the return.
            BatteryStatusStates state;

            using (var dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConn.Open();

                // A null ToolId is passed as -1 to the filter.
                var toolStatuses = new WcfToolStatusGetter(dbConn).FilterByToolId(mInfo.Device.ToolId ?? -1);
                // True when any LowBattery status row exists for the tool; this decides between
                // Low and Ok, and between a plain Critical and a Critical that needs cleanup.
                bool hasPowerFault = toolStatuses.Any(s => s.StatusID == (int)ToolStatuses.LowBattery);
                if (toolStatuses.Any(s => s.StatusID == (int)ToolStatuses.BatteryCritical))
                {
                    state = BatteryStatusStates.Critical;
                    // Only the both-statuses case sets the flag, so the LowBattery cleanup runs
                    // only when Critical already covers the tool.
                    if (hasPowerFault) powerFaultPreviouslyDetected = true;
                }
                else if (hasPowerFault)
                {
                    state = BatteryStatusStates.Low;
                }
                else
                {
                    state = BatteryStatusStates.Ok;
                }
            }

            if (powerFaultPreviouslyDetected)
            {
                // Passes false for LowBattery, the same flag position that ReportBatteryChanges
                // fills with whether any error exists.
                DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.LowBattery, mInfo, mInfo.Device.ToolId.Value, true);
            }

            return state;

        }

        /// <summary>
        /// AC present always gives Ok. On battery with the double UPS, it uses estimated minutes:
        /// under 45 is Critical and under 75 is Low. For example, an average usable charge of 5%
        /// gives 50 minutes, which is Low. Other configurations use ExternalBatteryChargeMax and
        /// the UPS battery's usable charge. Critical needs both under 1500 and under 50. Low needs
        /// the external value under 2100 when external batteries exist, or the internal value under
        /// 75 when they do not.
        /// </summary>
        BatteryStatusStates DetermineBatteryStatusStateFromBatteryControlStatus(BatteryControlStatus status)
        {
            BatteryStatusStates state;

            if (!status.AC_Present)
            {
                if (status.Config == BatteryControlConfig.Double_UPS_Only)
                {
                    // Worked values: 4% average gives (int)(4 × 10.135…) = 40 minutes, which is
                    // Critical; 8% gives 81 minutes, which is Ok.
                    var remainingMinutes = CalculateRemainingUpsBatteryPowerMinutes(status);
                    if (remainingMinutes < 45)
                    {
                        state = BatteryStatusStates.Critical;
                    }
                    else if (remainingMinutes < 75)
                    {
                        state = BatteryStatusStates.Low;
                    }
                    else
                    {
                        state = BatteryStatusStates.Ok;
                    }
                }
                else
                {
                    var extMaxPerc = status.ExternalBatteryChargeMax;
                    // No UPS battery counts as 0% internal charge, which alone meets the internal
                    // half of the Critical test.
                    var InternalPerc = status.UPS_Battery?.UsableChargePercentage ?? 0;

                    // For example, external 1400 and internal 60 is not Critical; with external
                    // batteries present, 1400 < 2100 then makes it Low.
                    if (extMaxPerc < 1500 && InternalPerc < 50)
                    {
                        state = BatteryStatusStates.Critical;
                    }
                    else if ((status.HasExternalBatteries && extMaxPerc < 2100) ||
                        (!status.HasExternalBatteries && InternalPerc < 75))
                    {
                        state = BatteryStatusStates.Low;
                    }
                    else
                    {
                        state = BatteryStatusStates.Ok;
                    }
                }
            }
            else
            {
                state = BatteryStatusStates.Ok;

            }

            return state;
        }

        /// <summary>
        /// Passes a null description; LogStatus restarts the timer, so this keeps the periodic log
        /// going.
        /// </summary>
        void OnLogTimerElapsed()
        {
            LogStatus(Status, null);
        }

        /// <summary>
        /// Unsubscribes first so a rollover during disposal no longer reaches this instance; the
        /// timers are nulled so the ?. calls elsewhere do nothing afterwards.
        /// </summary>
        public void Dispose()
        {
            Log.LogRolloverEvent -= OnLogRolloverEvent;
            if (mLogTimer != null)
            {
                mLogTimer.Dispose();
                mLogTimer = null;
            }
            if (mPowerCheckTimer != null)
            {
                mPowerCheckTimer.Dispose();
                mPowerCheckTimer = null;
            }
        }

        /// <summary>
        /// Writes the current status again on log rollover so the new log holds it; nothing is
        /// written before the first hardware update.
        /// </summary>
        void OnLogRolloverEvent()
        {
            if (Status != null)
            {
                LogStatus(Status, null);
            }
        }

        private BatteryControlStatus mStatus;
        /// <summary>
        /// Has no equality check: every assignment, including the same object, raises Status and
        /// rebuilds BatteryCollection and ErrorDisplay.
        /// </summary>
        public BatteryControlStatus Status 
        {
            get { return mStatus; }
            set
            {
                mStatus = value;
                OnPropertyChanged("Status");
                UpdateBatteryCollection();
            }
        }

        /// <summary>
        /// Handles each hardware report in this order. First it assigns Status so the UI reflects
        /// the new data. It then logs the first report or any loggable change, updates the database
        /// when the derived state moves, refreshes SystemInfo and runs the shutdown checks. Last,
        /// it publishes a notable-change event when the report was the first, had a loggable change
        /// or changed the state.
        /// </summary>
        public void BatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            var prevStatus = Status;
            bool notableChange = false;

            Status = newStatus;

            if (prevStatus == null)
            {
                // Initial callback notifications
                notableChange = true;
                // Created here but first started inside LogStatus below, which stops and starts it
                // around each write.
                mLogTimer = new OneShotTimer(OnLogTimerElapsed, STATUS_LOG_TIMEOUT_MSEC);

                // The first power check runs 30 seconds after the first report; later intervals
                // are chosen by OnPowerCheckTimerElapsed.
                mPowerCheckTimer = new OneShotTimer(OnPowerCheckTimerElapsed, POWER_CHECK_TIMEOUT_MINIMUM_SEC * 1000);
                mPowerCheckTimer.Start();
                LogStatus(newStatus, "INITIAL BATTERY STATUS");
            }
            else if (prevStatus.HasLoggableChange(newStatus))
            {
                // Only differences that HasLoggableChange reports lead to a log write and a
                // notable change; other differences update the UI alone.
                LogStatus(newStatus, "BATTERY STATUS CHANGED");
                notableChange = true;

                // audio
                if (newStatus.AC_Present != prevStatus.AC_Present)
                {
                    // Sounds are played only when AC presence flips between two reports, never on
                    // the first report.
                    if (newStatus.AC_Present)
                    {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PowerFromACSupplyRestored));
                    }
                    else
                    {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PowerFromACSupplyLost));
                    }
                }
            }

            // state status
            var newBatteryStatusState = DetermineBatteryStatusStateFromBatteryControlStatus(Status);
            // The state is derived from the live status on every call, but the database is touched
            // only when it differs from the cached state.
            if (newBatteryStatusState != mCurrentBatteryStatusState)
            {
                notableChange = true;

                Log.Write($"Updating db battery status");

                // Given the old and new tool-status lists; Ok maps to null, so a move from Ok to
                // Low passes null and a LowBattery list.
                DeviceStatusHelper.Change(
                    mInfo, mInfo.DeviceLocation.Id, mInfo.Device.ToolId,
                    BatteryStateToToolStatusUpdate(mCurrentBatteryStatusState), BatteryStateToToolStatusUpdate(newBatteryStatusState)
                );
                
                // Updated after the database call, so an exception from Change leaves the old
                // state cached and the next report tries the same change again.
                mCurrentBatteryStatusState = newBatteryStatusState;
            }

            SystemInfo = mInfo.IdAndTimeStamp();

            // Runs after the state update, on every report, including ones with no notable change.
            CheckForShutdownEvent(newStatus);

            if (notableChange)
            {
                // Published at most once per report, whatever number of reasons set the flag.
                mInfo.EventManager.GetEvent<BatteryStatusNoteableChangeEvent>().Publish(this);
            }
        }

        /// <summary>
        /// Longest gap between repeated "remove AC power" prompts while a recoverable charge error
        /// waits on AC.
        /// </summary>
        private const int UNPLUG_AC_POWER_MAX_DELAY_SECONDS = 30 * 60;  // 30 minutes
        /// <summary>
        /// Starts at the maximum so the first qualifying tick prompts at once: 1800 + 30 = 1830
        /// &gt; 1800.
        /// </summary>
        private int mSecondsSinceLastUnplugACPowerPrompt = UNPLUG_AC_POWER_MAX_DELAY_SECONDS;

        /// <summary>
        /// Set when BatteryLow is published and cleared when the shutdown condition clears, so
        /// BatteryLow and its cancel are each sent once per episode.
        /// </summary>
        private bool mLowBatteryShutdownPending = false;
        /// <summary>
        /// These two flags are written by both the report path and the power-check timer path;
        /// together they form the grace-period state.
        /// </summary>
        private volatile bool mShutdownGracePending = false;
        private volatile bool mShutdownGraceExpired = false;
        /// <summary>
        /// Runs a small shutdown state machine. A null check result does nothing. A cleared
        /// condition resets the grace flags and cancels a pending low shutdown. A new shutdown
        /// condition starts a grace period that lasts until the next power-check tick. After grace
        /// expires, shutdown requests are published.
        /// </summary>
        private void CheckForShutdownEvent(BatteryControlStatus status)
        {
            // ShutdownCheck returns a nullable pair of flags: whether to shut down and whether the
            // shortage is critical.
            var shutdownCheck = status == null ? null : BatteryShutdownConstants.ShutdownCheck(status);

            if (shutdownCheck == null) return;

            if (shutdownCheck.Value.shutdown == false)
            {
                // Clearing both flags means a later shutdown condition starts a fresh grace
                // period.
                mShutdownGracePending = false;
                mShutdownGraceExpired = false;

                // A low-battery shutdown was requested earlier and the condition has now cleared.
                // A BatteryShutdownCancel request is published here, once, and the pending flag is
                // cleared.
                if (mLowBatteryShutdownPending)
                {
                    mLowBatteryShutdownPending = false;
                    mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(
                        ShutdownTypes.BatteryShutdownCancel,
                        "BatteryStatusMonitor"
                    ));
                }
                
                return;
            }

            // While grace is pending and not expired, repeated reports return here without
            // publishing anything.
            if (!mShutdownGraceExpired)
            {
                if (!mShutdownGracePending)
                {
                    Log.Write(Log.Type.Warning, "Pending battery shutdown grace period beginning");
                    // Runs the power check at once, which restarts the timer with a freshly chosen
                    // interval, so the grace period lasts one interval (30 to 180 seconds). The
                    // pending flag is set only after this call so the call itself does not expire
                    // the grace.
                    OnPowerCheckTimerElapsed();
                    mShutdownGracePending = true;
                }

                return;
            }

            // In a critical shortage, BatteryCritical is published on every call once grace has
            // expired. BatteryLow is published only once, until the condition clears.
            if (shutdownCheck.Value.critical)
            {
                mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(
                    ShutdownTypes.BatteryCritical,
                    "BatteryStatusMonitor"
                ));
            }
            else
            {
                if (!mLowBatteryShutdownPending)
                {
                    mLowBatteryShutdownPending = true;
                    mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(
                        ShutdownTypes.BatteryLow,
                        "BatteryStatusMonitor"
                    ));
                }
            }

        }

        /// <summary>
        /// Maps a state to the tool statuses it should hold; Ok maps to null, meaning none, and an
        /// unknown enum value throws.
        /// </summary>
        private List<ToolStatuses> BatteryStateToToolStatusUpdate(BatteryStatusStates state)
        {

            switch (state)
            {
                case BatteryStatusStates.Critical:
                    return new List<ToolStatuses> { ToolStatuses.BatteryCritical };
                case BatteryStatusStates.Low:
                    return new List<ToolStatuses> { ToolStatuses.LowBattery };
                case BatteryStatusStates.Ok:
                    return null;
                default:
                    throw new NotImplementedException(state.ToString());
            }
        }

        /// <summary>
        /// Stops the periodic log timer, writes the status text, reports per-battery changes and
        /// tool statuses, and stores the status in the database. It then restarts the timer so the
        /// next timed write counts from now. ReportBatteryChanges reads mInfo.Device.ToolId.Value,
        /// so this needs a tool id.
        /// </summary>
        private void LogStatus(BatteryControlStatus statusToLog, String eventDescription)
        {
            mLogTimer?.Stop();

            Log.Write(statusToLog.LogInfo(eventDescription));

            ReportBatteryChanges(statusToLog.BatteryStatuses);

            // Write log to database for server
            new BatteryStatusDeviceUpdater(statusToLog, mInfo.EventInfo).ManageUpdate(
                new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow),
                        mInfo.EventManager, true // already on the GUI thread
                    );

            mLogTimer?.Start();
        }

        /// <summary>
        /// Memory for one battery slot between reports: the last battery seen, its last valid
        /// serial, and the UTC time each error kind was last logged, which limits how often events
        /// repeat.
        /// </summary>
        private class BatterySlotEventInfo
        {

            public BatterySlotEventInfo(BatteryDisplay battery)
            {
                Battery = battery;
            }

            private BatteryDisplay mBattery;

            public BatteryDisplay Battery
            {
                get => mBattery;
                // LastValidSerialNumber follows the battery only when the serial validator returns
                // null, meaning no error; an invalid serial leaves the previous one in place.
                set
                {
                    mBattery = value;
                    if (WcfBatteryValidator.ValidateSerialNumber(Battery?.SerialNumber) == null)
                    {
                        LastValidSerialNumber = Battery.SerialNumber;
                    }
                }
            }
            public String LastValidSerialNumber { get; private set; }
            /// <summary>
            /// Null means never logged, or reset by a serial change; PwrFault is not part of that
            /// reset.
            /// </summary>
            public DateTime? ChargeErr { get; set; }
            public DateTime? FailedErr { get; set; }
            public DateTime? PwrFault { get; set; }

            public DateTime? DataInvalid { get; set; }
        }

        /// <summary>
        /// Keyed by (slot, is-UPS) so UPS slot 1 and external slot 1 are tracked apart; null until
        /// the first ReportBatteryChanges, which seeds it from the database.
        /// </summary>
        private Dictionary<(int, bool), BatterySlotEventInfo> mBatterySlotEventInfoDictionary = null;

        static (int, bool) BatterySlot(WcfBattery battery) => (battery.Slot, battery.UpsSlot);

        /// <summary>
        /// First sets or clears the BatteryError tool status with a text list of the failing
        /// batteries. Then, for each slot, it compares the report with the last snapshot to build
        /// eject, insert and error events. Power faults are gathered into one event. All events are
        /// saved in a single call.
        /// </summary>
        private void ReportBatteryChanges(BatteryDisplay[] batteries)
        {
            // Only batteries shown in the user display count toward BatteryError, for example UPS
            // slot 1 with a charge error.
            var errorBatteries = batteries
                .Where(b => b.ShowInUserDisplay && (b.HasError || b.BatteryState.HasPowerFault())).ToList();

            // Each line reads "UPS1: state" for a UPS slot or "2: state" for an external slot,
            // because a null prefix renders as empty text.
            DeviceStatusHelper.UpdateDeviceStatusState(
                errorBatteries.Any(),
                ToolStatuses.BatteryError,
                mInfo, mInfo.Device.ToolId.Value,
                false,
                String.Join(Environment.NewLine, errorBatteries.Select(b => $"{(b.UpsSlot ? "UPS" : null)}{b.Slot}: {b.BatteryStateDisplay}")),
                true
            );

            if (mBatterySlotEventInfoDictionary == null)
            {
                // First time, initialize event dictionary with last known battery status.
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // Seeds the slot memory from the last stored batteries, leaving out any with a
                    // data error, so the first report after start is compared with stored data.
                    var batts = new WcfBatteryGetter(conn).GetAll().Select(b => b.Clone<BatteryDisplay>()).Where(b => !b.HasDataError).ToList();
                    mBatterySlotEventInfoDictionary = new Dictionary<(int, bool), BatterySlotEventInfo>();
                    foreach (var b in batts)
                    {
                        mBatterySlotEventInfoDictionary.Add(BatterySlot(b), new BatterySlotEventInfo(b));
                    }
                }
            }

            List<WcfEventLog> eventLogs = new List<WcfEventLog>();
            var pwrFaultBatteries = new List<(bool upsSlot, int slot, BatterySlotEventInfo battInfo)>();

            // Minimum gap between repeats of the same error event for one slot: 170 hours, just
            // under a week.
            var errPeriod = 170; // hours; slightly < 7 days

            foreach (var battery in batteries)
            {

                // A slot never seen before gets an entry with no battery, so wasPresent is false
                // and a present battery yields an insertion event.
                if (!mBatterySlotEventInfoDictionary.TryGetValue(BatterySlot(battery), out var batterySlotEventInfo))
                {
                    batterySlotEventInfo = new BatterySlotEventInfo(null);
                    mBatterySlotEventInfoDictionary.Add(BatterySlot(battery), batterySlotEventInfo);
                }
                var wasPresent = (batterySlotEventInfo.Battery?.BatteryState.IsBatteryPresent() ?? false);
                var isPresent = battery.BatteryState.IsBatteryPresent();

                // A battery counts as valid only if it is present and has no data error.
                var wasValid = wasPresent && !batterySlotEventInfo.Battery.HasDataError;
                var isValid = isPresent && !battery.HasDataError;

                // A present battery with bad data has its validation errors and charge values
                // written to the text log as a warning; no database event is added here.
                if (isPresent && !isValid)
                {
                    var errors = WcfBatteryValidator.Validate(battery);
                    string data = "";
                    data += $"\r\nLoadPercent: {battery.ChargePercentage}";
                    data += $"\r\nExternalBattery: {!battery.UpsSlot}";
                    if (battery.UsableChargePercentage != null)
                    {
                        data += $"\r\nUsableChargePercentage: {battery.UsableChargePercentage}";
                    }

                    Log.Write(Log.Type.Warning, "\r\nBattery Validation Errors:\r\n" +
                        String.Join(Environment.NewLine, errors
                            .Select(e => "- " + e.ToDisplayString())) +
                            data +
                            "\r\n");
                }

                // If battery S/N changed, start over
                var prevLastValidSerialNumber = batterySlotEventInfo.LastValidSerialNumber;
                // Invalid data falls back to the last valid serial so a bad read is not taken as a
                // swap. For example, last valid "A" with an invalid read stays "A" and no change
                // is seen; a valid "B" is a change.
                var currentLastValidSerialNumber = isValid ? battery.SerialNumber : batterySlotEventInfo.LastValidSerialNumber;
                var snChange = currentLastValidSerialNumber != null && prevLastValidSerialNumber != null &&
                    !currentLastValidSerialNumber.Equals(prevLastValidSerialNumber);

                // Clearing the error stamps lets the new battery's errors be logged at once
                // instead of waiting out the 170 hours.
                if (snChange)
                {
                    batterySlotEventInfo.ChargeErr = null;
                    batterySlotEventInfo.FailedErr = null;
                    batterySlotEventInfo.DataInvalid = null;
                }

                // ejection
                if (wasPresent && !isPresent || snChange)
                {
                    // && binds tighter than ||, so an ejection is logged when the battery
                    // disappeared or the serial changed; a serial change logs both an ejection and
                    // an insertion.
                    string serial = wasValid ? batterySlotEventInfo.Battery.SerialNumber : "ERROR";  // if the data is bad and this happens, just say error
                    eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.Ejected(null, serial, battery.Slot, battery.UpsSlot, mInfo.EventInfo));
                }

                // insertion
                if (isPresent && !wasPresent || snChange)
                {
                    // Mirrors the ejection test: logged when a battery appeared or the serial
                    // changed.
                    string serial = isValid ? battery.SerialNumber : "ERROR";   // if the data is bad and this happens, just say error
                    eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.Inserted(null, serial, battery.Slot, battery.UpsSlot, mInfo.EventInfo));
                }

                // error changes

                string serialForErrorEvent = "ERROR";
                // Current valid data uses the current serial; otherwise a battery present last
                // time lends its serial with a "?" appended; with neither, the text stays "ERROR".
                if (isValid)
                {
                    serialForErrorEvent = battery.SerialNumber;
                }
                else if (wasPresent) // prefer wasPresent instead of wasValid, in case we've cleared the battery between last log and now.  since wasPresent is true, we know there was a S/N back then (unless we're in hardware sim)
                {
                    serialForErrorEvent = batterySlotEventInfo.Battery.SerialNumber + "?"; // mark serial with ? so our event planner knows this was on the line that was cut off
                }

                // Power faults are only gathered here and reported together after the loop.
                if (battery.BatteryState.HasPowerFault() && battery.ShowInUserDisplay)
                {
                    pwrFaultBatteries.Add((battery.UpsSlot, battery.Slot, batterySlotEventInfo));
                }

                // Error events need a present battery, and each kind is logged at most once per
                // errPeriod per slot. For example, logged at T, skipped at T+100h and logged again
                // at T+170h while the error persists.
                if (isPresent)
                {
                    if ((batterySlotEventInfo.ChargeErr == null || 
                        DateTime.UtcNow.Subtract((DateTime)batterySlotEventInfo.ChargeErr).TotalHours >= errPeriod) &&
                            battery.HasChargeError)
                    {
                        // ChargeErr is not stamped when skipped, so the charge error is logged as
                        // soon as the failed error clears.
                        if (!battery.HasFailedError) // do not log charge error if also have failed error
                        {
                            eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.BatteryChargeError(null, serialForErrorEvent, battery.Slot, battery.UpsSlot, mInfo.EventInfo));
                            batterySlotEventInfo.ChargeErr = DateTime.UtcNow;
                        }
                    }

                    if ((batterySlotEventInfo.FailedErr == null ||
                        DateTime.UtcNow.Subtract((DateTime)batterySlotEventInfo.FailedErr).TotalHours >= errPeriod) &&
                            battery.HasFailedError)
                    {
                        eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.BatteryFailedError(null, serialForErrorEvent, battery.Slot, battery.UpsSlot, mInfo.EventInfo));
                        batterySlotEventInfo.FailedErr = DateTime.UtcNow;
                    }

                    if ((batterySlotEventInfo.DataInvalid == null ||
                        DateTime.UtcNow.Subtract((DateTime)batterySlotEventInfo.DataInvalid).TotalHours >= errPeriod) &&
                            battery.HasDataError)
                    {
                        eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.DataInvalid(null, serialForErrorEvent, battery.Slot, battery.UpsSlot, mInfo.EventInfo));
                        batterySlotEventInfo.DataInvalid = DateTime.UtcNow;
                    }
                }

                // Stored as the previous snapshot for the next report after all comparisons; the
                // Battery setter also updates LastValidSerialNumber from it.
                batterySlotEventInfo.Battery = battery.Clone();
            }

            // One event lists every faulted slot when any of them is unstamped or older than
            // errPeriod; all listed slots are then restamped, including ones reported recently.
            if (pwrFaultBatteries.Count > 0 &&
                pwrFaultBatteries.Any(pf => !pf.battInfo.PwrFault.HasValue || (DateTime.UtcNow.Subtract((DateTime)pf.battInfo.PwrFault).TotalHours >= errPeriod))
                )
            {
                eventLogs.Add(ToolControlSystem.EventLog.Events.Device.BatteryLogBuilder.BatteryPowerFaultError(null, pwrFaultBatteries.Select(pf => (pf.upsSlot, pf.slot)).ToList(), mInfo.EventInfo));
                pwrFaultBatteries.ForEach(pf => pf.battInfo.PwrFault = DateTime.UtcNow);
            }

            // Nothing is written when no event was built.
            if (eventLogs.Count != 0)
            {
                mInfo.SaveEventLogsToDatabase(eventLogs);
            }
        }
        
        /// <summary>
        /// Stops the timer and works out the next interval, defaulting to 30 seconds. It handles
        /// grace expiry, plays warning sounds and the buzzer, and repeats the unplug prompt. The
        /// finally block restarts the timer even after an exception or a null Status. It is also
        /// called directly by CheckForShutdownEvent.
        /// </summary>
        void OnPowerCheckTimerElapsed()
        {
            mPowerCheckTimer?.Stop();
            int nextIntervalSeconds = POWER_CHECK_TIMEOUT_MINIMUM_SEC;

            try
            {
                
                if (Status == null)
                {
                    Log.Write(Log.Type.Warning, $"Status unexpectedly NULL ... skipping all handling");
                    // expected re-trigger below in 'finally' clause
                    return;
                }

                // Setting the expired flag before the call lets CheckForShutdownEvent skip the
                // grace branch and publish a shutdown request.
                if (mShutdownGracePending)
                {
                    mShutdownGraceExpired = true;

                    Log.Write(Log.Type.Warning, "Pending battery shutdown grace period expired");
                    CheckForShutdownEvent(Status);
                }

                // Intervals and warnings vary only on battery power; with AC present the interval
                // stays at 30 seconds.
                if (!Status.AC_Present)
                {
                    if (Status.Config == BatteryControlConfig.Double_UPS_Only)
                    {
                        // Under the double UPS, a worse state polls more often: 120 s for low, 60 s
                        // for critical, and 30 s otherwise. The buzzer sounds on each tick while
                        // the state is not Ok.
                        if (mCurrentBatteryStatusState == BatteryStatusStates.Low)
                        {
                            nextIntervalSeconds = 120;
                        }
                        else if (mCurrentBatteryStatusState == BatteryStatusStates.Critical)
                        {
                            nextIntervalSeconds = 60;
                        }
                        
                        if (mCurrentBatteryStatusState != BatteryStatusStates.Ok)
                        {
                            mInfo.EventManager.GetEvent<BuzzerRequestEvent>().Publish(1);
                        }
                    }
                    else if (Status.Config == BatteryControlConfig.UPS_Only)
                    {
                        // On UPS-only systems on battery power, this sound plays on every tick
                        // while the check returns false.
                        if (!Status.CanClearUpsChargeErrorByDischarging())
                        {
                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorDetectedRemoveACPower));

                        }

                        // Warning for Smartlines
                        var intUPSPercentRemain = Status.UPS_Battery.ChargePercentage;
                        // Lower charge polls faster. For example, 55% gives 60 seconds, 65% gives
                        // 120 seconds and 72% gives 180 seconds.
                        if (intUPSPercentRemain < 50)
                        {
                            nextIntervalSeconds = POWER_CHECK_TIMEOUT_MINIMUM_SEC;
                        }
                        else if (intUPSPercentRemain < 60)
                        {
                            nextIntervalSeconds = 60;
                        }
                        else if (intUPSPercentRemain < 70)
                        {
                            nextIntervalSeconds = 120;
                        }
                        else
                        {
                            nextIntervalSeconds = 180;
                        }
                    }
                    else if (Status.Config != BatteryControlConfig.NoBatteriesOrUPS)
                    {
                        // Warning for Lite and MSL
                        var intExternalBatteryPercentage = Status.ExternalBatteryChargeMax;
                        // For example, 1800 gives 120 seconds and 1400 gives 60 seconds; 2100 or
                        // more keeps the 30-second default.
                        if (intExternalBatteryPercentage < 2100) // 75% full
                        {
                            // The warning sound is held back while the battery has a recoverable
                            // charge error.
                            if (!Status.BatteryHasRecoverableChargeError)
                            {
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorOnConnReplaceNoPower));
                            }

                            if (intExternalBatteryPercentage < 1500)
                            {
                                nextIntervalSeconds = 60;
                            }
                            else
                            {
                                nextIntervalSeconds = 120;
                            }
                        }
                    }
                }

                // reset prompt time when good to unplug
                if (Status.AC_Present && Status.ExternalBatteryHasRecoverableChargeError)
                {
                    // Adds the coming interval so the count tracks time since the last prompt.
                    // With 30-second ticks, the count starts at 30 after a prompt and passes 1800
                    // after 60 more ticks.
                    mSecondsSinceLastUnplugACPowerPrompt += nextIntervalSeconds;
                    if (mSecondsSinceLastUnplugACPowerPrompt > UNPLUG_AC_POWER_MAX_DELAY_SECONDS)
                    {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ConnectionCanBeReplacedPleaseRemovePower));
                        mSecondsSinceLastUnplugACPowerPrompt = nextIntervalSeconds;
                    }
                }
                else
                {
                    // Reset to the maximum so the next time the condition arises, the prompt plays
                    // on the first tick.
                    mSecondsSinceLastUnplugACPowerPrompt = UNPLUG_AC_POWER_MAX_DELAY_SECONDS;
                }

            }
            catch (Exception e)
            {
                // Logged and not rethrown, so the finally block still restarts the timer.
                Log.Write(e);
            }
            finally
            {
                // The timer is null after Dispose, so a tick that races disposal does not restart
                // it.
                mPowerCheckTimer?.Start(nextIntervalSeconds * 1000);
            }
        }

        /// <summary>
        /// Scales the average UPS usable charge to minutes. For example, 50% gives (int)(50 ×
        /// 10.135…) = 506; the cast truncates toward zero.
        /// </summary>
        public static int CalculateRemainingUpsBatteryPowerMinutes(BatteryControlStatus status)
        {
            return (int)(CalculateRemainingBatteryPercentage(status) * 10.13513513513);
        }

        public static double CalculateRemainingBatteryPercentage(BatteryControlStatus status)
        {
            // Only UPS-slot batteries that are present count; external batteries are ignored.
            var upsBatteries = status.BatteryStatuses.Where(b => b.UpsSlot && b.BatteryIsPresent).ToList();
            if (upsBatteries.Count > 0)
            {
                // Average usable charge of those batteries; for example, 40 and 60 give 50. With
                // none present the result is 0, which the caller turns into 0 minutes and
                // Critical.
                return upsBatteries.Sum(b => b.UsableChargePercentage) / upsBatteries.Count; // average
            }
            else
            {
                return 0;
            }
        }
    }
}
