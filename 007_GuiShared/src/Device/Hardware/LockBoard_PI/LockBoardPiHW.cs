/*
 * Models the lock board as a hardware command executor with one retry attempt. It exposes three
 * message handlers created through the base: drawer-state changes, lock status and battery status.
 * The battery provider receives this executor and the battery config, and a
 * BatteryStatusUpdateHandler is attached to it. Dispose releases that handler before disposing the
 * base executor.
 */
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.Device.Hardware.LockStatus;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.LockBoard_PI
{
    public class LockBoardPiHW : AbstractHardwareCommandExecutor
    {
        /// <summary>
        /// Passed to the base constructor as the command retry count.
        /// </summary>
        const int COMMAND_RETRY_ATTEMPTS = 1;
        private readonly BatteryStatusUpdateHandler mUpdateHandler;

        // messages
        public DrawerStateChangeEventProvider DrawerStateChangeEventProvider { get; }
        public LockStatusProvider LockStatusProvider { get; }
        public BatteryStatusProvider BatteryStatusProvider { get; }

        public LockBoardPiHW(IHardwareInterface hwInterface, BatteryControlConfig batteryConfig) : base(hwInterface, "Lock board PI", COMMAND_RETRY_ATTEMPTS, 0, false)
        {
            DrawerStateChangeEventProvider = CreateMessageHandler(() => new DrawerStateChangeEventProvider());
            LockStatusProvider = CreateMessageHandler(() => new LockStatusProvider());
            BatteryStatusProvider = CreateMessageHandler(() => new BatteryStatusProvider(this, batteryConfig));
            mUpdateHandler = new BatteryStatusUpdateHandler(BatteryStatusProvider);
        }

        public override void Dispose()
        {
            mUpdateHandler.Dispose();
            base.Dispose();
        }
    }
}
