/*
 * Reads both tambour positions with "RTP" and hands them as ints to its own callback. Any value it
 * could not read is -1.
 */
using System;
using Common;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    class GetTambourPositionsCommand : AbstractRotaryTambourCommand
    {
        private readonly Action<ConditionCodes, int, int> mCustomCallback;

        internal GetTambourPositionsCommand(Action<ConditionCodes, int, int> callback) : base(null, true, true, true, 1000)
        {
            mCustomCallback = callback;
            Payload = "RTP";
        }

        protected override void InvokeCallback()
        {
            int upperPos = -1, lowerPos = -1;

            if (mConditionResult == ConditionCodes.Success)
            {
                try
                {
                    // Reads four hex digits at offsets 3 and 10, so "00FA" and "0010" there give
                    // 250 and 16. A short or non-hex status yields DralaNixIndeterminateStatus. If
                    // only the lower parse fails, the upper value keeps its parsed number.
                    upperPos = Convert.ToInt32(mStatusString.Substring(3, 4), 16);
                    lowerPos = Convert.ToInt32(mStatusString.Substring(10, 4), 16);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    mConditionResult = ConditionCodes.DralaNixIndeterminateStatus;
                }
            }

            mCustomCallback?.Invoke(mConditionResult, upperPos, lowerPos);
        }
    }
}
