/*
 * Reads the averaged dewarp tables back from the device with an empty request. A successful reply
 * holds the response code at byte 1, then one signed byte per column and one per row; each column
 * byte is divided by 4.0 and each row byte by -4.0, undoing the scaling in
 * SendDewarpAveragesDataCommand. The second ProcessResponse overload sets the tables directly.
 * Finished delivers the tables once to the constructor's callback, or the result to
 * ResultsCallback, and then clears the callbacks.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class ReportCameraDewarpAveragesDataCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        public Action<CommandResults> ResultsCallback { get; set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; } = 2000;
        public HardwareResponseCodes Response { get; private set; }

        private CommandResults mResult = CommandResults.Unknown;
        private Action<CommandResults, double[], double[], Action<CommandResults>> mDataCallback;
        private double[] mDewarpTableX;
        private double[] mDewarpTableY;

        public ReportCameraDewarpAveragesDataCommand(Action<CommandResults, double[], double[], Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }

        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReportDewarpTableAverages;
        }

        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            // 1570 is 2 header bytes plus 1280 columns plus 288 rows, so every index read below
            // exists.
            if (responsePayload.Length < 1570)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                // Preset to Error so only a Success code followed by a full parse changes it.
                mResult = CommandResults.Error;
                Response = (HardwareResponseCodes) responsePayload[1];

                if (Response == HardwareResponseCodes.Success)
                {
                    mDewarpTableX = new double[SendDewarpAveragesDataCommand.NUM_COLUMNS];
                    mDewarpTableY = new double[SendDewarpAveragesDataCommand.NUM_ROWS];

                    // Column bytes sit at indexes 2 to 1281, row bytes at 1282 to 1569.
                    int index = 2;
                    for (int i = 0; i < SendDewarpAveragesDataCommand.NUM_COLUMNS; ++i)
                    {
                        // Read as signed: 0xFE is -2 and gives -0.5, so columns range from -32 to
                        // 31.75.
                        mDewarpTableX[i] = (sbyte) responsePayload[index] / 4.0;
                        ++index;
                    }

                    for (int i = 0; i < SendDewarpAveragesDataCommand.NUM_ROWS; ++i)
                    {
                        // The negative divisor flips the sign: 0xFE gives 0.5, so rows range from
                        // -31.75 to 32.
                        mDewarpTableY[i] = (sbyte) responsePayload[index] / -4.0;
                        ++index;
                    }

                    mResult = CommandResults.Success;
                }
            }

            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }

        public bool ProcessResponse(double[] dewarpX = null, double[] dewarpY = null, bool success = true)
        {
            // Null tables are replaced by zero-filled arrays of the standard sizes, so this
            // overload never leaves the tables null.
            mDewarpTableX = dewarpX ?? new double[SendDewarpAveragesDataCommand.NUM_COLUMNS];
            mDewarpTableY = dewarpY ?? new double[SendDewarpAveragesDataCommand.NUM_ROWS];
            mResult = success ? CommandResults.Success : CommandResults.Error;
            return success;
        }

        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.ReportDewarpTableAverages}: {mResult} (payload {responsePayload?.ToHexString()})");
        }

        public void Finished()
        {
            if (mDataCallback != null)
            {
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
