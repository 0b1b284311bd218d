/*
 * Builds a LockBox command with payload byte 1, the value MoveBoxLockCommand sends to unlock, with
 * the base flag set true and a default 2000 ms timeout.
 */
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class UnlockDoorCommand : AbstractCommandProvider
    {

        // ============================================================
        public UnlockDoorCommand( System.Action<CommandResults> callback, int timeoutMillisecs=2000  )
            : base( HardwareCommands.LockBox, callback, true, timeoutMillisecs)
        {
            mPayload = new byte[]{ 1 };
        }
    }
}
