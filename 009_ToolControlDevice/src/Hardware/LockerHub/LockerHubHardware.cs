/*
 * Drives the locker hub hardware: it builds either a simulated or a real hardware layer, runs its
 * initializer, and stores the outcome in InitializeResult, which LogIn checks. Initialize records
 * a callback and shuts down any existing hardware layer before creating a new one.
 * OnInitializeComplete picks the final result, hooks the door-control connection-lost event on
 * success and subscribes to user-error and compartment-update events, then fires and clears the
 * callback. Whether the callback is cleared, together with mIsShuttingDown, decides if a lost
 * connection starts a recovery overlay. Shutdown and re-initialization share DisposeHardwareLayer,
 * which unhooks those handlers and closes any simulator window before shutting the layer down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using static ToolControlDevice.Hardware.LockerHub.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub
{
    public class LockerHubHardware : IMainHwInterface, ILockerHubMainHw
    {
        /// <summary>
        /// Non-null only while an initialization is running; the connection-lost handler reads a
        /// non-null value as "initializing" and skips recovery.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;
        /// <summary>
        /// Set by Shutdown and never cleared in this class, so any later connection-lost event is
        /// only logged.
        /// </summary>
        private bool mIsShuttingDown;
        private readonly bool mTestMode;
        /// <summary>
        /// Created only when simulating outside test mode, and closed again by
        /// DisposeHardwareLayer.
        /// </summary>
        private LockerHubHalSimulatorWindow mHwSimulatorWindow;
        private readonly WcfDeviceParameters mDeviceParameters;

        public ILockerHubHAL HardwareLayer { get; private set; }
        public FxSetupDisplay FxSetup { get; set; }

        /// <summary>
        /// Gives the CBI version, plus " with Drop Chute" when any setup module item is a chute
        /// drop-off door; if FxSetup or its setup info is null the chain yields false and only the
        /// version is returned. HardwareLayer is read directly, so a hardware layer must already
        /// exist.
        /// </summary>
        public string HwInfo =>
            this.HardwareLayer.CbiVersion + ((this.FxSetup?.SetupInfo?.GetListOfModuleItems()?.Any<FxModuleItem>(i => i.ItemType == FxModuleItemTypes.ChuteDropOffDoor) ?? false) ? " with Drop Chute" : string.Empty);

        public IDeviceInfo Info { get; private set; }

        public bool SupportsLogin { get; private set; } = true;

        /// <summary>
        /// Starts as a failure so LogIn refuses until an initializer reports success.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.Fail, ConditionLocations.Mx4475, null);

        /// <summary>
        /// Searched by OnInitializeComplete for a UHF reader condition and passed to
        /// HandleInitializeError when login is refused.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public bool SupportsLogout { get; } = true;

        public LockerHubHardware(
            IDeviceInfo info,
            WcfDeviceParameters deviceParameters,
            bool simulateHardware = false,
            bool isTestMode = false)
        {
            this.Info = info;
            this.IsSimulator = simulateHardware;
            this.mTestMode = isTestMode;
            this.mDeviceParameters = deviceParameters;
        }

        public Action TroubleshootingMenuProvider => () => new LockerHubTroubleshootingMenuVM(this.Info, this, false).Launch();

        public Action SystemChangesMenuProvider => () => new LockerHubSystemChangesMenuVM(this.Info, this, false).Launch();

        public bool IsSimulator { get; }

        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            this.mInitCallback = resultCallback;
            // Reset to failure so login is refused while re-initialization runs.
            this.InitializeResult = new ConditionInfo(ConditionCodes.Fail, ConditionLocations.Mx4475, null);
            if (this.HardwareLayer != null)
            {
                Log.Write("Disposing HardwareLayer to re-initialize");
                // The new layer is built only from the shutdown callback, so the old layer
                // finishes shutting down before a new one exists; the shutdown result code is
                // ignored.
                this.DisposeHardwareLayer(false, this.OnHardwareLayerDisposedPriorToInit);
            }
            else
                this.InitializeHardwareLayer();
        }

        private void OnHardwareLayerDisposedPriorToInit(ConditionCodes result) => this.InitializeHardwareLayer();

        private void InitializeHardwareLayer()
        {
            if (this.IsSimulator)
            {
                this.HardwareLayer = new LockerHubHALMock(this.Info, !this.mTestMode);
                // In test mode no simulator window is opened.
                if (!this.mTestMode)
                    this.Info.ErrorHandlerFactory.Invoke(() =>
                    {
                        this.mHwSimulatorWindow = new LockerHubHalSimulatorWindow((LockerHubHALMock)this.HardwareLayer, this.Info);
                        this.mHwSimulatorWindow.Show();
                    }, ConditionLocations.MainWindow, HandlerType.DisplayOverlay);
            }
            else
                this.HardwareLayer = new HwAbstractionLayer();
            IHardwareInitializer initializer = this.HardwareLayer.GetInitializer(this.Info, this);
            // Test mode starts the initializer directly; otherwise a progress overlay runs it, and
            // both routes end in OnInitializeComplete.
            if (this.mTestMode)
                initializer.Start(this.OnInitializeComplete);
            else
                new HardwareInitializerOverlayVM(initializer, this.OnInitializeComplete, GUIStrings.Initializing, this.Info.Device.SerialNumber, this.Info).Launch();
        }

        private void OnInitializeComplete(ConditionInfo result)
        {
            Log.Write("Hardware initialize result: " + result?.DevInfo());
            // Finds a condition raised at UHF_INIT or UHF_READ_NEAR_END, skipping any whose code
            // is Officer_Badge_Present.
            ConditionInfo readerInitRecoveryCondition = this.AdditionalConditions.FirstOrDefault<ConditionInfo>(ac =>
            {
                if (ac.Condition == ConditionCodes.Officer_Badge_Present)
                    return false;
                ConditionLocations location = ac.Location;
                return location == ConditionLocations.UHF_INIT || location == ConditionLocations.UHF_READ_NEAR_END;
            });
            // The stored UHF condition replaces the result only when the initializer reported
            // Reader_Init_Recovery; for example, Reader_Init_Recovery plus a UHF_INIT condition
            // stores that UHF_INIT condition as InitializeResult.
            if (readerInitRecoveryCondition != null && result.Condition == ConditionCodes.Reader_Init_Recovery)
            {
                Log.Write(Log.Type.Warning, "Overriding hardware initialize result with " + readerInitRecoveryCondition.DevInfo());
                this.InitializeResult = readerInitRecoveryCondition;
            }
            else
                this.InitializeResult = result;
            // Connection loss is hooked only after a successful start, so recovery is attempted
            // only for a layer that came up.
            if (this.InitializeResult.Condition == ConditionCodes.Success)
                this.HardwareLayer.DoorControlInterface.ConnectionLostEvent += this.OnHardwareLayerDoorControlConnectionLostEvent;
            this.SupportsLogin = this.InitializeResult.Condition == ConditionCodes.Success;
            // These subscriptions are made after every completion, success or failure;
            // DisposeHardwareLayer removes them before the next initialization.
            this.Info.EventManager.GetEvent<LockerHubUserErrorReportedEvent>().Subscribe(this.OnLockerHubUserErrorReported, ThreadOption.UIThread, true);
            this.Info.EventManager.GetEvent<CompartmentUpdateEvent>().Subscribe(this.OnCompartmentUpdated, ThreadOption.UIThread, true);
            // Clearing the callback marks initialization as finished, which lets the
            // connection-lost handler attempt recovery.
            this.mInitCallback?.Invoke(this.InitializeResult);
            this.mInitCallback = null;
        }

        private void OnHardwareLayerDoorControlConnectionLostEvent()
        {
            // Login is blocked at once, whether or not recovery is attempted.
            this.SupportsLogin = false;
            if (this.mInitCallback == null && !this.mIsShuttingDown)
            {
                Log.Write(Log.Type.Warning, "Attempting recovery from lost cbi connection");
                // Unhooked before recovery so further loss events do not start more overlays; it
                // is hooked again only after a successful recovery.
                if (this.HardwareLayer.DoorControlInterface != null)
                    this.HardwareLayer.DoorControlInterface.ConnectionLostEvent -= this.OnHardwareLayerDoorControlConnectionLostEvent;
                new HardwareInitializerOverlayVM(this.HardwareLayer.GetDoorControlRecoveryInitializer(this.FxSetup, this.Info.IsEmployeeLoggedIn), result =>
                {
                    if (result.Condition == ConditionCodes.Success)
                    {
                        this.HardwareLayer.DoorControlInterface.ConnectionLostEvent += this.OnHardwareLayerDoorControlConnectionLostEvent;
                        this.SupportsLogin = true;
                    }
                    else
                    {
                        // On failure the error is shown and stored as InitializeResult, so
                        // SupportsLogin stays false and later LogIn calls go to
                        // HandleInitializeError.
                        new ErrorMessageOverlayVM(result, Info).Launch();
                        this.InitializeResult = result;
                    }
                }, GUIStrings.DoorControlConnectionLost + "\n" + GUIStrings.AttemptingRecovery, this.Info.Device.SerialNumber, this.Info).Launch();
            }
            else
                Log.Write("Ignoring connection lost event since we are " + (this.mIsShuttingDown ? "shutting down" : "initializing"));
        }

        /// <summary>
        /// Reloads the setup from file for the device's serial number, then publishes a
        /// removal-mode training event.
        /// </summary>
        private void OnCompartmentUpdated(List<int> obj)
        {
            InitializerFxSetup.ReloadFromFile(this.mDeviceParameters.SerialNumber, this.Info, this);
            this.Info.EventManager.GetEvent<SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.Removal);
        }

        /// <summary>
        /// Any reported user error blocks login until a later successful initialization or recovery
        /// sets it back to true.
        /// </summary>
        private void OnLockerHubUserErrorReported(object obj) => this.SupportsLogin = false;

        /// <summary>
        /// Unhooks everything OnInitializeComplete hooked, so a re-initialization does not
        /// subscribe the handlers twice.
        /// </summary>
        private void DisposeHardwareLayer(bool removePower, Action<ConditionCodes> callback)
        {
            if (this.HardwareLayer.DoorControlInterface != null)
                this.HardwareLayer.DoorControlInterface.ConnectionLostEvent -= this.OnHardwareLayerDoorControlConnectionLostEvent;
            this.Info.EventManager.GetEvent<LockerHubUserErrorReportedEvent>().Unsubscribe(this.OnLockerHubUserErrorReported);
            this.Info.EventManager.GetEvent<CompartmentUpdateEvent>().Unsubscribe(this.OnCompartmentUpdated);
            // The simulator window is disposed and closed through the error handler factory, and
            // the field is cleared.
            if (this.mHwSimulatorWindow != null)
                this.Info.ErrorHandlerFactory.Invoke(() =>
                {
                    this.mHwSimulatorWindow.Dispose();
                    this.mHwSimulatorWindow.Close();
                    this.mHwSimulatorWindow = null;
                }, ConditionLocations.MainWindowLoaded, HandlerType.DisplayOverlay);
            // The callback runs when the hardware layer reports its shutdown result.
            this.HardwareLayer.Shutdown(callback);
        }

        /// <summary>
        /// Succeeds immediately when initialization succeeded; otherwise the stored result and
        /// additional conditions go to the device hardware layer's error handling along with the
        /// callback. SupportsLogin is not consulted here.
        /// </summary>
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            if (this.InitializeResult.Condition == ConditionCodes.Success)
            {
                if (resultCallback == null)
                    return;
                resultCallback(ConditionCodes.Success);
            }
            else
                this.Info.HardwareLayer.HandleInitializeError(this.InitializeResult, this.AdditionalConditions, true, resultCallback);
        }

        /// <summary>
        /// Reports success without touching hardware, as do SecureHardware and SetBatteryEjectMode;
        /// a null callback is simply skipped.
        /// </summary>
        public void LogOut(
            bool useLowPowerMode,
            bool wasLoggedInWithErrorState,
            object hardwareMonitor,
            Action<ConditionCodes, object> resultCallback,
            bool suppressAlertWarning = false)
        {
            if (resultCallback == null)
                return;
            resultCallback(ConditionCodes.Success, null);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            if (resultCallback == null)
                return;
            resultCallback(ConditionCodes.Success);
        }

        public void SetBatteryEjectMode(
            bool isEjectMode,
            bool isUserRequest,
            Action<ConditionCodes> resultCallback)
        {
            if (resultCallback == null)
                return;
            resultCallback(ConditionCodes.Success);
        }

        public void Shutdown(
            bool removePower,
            bool emergencyShutdown,
            Action<ConditionCodes> callback)
        {
            // Set before disposal so connection-lost events raised during shutdown are only
            // logged.
            this.mIsShuttingDown = true;
            this.Dispose(removePower, callback);
        }

        private void Dispose(bool removePower, Action<ConditionCodes> callback) => this.DisposeHardwareLayer(removePower, callback);
    }
}
