/*
 * Builds a LockBox command whose single payload byte is 0 to lock and 1 to unlock, with the base
 * flag set true and a default 5000 ms timeout.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class MoveBoxLockCommand : AbstractCommandProvider
    {
        // ============================================================
        public MoveBoxLockCommand( bool isLocked, Action<CommandResults> callback, int timeoutMillisecs = 5000)
            : base( HardwareCommands.LockBox, callback, true, timeoutMillisecs )
        {
            mPayload = new Byte[] { (byte)( isLocked ? 0 : 1 )};
        }
    }
}
