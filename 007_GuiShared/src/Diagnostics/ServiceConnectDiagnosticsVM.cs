/*
 * Presents service-connection diagnostics that run elsewhere and stream back as
 * DiagnosticTestMonitor updates. Activate publishes a ServiceDiagnosticsRequestEvent carrying
 * OnStatusUpdated and the target status; OnFinished publishes the same event with a null callback
 * to stop the updates. Each update is appended to the list. An update keyed as the start sentinel
 * clears the list first and, when an embedded display exists, becomes the monitor whose
 * OnFinishedEvent sets that display's final result. The retry menu item and the embedded display
 * both request a new run through ServiceConnectionPulseEvent, and the settings command runs an
 * optional callback.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Diagnostics;
using static GuiShared.Events;
using GuiShared.FileManagement;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Diagnostics
{
    public class ServiceConnectDiagnosticsVM : AbstractDiagnosticsVM
    {
        private readonly Action<object> mCallback;
        private readonly Action mSettingsCallback;
        /// <summary>
        /// Status sent with every diagnostics request; it also chooses the window title.
        /// </summary>
        private readonly ToolStatuses mTargetStatus;
        private bool mSettingsCommandIsEnabled;
        /// <summary>
        /// Current start-sentinel monitor. It is held only while an embedded display exists, so its
        /// finished handler can be removed when it is replaced or the view closes.
        /// </summary>
        private DiagnosticTestMonitor mTestMonitor;

        /// <summary>
        /// The values double as monitor keys. With TestStartSentinel = 1 the rest follow in order,
        /// so ChannelCreate is 2, TimeSync is 3 and TestInfo is 8.
        /// </summary>
        public enum DiagnosticTests
        {
            TestStartSentinel = 1,
            ChannelCreate,
            TimeSync,
            TcpPing,
            Ping,
            ServiceConnect,
            SoftwareDownload,
            TestInfo
        }

        /// <summary>
        /// Builds the monitor for one test kind. Only the sentinel uses the passed location and a
        /// timestamped name, and only TestInfo uses details, as its display name. Ping reports a
        /// failure as a warning, TestInfo is info-only, and TimeSync gets a monitor whose state the
        /// caller sets.
        /// </summary>
        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, ConditionLocations location, string details = null)
        {
            switch (test)
            {
                //NOTE: Always add new items to the end OR, if adding an item, increase the number from the previous item by one. The key is used for
                //      updating the test status being performed by the server. Keep in mind that (3) on the server is reserved for the test sentinal
                //      but it OK to reuse that key in this function for other test monitors.
                case DiagnosticTests.TestStartSentinel:
                    return new DiagnosticTestMonitor((int)test, $"{GUIStrings.Diagnostics} - {GUIStrings.Start} {DateTime.Now:T}", location);
                case DiagnosticTests.ChannelCreate:
                    return new DiagnosticTestMonitor((int)test, $"{GUIStrings.ServiceConnection}: {GUIStrings.Create}", ConditionLocations.DiagnosticsChannel);
                case DiagnosticTests.TimeSync:
                    return new DiagnosticsCustomCurrentStateTestMonitor((int)test, GUIStrings.TimeSync, ConditionLocations.DiagnosticsTimeSync);
                case DiagnosticTests.TcpPing:
                    return new DiagnosticTestMonitor((int)test, "TCP Ping", ConditionLocations.DiagnosticsTcpPing);
                case DiagnosticTests.Ping:
                    return new DiagnosticTestMonitor((int)test, "PING", ConditionLocations.DiagnosticsPing, true);
                case DiagnosticTests.ServiceConnect:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.ServiceConnection, ConditionLocations.DiagnosticsDiscovery);
                case DiagnosticTests.SoftwareDownload:
                    return new DiagnosticTestMonitor((int)test, GUIStrings.SoftwareUpdate, ConditionLocations.DiagnosticsSoftwareDownload);
                case DiagnosticTests.TestInfo:
                    return new DiagnosticTestMonitor((int)test, details, ConditionLocations.DiagnosticsInfo, isInfoOnly: true);
                default:
                    // A value with no case here throws an exception that names the value.
                    throw new System.NotImplementedException(test.ToString());
            }
        }

        public bool SettingsCommandIsEnabled
        {
            get { return mSettingsCommandIsEnabled; }
            set
            {
                mSettingsCommandIsEnabled = value;
                OnPropertyChanged("SettingsCommandIsEnabled");
            }
        }

        public ServiceConnectDiagnosticsVM(IDisplayManagerBase info, Action settingsCallback, string systemIdOverride = null, Action<object> callback = null, ToolStatuses targetStatus = ToolStatuses.DeviceOffline) : 
            base(GUIStrings.Diagnostics + ": " + (targetStatus == ToolStatuses.CommunicationError ? GUIStrings.CommunicationFailure : GUIStrings.ServiceConnection), info, systemIdOverride)
        {
            mTargetStatus = targetStatus;
            mCallback = callback;
            mSettingsCallback = settingsCallback;
            // The settings command is enabled only when a settings callback is given.
            SettingsCommandIsEnabled = mSettingsCallback != null;
            // The play button requests a new diagnostics run.
            mMenuOptionsCollection.Add(new MainMenuItem("▶", RequestRetry, ConditionLocations.ServiceDiagnosticsReloadBtn, info));

            // Runs once here and again each time a new sentinel arrives.
            UpdateTestInfo();

            if (Info.EmbeddedDisplay != null)
            {
                // The embedded display controller gets the same cancel and retry actions as the
                // main view.
                mEmbeddedDisplayController = new EmbeddedDisplayDiagnostics(Info, CancelCommand, RequestRetry, "Serv Diagnostics");
            }
        }

        protected override void OnFinished()
        {
            // Tear-down order: detach from the sentinel, dispose the embedded display, withdraw
            // the status callback so no update arrives after close, run the base handling, and
            // finally notify the caller with null.
            if (mTestMonitor != null)
            {
                mTestMonitor.OnFinishedEvent -= OnTestFinished;
            }

            if (mEmbeddedDisplayController != null)
            {
                mEmbeddedDisplayController.Dispose();
                mEmbeddedDisplayController = null;
            }
            Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish((null, mTargetStatus));
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        // Overridden
        public override void Activate()
        {
            base.Activate();
            // Registers OnStatusUpdated as the receiver of test monitors for this target status;
            // OnFinished withdraws it.
            Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish((OnStatusUpdated, mTargetStatus));
        }

        private void OnStatusUpdated(DiagnosticTestMonitor update)
        {
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (update != null)
                {
                    // A sentinel marks a new run. The list is cleared and the info row rebuilt
                    // before the sentinel itself is added as the first item. The finished
                    // subscription moves from the old sentinel to the new one, so only the latest
                    // run drives the embedded display.
                    if (update.Key == (int)DiagnosticTests.TestStartSentinel)
                    {
                        if (mEmbeddedDisplayController is EmbeddedDisplayDiagnostics embeddedDisplayDiagnostics)
                        {
                            if (mTestMonitor != null)
                            {
                                mTestMonitor.OnFinishedEvent -= OnTestFinished;
                            }

                            embeddedDisplayDiagnostics.TestStarted();
                            mTestMonitor = update;
                            mTestMonitor.OnFinishedEvent += OnTestFinished;
                        }

                        ClearTestItems();
                        UpdateTestInfo();
                    }

                    // Every non-null update, the sentinel included, is appended; null updates are
                    // ignored.
                    AddTestItem(update);
                }
            }, ConditionLocations.ServiceDiagnosticsStatusUpdated);
        }
        private void OnTestFinished()
        {
            if (mEmbeddedDisplayController is EmbeddedDisplayDiagnostics embeddedDisplayDiagnostics)
            {
                try
                {
                    // Runs when the sentinel finishes. If the last listed item has the same
                    // condition as the sentinel, that item's result is shown; otherwise the
                    // sentinel's result is shown.
                    DiagnosticTestMonitor lastItem = TestItems.Last();
                    if (mTestMonitor != null)
                    {
                        if (lastItem.Result?.Condition == mTestMonitor.Result.Condition)
                        {
                            embeddedDisplayDiagnostics.TestFinished(lastItem.Result);
                        }
                        else
                        {
                            embeddedDisplayDiagnostics.TestFinished(mTestMonitor.Result);
                        }
                    }
                    else
                    {
                        embeddedDisplayDiagnostics.TestFinished(lastItem.Result);
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, including Last on an empty list, still ends the display's
                    // test, using ExceptionEncountered.
                    Log.Write(ex);
                    embeddedDisplayDiagnostics.TestFinished(new ConditionInfo(ConditionCodes.ExceptionEncountered, ConditionLocations.ServiceDiagnosticsTestFail));
                }
            }
        }

        private void RequestRetry()
        {
            // Only publishes the pulse request; this view restarts nothing by itself.
            Info.EventManager.GetEvent<ServiceConnectionPulseEvent>().Publish(true);
        }

        // Overriden
        protected override ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            // Unlike SettingsCommandCreate, no enable condition is attached here, and
            // defaultCanExecute goes unused.
            return Info.CommandFactory.Create(x =>
            {
                defaultExecute?.Invoke();
            }, defaultLocation, HandlerType.DisplayOverlay_Background, writeToLog: defaultWriteToFile);
        }

        protected override ICommand SettingsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            // Can-execute follows this view model's SettingsCommandIsEnabled property, whose
            // setter raises the change notification.
            return Info.CommandFactory.Create(x =>
            {
                defaultExecute?.Invoke();
            }, this, x => x.SettingsCommandIsEnabled, x =>
            {
                return x; // can't use expression functions with the command factory so it's easier to just use a regular boolean for this.
            }, defaultLocation, HandlerType.DisplayOverlay_Background, writeToLog: defaultWriteToFile);
        }

        // Overriden
        protected override void SettingsCommandExecute()
        {
            // Does nothing when no settings callback was supplied; the command is disabled in that
            // case too.
            mSettingsCallback?.Invoke();
        }
    }
}
