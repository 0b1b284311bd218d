/*
 * New-device setup flow that starts with the monitor orientation dialog, passing the serial number
 * prompt as the next step.
 */
using GuiShared;
using GuiShared.Device.NewDeviceSetup;
using ToolControlDevice.ITNetworking;
using ToolControlSystem;

namespace ToolControlDevice.Hardware
{
    public class NewDeviceSetupPortal : AbstractNewDeviceSetupDb
    {
        public NewDeviceSetupPortal(IDeviceInfo info) : base(info, new NewDeviceSetupFrameworkBuilder(info))
        {
        }

        protected override void PromptUserToStartNewDeviceProcess()
        {
            // mInfo is cast to IDeviceInfo for the dialog, and PromptUserToEnterNewSerialNumber is
            // handed over as its continuation.
            ITControlsMenuVM.LaunchMonitorOrientationRotateDialog((IDeviceInfo)mInfo, PromptUserToEnterNewSerialNumber);
        }
    }
}
