/*
 * Reads the LED flash rate with "RLTF" and converts the status string to an int for its own
 * callback. It gives -1 when the read or the parse fails.
 */
using System;
using Common;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    class GetLedFlashRateCommand : AbstractRotaryTambourCommand
    {
        private readonly Action<ConditionCodes, int> mCustomCallback;

        public GetLedFlashRateCommand(Action<ConditionCodes, int> callback) : base(null, true, true, true, 1000)
        {
            mCustomCallback = callback;
            Payload = "RLTF";
        }

        protected override void InvokeCallback()
        {
            int flashRate = -1;

            if (mConditionResult == ConditionCodes.Success)
            {
                try
                {
                    // Drops the first status character, so status " 250" yields 250. A parse
                    // failure, including an empty status, switches the result to
                    // DralaNixIndeterminateStatus and leaves the rate at -1.
                    flashRate = Convert.ToInt32(mStatusString.Substring(1, mStatusString.Length - 1));
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    mConditionResult = ConditionCodes.DralaNixIndeterminateStatus;
                }
            }

            mCustomCallback?.Invoke(mConditionResult, flashRate);
        }
    }
}
