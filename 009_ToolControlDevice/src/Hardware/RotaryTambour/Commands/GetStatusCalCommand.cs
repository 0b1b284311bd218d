/*
 * Reads calibration status with "RCS". Any echoed reply without "-E" counts as success, whereas
 * the base also requires "-OK".
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class GetStatusCalCommand : AbstractRotaryTambourCommand
	{
		public GetStatusCalCommand(Action<ConditionCodes, string> callback) : base(callback)
		{
			Payload = "RCS";
		}
		protected override bool ProcessResponseInternal(string response)
		{
			if (response.StartsWith(Payload))
			{
				if (!IsErrorResponse(response))
				{
					mConditionResult = ConditionCodes.Success;
					// Keeps everything after the echo, including "-OK" if present, since nothing
					// is trimmed from the end.
					mStatusString = response.Substring(Payload.Length, response.Length - Payload.Length);
				}
				return true;
			}
			return false;
		}
	}
}
