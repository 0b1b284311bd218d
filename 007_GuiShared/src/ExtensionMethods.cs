using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;
using EventLog = ToolControlSystem.EventLog;

namespace GuiShared
{
    /// <summary>
    /// Extension methods for ToolControlSystem.Enums.ShutdownTypes, used for debugging, simulator mode, etc.
    /// </summary>
    public static class ShutdownTypesExtensions
    {
        /// <summary>
        /// Accounts for frequent testing conditions, such as allowing test to continue when
        /// a shutdown event is triggered by a library change.
        /// </summary>
        public static bool BypassShutdownActionWhenDebuggerAttached(this ShutdownTypes shutdownType)
        {
            // Every ShutdownTypes value must be listed in one of the two groups; a value added to
            // the enum but not here reaches the default and throws at runtime.
            switch (shutdownType)
            {
                //Debuggable Actions
                case ShutdownTypes.RestartOS:
                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.BatteryShutdownCancel:
                case ShutdownTypes.BatteryLow:
                case ShutdownTypes.BatteryCritical:
                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.WindowsSessionEnding:
                case ShutdownTypes.SoftwareUpdate:
                case ShutdownTypes.HardwareFailShutdown:
                    // These types let a debugging session keep running instead of carrying out the
                    // shutdown.
                    return true;

                case ShutdownTypes.ErrorRecovery:
                case ShutdownTypes.DeactivatedFromService:
                    // Error-recovery restarts and deactivations are still carried out under a
                    // debugger.
                    return false;

                default:
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }

        /// <summary>
        /// Accounts for frequent testing conditions, such as allowing test to continue when
        /// a shutdown event is triggered by a library change while in simulator mode.
        /// </summary>
        public static bool BypassShutdownActionWhenSimulator(this ShutdownTypes shutdownType)
        {
            // Same grouping as the debugger check except Reinitialize, which is bypassed under a
            // debugger but still carried out in simulator mode.
            switch (shutdownType)
            {
                //Debuggable Actions
                case ShutdownTypes.RestartOS:
                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.BatteryLow:
                case ShutdownTypes.BatteryCritical:
                case ShutdownTypes.BatteryShutdownCancel:
                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.WindowsSessionEnding:
                case ShutdownTypes.SoftwareUpdate:
                case ShutdownTypes.HardwareFailShutdown:
                    return true;

                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.ErrorRecovery:
                case ShutdownTypes.DeactivatedFromService:
                    return false;

                default:
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }

        /// <summary>
        /// Most shutdown actions cause the user to log out prior to shutdown. This method is an extension
        /// for cases in which a user is emergency shutdown without this safety of usually logging out.
        /// this is required for update purposes so that updates can run on all boards.
        /// </summary>
        public static bool IsEmergencyShutdownWithNoLogout(this ShutdownTypes shutdownType)
        {
            // Only BatteryCritical, ErrorRecovery and HardwareFailShutdown skip the usual logout.
            switch (shutdownType)
            {
                case ShutdownTypes.BatteryCritical:
                case ShutdownTypes.ErrorRecovery:
                case ShutdownTypes.HardwareFailShutdown:
                    return true;

                case ShutdownTypes.RestartOS:
                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.BatteryLow:
                case ShutdownTypes.BatteryShutdownCancel:
                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.WindowsSessionEnding:
                case ShutdownTypes.DeactivatedFromService:
                case ShutdownTypes.SoftwareUpdate:
                    return false;

                default:
                    // Unlisted enum values throw rather than defaulting, so each new shutdown type
                    // has to be classified in every switch in this class.
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }

        /// <summary>
        /// Most shutdown actions leave the DSP powered after shutdown, however some do too, therefore we need to verify this behavior with the DSP.
        /// </summary>
        public static bool RemoveHardwarePowerAfterShutdown(this ShutdownTypes shutdownType)
        {
            // True only for OS shutdowns, both battery shutdowns and hardware-failure shutdowns;
            // restarts and ordinary app exits keep hardware power on.
            switch (shutdownType)
            {
                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.BatteryLow:
                case ShutdownTypes.BatteryCritical:
                case ShutdownTypes.HardwareFailShutdown:
                    return true;

                case ShutdownTypes.RestartOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.BatteryShutdownCancel:
                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.ErrorRecovery:
                case ShutdownTypes.WindowsSessionEnding:
                case ShutdownTypes.DeactivatedFromService:
                case ShutdownTypes.SoftwareUpdate:
                    return false;

                default:
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }

        /// <summary>
        /// Used for routing special shutdowns to the service.
        /// </summary>
        public static bool ImmediatelyEndUserSession(this ShutdownTypes shutdownType)
        {
            // SoftwareUpdate returns false while HardwareFailShutdown returns true, so the two are
            // routed differently.
            switch (shutdownType)
            {
                case ShutdownTypes.RestartOS:
                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.BatteryCritical:
                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.WindowsSessionEnding:
                case ShutdownTypes.DeactivatedFromService:
                case ShutdownTypes.ErrorRecovery:
                case ShutdownTypes.HardwareFailShutdown:
                    return true;

                case ShutdownTypes.SoftwareUpdate:
                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.BatteryShutdownCancel:
                case ShutdownTypes.BatteryLow:
                    return false;

                default:
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }

        /// <summary>
        /// Create the shutdown type event log that is required for certain types of shutdown.
        /// </summary>
        public static WcfEventLog GetEventLog(this ShutdownTypes shutdownType, EventLogInfo eventInfo, int? employeeId)
        {            
            // Battery and Windows-session shutdowns get dedicated log entries; the generic ones
            // record the enum name through ToString, so renaming a member changes the logged text.
            switch (shutdownType)
            {
                case ShutdownTypes.BatteryCritical:
                    return EventLog.Events.Device.PowerLogBuilder.FailedEmergencyBattery(eventInfo, employeeId);

                case ShutdownTypes.BatteryLow:
                    return EventLog.Events.Device.PowerLogBuilder.CompletedLowBattery(eventInfo, employeeId);

                case ShutdownTypes.WindowsSessionEnding:
                    return EventLog.Events.Device.PowerLogBuilder.CompletedWindowsSession(eventInfo, employeeId);

                case ShutdownTypes.ShutdownOS:
                case ShutdownTypes.RestartOS:
                case ShutdownTypes.HardAppClose:
                case ShutdownTypes.Reinitialize:
                case ShutdownTypes.SoftwareUpdate:
                case ShutdownTypes.HardwareFailShutdown:
                case ShutdownTypes.BatteryShutdownCancel:
                    return EventLog.Events.Device.PowerLogBuilder.Completed(eventInfo, employeeId, shutdownType.ToString());

                case ShutdownTypes.ScheduledReboot:
                case ShutdownTypes.DeactivatedFromService:
                case ShutdownTypes.ErrorRecovery:
                    // Callers must handle null: these three types produce no event log.
                    return null;

                default:
                    throw new NotImplementedException(shutdownType.ToString());
            }
        }
    }

    /// <summary>
    /// Helper properties for commonly used "invalid" data for employee properties whose UI is locked.
    /// </summary>
    public static class EmployeeDefaults
    {
        /// <summary>
        /// Employee object whose Last Name is the readable string "Locked" for display in the UI.
        /// This is the result of calling the method WcfEmployee.FromEmployee(employeeToPassIn, LockMode.Locked);
        /// It will have an employee ID of -1, a field so it can be instantiated in the Gui.Location assembly.
        /// </summary>
        public static readonly WcfEmployee EmployeeLocked = new WcfEmployee(){ Id = -1, LastName = LocalizedText.GUIStrings.Locked };   // INVALID_EMPLOYEE_ID

        /// <summary>
        /// Locations whose Name is the readable string "Locked" for display in the UI.
        /// This is the result of calling the method WcfLocation.FromLocation(locationToPassIn, LockMode.Locked);
        /// It will have an ID of 1, a field so it can be instantiated in the Gui.Location assembly.
        /// </summary>
        public static readonly WcfLocation LocationLocked = new WcfLocation(LocationTypes.OrgLocation) { Id = 1, Name = LocalizedText.GUIStrings.Locked };
    }


}
