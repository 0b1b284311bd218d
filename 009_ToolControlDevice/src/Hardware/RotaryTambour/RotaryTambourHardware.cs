/*
 * Main hardware object for a rotary tambour device, which may have a locker hub attached.
 * Initialize builds a hardware layer, either a mock with simulator windows or the real abstraction
 * layer. It runs that layer's initializer directly in test mode, or behind an initializing overlay
 * otherwise. On completion it records the result, board versions and login support, subscribes to
 * events, and calls the caller back once. Re-initializing first shuts down the existing layer,
 * unsubscribing and closing simulator windows, and builds the new layer only from the shutdown
 * callback.
 */
using System.Collections.Generic;
using Database.DisplayClasses;
using GuiShared.Device.Hardware.Interfaces;
using System.Windows;

using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using Common;

using ToolControlDevice.Hardware.LockerHub.UserControls;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using Common.EventAggregator.Events;
using System.Linq;
using System;
using static ToolControlDevice.Hardware.LockerHub.Events;
using System.Windows.Controls;
using SWM = System.Windows.Media;
using System.Reflection;
using System.Collections.Concurrent;
using GuiShared;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;
using static GuiShared.Events;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class RotaryTambourHardware : IMainHwInterface, ILockerHubMainHw
    {
        /// <summary>
        /// In test mode no simulator windows or initializing overlay are created, and the
        /// initializer is started directly.
        /// </summary>
        private readonly bool mTestMode;
        /// <summary>
        /// Set from each initialization result and cleared when a locker-hub user error is
        /// reported.
        /// </summary>
        public bool SupportsLogin { get; private set; } = true;

        /// <summary>
        /// Starts as a state-machine fault, so LogIn before initialization completes goes to error
        /// handling rather than succeeding.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.Fault_StateMachine, ConditionLocations.RotaryTambourHardware);

        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public RotaryTambourHardware(IDeviceInfo deviceInfo, bool simulateHardware = false, bool isTestMode = false)
        {
            Info = deviceInfo;
            IsSimulator = simulateHardware;
            mTestMode = isTestMode;
        }

        public IRotaryTambourSystem HardwareLayer { get; private set; }
        /// <summary>
        /// The same tambour layer object is also handed to locker-hub code as its layer.
        /// </summary>
        ILockerHubHAL ILockerHubMainHw.HardwareLayer
        {
            get
            {
                return HardwareLayer;
            }
        }

        public FxSetupDisplay FxSetup { get; set; }

        public IDeviceInfo Info { get; private set; }
        public string HwInfo { get; private set; }

        public bool SupportsLogout => true;

        /// <summary>
        /// Marking this as action allows it to be accessed prior to the 
        ///     HardwareLayer being set
        /// </summary>
        public Action TroubleshootingMenuProvider => () => new RotaryTambourTroubleshootingMenuVM(Info, this).Launch();

        public Action SystemChangesMenuProvider => () => new RotaryTambourSystemChangesMenuVM(Info, this).Launch();

        public bool IsSimulator { get; }

        /// <summary>
        /// Held from Initialize until OnInitializeComplete, then cleared so the result is reported
        /// only once.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;
        private RotaryTambourHalSimulatorWindow mHwSimulatorWindow;
        private LockerHubHalSimulatorWindow mLockerHubSimulatorWindow;

        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;
            // Reset to a fault so that a previous success is not reported while re-initialization
            // is in progress.
            InitializeResult = new ConditionInfo(ConditionCodes.Fault_StateMachine, ConditionLocations.RotaryTambourHardware);
            if (HardwareLayer != null)
            {
                Log.Write("Disposing HardwareLayer to re-initialize");
                // The new layer is built only from the shutdown callback, so the old layer has
                // finished shutting down before a replacement exists.
                DisposeHardwareLayer(false, OnHardwareLayerDisposedPriorToInit);
            }
            else
            {
                InitializeHardwareLayer();
            }
        }

        private void DisposeHardwareLayer(bool removePower, Action<ConditionCodes> callback)
        {
            // Unsubscribing first stops compartment and error events reaching this object during
            // shutdown; OnInitializeComplete subscribes again, so handlers do not pile up across
            // re-initializations.
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Unsubscribe(OnCompartmentUpdated);
            Info.EventManager.GetEvent<LockerHubUserErrorReportedEvent>().Unsubscribe(OnLockerHubUserErrorReported);
            
            // Simulator windows are disposed and closed through the error-handler factory with the
            // UI overlay handler.
            if (mHwSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory.Invoke(() =>
                {
                    mHwSimulatorWindow.Dispose();
                    mHwSimulatorWindow.Close();
                    mHwSimulatorWindow = null;
                }, ConditionLocations.RotaryTambourHardwareSimulatorDispose, HandlerType.DisplayOverlay_UI);
            }

            if (mLockerHubSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory.Invoke(() =>
                {
                    mLockerHubSimulatorWindow.Dispose();
                    mLockerHubSimulatorWindow.Close();
                    mLockerHubSimulatorWindow = null;
                }, ConditionLocations.LockerHubSimulator, HandlerType.DisplayOverlay_UI);
            }
            
            HardwareLayer.Shutdown(callback);
        }

        private void OnHardwareLayerDisposedPriorToInit(ConditionCodes result)
        {
            InitializeHardwareLayer();
        }

        private void InitializeHardwareLayer()
        {
            if (IsSimulator)
            {
                // The mock receives the inverse of the test-mode flag.
                var hwInterface = new RotaryTambourHALMock(Info, !mTestMode);
                HardwareLayer = hwInterface;

                if (!mTestMode)
                {
                    Info.ErrorHandlerFactory.Invoke(() =>
                    {
                        if (hwInterface.LockerHubAttached)
                        {
                            mLockerHubSimulatorWindow = new LockerHubHalSimulatorWindow(hwInterface.LockerHubHardwareMock, Info);
                    
                            mLockerHubSimulatorWindow.Show();
                        }
                        // Receives the locker-hub window's width when a hub is attached, otherwise
                        // 0; so the hub window must be created first.
                        mHwSimulatorWindow = new RotaryTambourHalSimulatorWindow((RotaryTambourHALMock)HardwareLayer, Info, hwInterface.LockerHubAttached ? mLockerHubSimulatorWindow.Width : 0);
                        mHwSimulatorWindow.Show();
                    }, ConditionLocations.RotaryTambourHardwareSimulator, HandlerType.DisplayOverlay_UI);
                }
            }
            else
            {
                HardwareLayer = new HwAbstractionLayer();
            }
            // The initializer is given this object as well as the device info.
            IHardwareInitializer initializer = HardwareLayer.GetInitializer(Info, this);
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
            Log.Write($"Hardware initialize result: {result?.DevInfo()}");
            // Two towers with board versions A and null give "CBI: A; none", followed by a newline
            // and "Hub " plus the hub's version when a locker hub is attached.
            HwInfo = $"CBI: {string.Join("; ", HardwareLayer?.RotaryTambourTowers?.Select(t => t?.BoardVersion ?? "none"))}{(HardwareLayer?.LockerHubAttached ?? false ? $"\nHub {((ILockerHubHAL)HardwareLayer)?.CbiVersion}" : "")}";

            // The web camera goes only to the first tower, and only when at least one tower exists
            // and the first entry is not null.
            if (HardwareLayer.NumRotaryTambourTowers > 0 && HardwareLayer.RotaryTambourTowers[0] != null)
            {
                HardwareLayer.RotaryTambourTowers[0].WebCameraInterface = HardwareLayer.WebCameraInterface;
            }

            InitializeResult = result;
            if (InitializeResult.Condition == ConditionCodes.Success)
            {
                SupportsLogin = true;
            }
            else
            {
                SupportsLogin = false;
            }

            // Both handlers run on a background thread.
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Subscribe(OnCompartmentUpdated, ThreadOption.BackgroundThread, true);

            Info.EventManager.GetEvent<LockerHubUserErrorReportedEvent>().Subscribe(OnLockerHubUserErrorReported, ThreadOption.BackgroundThread, true);

            // Reports the result, whether or not it was a success.
            mInitCallback?.Invoke(InitializeResult);
            mInitCallback = null;
        }

        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            if (InitializeResult.Condition == ConditionCodes.Success)
            {
                resultCallback?.Invoke(ConditionCodes.Success);
            }
            else
            {
                // On a failed initialization the recorded result and AdditionalConditions go to
                // the device-level error handling, which reports back through resultCallback.
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
            }
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            
            // Reports Success with no state object and does no hardware work.
            resultCallback?.Invoke(ConditionCodes.Success, null);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            // not currently supported
            resultCallback?.Invoke(ConditionCodes.Success);
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // Battery eject mode is not acted on; success is reported at once.
            resultCallback?.Invoke(ConditionCodes.Success);
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            //  The emergency shutdown option applies to Andon Lights and is not applicable to this Hardware Version
            DisposeHardwareLayer(removePower, callback);
        }

        private void OnCompartmentUpdated(List<int> obj)
        {
            // Any compartment update reloads the setup from file for this device's serial number,
            // then publishes a simulator training event set to collect only as issued.
            InitializerFxSetup.ReloadFromFile(Info.Device.SerialNumber, Info, this);
            Info.EventManager.GetEvent<SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.OnlyCollectAsIssued);
        }

        private void OnLockerHubUserErrorReported(object obj)
        {
            // Login stays disabled until the next successful initialization sets it again.
            SupportsLogin = false;
        }
    }
}
