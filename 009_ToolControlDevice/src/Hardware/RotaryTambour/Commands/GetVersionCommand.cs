/*
 * Requests the version with "RVN" and returns the text between the echo and "-OK" through the
 * callback. Success replies are not logged.
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class GetVersionCommand : AbstractRotaryTambourCommand
	{
		public GetVersionCommand(Action<ToolControlSystem.Enums.ConditionCodes, string> callback) : base(callback, false)
		{
			mCallback = callback;
			Payload = "RVN";
		}
	}
}
