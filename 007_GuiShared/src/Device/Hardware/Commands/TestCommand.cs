/*
 * Requests a HardwareTest reply and decodes two dewarp tables from it: 1280 X entries followed by
 * 288 Y entries, each a signed byte divided by 4.0. A second ProcessResponse overload sets the
 * tables and the result directly, using zero-filled tables where none are given. Finished passes
 * the result, both tables and ResultsCallback to the data callback when there is one, or otherwise
 * gives ResultsCallback the result alone. It then clears both callbacks, so a repeated call
 * notifies nobody.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using Common;

namespace GuiShared.Device.Hardware.Commands
{
    //============================================================
    //    class TestCommand :
    //============================================================
    class TestCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        /// <summary>
        /// Entry count of the X table; together with NUM_DEWARP_Y and two header bytes it sets the
        /// minimum reply length.
        /// </summary>
        private const int NUM_DEWARP_X = 1280;
        private const int NUM_DEWARP_Y = 288;

        private Action<CommandResults, double[], double[], Action<CommandResults>> mDataCallback;
        private double[] mDewarpTableX;
        private double[] mDewarpTableY;

        public Action<CommandResults> ResultsCallback { get; set; }

        // ============================================================
        // ProcessResponse
        // ============================================================
        public string DeviceID { get; set; }
        public HardwareResponseCodes Response { get; private set; }

        private CommandResults mResult = CommandResults.Timeout;

        public int TimeoutMillisecs { get; set; } = 2000;

        //============================================================
        //    Constructor
        //============================================================
        public TestCommand(Action<CommandResults, double[], double[], Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }

        //============================================================
        // GetHardwareCommand
        //============================================================
        public HardwareCommands GetHardwareCommand() => HardwareCommands.HardwareTest;

        //============================================================
        // GetCommandPayload
        //============================================================
        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }

        //============================================================
        // ProcessResponse
        //============================================================
        public bool ProcessResponse(byte[] responsePayload)
        {
            // 2 header bytes + 1280 + 288 = 1570, so any shorter reply cannot hold both tables.
            if (responsePayload.Length < 1570)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                // Preset to Error so that a non-Success code, or anything short of a full decode,
                // stays an error.
                mResult = CommandResults.Error;

                Response = (HardwareResponseCodes)responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mDewarpTableX = new double[NUM_DEWARP_X];
                    mDewarpTableY = new double[NUM_DEWARP_Y];

                    // Data starts after the two header bytes, and the position carries over
                    // between loops, so the Y entries start at index 1282.
                    int position = 2;
                    for (int i = 0; i < NUM_DEWARP_X; i++, position++)
                        mDewarpTableX[i] = (sbyte)responsePayload[position] / 4.0; //(csharp does not cast bytes to sbytes automatically)
                    for (int j = 0; j < NUM_DEWARP_Y; j++, position++)
                        mDewarpTableY[j] = (sbyte)responsePayload[position] / 4.0; //(csharp does not cast bytes to sbytes automatically)

                    mResult = CommandResults.Success;
                }
            }

            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }

        /// <summary>
        /// Reads no bytes and leaves Response unchanged. Null tables become zero-filled arrays of
        /// the standard sizes, and the success flag is both stored and returned.
        /// </summary>
        public bool ProcessResponse(double[] dewarpX = null, double[] dewarpY = null, bool success = true)
        {
            mDewarpTableX = dewarpX ?? new double[NUM_DEWARP_X];
            mDewarpTableY = dewarpY ?? new double[NUM_DEWARP_Y];
            mResult = success ? CommandResults.Success : CommandResults.Error;
            return success;
        }

        //============================================================================================
        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.HardwareTest}: {mResult} (payload {responsePayload?.ToHexString()})");
        }

        //============================================================
        // Finished
        //============================================================
        public void Finished()
        {
            if (mDataCallback != null)
            {
                // The data callback receives ResultsCallback and decides whether to run it, and it
                // is cleared after one use.
                mDataCallback?.Invoke(mResult, mDewarpTableX, mDewarpTableY, ResultsCallback);
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }

            ResultsCallback = null;
        }
    }
}
