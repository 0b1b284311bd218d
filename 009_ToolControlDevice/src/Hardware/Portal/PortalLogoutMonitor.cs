/*
 * Restarts the portal session timeout each time a user badge scan event arrives. The constructor
 * subscribes to the scan event and calls LoginUpdated(false). Dispose unsubscribes before base
 * disposal. The interval comes from the device configuration.
 */
using System;
using GuiShared;
using GuiShared.Device.LogoutMonitor;
using static GuiShared.Events;

namespace ToolControlDevice.Hardware.Portal
{
    internal class PortalLogoutMonitor : AbstractDeviceLogoutMonitor
	{
        public PortalLogoutMonitor(IDeviceInfoBase info) : base(info)
	    {
	        info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent);
	        base.LoginUpdated(false);
	    }

	    public override void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);
            base.Dispose();
        }

        private void OnUserScanReceivedEvent(UserScanData a)
		{
		    lock(mLockObject)
                base.Reset_NonStatic(false);
		}

		protected override int GetIntervalInSeconds()
        {
            // Falls back to 0 when the info or its DeviceConfig is missing.
            return (mInfo as IDeviceInfoBase)?.DeviceConfig?.PortalSessionTimeoutSeconds ?? 0;
        }
	}
}
