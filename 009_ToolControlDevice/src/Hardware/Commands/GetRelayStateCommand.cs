/*
 * Requests a relay's state from the device and turns the reply into a result plus an open flag.
 * The request payload is one fixed byte; ProcessResponse reads the response code from byte 1 and,
 * on success, the state from byte 2, logging every reply. Finished then passes the result, the
 * flag and the current ResultsCallback to the constructor's callback, or calls ResultsCallback
 * alone when that callback is null.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class GetRelayStateCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        /// <summary>
        /// Built once in the constructor; GetCommandPayload returns this same array every time.
        /// </summary>
        private readonly byte[] mPayload;
        private readonly Action<CommandResults, bool, Action<CommandResults>> mDataCallback;

        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }

        public int TimeoutMillisecs { get; set; } = 2000;

        /// <summary>
        /// Stays Unknown until ProcessResponse runs, so Finished without a reply reports Unknown
        /// with an open flag of false.
        /// </summary>
        private CommandResults mResult = CommandResults.Unknown;
        private bool mIsOpen;

        public GetRelayStateCommand(Action<CommandResults, bool, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
            mPayload = new[]
            {
                (byte)0xFF
            };
        }

        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.RelayState;
        }

        public byte[] GetCommandPayload()
        {
            return mPayload;
        }

        public void Finished()
        {
            if (mDataCallback != null)
            {
                mDataCallback?.Invoke(mResult, mIsOpen, ResultsCallback);
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            // Fewer than three bytes cannot hold both the code at index 1 and the state at index
            // 2, so this is an Error and mIsOpen keeps its earlier value.
            if (responsePayload.Length   < 3)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes) responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mResult = CommandResults.Success;
                    // Zero means open and any other byte means closed: 0x00 gives true, 0x01 gives
                    // false.
                    mIsOpen = responsePayload[2] == 0x00;
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            LogResult(responsePayload);
            // Returns true on every path; the outcome is carried only by mResult.
            return true;
        }

        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.RelayState}: {mResult} {mIsOpen} (payload {responsePayload.ToHexString()})");
        }
    }
}
