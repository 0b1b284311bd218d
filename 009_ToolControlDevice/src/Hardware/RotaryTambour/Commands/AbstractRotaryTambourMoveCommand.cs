using System;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    /// <summary>
    /// Move commands wait for an accepted echo, then for a bare "MC" line; they allow 14 seconds by
    /// default.
    /// </summary>
    abstract class AbstractRotaryTambourMoveCommand : AbstractRotaryTambourCommand
	{
		protected bool mMoveAccepted;
		protected const string MOVE_COMPLETE = "MC";

		protected AbstractRotaryTambourMoveCommand(Action<ConditionCodes, string> callback, bool logSuccessResponse = true, bool logAllResponses = true, int timeoutMillisecs = 14000) : base(callback, logSuccessResponse, logAllResponses, true, timeoutMillisecs)
		{
		}

		protected override bool ProcessResponseInternal(string response)
		{
			// Error checks run on every line, before and after acceptance.
			if (IsErrorResponse(response))
			{
				return true;
			}
			if (!mMoveAccepted)
			{
				if (response.StartsWith(Payload) && IsResponseAccepted(response))
				{
					mMoveAccepted = true;
				}
			}
			else
			{
				// Only an exact "MC" completes the move; an earlier error result is kept rather
				// than overwritten by Success.
				if (string.Equals(response, MOVE_COMPLETE))
				{
					if (mConditionResult == ConditionCodes.Timeout)
					{
						mConditionResult = ConditionCodes.Success;
					}

					return true;
				}
				// Lines between acceptance and "MC" are collected into the status text.
				mStatusString += "\n" + response; // Allow multiple / variable number of responses in case of error conditions in the future.
			}
			return false;
		}

		protected override bool IsErrorResponse(string response)
		{
			// A door-open reply fails the move; when it also carries "-OK" the line is not treated
			// as ending the command.
			if (response.Contains("-DO-"))
			{
				mConditionResult = ConditionCodes.DralaNixFailure; // Treating as a "permanent" error, as opposed to an "automatically resolved" error
				return !response.Contains(OK_RESPONSE);
			}

			// A " s" marks a stall code in the next character; this is tested before the base "-E"
			// check.
			var stallIndex = response.IndexOf(" s");
			if (stallIndex < 0)
			{
				return base.IsErrorResponse(response);
			}

			mConditionResult = ConditionCodes.DralaNixNotReady;
			// "-CX s5" means that motor stalled in a "real" error case
			// "-CX s0" (and no 5) means the move was canceled, probably due to some other error condition from onboard logic.
			try
			{
				// A missing or non-digit code is logged and leaves the result as not ready.
				if (Int32.Parse(response.Substring(stallIndex + 2, 1)) == 5)
				{
					mConditionResult = ConditionCodes.DralaNixFailure;
				}
			}
			catch (Exception e)
			{
				Log.Write(Log.Type.Error, $"Failed to parse motor stall code from response {response}\n{e.Message}");
			}

			// Stall replies do not end the command, so the final "MC" is still awaited.
			return false;
		}
	}
}
