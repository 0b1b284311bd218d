/*
 * Reads the door state with "RDS" and reports it as a bool to its own callback. The base string
 * callback receives null instead.
 */
using System;
using Common;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    class GetDoorStatusCommand : AbstractRotaryTambourCommand
    {
        private readonly Action<ConditionCodes, bool> mResultCallback;

        /// <summary>
        /// fullLogging sets all three logging flags at once.
        /// </summary>
        internal GetDoorStatusCommand(Action<ConditionCodes, bool> callback, bool fullLogging = true) : base(null, fullLogging, fullLogging, fullLogging, 1000)
        {
            mResultCallback = callback;
            Payload = "RDS";
        }

        protected override void InvokeCallback()
        {
            bool isOpen = false;

            if (mConditionResult == ConditionCodes.Success)
            {
                // "DO-P" is tested before "DC". A success with neither is logged but still
                // reported as Success with the door closed. That is the same false value given on
                // any failure.
                if (mStatusString.Contains("DO-P"))
                    isOpen = true;
                else if (mStatusString.Contains("DC"))
                    isOpen = false;
                else
                {
                    Log.Write(Log.Type.Error, "Unexpected status string in GetDoorStatusCommand: " + mStatusString);
                }
            }

            mResultCallback?.Invoke(mConditionResult, isOpen);
        }
    }
}
