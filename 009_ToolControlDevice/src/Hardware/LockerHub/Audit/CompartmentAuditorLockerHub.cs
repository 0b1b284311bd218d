/*
 * Runs one compartment audit on a locker hub: it sets the target door's LEDs, then opens that door
 * and monitors it, turning each monitor update into either continued monitoring or a final
 * condition passed to the caller's callback. The door is opened only inside the LED call's
 * completion callback, so the LEDs are set before the door opens. The update handler returns true
 * to keep monitoring and false to stop, and the caller's callback is invoked at most once per
 * stopping update.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.StateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    public class CompartmentAuditorLockerHub : ICompartmentInventoryLoader
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// The same address selects both the door whose LED state is built and the door that is
        /// opened and monitored.
        /// </summary>
        private readonly int mTargetCompartmentAddress;
        private readonly ToolDisplay mCompartmentInventory;
        private readonly FxUserErrorReportingVM mDiagnosticsHandler;

        public CompartmentAuditorLockerHub(IDeviceInfo deviceInfo, int targetCompartmentAddress, ToolDisplay compartmentInventory,
            FxUserErrorReportingVM diagnosticsHandler)
        {
            mDeviceInfo = deviceInfo;
            mTargetCompartmentAddress = targetCompartmentAddress;
            mCompartmentInventory = compartmentInventory;
            mDiagnosticsHandler = diagnosticsHandler;
        }

        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {
            // The LED state is derived from this compartment's inventory, with lights on even when
            // everything is in good order.
            var setLedData = (mDeviceInfo.HardwareLayer as LockerHubStateManager).GetDoorLedState(mTargetCompartmentAddress, mCompartmentInventory, lightsOnForAllGood: true);
            DoorOperations.SetLeds(mDeviceInfo, [setLedData], callback: () =>
            {
                DoorOperations.OpenDoorAndMonitor(mDeviceInfo, mTargetCompartmentAddress, mDiagnosticsHandler,
                    updateCallback: (DoorMonitorUpdateInfo update, ItemHighlighterVM _) =>
                    {
                        // The switch runs inside an exception wrapper whose second delegate is a
                        // fallback that reports NotDeviceExpected; if the wrapper yields null,
                        // GetValueOrDefault turns it into false, which stops monitoring.
                        return ExceptionHelper.ExceptionDisplayHandler<bool?>(ConditionLocations.Csi30SUnknownException, mDeviceInfo, () =>
                        {
                            switch (update.UserReportedError)
                            {
                                case FxDoorOperationCancelReasons.NoError:
                                    // With no error but the task not yet successful, monitoring
                                    // continues; only a successful task reports Success and stops.
                                    if (update.TaskSuccessful)
                                    {
                                        callback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Csi30SUnknownException));
                                        return false;
                                    }
                                    return true;
                                // Reopen, cancel and assume are handled by the audit view model and
                                // keep monitoring until the door closes; no callback is made yet.
                                case FxDoorOperationCancelReasons.ReopenDoors:
                                case FxDoorOperationCancelReasons.CancelProcess:
                                case FxDoorOperationCancelReasons.Assume:
                                    return true;
                                // A failed, jammed or blocked door ends the audit and passes the
                                // reported condition back.
                                case FxDoorOperationCancelReasons.Door_Failed:
                                case FxDoorOperationCancelReasons.Door_Jammed:
                                case FxDoorOperationCancelReasons.Door_Prop_Blocked:
                                    callback?.Invoke(new ConditionInfo(update.UserReportedCondition, ConditionLocations.Csi30SUnknownException));
                                    return false;
                                default:
                                    // Any cancel reason not listed above throws here, inside the
                                    // wrapper, rather than being silently ignored.
                                    throw new NotImplementedException(update.UserReportedError.ToString());
                            }
                        }, () => callback?.Invoke(new ConditionInfo(ConditionCodes.NotDeviceExpected, ConditionLocations.Csi30SUnknownException))).GetValueOrDefault();
                    });
            }, LedStatesDralaNix.Off, LedStatesDralaNix.Off);
        }
    }
}
