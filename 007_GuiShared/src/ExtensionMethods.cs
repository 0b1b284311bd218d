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
                case ShutdownTypes.Restart:
                case ShutdownTypes.Shutdown:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.InstantExit:
                case ShutdownTypes.PriletiaShareWare:
                case ShutdownTypes.LowBattery:
                case ShutdownTypes.FailedBattery:
                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.ShutdownWindowsSession:
                case ShutdownTypes.ExitAppForUpdate:
                case ShutdownTypes.ExitAppForSevereUpdate:
                    // These types let a debugging session keep running instead of carrying out the
                    // shutdown.
                    return true;

                case ShutdownTypes.RestartServiceConnectionLost:
                case ShutdownTypes.FailedBatteryWithNoLogout:
                    // Service-connection-lost restarts and no-logout battery failures are still
                    // carried out under a debugger.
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
            // Same grouping as the debugger check except InstantExit, which is bypassed under a
            // debugger but still carried out in simulator mode.
            switch (shutdownType)
            {
                //Debuggable Actions
                case ShutdownTypes.Restart:
                case ShutdownTypes.Shutdown:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.LowBattery:
                case ShutdownTypes.FailedBattery:
                case ShutdownTypes.PriletiaShareWare:
                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.ShutdownWindowsSession:
                case ShutdownTypes.ExitAppForUpdate:
                case ShutdownTypes.ExitAppForSevereUpdate:
                    return true;

                case ShutdownTypes.InstantExit:
                case ShutdownTypes.RestartServiceConnectionLost:
                case ShutdownTypes.FailedBatteryWithNoLogout:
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
            // Only FailedBattery, RestartServiceConnectionLost and ExitAppForSevereUpdate skip the
            // usual logout; FailedBatteryWithNoLogout returns false here despite its name.
            switch (shutdownType)
            {
                case ShutdownTypes.FailedBattery:
                case ShutdownTypes.RestartServiceConnectionLost:
                case ShutdownTypes.ExitAppForSevereUpdate:
                    return true;

                case ShutdownTypes.Restart:
                case ShutdownTypes.Shutdown:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.InstantExit:
                case ShutdownTypes.LowBattery:
                case ShutdownTypes.PriletiaShareWare:
                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.ShutdownWindowsSession:
                case ShutdownTypes.FailedBatteryWithNoLogout:
                case ShutdownTypes.ExitAppForUpdate:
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
            // True only for full shutdowns, both battery shutdowns with logout, and severe-update
            // exits; restarts and ordinary app exits keep hardware power on.
            switch (shutdownType)
            {
                case ShutdownTypes.Shutdown:
                case ShutdownTypes.LowBattery:
                case ShutdownTypes.FailedBattery:
                case ShutdownTypes.ExitAppForSevereUpdate:
                    return true;

                case ShutdownTypes.Restart:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.InstantExit:
                case ShutdownTypes.PriletiaShareWare:
                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.RestartServiceConnectionLost:
                case ShutdownTypes.ShutdownWindowsSession:
                case ShutdownTypes.FailedBatteryWithNoLogout:
                case ShutdownTypes.ExitAppForUpdate:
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
            // ExitAppForUpdate returns false while ExitAppForSevereUpdate returns true, so the two
            // update exits are routed differently.
            switch (shutdownType)
            {
                case ShutdownTypes.Restart:
                case ShutdownTypes.Shutdown:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.FailedBattery:
                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.ShutdownWindowsSession:
                case ShutdownTypes.FailedBatteryWithNoLogout:
                case ShutdownTypes.RestartServiceConnectionLost:
                case ShutdownTypes.ExitAppForSevereUpdate:
                    return true;

                case ShutdownTypes.ExitAppForUpdate:
                case ShutdownTypes.InstantExit:
                case ShutdownTypes.PriletiaShareWare:
                case ShutdownTypes.LowBattery:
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
                case ShutdownTypes.FailedBattery:
                    return EventLog.Events.Device.PowerLogBuilder.FailedEmergencyBattery(eventInfo, employeeId);

                case ShutdownTypes.LowBattery:
                    return EventLog.Events.Device.PowerLogBuilder.CompletedLowBattery(eventInfo, employeeId);

                case ShutdownTypes.ShutdownWindowsSession:
                    return EventLog.Events.Device.PowerLogBuilder.CompletedWindowsSession(eventInfo, employeeId);

                case ShutdownTypes.Shutdown:
                case ShutdownTypes.Restart:
                case ShutdownTypes.ExitApp:
                case ShutdownTypes.InstantExit:
                case ShutdownTypes.ExitAppForUpdate:
                case ShutdownTypes.ExitAppForSevereUpdate:
                case ShutdownTypes.PriletiaShareWare:
                    return EventLog.Events.Device.PowerLogBuilder.Completed(eventInfo, employeeId, shutdownType.ToString());

                case ShutdownTypes.ShutdownWithNoLogout:
                case ShutdownTypes.FailedBatteryWithNoLogout:
                case ShutdownTypes.RestartServiceConnectionLost:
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
        public static readonly WcfLocation LocationLocked = new WcfLocation(LocationTypes.Container) { Id = 1, Name = LocalizedText.GUIStrings.Locked };
    }


}
