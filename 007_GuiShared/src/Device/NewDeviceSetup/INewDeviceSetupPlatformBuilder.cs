/*
 * Supplies the platform-specific network setup menu and join-service process, each finishing
 * through a callback.
 */
using System;
using GuiShared.ServiceInterface;

namespace GuiShared.Device.NewDeviceSetup
{
    public interface INewDeviceSetupPlatformBuilder
    {
        void NetworkSetupMenu(string title, Action finishedCallback);
        void JoinServiceProcess(JoinServiceInfo joinInfo, Action<Object> callback);
    }
}
