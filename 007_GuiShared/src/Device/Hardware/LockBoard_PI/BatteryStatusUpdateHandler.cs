/*
 * Hooks Update to a battery status provider's BatteryStatusUpdated event in the constructor and
 * removes it in Dispose, so each new BatteryControlStatus reaches Update until disposal.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.ViewModels;
using System;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.LockBoard_PI
{
    public class BatteryStatusUpdateHandler : IDisposable
    {
        readonly IBatteryStatusProvider mProvider;
        public BatteryStatusUpdateHandler(IBatteryStatusProvider provider)
        {
            mProvider = provider;
            mProvider.BatteryStatusUpdated += Update;
        }

        public void Dispose()
        {
            mProvider.BatteryStatusUpdated -= Update;
        }

        public void Update(BatteryControlStatus newStatus)
        {
        }
    }
}
