using System;
using ToolControlSystem.Enums;


namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <summary>
    /// This command moves the tambour door latch to lock or unlock the door
    /// </summary>
    /// <remarks>
    /// `FDLK` -> lock, `FDUL` -> unlock
    /// </remarks>
    internal class MoveDoorLatchCommand : AbstractRotaryTambourCommand
    {


        public MoveDoorLatchCommand(Action<ConditionCodes, string> callback, bool isLocking) : 
            base(callback, timeoutMillisecs: 1000)
        {
            IsLocking = isLocking;
            // The payload is fixed by the constructor and cannot change later, because IsLocking
            // is get-only.
            Payload = isLocking ? "FDLK" : "FDUL";
        }

        public bool IsLocking { get; }
    }
}
