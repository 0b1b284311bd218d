/*
 * Sends a fetch move built from stack, column and tambour positions, and accepts on "-CC" instead
 * of "-OK".
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class FetchBinCommand : AbstractRotaryTambourMoveCommand
	{
		public FetchBinCommand(Action<ConditionCodes, string> callback, int stackAddress, int columnAddress, int upperTambourPosition, int lowerTambourPosition) : base(callback)
		{
			// The column is written as uppercase hex with at least one digit. Stack 2, column 11
			// and positions 3 and 4 give "FET 12B 3 4"; column 26 becomes "1A".
			Payload = $"FET 1{stackAddress}{columnAddress:X1} {upperTambourPosition} {lowerTambourPosition}";
		}

		protected override bool IsResponseAccepted(string response)
		{
			return response.Contains("-CC");
		}

		protected override bool IsErrorResponse(string response)
		{
			// "-CI" or "-CE" replies mean the tower needs calibrating, checked before the base move error rules.
			if (response.Contains("-CI") || response.Contains("-CE"))
			{
				mConditionResult = ConditionCodes.CalibrationRequired;
				return true;
			}
			return base.IsErrorResponse(response);
		}
	}
}
