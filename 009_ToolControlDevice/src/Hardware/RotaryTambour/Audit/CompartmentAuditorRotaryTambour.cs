/*
 * Audits one rotary tambour compartment by running a door transaction for its address on a
 * background task and reporting the outcome as a ConditionInfo. Start wraps the work in
 * ErrorHandlerFactory's display handler. The hardware is the device info's hardware interface cast
 * to RotaryTambourHardware, so a null device info, a null layer or a different interface type
 * passes null as the hardware.
 */
using System;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Audit
{
    public class CompartmentAuditorRotaryTambour : ToolControlDevice.Hardware.Compartments.ICompartmentInventoryLoader
    {
        readonly IDeviceInfo mDeviceInfo;
        readonly FxUserErrorReportingVM mDiagnosticsHandler;
        /// <summary>
        /// Passed unchanged as binAddress to DoorTransactionWaitForResult, so it names the door to
        /// open.
        /// </summary>
        readonly int mTargetCompartmentAddress;

        public CompartmentAuditorRotaryTambour(IDeviceInfo deviceInfo, int targetCompartmentAddress, FxUserErrorReportingVM diagnosticsHandler)
        {
            this.mDeviceInfo = deviceInfo;
            this.mTargetCompartmentAddress = targetCompartmentAddress;
            this.mDiagnosticsHandler = diagnosticsHandler;
        }

        /// <summary>
        /// The callback gets either the transaction's result code or ErrorHW through
        /// exceptionCallback, both tagged with the auditor's condition location.
        /// </summary>
        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {            
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(
                ConditionLocations.FxTambourCompartmentAuditor, 
                mDeviceInfo,
                action: () => {
                    // No overlay or diagnostics callback and the default image mode; only the door address
                    // and the hardware matter here.
                    TambourOperationsResult openResult = TambourOperations.DoorTransactionWaitForResult(
                        binAddress: mTargetCompartmentAddress,
                        deviceInfo: mDeviceInfo,
                        hardware: ((mDeviceInfo)?.HardwareLayer?.HardwareInterface as RotaryTambourHardware),
                        diagnosticsHandler: mDiagnosticsHandler,
                        displayOverlay: null,
                        diagnosticsCallback: null);
                    // The callback is optional. When it is null the transaction still runs, but
                    // its result is dropped.
                    callback?.Invoke(new ConditionInfo(openResult.Result, ConditionLocations.FxTambourCompartmentAuditor));
                },
                exceptionCallback: () => callback?.Invoke(new ConditionInfo(ConditionCodes.ErrorHW, ConditionLocations.FxTambourCompartmentAuditor)));
        }                        
    }
}
