/*
 * Sends a calibration move: "CAL" plus a code chosen from the mode. On finish, it downgrades a
 * success to a sensor error unless the collected status lines contain "c1".
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class CalibrateCommand : AbstractRotaryTambourMoveCommand
	{
		public enum CalibrateModes
		{
			Stacks,
			Columns,
            UpperTambour,
			LowerTambour
		}

		internal CalibrateCommand(CalibrateModes mode, Action<ConditionCodes, string> callback) : base(callback)
		{
			Mode = mode;
			Payload = "CAL " + GetCommandCode(mode);
		}

		public CalibrateModes Mode { get; }

		internal static string GetCommandCode(CalibrateModes mode)
		{
			switch (mode)
			{
				case CalibrateModes.Stacks:
					return "L";
				case CalibrateModes.Columns:
					return "S1";
                case CalibrateModes.UpperTambour:
                    return "TU";
				case CalibrateModes.LowerTambour:
					return "T";
				default:
					throw new NotImplementedException(mode.ToString());
			}
		}

		public override void Finished()
		{
            // Here mStatusString holds the lines the move base appended between acceptance and
            // "MC". A completed move with no "c1" among them is reported as DralaNixSensorError.
            if (mConditionResult == ConditionCodes.Success && !mStatusString.Contains("c1"))
            {
                mConditionResult = ConditionCodes.DralaNixSensorError;
            }
			base.Finished();
		}
	}
}
