/*
 * Starts new-device setup for a locker hub by showing the monitor orientation dialog, which then
 * continues to the base class's serial number prompt.
 */
using ToolControlDevice.ITNetworking;
using GuiShared;
using GuiShared.Device.NewDeviceSetup;

namespace ToolControlDevice.Hardware
{
    public class NewDeviceSetupLockerHub : AbstractNewDeviceSetupDb
    {
        public NewDeviceSetupLockerHub(IDeviceInfo info) : base(info, new NewDeviceSetupFrameworkBuilder(info))    { }

        protected override void PromptUserToStartNewDeviceProcess()
        {
            ITControlsMenuVM.LaunchMonitorOrientationRotateDialog((IDeviceInfo)mInfo, PromptUserToEnterNewSerialNumber);
        }
    }
}
