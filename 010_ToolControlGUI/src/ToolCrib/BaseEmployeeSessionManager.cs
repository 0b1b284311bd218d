namespace ToolControlGUI.ToolCrib
{
    using Common;
    using Common.EventAggregator.Events;
    using Database;
    using Database.DisplayClasses;
    using Database.Getters;
    using GuiShared;
    using GuiShared.Device.Employees;
    using static GuiShared.Events;
    using GuiShared.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Threading;
    using ToolControlGUI.PersonalTools;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.InProcess;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// A base employee manager control structure - used primarily by tool crib and dashboard
    /// </summary>
    public class BaseEmployeeSessionManager
    {
        /// <summary>
        /// The display manager service and shared functions interface
        /// </summary>
        protected IDisplayManagerInfo mInfo;
        private readonly int? mLocalLocationId;
        private readonly WcfConfig mConfig;
        private readonly Action<string> mExitCallback;

        /// <summary>
        /// Common object locking for setting and reading the mIsCommitting bool var
        /// </summary>
        private readonly object mCommitLock = new object();

        /// <summary>
        /// The session employee BaseHardwarePages - subclasses override to customize
        /// </summary>
        /// <remarks>
        /// If the returned value is 'this' the user will be asked to log in
        /// </remarks>
        public virtual BaseEmployeeSessionManager HardwareLayer { get { return this; } }

        /// <summary>
        /// The employee in the session
        /// </summary>
        public WcfEmployee Employee { get; }

        /// <summary>
        /// True if the employee is logged in (they always are in this class)
        /// </summary>
        public bool IsEmployeeLoggedIn { get { return true; } }

        /// <summary>
        /// The list manager control containing the viewmodel for the tool list
        /// </summary>
        /// <remarks>
        /// This is based on the ToolDisplayListBox class and can be used to array the tool list contents
        /// </remarks>
        public ToolCribToolListVM ToolListManager { get; }

        /// <summary>
        /// A list of tools the employee has confirmed in this session and are not returned to the carousel
        /// </summary>
        /// <remarks>
        /// For example, PPE or personal tools
        /// </remarks>
        private readonly List<IToolDisplay> mConfirmedTools = new List<IToolDisplay>();

        /// <summary>
        /// This object manages the crib session and is common to tool crib and dashboard
        /// </summary>
        /// <param name="info">The display manager service and shared functions interface</param>
        /// <param name="exitCallback">The callback to return to the caller</param>
        /// <param name="responsibleEmployee">The employee in the session</param>
        /// <param name="deviceLocationId">The location of the device</param>
        /// <param name="config">The device configuration object</param>
        public BaseEmployeeSessionManager(IDisplayManagerInfo info, Action<string> exitCallback, WcfEmployee responsibleEmployee, int deviceLocationId, WcfConfig config)
        {
            mInfo = info;
            // Wraps the caller's callback so that every exit, including the one after a successful
            // commit, goes through the overridable ExitCallbackInvoke.
            mExitCallback = (sigString) => ExitCallbackInvoke(exitCallback, sigString);
            Employee = responsibleEmployee;
            mConfig = config;

            using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                db.Open();
                // Null when no device record is found for this machine; the commit process then
                // receives a null location.
                mLocalLocationId = (new WcfDeviceGetter(db).GetForCurrentDevice())?.InventoryLocationId;
            }

            CommitCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeSessionManager_ExecuteCommit)
            {
                ExecuteDelegate = (x) => ExecuteCommit(),
                CanExecuteDelegate = (x) => true
            };

            ToolListManager = new ToolCribToolListVM(mInfo, responsibleEmployee, deviceLocationId);

            // Scans arrive on a background thread, so every handler reached from OnScanEvent runs
            // off the UI thread.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Subscribe(OnScanIgnoreEvent, true);
        }

        /// <summary>
        /// Performs any cleanup operations
        /// </summary>
        public virtual void Dispose()
        {
            // Both handlers are unsubscribed here because the event manager would otherwise keep
            // calling into a disposed session.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Unsubscribe(OnScanIgnoreEvent);
            ToolListManager?.Dispose();
        }

        /// <summary>
        /// Handles exiting the session, overridable by child classes
        /// </summary>
        /// <param name="callback">The callback to return to the caller</param>
        /// <param name="sigString">The signature image data</param>
        protected virtual void ExitCallbackInvoke(Action<string> callback, string sigString)
        {
            callback?.Invoke(sigString);
        }

        protected bool mIsCommitting;

        /// <summary>
        /// The command to initiate the commit process (for saving and exiting)
        /// </summary>
        public System.Windows.Input.ICommand CommitCommand { get; }

        /// <summary>
        /// Executes the commit transaction
        /// </summary>
        protected void ExecuteCommit(bool hardCancel = false)
        {
            // Prevent multiple accesses to commit
            lock (mCommitLock)
            {
                // Only the first request starts a commit. Later badge scans or command clicks are
                // dropped until OnProcessorFinished clears the flag.
                if (mIsCommitting)
                {
                    Log.Write("Ignoring commit request while already committing");
                    return;
                }
                // The flag is set inside the lock but the commit is built outside it, so the lock
                // is held only for the check-and-set.
                mIsCommitting = true;
            }

            // The tool list is copied here, so later changes to the list view do not alter what is
            // committed.
            var commitProcess = new ToolCribTransactionCommitProcess(ToolListManager.Tools.ToList(),
                                                                     mConfirmedTools,
                                                                     mInfo,
                                                                     mLocalLocationId,
                                                                     Employee,
                                                                     mConfig,
                                                                     PreCommitIsValidAction,
                                                                     CommitFailedAction);

            // A hard cancel takes the Cancel finish path; any other call saves and exits.
            commitProcess.Start(OnProcessorFinished, hardCancel ? OverlayFinishTypes.UserCancel : OverlayFinishTypes.Continue);
        }

        /// <summary>
        /// Provides a hook to check any special pre-requsites before allowing the commit process to start
        /// </summary>
        /// <returns></returns>
        private ConditionInfo PreCommitIsValidAction()
        {
            // Tool list updates pause before the commit starts. Returning null lets the commit go
            // ahead.
            ToolListManager.UpdateToolUpdatePause(true);
            return null;
        }

        /// <summary>
        /// Provides a hook to handle data collection action to take when the process is not allowed to start
        /// </summary>
        private void CommitFailedAction()
        {
            // Tool list updates resume because the commit did not start, and the session keeps
            // going.
            ToolListManager.UpdateToolUpdatePause(false);
        }

        /// <summary>
        /// An action delegate to handle the results of the commit process
        /// </summary>
        /// <param name="results">The <see cref="CommitProcessResults"/> results returned from the commit process</param>
        private void OnProcessorFinished(CommitProcessResults results)
        {
            lock (mCommitLock)
            {
                // The flag is cleared whatever the result, so a failed commit can be tried again.
                mIsCommitting = false;
            }
            // Only a successful commit closes the session; after any other result the employee
            // stays in it.
            if (results.Result.Condition == ConditionCodes.Success)
            {
                // Show "Please Wait" until we return to parent window
                new PleaseWaitVM(() =>
                {
                    mInfo.EventManager?.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.kCloseSession));
                    mExitCallback?.Invoke(results.SignatureString);
                }, GUIStrings.PleaseWait, mInfo, ConditionLocations.kShowPleaseWaitLoginLogout).Launch();
            }
        }

        private bool mScanIgnore;

        /// <summary>
        /// Detect barcode scan
        /// </summary>
        /// <param name="scan">barcode scanner buffer/value</param>
        private void OnScanEvent(UserScanData scan)
        {
            // This guards scans that are already queued when the ignore event unsubscribes the
            // handler.
            if (mScanIgnore)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(scan.ScanValue))
            {
                return;
            }

            // The order matters. Commands are checked first, then badges, then tool tags, and
            // tracking bags last, so a value is handled only by the first check that claims it.
            if (CheckForCommandScan(scan.ScanValue))
            {
                return;
            }

            if (CheckForEmployeeBadgeScan(scan))
            {
                return;
            }

            if (ToolListManager.CheckForTagScan(scan.ScanValue))
            {
                return;
            }

            // The result is discarded; a scan that matches nothing is simply dropped.
            CheckForTrackingTagScan(scan.ScanValue);
        }

        private bool CheckForTrackingTagScan(string trackingTag)
        {
            bool isTrackingTag = false;

            // Look for Tracking Tag on service
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.kBadScanTrackingTag,
                                                    mInfo,
                                                    () =>
                                                    {
                                                        if (mInfo.ServiceInterface != null)
                                                        {
                                                            // isSilent suppresses the service error display, so
                                                            // a tag that is not a bag, or an unreachable
                                                            // service, produces no message.
                                                            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.kBadScanTrackingTag,
                                                                                                         () =>
                                                                                                         {
                                                                                                             var trackingBag = mInfo.ServiceInterface.TrackingBagGet(trackingTag);
                                                                                                             isTrackingTag = trackingBag != null;
                                                                                                             // A missing bag makes this comparison false, so a
                                                                                                             // null bag falls to the else branch, where
                                                                                                             // isTrackingTag is false.
                                                                                                             if (trackingBag?.NumberOfToolsInProcess == 0)
                                                                                                             {
                                                                                                                 Log.Write($"Service says tracking bag {trackingTag} ({trackingBag.Id}) is empty");

                                                                                                                 // Display a message, no tools in tracking bag yet
                                                                                                                 new MessageOverlayVM($"{GUIStrings.TrackingBag}: {GUIStrings.Empty} ({trackingTag})", mInfo).Launch();
                                                                                                             }
                                                                                                             else
                                                                                                             {
                                                                                                                 if (isTrackingTag)
                                                                                                                 {
                                                                                                                     Log.Write($"Service says tag {trackingTag} has trackingId {trackingBag.Id}");

                                                                                                                     // It's a tracking tag, create a VM for SENSOR_TAGREMOVALBAG view
                                                                                                                     ToolDisplayCache tdCache;
                                                                                                                     using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                                                                                                     {
                                                                                                                         db.Open();
                                                                                                                         // The database connection is only needed to build
                                                                                                                         // the cache; it is closed before the service calls
                                                                                                                         // below.
                                                                                                                         tdCache = new ToolDisplayCache(db, mInfo.UserDefinedFieldCache);
                                                                                                                     }

                                                                                                                     var toolList = mInfo.ServiceInterface.PersonalToolsGetByTrackingId(trackingBag.Id)
                                                                                                                                         .Select(pt => (IToolDisplay)new DropOffPersonalTool(pt, tdCache))
                                                                                                                                         .ToList();
                                                                                                                     var tools = mInfo.ServiceInterface.GetToolsByTrackingId(trackingBag.Id);
                                                                                                                     // Personal tools come first, then carousel tools; an
                                                                                                                     // empty array adds nothing.
                                                                                                                     if (tools.Length != 0)
                                                                                                                     {
                                                                                                                         toolList.AddRange(tools.Select(tt => ToolDisplayFactory.CreateToolDisplay(tt, tdCache)));
                                                                                                                     }

                                                                                                                     // Tools confirmed in the overlay are appended to
                                                                                                                     // mConfirmedTools and go into the next commit.
                                                                                                                     new TrackingBagConfirmContentsVM(toolList, new ToolDisplayBag(trackingBag), mInfo, confirmedTools => mConfirmedTools.AddRange(confirmedTools)).Launch();
                                                                                                                 }
                                                                                                             }
                                                                                                         });
                                                        }
                                                    });
            return isTrackingTag;
        }

        /// <summary>
        /// Monitor barcode scan event ignore for employee selection
        /// </summary>
        /// <param name="ignore">true to ignore the barcode scan, false to monitor it</param>
        private void OnScanIgnoreEvent(bool ignore)
        {
            // Subscribe and unsubscribe happen only on a real change of state, so repeated ignore
            // events cannot add duplicate subscriptions.
            if (mScanIgnore)
            {
                // Currently ignoring
                if (!ignore)
                {
                    // Turn back on
                    mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.BackgroundThread, true);
                }
            }
            else
            {
                // Currently watching
                if (ignore)
                {
                    mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
                }
            }

            mScanIgnore = ignore;
        }

        /// <summary>
        /// Checks for commands that were scanned from SENSOR_SCAN_SETTINGS, FuncKeyScanVM. This was created to allow the
        /// barcode scanner to put the tool crib session into return mode.  The settings screen may pass through
        /// processors that change the mode, this screen must update to reflect the correct mode entered there.
        /// </summary>
        /// <param name="scannedString">actual scanned string</param>
        /// <returns>The string value is a command - true if found</returns>
        private bool CheckForCommandScan(string scannedString)
        {
            // Exact, case-sensitive matches only. "I" switches to issue mode and "R" to return
            // mode; any other value falls through to the badge check.
            switch (scannedString)
            {
                case "I":
                    ToolListManager.SessionToolChange.ReturnMode = false;
                    break;

                case "R":
                    ToolListManager.SessionToolChange.ReturnMode = true;
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Verify that the badge scanned is for the session employee to prevent orphaned withdraw/return transactions
        /// </summary>
        /// <param name="scanData">The data from the scanner</param>
        private bool CheckForEmployeeBadgeScan(UserScanData scanData)
        {
            // Get employee from scan
            var loggedInEmployee = BadgeScanHelpers.BadgeValidityCheck(mInfo, mConfig, scanData);
            // A null result means the scan is not a valid badge, so the next check in OnScanEvent
            // gets to try it.
            if (loggedInEmployee != null)
            {
                // If the session employee is null, no badge matches, and every valid badge goes to
                // the non-session handler.
                if (Employee?.Id == loggedInEmployee.Id)
                {
                    // Scanned same badge as the session employee ==> commit & close
                    if (!scanData.RepeatedScan)
                    {
                        Log.Write("Session Employee badge scan detected ... starting commit: " + scanData.LogInfo());

                        ExecuteCommit();
                    }
                }
                else
                {
                    Log.Write("Non-Session Employee badge scan detected ... starting handler: " + scanData.LogInfo());

                    // Scanned a different employee ==> Log that employee in, and start a session
                    using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        db.Open();
                        NonSessionEmployeeScanHandler(db, scanData, loggedInEmployee);
                    }
                }
                // Any valid badge is consumed here, even when a repeated scan does nothing.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Allows child classes to override what happens when a different employee is scanned from the session employee
        /// </summary>
        /// <param name="dbConnection">Database connection</param>
        /// <param name="scanData">The data from the scanner</param>
        /// <param name="employee">The scanned employee</param>
        protected virtual void NonSessionEmployeeScanHandler(DbConnection dbConnection, UserScanData scanData, WcfEmployee employee) { }
    }
}
