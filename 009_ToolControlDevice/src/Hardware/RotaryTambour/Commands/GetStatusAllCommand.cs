using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
	class GetStatusAllCommand : AbstractRotaryTambourCommand
	{
        /// <summary>
        /// Counts every reply line, errors included.
        /// </summary>
        private int mLinesReported;

        public GetStatusAllCommand(Action<ConditionCodes, string> callback) : base(callback)
        {
            Payload = "RSA";
        }

        protected override bool ProcessResponseInternal(string response)
        {
            mLinesReported++;
            if (IsErrorResponse(response))
            {
                return true;
            }

            if(mLinesReported > 1) // First response is only the RSA prefix
                mStatusString += "\n" + response; // Allow multiple / variable number of responses in case of error conditions in the future.
            
            // The fifth line ends the command; lines two to five form the status text, each
            // preceded by a newline.
            if (mLinesReported == 5)
            {
                mConditionResult = ConditionCodes.Success;
                return true;
            }
            return false;
        }
    }
}
