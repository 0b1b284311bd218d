using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockDiagnostics;
using GuiShared.ViewModels;
using System;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
namespace ToolControlDevice.Hardware.Toolbox.LockDiagnostics
{
    /// <summary>
    /// Can be used to get the Toolbox out of locked mode.
    /// </summary>
    public class ToolboxLockedRecoveryHelper : ToolboxUnlockedRecoveryHelper
    {
        public ToolboxLockedRecoveryHelper(IDeviceInfo deviceInfo, ToolboxHardware toolboxHardware, Action<ConditionCodes> callback) : base(deviceInfo, toolboxHardware, callback)
        {
            //do nothing, all work done by parent constructor.
        }

        /// <summary>
        /// A lock board that is a LockBoardPiHW is told to move its box lock directly, with a 5000
        /// timeout. Any other board is returned to IDLE system mode instead.
        /// </summary>
        protected override void SendStateChangeCommand(Action<CommandResults> callback)
        {
            if(mHal.SetSystemModeInterface is GuiShared.Device.Hardware.LockBoard_PI.LockBoardPiHW)
            {//send command to lock actuator itself.
                mHal.SetSystemModeInterface.SendCommandToDevice(new MoveBoxLockCommand(false, callback, 5000));
            }
            else
            {
                mHal.SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(SystemModes.Suspend, callback));
            }
        }
        protected override LockFailDialogVM CreateLockFailureDialog()
        {
            ConditionInfo condition = new ConditionInfo(ConditionCodes.TOOLBOX_UNEXPECTEDLY_LOCKED, ConditionLocations.UNLOCK_TOOLBOX);
            // Cancel is offered only when the current employee holds the service-diagnostics
            // permission at this device (the older code named a "mobileToolbox" privilege, which
            // the Permissions enum does not have).
            bool allowCancel = mDeviceInfoBase.CurrentEmployeePermissionsAtDevice[(int)Permissions.DeviceServiceDiagnostics];
            return new LockFailDialogVM(mDeviceInfoBase, $"{GUIStrings.Error}: {condition.ShortDisplay}\n{GUIStrings.UnexpectedlyLocked}", $"{GUIStrings.Retry}: {GUIStrings.Unlock}", this, GetDiagnosticsLaunchCallback(),
                true, false, false, InvokeCancelOnDiagnosticsLaunch, allowCancel);
        }
    }
}
