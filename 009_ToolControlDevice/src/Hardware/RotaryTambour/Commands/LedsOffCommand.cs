/*
 * Switches the LEDs off with "LOF". The base handles the echo, the "-OK" and "-E" parsing, and the
 * string callback.
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    class LedsOffCommand : AbstractRotaryTambourCommand
    {
        public LedsOffCommand(Action<ToolControlSystem.Enums.ConditionCodes, string> callback) : base(callback)
        {
            Payload = "LOF";
        }
    }
}
