/*
 * Drives a device's join to the service as a diagnostics overlay. Activate either uses complete
 * join info or asks the subclass for credentials through GetJoinInfoProcess. With info in hand,
 * RunTestsThenStartProcess runs an optional time sync test and a TCP ping on a background task,
 * and if the ping passes it starts the BackgroundWorker the subclass supplies. Worker progress
 * becomes StatusMessage monitors; completion records FinishCondition, shows a final Complete or
 * Failed monitor and clears ProcessActive. OnFinished passes FinishCondition, or a cancelled
 * condition, to the callback.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Common;
using Database;
using Database.Getters;
using GuiShared.Diagnostics;
using GuiShared.ServiceInterface;

namespace GuiShared.ViewModels
{
    public abstract class AbstractJoinServiceOverlayVM : AbstractDiagnosticsVM
    {
        /// <summary>
        /// Each value's integer becomes the monitor key in TestMonitorFactory.
        /// </summary>
        public enum DiagnosticTests { JoinProcess, Ping, TimeSync, TcpPing, StatusMessage }

        private JoinServiceInfo mJoinInfo;

        protected readonly string mDeviceSerialNumber;
        protected readonly IDeviceInfoBase mDeviceInfo;

        /// <summary>
        /// Set only while the join worker runs; a Cancel press during the join cancels it, and its
        /// completion handler disposes it and sets it back to null.
        /// </summary>
        private BackgroundWorker mJoinBGW;

        private readonly Action<object> mCallback;
        protected readonly bool mLaunchedAtStartup;

        /// <summary>
        /// The newest monitor; progress, final messages and the wrapped tests all act on it.
        /// </summary>
        private DiagnosticTestMonitor mCurrentMonitor;
        /// <summary>
        /// The JoinProcess monitor for the whole attempt; ShowFinalDiagnosticsMessage finishes it
        /// with the final condition.
        /// </summary>
        private DiagnosticTestMonitor mOverallMonitor;

        /// <summary>
        /// Makes the compare, finish and replace steps on mCurrentMonitor in OnBGWProgressChanged
        /// run as one unit.
        /// </summary>
        private readonly object mLockObject;

        /// <summary>
        /// Set after a ConfigurationError or EntityNotFound join failure, so Retry prompts for
        /// credentials instead of reusing JoinInfo; cleared at the start of every worker
        /// completion.
        /// </summary>
        private bool mForceCredentialPromptAtTryAgain;

        /// <summary>
        /// The serial number stands in for the system identifier, since a joining device has no
        /// service identity yet. The menu offers retry, new credentials and the connection tests.
        /// </summary>
        protected AbstractJoinServiceOverlayVM(IDeviceInfoBase info, string deviceSerialNumber, JoinServiceInfo joinInfo, Action<object> callback, bool launchedAtStartup)
            : base(GUIStrings.JoinRequest, info, deviceSerialNumber, true)
        {
            mDeviceInfo = info;
            mDeviceSerialNumber = deviceSerialNumber;
            mJoinInfo = joinInfo;
            mCallback = callback;
            mLaunchedAtStartup = launchedAtStartup;
            mLockObject = new object();

            // All menu entries share the can-execute of GetDiagnosticsMenuCommand; only
            // re-entering credentials passes true, so it stays enabled when JoinInfo is null.
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Retry, GetDiagnosticsMenuCommand(RetryJoinCommandExecute, ConditionLocations.JoinServiceStart)));
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.AuthenticationReenterCredentials,
                GetDiagnosticsMenuCommand(ChangeCredentialsCommandExecute, ConditionLocations.JoinServiceReenterCredentials, true)));
            mMenuOptionsCollection.Add(new MainMenuItem("PING", GetDiagnosticsMenuCommand(PingTestCommandExecute, ConditionLocations.JoinServicePingTest)));
            mMenuOptionsCollection.Add(new MainMenuItem("TCP Ping", GetDiagnosticsMenuCommand(TcpPingCommandExecute, ConditionLocations.JoinServiceTcpPingTest)));
            // SupportsTimeSync is a virtual call made from the base constructor, so the override
            // runs before the subclass constructor body has set its own fields.
            if (SupportsTimeSync())
            {
                mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.TimeSyncButton,
                    GetDiagnosticsMenuCommand(TimeTestCommandExecute, ConditionLocations.JoinServiceOverlayVM_TimeTestCommandExecute)));
            }
        }

        protected abstract void SettingsMenuExecute();

        protected abstract void GetJoinInfoProcess(Action<JoinServiceInfo, ConditionInfo> callback);

        protected abstract bool SupportsTimeSync();

        protected abstract bool ExecuteTimeSyncTest(DiagnosticTestMonitor testMonitor);

        protected abstract BackgroundWorker GetJoinProcessBackgroundWorker();

        private bool CancellationPending { get; set; }

        /// <summary>
        /// Outcome of the last worker run, set in OnBGWRunWorkerCompleted and handed to the
        /// callback in OnFinished; null until a worker has completed.
        /// </summary>
        private ConditionInfo FinishCondition;

        protected JoinServiceInfo JoinInfo
        {
            get { return mJoinInfo; }
            set
            {
                mJoinInfo = value;
                OnPropertyChanged("JoinInfo");
            }
        }

        /// <summary>
        /// Builds a new, unstarted monitor keyed by the test's integer value. detail is used only
        /// as the StatusMessage title, and the JoinProcess title carries the current time.
        /// </summary>
        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, string detail = null)
        {
            switch (test)
            {
                case DiagnosticTests.JoinProcess:
                    return new DiagnosticTestMonitor((int)test, $"{GUIStrings.JoinRequest} {DateTime.Now:T}", ConditionLocations.ServiceJoinRequest);
                case DiagnosticTests.Ping:
                    return new DiagnosticTestMonitor((int)test, "PING", ConditionLocations.PingTestStart);
                case DiagnosticTests.TimeSync:
                    return new DiagnosticsCustomCurrentStateTestMonitor((int)test, GUIStrings.TimeSync, ConditionLocations.TimeSynchronizationStart);
                case DiagnosticTests.TcpPing:
                    return new DiagnosticTestMonitor((int)test, "TCP Ping", ConditionLocations.TcpPingTestStart);
                case DiagnosticTests.StatusMessage:
                    return new DiagnosticTestMonitor((int)test, detail, ConditionLocations.JoinTestsStatusMessage);
                default:
                    throw new NotImplementedException(test.ToString());
            }
        }

        /// <summary>
        /// Replaces mCurrentMonitor, adds it to TestItems and starts it, so every later step acts
        /// on the newest monitor.
        /// </summary>
        private void SetupDiagnosticMonitor(DiagnosticTests test, string detail = null)
        {
            mCurrentMonitor = TestMonitorFactory(test, detail);
            AddTestItem(mCurrentMonitor);
            mCurrentMonitor.Start(true);
        }

        protected ICommand GetDiagnosticsMenuCommand(Action test, ConditionLocations location, bool allowWithMissingJoinInfo = false)
        {
            // Enabled only when the join hasn't succeeded, nothing is running, and either JoinInfo
            // is set or allowWithMissingJoinInfo is true. After a successful join, every entry
            // built here is disabled.
            return mDeviceInfo.CommandFactory.Create<AbstractJoinServiceOverlayVM, bool, bool, JoinServiceInfo>((x) => { test.Invoke(); }, this,
                (x) => x.Successful, (y) => y.ProcessActive, (z) => z.JoinInfo, (success, active, joinInfo) => !success && !active &&
                (allowWithMissingJoinInfo || joinInfo != null), location, HandlerType.DisplayOverlay_Background, true);
        }

        protected override ICommand SettingsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            // Settings follow the same running and success rule as the menu tests and also require
            // mSettingsCommandBaseEnabled.
            return Info.CommandFactory.Create<AbstractJoinServiceOverlayVM, bool, bool>((x) => { SettingsMenuExecute(); }, this, (x) => x.ProcessActive, (y) => y.Successful,
                (active, successful) => !active && !successful && mSettingsCommandBaseEnabled, defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile);
        }

        private void ChangeCredentialsCommandExecute()
        {
            // ProcessActive is raised before the subclass gathers credentials, which locks the
            // menu until OnJoinInfoAcquired clears it or the tests start.
            ProcessActive = true;
            GetJoinInfoProcess(OnJoinInfoAcquired);
        }

        private void RetryJoinCommandExecute()
        {
            if (mForceCredentialPromptAtTryAgain)
            {
                ChangeCredentialsCommandExecute();
                return;
            }
            // Retry reuses the current JoinInfo with a success condition at ServiceJoin and goes
            // straight to the tests and join.
            OnJoinInfoAcquired(JoinInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.ServiceJoin));
        }

        /// <summary>
        /// Runs one menu test from an empty list with a new header. The finally clears
        /// ProcessActive even if the test throws, so the menu can't stay locked. The test's bool
        /// result is not used here.
        /// </summary>
        private void DiagnosticsRunSeparateTest(Func<bool> test)
        {
            try
            {
                ProcessActive = true;
                UpdateTestInfo();
                ClearTestItems();
                test.Invoke();
            }
            finally
            {
                ProcessActive = false;
            }
        }

        private void PingTestCommandExecute()
        {
            DiagnosticsRunSeparateTest(PingTestWrapped);
        }

        private bool PingTestWrapped()
        {
            SetupDiagnosticMonitor(DiagnosticTests.Ping);
            
            // Reads the computer name from JoinInfo, so JoinInfo must be set; the menu can-execute
            // and the null check in OnJoinInfoAcquired ensure that on both call paths.
            return ServiceConnectionDiagnostics.PingTest(JoinInfo.ServiceConnectionParams.ComputerName, mCurrentMonitor);
        }

        private void TimeTestCommandExecute()
        {
            DiagnosticsRunSeparateTest(TimeTestWrapped);
        }

        private bool TimeTestWrapped()
        {
            SetupDiagnosticMonitor(DiagnosticTests.TimeSync);
            
            return ExecuteTimeSyncTest(mCurrentMonitor);
        }

        private void TcpPingCommandExecute()
        {
            DiagnosticsRunSeparateTest(TcpPingTestWrapped);
        }

        private bool TcpPingTestWrapped()
        {
            SetupDiagnosticMonitor(DiagnosticTests.TcpPing);

            // Connect timeout in milliseconds passed to TcpPingTest.
            var connectTimeoutMax = 8000;
            return ServiceConnectionDiagnostics.TcpPingTest(JoinInfo.ServiceConnectionParams.ComputerName, JoinInfo.ServiceConnectionParams.Port, mCurrentMonitor, connectTimeoutMax);
        }

        public override void Activate()
        {
            // Complete join info starts the tests and join right away; otherwise the credential
            // prompt comes first.
            if (JoinInfo != null && JoinInfo.IsCompleteInfoForJoin())
                OnJoinInfoAcquired(JoinInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.ServiceJoinRequest));
            else
                ChangeCredentialsCommandExecute();
        }

        protected override void CancelCommandExecute()
        {
            // While a process runs, Cancel only requests cancellation of the worker, and the
            // worker's completion reports it. If no worker exists yet, as during the pre-join
            // tests or credential entry, the press does nothing.
            if (ProcessActive)
            {
                if (mJoinBGW != null)
                    mJoinBGW.CancelAsync();
            }
            else
            {
                base.CancelCommandExecute();
            }
        }

        private void OnJoinInfoAcquired(JoinServiceInfo joinInfo, ConditionInfo conditionInfo)
        {
            JoinInfo = joinInfo;

            // A null result means no join info was obtained. The list shows a skipped
            // StatusMessage with the condition's DevInfo text, plus a restart hint when launched
            // at startup, and the menu is unlocked.
            if (JoinInfo == null)
            {
                Log.Write("Null info returned");
                ClearTestItems();
                SetupDiagnosticMonitor(DiagnosticTests.StatusMessage, GUIStrings.ServiceJoinNoInfoMessage + (mLaunchedAtStartup ? "\n" + GUIStrings.RestartIfCancelled : string.Empty));
                mCurrentMonitor.UpdateDetails(conditionInfo.DevInfo());
                mCurrentMonitor.Finish(ConditionCodes.Skipped, null, true);
                ProcessActive = false;
                return;
            }

            RunTestsThenStartProcess();
        }

        /// <summary>
        /// Sets up the JoinProcess monitor on the calling thread, then runs the time sync and TCP
        /// ping on a background task with display error handling.
        /// </summary>
        private void RunTestsThenStartProcess()
        {
            ProcessActive = true;
            ClearTestItems();
            UpdateTestInfo();
            SetupDiagnosticMonitor(DiagnosticTests.JoinProcess);
            mCurrentMonitor.UpdateDetails(JoinInfo.ServiceConnectionParams.DisplayDetails);
            mOverallMonitor = mCurrentMonitor;
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.ServiceJoin, mDeviceInfo, () =>
            {
                try
                {
                    if (SupportsTimeSync())
                    {
                        TimeTestWrapped();
                    }

                    // Only the TCP ping result decides whether the join starts; the time sync
                    // result is not checked.
                    if (TcpPingTestWrapped())
                    {
                        StartJoinProcess();
                    }
                    else
                    {
                        // The TCP result is saved before PingTestWrapped replaces mCurrentMonitor,
                        // so the final message reports the TCP failure's condition and location.
                        var result = mCurrentMonitor.Result;
                        //Use ping to provide better details on the failure
                        PingTestWrapped();

                        // With mCurrentMonitor null and a location passed,
                        // ShowFinalDiagnosticsMessage skips finishing the ping monitor and doesn't
                        // need its location.
                        mCurrentMonitor = null;

                        ShowFinalDiagnosticsMessage(result.Condition, result.Location);
                        ProcessActive = false;
                    }    
                }
                catch (Exception)
                {
                    // Unlocks the menu and rethrows so the background handler still reports the
                    // error.
                    ProcessActive = false;
                    throw;
                }
            });
        }

        /// <summary>
        /// The worker comes from the subclass. Handlers are attached before RunWorkerAsync so no
        /// progress or completion is missed, and OnBGWRunWorkerCompleted detaches them.
        /// </summary>
        private void StartJoinProcess()
        {
            ProcessActive = true;
            mJoinBGW = GetJoinProcessBackgroundWorker();
            mJoinBGW.ProgressChanged += OnBGWProgressChanged;
            mJoinBGW.RunWorkerCompleted += OnBGWRunWorkerCompleted;
            mJoinBGW.RunWorkerAsync();
        }

        private void OnBGWRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is detached, disposed and set to null first, so a Cancel press before
            // ProcessActive is cleared does nothing.
            mJoinBGW.ProgressChanged -= OnBGWProgressChanged;
            mJoinBGW.RunWorkerCompleted -= OnBGWRunWorkerCompleted;
            mJoinBGW.Dispose();
            mJoinBGW = null;
            mForceCredentialPromptAtTryAgain = false;

            if (e.Error != null)
            {
                var allowPromptAgain = false;
                // A ToolControlException carries its own condition: a validation exception shows
                // its message, any other one shows the condition's details.
                var error = e.Error as ToolControlException;
                if (error != null)
                {
                    FinishCondition = error.Condition;
                    string detail = string.Empty;
                    var anonError = e.Error as ToolControlValidationException;
                    if (anonError != null)
                        detail = anonError.Message;
                    else
                        detail = error.Condition.Details;

                    ShowFinalDiagnosticsMessage(error.Condition.Condition, error.Condition.Location, detail);
                    switch (error.Condition.Condition)
                    {
                        //Already logged in sentinel exception requires a fresh launch to want to set correct pause location, this is a safety valve as well
                        case ConditionCodes.AlreadyLoggedIn:
                            // ProcessActive is cleared first so Cancel runs the base cancel
                            // instead of the worker branch; the early return skips the remap
                            // check.
                            Log.Write("Auto closing overlay to trigger required restart in case of alternate logged in state.");
                            ProcessActive = false;
                            CancelCommand.Execute(null);
                            return;
                        // These two failures make the next Retry prompt for credentials.
                        case ConditionCodes.ConfigurationError:
                        case ConditionCodes.EntityNotFound:
                            mForceCredentialPromptAtTryAgain = true;
                            break;
                    }
                }
                else
                {
                    // Any other exception type becomes a general failure with its message as
                    // detail, placed at the current monitor's location.
                    FinishCondition = new ConditionInfo(ConditionCodes.X_GeneralFailure, ConditionLocations.ServiceJoinInvalidException);
                    ShowFinalDiagnosticsMessage(ConditionCodes.X_GeneralFailure, failureDetails: e.Error.Message);
                }
            }
            else if (e.Cancelled)
            {
                FinishCondition = new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ServiceJoinInvalidException);
                ShowFinalDiagnosticsMessage(ConditionCodes.ProcessCancelled);
            }
            else
            {
                FinishCondition = new ConditionInfo(ConditionCodes.Success, ConditionLocations.ServiceJoinInvalidException);
                Successful = true;
                ShowFinalDiagnosticsMessage(ConditionCodes.Success);
            }

            // Any unsuccessful outcome, cancel included, checks whether the server now maps the
            // device elsewhere; if so, a LocationUpdateEvent for the current local location id is
            // published to force a refresh.
            if (!Successful && RequiresRestartDueToDeviceRemap())
            {
                Log.Write(Log.Type.Error, "Unsuccessful service join remapped device location, broadcasting fake location updated event to force refresh");
                mDeviceInfo.EventManager.GetEvent<Events.LocationUpdateEvent>().Publish(mDeviceInfo.DeviceLocation.Id);
            }

            ProcessActive = false;
        }

        /// <summary>
        /// This is only valid for device join cancellation, the interface in this case passed during service join does
        /// not have a valid device ID
        /// </summary>
        private bool RequiresRestartDueToDeviceRemap()
        {
            // Looks up the server's device record by serial number; a remap means its inventory
            // location differs from the local device location.
            using (var db = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                db.Open();
                var getter = new WcfDeviceGetter(db);
                var serverDevice = getter.GetByPrimaryKey(mDeviceInfo.Device.SerialNumber);
                return serverDevice.InventoryLocationId != mDeviceInfo.DeviceLocation.Id;
            }
        }

        /// <summary>
        /// Finishes the current monitor, if any, with the final condition. It then adds a Complete
        /// or Failed StatusMessage finished with that condition and finishes the overall
        /// JoinProcess monitor. With no location given it uses the current monitor's location, so
        /// that path needs mCurrentMonitor set.
        /// </summary>
        private void ShowFinalDiagnosticsMessage(ConditionCodes conditionCode, ConditionLocations? location = null, string failureDetails = null)
        {
            var condition = new ConditionInfo(conditionCode, location != null ? location.Value : mCurrentMonitor.Location, failureDetails);
            mCurrentMonitor?.Finish(condition, true);
            SetupDiagnosticMonitor(DiagnosticTests.StatusMessage, conditionCode == ConditionCodes.Success
                ? GUIStrings.Complete
                : GUIStrings.Failed);
            mCurrentMonitor.ReplaceDetails(condition.Details);
            mCurrentMonitor.Finish(condition, true);
            mOverallMonitor.Finish(condition, true);
        }

        private void OnBGWProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
            // ProgressPercentage works as a step key, not a percentage. If the current SubKey
            // differs from 1, reports of (1, "A"), (1, "B"), (2, "C") produce a monitor titled A
            // whose details become B. That monitor is then finished as success and a new one
            // titled C opens.
            lock (mLockObject)
            {
                if (mCurrentMonitor.SubKey != e.ProgressPercentage)
                {
                    mCurrentMonitor.Finish(ConditionCodes.Success, null, true);
                    SetupDiagnosticMonitor(DiagnosticTests.StatusMessage, (string) e.UserState);
                    mCurrentMonitor.SubKey = e.ProgressPercentage;
                }
                else
                {
                    mCurrentMonitor.ReplaceDetails((string)e.UserState);
                }
            }
        }

        protected override ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            // Cancel stays enabled until the join succeeds, even while a process runs, so
            // CancelCommandExecute can cancel the worker.
            return Info.CommandFactory.Create<AbstractJoinServiceOverlayVM, bool>((x) => { defaultExecute?.Invoke();  }, this, (x) => x.Successful,
                (x) => !x, defaultLocation, HandlerType.DisplayOverlay_Background, true);
        }

        protected override ICommand FinishCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            // Finish is enabled only after a successful join.
            return Info.CommandFactory.Create<AbstractJoinServiceOverlayVM, bool>((x) => { defaultExecute?.Invoke();  }, this, (x) => x.Successful,
                (x) => x, defaultLocation, HandlerType.DisplayOverlay_Background, true);
        }

        /// <summary>
        /// Flushes the log and switches the device back to Normal mode before the base finish. The
        /// callback then gets FinishCondition, or ProcessCancelled at ServiceJoin if no worker has
        /// completed.
        /// </summary>
        protected override void OnFinished()
        {
            Log.Flush();
            Info.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(FinishCondition ?? new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ServiceJoin));
        }
    }
}
