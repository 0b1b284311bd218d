/*
 * Builds the SetLockSwitchCount command from lock and unlock delays in milliseconds; each must lie
 * between 100 and 32767, and each is sent as two bytes, with the lock delay first even though
 * unlockDelay is the first parameter.
 */
using System;
using Common;

namespace GuiShared.Device.Hardware.Commands
{
    public class SetLockDelayCommand : AbstractCommandProvider
    {
        // ============================================================
        public SetLockDelayCommand( int unlockDelay, int lockDelay, Action<CommandResults> callback )
            : base(ToolControlHardware.Communication.Commands.HardwareCommands.SetLockSwitchCount, callback )
        {
            // Out-of-range values throw before any payload is built; for example, 50 or 40000 both
            // fail, while 32767 is the largest accepted.
            if( unlockDelay < 100 || unlockDelay > 32767 )
                throw new ArgumentOutOfRangeException( nameof(unlockDelay) );

            if ( lockDelay < 100 || lockDelay > 32767 )
                throw new ArgumentOutOfRangeException( nameof(lockDelay) );

            // b2 b3 is lock Time msb lsb (ms)
            // b4 b5 is unlock Time msb lsb (ms)

            mPayload = new Byte[] {
                lockDelay.GetByte(),
                lockDelay.GetByte(1),
                unlockDelay.GetByte(),
                unlockDelay.GetByte(1)
            };
        }
    }
}
