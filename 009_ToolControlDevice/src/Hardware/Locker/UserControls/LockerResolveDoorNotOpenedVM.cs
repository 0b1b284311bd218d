/*
 * View model for the overlay shown when a locker door did not open. Once activated it watches a
 * DoorStateMonitor, and each change checks the door. If the door is found open while no unlock is
 * running, that counts as a successful login: the overlay finishes, the callback gets Success and
 * the hardware is marked as opened by alternate login. Otherwise the lock sensor text and command
 * states are refreshed. Unlock calls LockerHardware.LogIn and reports through
 * OnLogInAttemptComplete, while Cancel reports ProcessCancelled.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockerResolveDoorNotOpenedVM : AbstractStandardDeviceOverlayVM
    {
        public DoorStateMonitor TheDoorStateMonitor { get; }

        private readonly LockerHardware mHardwareInterface;
        private readonly Action<ConditionCodes> mCallback;
        private readonly ConditionInfo mErrorCondition;

        public String ErrorDisplay => mErrorCondition?.ShortDisplay;

        public LockerResolveDoorNotOpenedVM(IDeviceInfo deviceInfo, LockerHardware hardwareInterface, DoorStateMonitor doorStateMonitor,
            Action<ConditionCodes> callback, ConditionInfo errorCondition = null)
        : base(LocalizedText.GUIStrings.DoorNotOpened, deviceInfo) {
            mCallback = callback;
            mHardwareInterface = hardwareInterface;
            // A null condition also passes this test, so mErrorCondition stays null and
            // ErrorDisplay is null. Only a Success condition is dropped.
            if (errorCondition?.Condition != ConditionCodes.Success) {
                mErrorCondition = errorCondition;
            }
            TheDoorStateMonitor = doorStateMonitor;
            // The command takes its enabled state from UnlockCommandCanExecute, so it is disabled
            // while a login attempt runs.
            var c = new AdvancedCommand(Info.ErrorHandlerFactory,ConditionLocations.Unknown);
            c.CanExecuteDelegate = x => UnlockCommandCanExecute();
            c.ExecuteDelegate = x => UnlockCommandExecute();
            this.UnlockCommand = c;
        }
        
        public override void Activate() {
            // Calling the handler once right away fills LockSensorState and catches a door that is
            // already open before any change fires.
            AddPropertyChangeHandler(TheDoorStateMonitor, OnDoorStateMonitorPropertyChanged);
            OnDoorStateMonitorPropertyChanged();
            base.Activate();
        }
        
        protected override void OnFinished() {
            RemovePropertyChangeHandler(TheDoorStateMonitor);
            base.OnFinished();
        }

        protected override bool CancelCommandCanExecute() {
            // Cancel is only enabled when no unlock is running and the monitor reports the door
            // both locked and closed.
            return !UnlockCommandInProcess && TheDoorStateMonitor.IsLocked && TheDoorStateMonitor.IsClosed;
        }

        protected override void CancelCommandExecute() {
            base.CancelCommandExecute();
            mCallback?.Invoke(ConditionCodes.ProcessCancelled);
        }

        private String mLockSensorState;
        public String LockSensorState {
            get => mLockSensorState;
            set {
                mLockSensorState = value;
                OnPropertyChanged(nameof(LockSensorState));
            }
        }

        public System.Windows.Input.ICommand UnlockCommand { get; }

        private Boolean mUnlockCommandInProcess;
        public bool UnlockCommandInProcess {
            get => mUnlockCommandInProcess;
            set {
                mUnlockCommandInProcess = value;
                OnPropertyChanged(nameof(UnlockCommandInProcess));
            }
        }

        private Boolean UnlockCommandCanExecute() {
            return !UnlockCommandInProcess;
        }
        
        private void UnlockCommandExecute() {
            // The flag is set before LogIn so the button disables. A door-open change during the
            // attempt then takes the else branch instead of a second success.
            UnlockCommandInProcess = true;

            mHardwareInterface.LogIn(OnLogInAttemptComplete);
        }

        private void OnLogInAttemptComplete(ConditionCodes result) {
            // A successful unlock unhooks the monitor before the caller hears Success.
            if (result == ConditionCodes.Success) {
                OnFinished();
                mCallback?.Invoke(ConditionCodes.Success);
            }
            else {
                // On failure the flag is cleared and commands are re-queried, so Unlock and Cancel
                // can become enabled again.
                UnlockCommandInProcess = false;
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        private void OnDoorStateMonitorPropertyChanged() {
            if (!UnlockCommandInProcess && !TheDoorStateMonitor.IsClosed) {
                // The flag is set first, then the same success path as a completed login runs.
                UnlockCommandInProcess = true;
                OnLogInAttemptComplete(ConditionCodes.Success);
                // This runs after the callback has already received Success.
                mHardwareInterface.MarkDoorOpenedAltLogin();
            }
            else {
                // For example, a closed door with IsLocked true shows Locked. This branch is also
                // taken while an unlock runs, even if the door is open.
                LockSensorState = TheDoorStateMonitor.IsLocked ? LocalizedText.GUIStrings.Locked : LocalizedText.GUIStrings.Unlocked;
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        public String Footer => Info.IdAndTimeStamp();
    }
}
