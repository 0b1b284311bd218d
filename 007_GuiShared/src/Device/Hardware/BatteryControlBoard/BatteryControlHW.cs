/*
 * A hardware command executor named "BatteryControl" that registers battery and door status
 * providers as message handlers. It also attaches a battery status update handler to the battery
 * provider. Dispose detaches that handler before the base executor is disposed.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.DoorStatus;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryControlBoard
{
    public class BatteryControlHW : AbstractHardwareCommandExecutor
    {
        private const int COMMAND_RETRY_ATTEMPTS = 2;

        private readonly BatteryStatusUpdateHandler mUpdateHandler;

        public BatteryStatusProvider BatteryStatusProvider { get; }
        public DoorStatusProvider DoorStatusProvider { get; }

        public BatteryControlHW(IHardwareInterface hwInterface, BatteryControlConfig batteryConfig) : base(hwInterface, "BatteryControl", COMMAND_RETRY_ATTEMPTS)
        {
            // The provider receives this executor, and the provider only refreshes battery
            // registers when its executor is a BatteryControlHW. Reset support is turned on here.
            BatteryStatusProvider = CreateMessageHandler(() => new BatteryStatusProvider(this, batteryConfig, true));
            // Must follow the provider's creation, because the handler subscribes to that
            // provider.
            mUpdateHandler = new BatteryStatusUpdateHandler(BatteryStatusProvider);
            DoorStatusProvider = CreateMessageHandler(() => new DoorStatusProvider(hwInterface, this));
        }

        public override void Dispose()
        {
            mUpdateHandler.Dispose();
            base.Dispose();
        }
    }
}
