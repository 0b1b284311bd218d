using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <summary>
    /// This command moves magnetic latches to lock carousel in the master unit/locker or leave carousel free to remove
    /// </summary>
    internal class SetPlatterLockCommand : AbstractRotaryTambourCommand
    {
        public SetPlatterLockCommand(Action<ConditionCodes, string> callback, bool isLocking) : 
            base(callback, timeoutMillisecs: 1000)
        {
            IsLocking = isLocking;
            // "MLK" locks the platter and "MUL" leaves it free to remove.
            Payload = isLocking ? "MLK" : "MUL";
        }

        public bool IsLocking { get; }
    }
}
