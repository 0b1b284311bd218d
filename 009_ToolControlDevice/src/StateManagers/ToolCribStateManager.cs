using System;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Login;
using ToolControlDevice.ToolCrib;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlDevice.StateManagers
{
    /// <summary>
    /// Tool crib: the attendant logs in; while logged in, a badge scan of another employee opens
    /// that employee's session screen. The session, not the attendant's login, is what the event
    /// log records.
    /// </summary>
    public class ToolCribStateManager : AbstractDeviceStateManager, IToolCribStateManager
    {
        private IToolCribScreenManager mCurrentScreenManager;

        public ToolCribStateManager(IDeviceInfo deviceInfo) : base(deviceInfo)
        {
            AdminModeCommand = deviceInfo.CommandFactory.Create(x => AdminModeCommandExecute(), ConditionLocations.ToolCribStateManager_AdminModeCommand);
        }

        protected override void Setup()
        {
            if (mDbAvailable)
            {
                ToolListManager = new ToolListAttendantVM(mDeviceInfo);
            }
        }

        protected override IMainHwInterface CreateHwInterface(IDeviceInfoBase deviceInfo, bool isTestMode)
        {
            return new ToolCribHardware((IDeviceInfo)deviceInfo);
        }

        public IToolCribScreenManager CurrentScreenManager
        {
            get { return mCurrentScreenManager; }
            private set
            {
                if (mCurrentScreenManager != null)
                    mCurrentScreenManager.IsSelected = false;
                mCurrentScreenManager = value;
                if (value != null)
                    value.IsSelected = true;
                OnPropertyChanged(nameof(CurrentScreenManager));
            }
        }

        public ICommand AdminModeCommand { get; }

        public override string LogOutMessage => GUIStrings.LogoutClick;

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.None;

        protected override bool StartsSessionAtLogIn => false;

        public override bool AreThereUnsavedChanges()
        {
            return CurrentScreenManager?.AreThereUnsavedChanges() ?? false;
        }

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
            return StateManagerStates.Idle;
        }

        protected override void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback)
        {
            new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee, callback);
        }

        /// <summary>
        /// The attendant leaves only after the open screen is closed.
        /// </summary>
        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            if (CurrentScreenManager is EmployeeSessionManager)
                mDeviceInfo.EndSession(DateTime.UtcNow);
            CloseCurrentScreen();
            callback?.Invoke(ConditionCodes.Success, StateManagerStates.Idle, DateTime.UtcNow);
        }

        protected override void DeviceSpecificDispose()
        {
            mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            CloseCurrentScreen();
        }

        private void AdminModeCommandExecute()
        {
            if (CurrentState == StateManagerStates.TerminalSessionActive && CurrentScreenManager == null)
                CurrentScreenManager = new AdminModeManager(mDeviceInfo, CloseCurrentScreen);
        }

        /// <summary>
        /// A scan by another employee while the attendant is logged in and no screen is open
        /// starts that employee's session.
        /// </summary>
        private void OnUserScanReceived(UserScanData scanData)
        {
            if (CurrentState != StateManagerStates.TerminalSessionActive || CurrentScreenManager != null)
                return;

            WcfEmployee employee;
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                employee = new EmployeeDb(connection, false).GetByBadge(scanData.ScanValue);
            }

            if (employee == null || employee.Id == mDeviceInfo.CurrentEmployee?.Id)
                return;

            Log.Write($"Starting tool crib session for employee {employee.Id}");
            mDeviceInfo.StartSession(new LogInCompleteData { Employee = employee });
            CurrentScreenManager = new EmployeeSessionManager(mDeviceInfo, OnEmployeeSessionExit);
        }

        /// <summary>
        /// The scan that ended the session, if any, starts the next one.
        /// </summary>
        private void OnEmployeeSessionExit(UserScanData pendingScan)
        {
            mDeviceInfo.EndSession(DateTime.UtcNow);
            CloseCurrentScreen();

            if (pendingScan != null)
                OnUserScanReceived(pendingScan);
        }

        private void CloseCurrentScreen()
        {
            var screen = CurrentScreenManager;
            CurrentScreenManager = null;
            (screen as IDisposable)?.Dispose();
        }
    }
}
