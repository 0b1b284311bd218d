/*
 * Inactivity timer for a crib session, built on AbstractDeviceLogoutMonitor. Each user scan
 * restarts the countdown while holding the shared lock, and the countdown length comes from
 * CribSessionTimeoutSeconds in the device config.
 */
using GuiShared;
using GuiShared.Device.LogoutMonitor;
using static GuiShared.Events;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    public class ToolCribLogoutMonitor : AbstractDeviceLogoutMonitor
    {
        public ToolCribLogoutMonitor(IDeviceInfoBase info) : base(info)
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent);
            LoginUpdated(false);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);
            base.Dispose();
        }

        /// <summary>
        /// Left empty, so an employee change does not touch the timer in this class.
        /// </summary>
        protected override void OnCurrentEmployeeUpdatedEvent(WcfEmployee a)
        {

        }

        private void OnUserScanReceivedEvent(UserScanData a)
        {
            lock (mLockObject)
                Reset_NonStatic();
        }

        protected override int GetIntervalInSeconds()
        {
            // A null info or a null config yields 0 through GetValueOrDefault.
            return ((mInfo as IDeviceInfoBase)?.DeviceConfig?.CribSessionTimeoutSeconds).GetValueOrDefault();
        }
    }
}
