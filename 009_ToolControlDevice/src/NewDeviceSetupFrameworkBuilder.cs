using System;
using GuiShared.Device.NewDeviceSetup;
using GuiShared.ServiceInterface;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.ServiceInterface;

namespace ToolControlDevice
{
    /// <summary>
    /// The device application's screens for the network and join-service steps of a new-device
    /// setup; both are shown as launched at start-up.
    /// </summary>
    public class NewDeviceSetupFrameworkBuilder : INewDeviceSetupPlatformBuilder
    {
        private readonly IDeviceInfo mInfo;

        public NewDeviceSetupFrameworkBuilder(IDeviceInfo info)
        {
            mInfo = info;
        }

        public void NetworkSetupMenu(string title, Action finishedCallback)
        {
            new NetworkSetupMenuVM(mInfo, true, finishedCallback, title).Launch();
        }

        public void JoinServiceProcess(JoinServiceInfo joinInfo, Action<object> callback)
        {
            new JoinServiceOverlayFrameworkVM(mInfo, mInfo.DeviceParameters.SerialNumber, joinInfo, callback, true).Launch();
        }
    }
}
