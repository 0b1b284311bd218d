/*
 * Runs a locker device's login, logout, audit and hardware start-up on top of
 * AbstractDeviceStateManager. Login goes to LogInStateManagerDb. A door-not-opened result loops
 * through a resolution dialog before the callback receives it, and DeviceHandleLogInCompleteResult
 * then turns the result into sounds, an error overlay and a retry decision. A successful login
 * stores whether the hardware was bypassed in SupportsLogout, which later selects the logout
 * prompt, the logout result code and the diagnostics logout flag. Hardware start-up creates the
 * door monitor and subscribes to RFID logout readiness, and disposal removes that subscription and
 * the door status hook.
 */
using GuiShared.Device;
using GuiShared.ViewModels;
using GuiShared;
using System;
using System.Windows.Input;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Locker.UserControls;
using ToolControlDevice.Login;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using static GuiShared.Events;
using LocalizedText = ToolControlSystem.LocalizedText;
using static ToolControlDevice.Events;

namespace ToolControlDevice.StateManagers
{
    public class LockerStateManager : AbstractDeviceStateManager, ISmartDeviceStateManager
    {
        /// <summary>
        /// StartAudit sets this and OnAuditCompleted clears it; while it is true, RFID logout
        /// readiness is ignored. It is volatile so the read in OnRfidHardwareReadyForLogout sees
        /// the latest write without a lock.
        /// </summary>
        private volatile bool mAuditActive;

        public LockerStateManager(IDeviceInfo deviceInfo) : base(deviceInfo)
        {
        }


        protected override void DeviceSpecificDispose()
        {
            // Matches the Subscribe in OnInitHardwareResultSpecific.
            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Unsubscribe(OnRfidHardwareReadyForLogout);

            HardwareMonitorSmall?.Dispose();
            // The hook is removed under the same non-null condition it was attached under. The
            // cast requires HardwareInterface to be a LockerHardware.
            if (((LockerHardware)HardwareInterface).HardwareLayer.DoorStatusInterface != null)
                ((LockerHardware) HardwareInterface).HardwareLayer.DoorStatusInterface.DoorStatusUpdated -=
                    mAutoLogoutMonitor.DoorStatusUpdatedEvent;
        }

        //**************************************************************************************************
        //  Helper Properties

        public ToolListDeviceVM ToolListManager
        {
            // The as cast yields null if the base manager is some other type; StartAudit uses the
            // result without a null check.
            get => base.ToolListManager as ToolListDeviceVM;
            protected set => base.ToolListManager = value;
        }

        public override string LogOutMessage
        {
            get
                {
                // SupportsLogout is true only after a login whose hardware was bypassed; that user
                // must click to log out, while everyone else ends the session by closing the door.
                if (SupportsLogout)
                    return LocalizedText.GUIStrings.LogoutClick;

                return LocalizedText.GUIStrings.LogoutCloseDoor;
            }
        }

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.LockerDoorOpenNag;

        //**************************************************************************************************
        //  Base Class Virtual Functions to Override

        protected override void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback)
        {
            // A new LogInStateManagerDb is built for each attempt, and its result passes through
            // OnSpecialLockerLogInCompleted so door-not-opened is settled before the callback sees
            // it.
            new Login.LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee, x => OnSpecialLockerLogInCompleted(x, callback));
        }

        /// <summary>
        /// Returns false while the door resolution dialog is open. The dialog's result re-enters
        /// here, so the dialog opens again for as long as LockerDoorNotOpened comes back. The
        /// final callback runs once, with the first other code.
        /// </summary>
        private bool OnSpecialLockerLogInCompleted(LogInCompleteData logInData, Action<LogInCompleteData> finalCallback)
        {
            if (logInData.Result == ConditionCodes.LockerDoorNotOpened)
            {
                // Stops any sound that is playing before the resolution dialog opens.
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None));
                new LockerResolveDoorNotOpenedVM(mDeviceInfo, (LockerHardware) HardwareInterface, (DoorStateMonitor) HardwareMonitorSmall,
                                                 result =>
                                                     {
                                                         // Writes the dialog's code into the same logInData
                                                         // and re-evaluates it. For example, Success goes
                                                         // straight to finalCallback, while
                                                         // LockerDoorNotOpened opens a new dialog.
                                                         logInData.Result = result;
                                                         OnSpecialLockerLogInCompleted(logInData, finalCallback);
                                                     },
                                                 new ConditionInfo(logInData.Result, ConditionLocations.Locker, null)).Launch();
                return false;
            }

            if (finalCallback != null)
                finalCallback(logInData);
            return true;
        }

        /// <summary>
        /// Returns true only for Success. Every other code leaves a retry possible.
        /// </summary>
        protected override bool DeviceHandleLogInCompleteResult(LogInCompleteData logInData)
        {
            // Retry stays on unless the code is Success.
            bool attemptRetry = true;
            bool flashError = false;
            string customMessage = null;

            switch (logInData.Result)
                   {
                case ConditionCodes.Success:
                    attemptRetry = false;
                    // A hardware-bypassed session cannot end by closing the door, so an explicit
                    // logout is enabled.
                    SupportsLogout = logInData.HardwareBypassed;
                    break;
                
                // This case plays only an error sound and shows no overlay.
                case ConditionCodes.Fail_NoActiveEmployeeIDDetected:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                    break;

                //Errors which relate to the device always fail to log in
                case ConditionCodes.Locker_FailedLockerState:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorNoDoor, null, SoundInfo.PlayOptions.Once));
                    flashError = true;
                    break;

                case ConditionCodes.Locker_FailedDoorAlarm:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorDoorAlarm));
                    flashError = true;
                    break;

                case ConditionCodes.Locker_BlockedByRFIDConfigSessionInherited:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorChecking));
                    flashError = true;
                    break;

                case ConditionCodes.InvalidGeoZoneLocation:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorInvalidGeoZone));
                    flashError = true;
                    break;

                case ConditionCodes.Locker_LoginNotAllowedDoorOpen:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None));
                    flashError = true;
                    // This is the only case with its own message; every other overlay uses the
                    // default text for its condition code.
                    customMessage = LocalizedText.GUIStrings.LoginNotAllowWithOpenDoor + " " + LocalizedText.GUIStrings.PleaseCloseDoorVerifyKey;
                    break;

                // Codes not listed above get silence plus an error overlay.
                default:
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None));
                    flashError = true;
                    break;
            }

            if (flashError)
                new ErrorMessageOverlayVM(new ConditionInfo(logInData.Result, ConditionLocations.Locker, customMessage), mDeviceInfo, null, null).Launch();

            return (!attemptRetry);
        }

        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            //  There is no hardware interaction for employee logout, just state changes and callback from this function
            bool supportedLogout = !SupportsLogout;
            // Reads the flag first, then clears it so the next session starts without explicit
            // logout. For example, after a bypassed login SupportsLogout is true, so
            // supportedLogout is false and the callback receives Locker_DoorsNotClosed; otherwise
            // it receives Success.
            SupportsLogout = false;

            // The state handed back is always Idle.
            callback?.Invoke(supportedLogout ? ConditionCodes.Success : ConditionCodes.Locker_DoorsNotClosed, StateManagerStates.Idle, DateTime.UtcNow);
        }

        private void OnRfidHardwareReadyForLogout(bool hadToolUpdates)
        {
            // During an audit this event is ignored, and OnAuditCompleted requests the logout
            // instead.
            if(!mAuditActive)
                RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
        }

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // The monitor and the RFID subscription are created for every init result. The door
            // status hook for auto logout is attached only on Success and when the interface exists.
            HardwareMonitorSmall = new DoorStateMonitor(mDeviceInfo);
            // Notifies bindings that a new monitor instance replaced the old one.
            OnPropertyChanged(nameof(HardwareMonitorSmall));

            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Subscribe(OnRfidHardwareReadyForLogout);

            if (result.Condition == ConditionCodes.Success)
            {
                ((DoorStateMonitor)HardwareMonitorSmall).HardwareLayerInitialized(((LockerHardware) HardwareInterface).HardwareLayer);
                // mAutoLogoutMonitor comes from the base class; after this, door status changes
                // feed its auto logout.
                if(((LockerHardware)HardwareInterface).HardwareLayer.DoorStatusInterface != null)
                    ((LockerHardware) HardwareInterface).HardwareLayer.DoorStatusInterface.DoorStatusUpdated +=
                        mAutoLogoutMonitor.DoorStatusUpdatedEvent;
            }

            // Always Idle, even when initialisation failed.
            return StateManagerStates.Idle;
        }

        protected override bool CancelShutdownRequest(StateManagerStates currentState)
        {
            // Returns true for every state.
            return true;
        }


        protected override bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
        {
            // triggerLogout is true only while a hardware-bypassed session has not yet logged out.
            triggerLogout = SupportsLogout;
            return (currentState == StateManagerStates.InitHardwareFailed);                           //  Only delayed start during error state
        }

        public override ConditionCodes StartAudit()
        {
            // Login support is checked first, then whether an employee is logged in; either
            // failure returns before any state changes.
            if (!HardwareInterface.SupportsLogin)
                return ConditionCodes.InvalidOperation_NotSupported;
            
            if (!mDeviceInfo.IsEmployeeLoggedIn)
                return ConditionCodes.Fail_NotLoggedIn;

            // Set before the audit launches, so RFID readiness arriving during the audit cannot
            // log the user out.
            mAuditActive = true;
            // Runs the toggle with no parameter; because it flips the current mode, the view that
            // results depends on what was showing before.
            ToolListManager.ToggleCurrentUserAllUsersCommand.Execute(null);
            new LockerAuditManager(mDeviceInfo, OnAuditCompleted).Launch(); 
            return ConditionCodes.Success;
        }

        private void OnAuditCompleted()
        {
            // Clears the flag and then always requests logout, whatever the audit found.
            mAuditActive = false;
            RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
        }

        public override bool SupportsAudit => true;
        /// <summary>
        /// Explicit interface members that forward to the inherited implementations.
        /// </summary>
        bool ISmartDeviceStateManager.IsConnectedToService => IsConnectedToService;
        ICommand ISmartDeviceStateManager.LogOutCommand => LogOutCommand;
        ICommand ISmartDeviceStateManager.MenuCommand => MenuCommand;
        BatteryStatusMonitor ISmartDeviceStateManager.BatteryMonitor => BatteryMonitor;
    }
}
