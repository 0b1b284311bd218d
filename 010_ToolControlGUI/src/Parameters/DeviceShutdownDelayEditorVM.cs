/*
 * Edits the battery-control shutdown delay in seconds. RefreshDisplay shows the stored value, or
 * the validator's default when none is stored, and GetUpdate always sends the current value.
 */
using System;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceShutdownDelayEditorVM : AbstractServiceParametersEditorVM
    {
        private int mShutdownDelay;

        protected override Permissions CanEditPermission => Permissions.EditDeviceAccess;

        protected override bool DiscardUserEditsOnUpdate => false;

        public DeviceShutdownDelayEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        public int ShutdownDelay
        {
            get => mShutdownDelay;
            set
            {            
                mShutdownDelay = value;
                // Every assignment sets IsChanged, even one that repeats the current value.
                IsChanged = true;
                OnPropertyChanged("ShutdownDelay");
            }
        }

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            //if was set in data base
            mShutdownDelay = serviceParams.DeviceBatteryControlShutdownDelaySeconds ?? WcfServiceParametersValidator.DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS;
        }


        protected override WcfServiceParameters GetUpdate()
        {
            return new WcfServiceParameters
            {
                DeviceBatteryControlShutdownDelaySeconds = ShutdownDelay
            };
        }
    }
}
