/*
 * Ties the auto-logout timer to the device operating mode. On each mode change, a mode that
 * suspends auto logout sets ignore mode and stops the timer; any other mode clears ignore mode and
 * resets the timer. Dispose unsubscribes before the base disposal runs.
 */
using System;
using static ToolControlSystem.Events;

namespace GuiShared.Device.LogoutMonitor
{
	public abstract class AbstractDeviceLogoutMonitor : AbstractLogoutMonitor
	{
		public AbstractDeviceLogoutMonitor(IDisplayManagerBase info) : base(info)
		{
			mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent);
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
			base.Dispose();
		}

		private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
		{
			// The lock keeps the ignore flag and the timer change together, so they cannot be
			// split by other users of mLockObject.
			lock (mLockObject)
			{
				if (newMode.SuspendAutoLogoutTimer())
				{
					mIsIgnoreMode = true;
					Stop(true);
				}
				else
				{
					mIsIgnoreMode = false;
					Reset_NonStatic(true);//always reset
				}
			}
		}
	}
}
