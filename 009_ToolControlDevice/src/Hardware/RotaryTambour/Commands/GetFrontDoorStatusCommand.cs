/*
 * Queries the front door state with "RFDS" and passes the raw status string to the callback.
 * Success replies are not logged.
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class GetFrontDoorStatusCommand : AbstractRotaryTambourCommand
    {
        public GetFrontDoorStatusCommand(Action<ToolControlSystem.Enums.ConditionCodes, string> callback) : base(callback, false)
        {
            mCallback = callback;
            Payload = "RFDS";
        }
    }
}
