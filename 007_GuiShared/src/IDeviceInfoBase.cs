/*
 * Extends the display manager with what a device GUI knows about itself: its state manager, device
 * record, location, config and parameters, the contact and session employees, and the current
 * employee's permissions at the device. It also saves event logs to the database, records login
 * and logout, starts and ends sessions, closes overlays and shuts down.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public interface IDeviceInfoBase : IDisplayManagerBase, IStreamingInfo
    {
        Device.IStateManagerBase HardwareLayerBase { get; }
        WcfDevice Device { get; }
        WcfLocation DeviceLocation { get; }
        WcfConfig DeviceConfig { get; }
        WcfDeviceParameters DeviceParameters { get; }
        WcfEmployee ContactEmployee { get; }
        WcfEmployee SessionEmployee { get; }
        IReadOnlyList<bool> CurrentEmployeePermissionsAtDevice { get; }
        DeviceConfigOverrideFileSettings ConfigOverrides { get; }
        bool SupportsDbAccess { get; }
        ILogInScanManager LogInListenerManager { get; }
        void UpdateCurrentLocation(WcfLocation location = null);
        void SetSelectedLanguage(Languages? language);
        void PostSerialNumberValidateInitLoad();
        WcfEventLog SaveEventLogToDatabase(WcfEventLog log);
        List<WcfEventLog> SaveEventLogsToDatabase(List<WcfEventLog> logs);
        void CloseAllOverlays(OverlayFinishTypes finishType);
        void SetLoggedInEmployee(WcfEmployee currentEmployee, bool[] permissions);
        void SetLoggedOutEmployee();
        void StartSession(LogInCompleteData logInData);
        /// <summary>
        /// isDiagnosticsSession defaults to false, so ordinary callers need not pass it.
        /// </summary>
        void EndSession(DateTime timeStamp, bool isDiagnosticsSession = false);
        void Shutdown();
    }
}
