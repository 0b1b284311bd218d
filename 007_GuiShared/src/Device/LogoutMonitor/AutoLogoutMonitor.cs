/*
 * Chooses the logout timeout by whether a drawer or door is open: DrawerOpenTimeoutSeconds while
 * open, InactivityTimeoutSeconds otherwise, and 0 when no config is available. Every drawer or
 * door change updates the flag and resets the base monitor under its lock. When the timer elapses
 * while something is open, DrawerOrDoorOpenTimeoutEvent fires and the handler returns true;
 * otherwise it returns false.
 */
using Common;
using GuiShared.Device.Hardware;
using System.Runtime.CompilerServices;

namespace GuiShared.Device.LogoutMonitor
{
    public class AutoLogoutMonitor
        : AbstractDeviceLogoutMonitor
    {
        /// <summary>
        /// Static, so all instances share one open flag.
        /// </summary>
        static bool mIsDrawerOrDoorOpen;

        public event SimpleDelegate DrawerOrDoorOpenTimeoutEvent;

        public AutoLogoutMonitor(IDeviceInfoBase info)
            : base (info)
        {
        }

        public void DrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            lock(mLockObject)
            {
                // The most recent report wins: closing any drawer clears the flag, even if a door
                // is still open.
                mIsDrawerOrDoorOpen = drawerStateChangeData.IsOpen;
                
                // Resets the base monitor right after the flag changes, inside the same lock.
                Reset_NonStatic(false);
            }
        }

        public void DoorStatusUpdatedEvent(DoorStatusData newStatus)
        {
            lock(mLockObject)
            {
                mIsDrawerOrDoorOpen = !newStatus.IsClosed;

                Reset_NonStatic(false);
            }
        }

        protected override int GetIntervalInSeconds()
        {
            // Falls back to 0 when the config or its setting is missing.
            return
                mIsDrawerOrDoorOpen ? (mInfo as IDeviceInfoBase)?.DeviceConfig?.DrawerOpenTimeoutSeconds ?? 0 
                : (mInfo as IDeviceInfoBase)?.DeviceConfig?.InactivityTimeoutSeconds ?? 0;
        }

        protected override bool SpecialTimerElapsedHandler()
        {
            if (mIsDrawerOrDoorOpen)
            {
                Log.Write("Timer elapsed: Drawer or Door Open Timeout");

                DrawerOrDoorOpenTimeoutEvent?.Invoke();
                // True tells the base class that the elapse was handled here.
                return true;
            }

            return false;
        }
    }
}
