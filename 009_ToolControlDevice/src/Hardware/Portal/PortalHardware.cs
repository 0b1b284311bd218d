/*
 * Runs the portal's main hardware lifecycle. Initialize builds either a mock layer, with a
 * simulator window unless in test mode, or the real hardware abstraction layer. It then runs that
 * layer's initializer, directly in test mode or otherwise behind an overlay. If a layer already
 * exists, it is shut down first and initialization resumes from the shutdown callback.
 * OnInitializeComplete records the result, starts control-board polling on success, runs the dual
 * badge scanner check that can downgrade a successful result, and invokes the caller's callback
 * once. Polling is a chain: a one-shot timer sends a switch-state command, and each command's
 * result restarts the timer.
 */
using GuiShared.BadgeScanners;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Diagnostics;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Timers;
using ToolControlSystem;
using ToolControlDevice.Hardware.Portal.UserControls;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.PortalControlBoard;

namespace ToolControlDevice.Hardware.Portal
{
    public class PortalHardware : IMainHwInterface
    {
        /// <summary>
        /// Held from Initialize until OnInitializeComplete, which invokes it and then clears it, so
        /// each Initialize reports once.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;
        private readonly bool mTestMode;
        private HalSimulatorWindow mHwSimulatorWindow;
        private readonly WcfDeviceParameters mDeviceParameters;
        /// <summary>
        /// Created only after a successful initialization. It is disposed and set to null whenever
        /// the hardware layer is shut down.
        /// </summary>
        private OneShotTimer mHardwarePollingTimer;
        private bool mAutoPollControlBoardIsEnabled = false;

        /// <summary>
        /// Reads Not_Initialized until an initializer finishes, and is reset to that at the start
        /// of every Initialize.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = 
            new ConditionInfo(ConditionCodes.Not_Initialized, ConditionLocations.NoErrorFound);

        public List<ConditionInfo> AdditionalConditions { get; } 
            = new List<ConditionInfo>();

        public PortalHardware(IDeviceInfo info, WcfDeviceParameters deviceParameters, bool simulateHardware = false, bool isTestMode = false)
        {
            Info = info;

            mTestMode = isTestMode;
            IsSimulator = simulateHardware;
            mDeviceParameters = deviceParameters;
        }

        public IPortalHAL HardwareLayer { get; private set; }

        /// <summary>
        /// Before any layer exists, the null-conditional chain yields an empty model text instead
        /// of throwing.
        /// </summary>
        public string HwInfo => "RFID Reader: " + HardwareLayer?.TagReaderInterface?.Model + "\n" +
                                "Cameras: " + (mDeviceParameters.SecurityCamerasEnabled ? "Enabled" : "Disabled");

        public IDeviceInfo Info { get; private set; }

        public bool SupportsLogin { get; private set; }

        public bool SupportsLogout { get; private set; }

        public Action TroubleshootingMenuProvider => () => new PortalTroubleshootingMenuVM(Info, this).Launch();

        public Action SystemChangesMenuProvider => () => new PortalSystemChangesMenuVM(Info, this).Launch();

        public bool IsSimulator { get; }

        public bool AutoPollControlBoardIsEnabled
        {
            get
            {
                return mAutoPollControlBoardIsEnabled;
            }
            set
            {
                // The timer is restarted only on a false-to-true change. While the flag is false,
                // the elapsed handler sends no command, so no poll result arrives to restart the
                // timer and the chain pauses until the flag is set true again.
                if (!mAutoPollControlBoardIsEnabled && value)
                {
                    mHardwarePollingTimer?.Start();
                }
                mAutoPollControlBoardIsEnabled = value;
            }
        }


        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;

            // Resetting here means that during a re-initialization callers never see the outcome
            // of the previous run.
            InitializeResult = new ConditionInfo(ConditionCodes.Not_Initialized, ConditionLocations.NoErrorFound);

            // A layer from an earlier run is shut down first. Initialization continues in
            // OnHardwareLayerDisposedPriorToInit once the shutdown callback fires, so Initialize
            // returns before any new layer exists.
            if (HardwareLayer != null)
            {
                Log.Write("Disposing HardwareLayer to re-initialize");
                DisposeHardwareLayer(false, OnHardwareLayerDisposedPriorToInit);
                return;
            }

            InitializeHardwareLayer();
        }

        private void DisposeHardwareLayer(bool removePower, Action<ConditionCodes> callback)
        {
            // The timer is stopped first so that no poll is sent to a layer that is being shut
            // down.
            if (mHardwarePollingTimer != null)
            {
                mHardwarePollingTimer.Dispose();
                mHardwarePollingTimer = null;
            }

            if (mHwSimulatorWindow != null)
            {
                // The simulator window is disposed, closed and cleared inside
                // ErrorHandlerFactory.Invoke under the CameraSimulatorWindowClose location.
                Info.ErrorHandlerFactory.Invoke(() => 
                {
                    mHwSimulatorWindow.Dispose();
                    mHwSimulatorWindow.Close();
                    mHwSimulatorWindow = null;
                }, ConditionLocations.CameraSimulatorWindowClose);
                 
            }
     
            // The caller's callback is handed to the layer's Shutdown, so completion is reported
            // by the layer, not by this method.
            HardwareLayer.Shutdown(callback);
        }

        private void OnHardwareLayerDisposedPriorToInit(ConditionCodes result)
        {
            // The shutdown result is ignored: a new layer is built even if the old one did not
            // shut down cleanly.
            InitializeHardwareLayer();
        }

        private void InitializeHardwareLayer()
        {
            if (IsSimulator)
            {
                // In test mode no simulator window is opened.
                HardwareLayer = new PortalHALMock(Info, !mTestMode);

                if (!mTestMode)
                {
                    Info.ErrorHandlerFactory.Invoke(() =>
                    {
                        // The cast holds because HardwareLayer was assigned a PortalHALMock just
                        // above.
                        mHwSimulatorWindow = new HalSimulatorWindow((PortalHALMock) HardwareLayer, Info);
                        mHwSimulatorWindow.Show();
                    }, ConditionLocations.CameraSimulatorWindowInit);
                }
            }
            else
            {
                HardwareLayer = new HardwareAbstractionLayer();
            }

           
            // The initializer comes from whichever layer was just built and receives the device
            // parameters.
            IHardwareInitializer initializer = HardwareLayer.GetInitializer(mDeviceParameters);

            // In test mode the initializer starts directly; otherwise an overlay drives it. Both
            // paths end in OnInitializeComplete.
            if (mTestMode)
            {
                initializer.Start(OnInitializeComplete);
            }
            else
            {
                new HardwareInitializerOverlayVM(initializer, OnInitializeComplete, GUIStrings.Initializing, Info.Device.SerialNumber, Info).Launch();
            }

        }

        private void OnInitializeComplete(ConditionInfo result)
        {
            InitializeResult = result;

            if (result.Condition == ConditionCodes.Success)
            {
                // On a re-initialization the old timer is already null, so this setter's Start
                // does nothing. The new timer is created and started explicitly just below, first
                // firing after 500.
                AutoPollControlBoardIsEnabled = true;
                mHardwarePollingTimer = new OneShotTimer(OnHardwarePollingTimerElapsed, 500);
                mHardwarePollingTimer.Start();
            }

            // LogIn later reports success only when hardware initialization succeeded, whatever
            // the badge scanner check finds.
            SupportsLogin = result.Condition == ConditionCodes.Success;

            // When the layer asks for a bypass, the badge check is skipped and only an error line
            // is logged, so the hardware result passes through unchanged.
            if (HardwareLayer.BypassDualBadgeScannerCheck)
            {
                Log.Write(Log.Type.Error, "HardwareLayer requests bypass of dual badge scanner check");
            }
            else
            {
                var badgeScannerCheckTest = new DiagnosticTestMonitor(1, GUIStrings.BadgeScanner, ConditionLocations.CardReaderCommunicationFailure, false, false);


                CheckForBadgeReaderSetupRequired(Info, badgeScannerCheckTest);

                ConditionInfo badgeScannerCheckResult = badgeScannerCheckTest.Result;
                badgeScannerCheckResult.Details = badgeScannerCheckTest.DetailInfo;
                Log.Write(badgeScannerCheckResult.DevInfo());

                // A hardware failure is never replaced. For example, a Success from the hardware
                // followed by a SetupRequired from the badge check reports SetupRequired to the
                // caller.
                if (result.Condition == ConditionCodes.Success && badgeScannerCheckResult.Condition != ConditionCodes.Success)
                {
                    result = badgeScannerCheckResult;
                    InitializeResult = result;
                }
            }

            // Clearing the callback after invoking it keeps a later completion from reporting to a
            // stale caller.
            mInitCallback?.Invoke(result);
            mInitCallback = null;
        }

        public static void CheckForBadgeReaderSetupRequired(IDeviceInfo deviceInfo, DiagnosticTestMonitor testMonitor)
        {
            // Only the first RFIDeasBadgeScanner in the listener list is checked. If there is
            // none, the cast of null yields null and the check ends below.
            var rfideasBadgeReader = (RFIDeasBadgeScanner)deviceInfo.LogInListenerManager.ListenerList.FirstOrDefault(i => i is RFIDeasBadgeScanner);

            if (rfideasBadgeReader == null)
            {
                testMonitor.Finish(ConditionCodes.HardwareNotAvailable, GUIStrings.BadgeScanner + ": " + GUIStrings.NotAvailable);
                return;
            }

            testMonitor.UpdateDetails($"{GUIStrings.Found}: {rfideasBadgeReader.NumScannersAvailable}, {GUIStrings.Expected}: {2}");

            // Two scanners are required. For example, one found reports
            // MissingBadgeReadersOnDualReader after recording "Found: 1, Expected: 2".
            if (rfideasBadgeReader.NumScannersAvailable < 2)
            {
                testMonitor.Finish(ConditionCodes.MissingBadgeReadersOnDualReader);
                return;
            }

            if (!rfideasBadgeReader.SecondaryScannerIdentified)
            {
                // A SecondaryScannerId of -1 is reported as Unconfigured. Any other id means a
                // configured scanner that is absent, and its id is listed with the connected
                // device ids joined by commas. Both cases end with SetupRequired.
                if (rfideasBadgeReader.SecondaryScannerId == -1)
                {
                    testMonitor.UpdateDetails($"{GUIStrings.Door}/{GUIStrings.Computer}: {GUIStrings.Unconfigured}");
                    testMonitor.Finish(ConditionCodes.SetupRequired);
                }
                else
                {
                    testMonitor.UpdateDetails($"{GUIStrings.Door}/{GUIStrings.Computer}: {GUIStrings.ItemNotFound}");
                    testMonitor.UpdateDetails($"{GUIStrings.Expected} {rfideasBadgeReader.SecondaryScannerId} {GUIStrings.NotFound}: " + 
                        string.Join(",", rfideasBadgeReader.ConnectedDeviceIds));
                    testMonitor.Finish(ConditionCodes.SetupRequired);
                }
                
                return;
            }

            // Reached only when at least two scanners are present and the secondary scanner is
            // identified.
            testMonitor.UpdateDetails($"{GUIStrings.Door}/{GUIStrings.Computer}: {GUIStrings.OK}");
            testMonitor.Finish(ConditionCodes.Success);
        }

        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            // Login performs no hardware action; it only reflects whether initialization
            // succeeded.
            resultCallback?.Invoke(SupportsLogin ? ConditionCodes.Success : ConditionCodes.Unknown_Error_Initializing_Pneumatics);
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            // Always reports Success with a null state, whatever the arguments.
            resultCallback?.Invoke(ConditionCodes.Success, null);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            // Not supported on this portal hardware; any call throws.
            throw new NotSupportedException();
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            throw new NotSupportedException();
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Shutdown goes through the same path as re-initialization but passes the caller's
            // callback. emergencyShutdown is not used.
            Dispose(removePower, callback);
        }


        private void Dispose(bool removePower, Action<ConditionCodes> callback)
        {
            DisposeHardwareLayer(removePower, callback);
        }

        private void OnHardwarePollingTimerElapsed()
        {
            if (AutoPollControlBoardIsEnabled)
            {
                // The poll result, not the timer, restarts the cycle, so at most one
                // GetSwitchStatesCommand is pending at a time. If DoorControlInterface is null,
                // nothing is sent and polling stops.
                HardwareLayer.DoorControlInterface?.SendCommandToDevice(new GetSwitchStatesCommand(OnPollResult)); 
            }
        }

        private void OnPollResult(ConditionInfo obj)
        {
            // The null-conditional keeps a result that arrives after the timer was disposed from
            // restarting polling.
            mHardwarePollingTimer?.Start();
        }
    }
}
