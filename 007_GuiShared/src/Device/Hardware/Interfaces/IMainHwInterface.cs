using System;
using System.Collections.Generic;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Interfaces
{
    /// <summary>
    /// This should be implemented to each device GUI type. It is the main interface between the GUI and the
    /// API Facility DLL. This interface abstracts out any differences between the GUI types. Do not expect the GUI
    /// to be able to access anything in the API DLL that does not have a simulator version that works with it.
    /// </summary>
    public interface IMainHwInterface
    {
        string HwInfo { get; }

        bool SupportsLogin { get; }
        bool SupportsLogout { get; }

        /// <summary>
        /// Asynchronous; the callback reports the login result code.
        /// </summary>
        void LogIn(Action<ConditionCodes> resultCallback);

        /// <summary>
        /// Logs out of API device. Returns any non-reset error states we want to keep track of in the
        /// hardware monitor timer chain to allow recovery, but not allow default overrides.
        /// </summary>
        /// <param name="useLowPowerMode">Put things into low power mode</param>
        /// <param name="wasLoggedInWithErrorState">Restart the hardware monitor if the device is not in standby state, it it has a non-reset error then</param>
        void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false);
        /// <summary>
        /// The result is also kept in InitializeResult for later reads.
        /// </summary>
        void Initialize(Action<ConditionInfo> resultCallback);
        System.Action TroubleshootingMenuProvider { get; }
        System.Action SystemChangesMenuProvider { get; }
        bool IsSimulator { get; }
        /// <summary>
        /// Asynchronous; the callback reports the result code.
        /// </summary>
        void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback);
        /// <summary>
        /// isUserRequest separates a user action from a system-driven change.
        /// </summary>
        void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback);
        void SecureHardware(Action<ConditionCodes> resultCallback);
        ConditionInfo InitializeResult { get; }
        List<ConditionInfo> AdditionalConditions { get; }
    }
}
