/*
 * Declares the device-side state manager that exposes the main hardware interface. It handles
 * reinitialization, initialization errors, shutdown, diagnostics mode and special admin mode. The
 * longer operations return results through callbacks rather than return values. It is disposable,
 * so its owner disposes it when done.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
    public interface IStateManagerBase : IDisposable
    {
        Hardware.Interfaces.IMainHwInterface HardwareInterface { get; }
        bool AreThereUnsavedChanges();
        string CurrentStatus { get; }
        bool SupportsLogout { get; }
        string LogOutMessage { get; }
        bool SupportsAudit { get; }
        bool IsSimulatedHardware { get; }
        bool IsNonStandardLogIn { get; }
        bool SupportsInventory { get; }

        void Reinitialize();
        void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogIn,
            Action<ConditionCodes> callback);

        void Shutdown(bool removePower, bool immediateLogout, bool emergencyShutdown, bool doNotWaitForLogoutDuringShutdown, Action<bool> callback);
        bool CancelShutdown();

        void StartSpecialDiagnosticsMode(Action<ConditionCodes> callback);
        void EndSpecialDiagnosticsMode();

        /// <summary>
        /// Diagnostics sessions are started with a log message and ended with a timestamp,
        /// separately from ordinary sessions.
        /// </summary>
        void StartSessionDuringDiagnostics(string logMessage);
        void EndSessionDuringDiagnostics(DateTime timeStamp);

        void SetSpecialAdminMode(WcfEmployee employee, bool isEnabled, bool keepOverlaysOpen = false, bool autoLogoutOverride = false);
    }
}
