/*
 * Command executor for the lock board. It registers three message handlers on the shared socket
 * interface and exposes two of them as providers, which the initializer hands to the HAL.
 */
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware.LockStatus;
using GuiShared.Device.Hardware.DrawerState;
using ToolControlDevice.Hardware.LockBoard;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware;

namespace ToolControlDevice.Hardware.LockBoard
{
    public class LockBoardHW : GuiShared.Device.Hardware.Commands.AbstractHardwareCommandExecutor
    {
        private const int COMMAND_RETRY_ATTEMPTS = 1;

        public DrawerStateChangeEventProvider DrawerStateChangeEventProvider { get; }

        public LockStatusProvider LockStatusProvider
        {
            get;
        }

        public LockBoardHW(HardwareInterface hwInterface) : base(hwInterface, "Lock board", COMMAND_RETRY_ATTEMPTS)
        {
            // The health handler is registered but not kept; it writes its own statistics to the
            // log.
            CreateMessageHandler(() => new LockBoardHealthInfo());
            DrawerStateChangeEventProvider = CreateMessageHandler(() => new DrawerStateChangeEventProvider());
            LockStatusProvider = CreateMessageHandler(() => new LockStatusProvider());
        }

    }
}
