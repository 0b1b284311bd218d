/*
 * Asks the device for its camera calibration data with an empty request and keeps the parsed data
 * for the caller. The byte overload reads the response code from byte 1 and, on success, builds
 * CameraCalibrationData from the bytes after index 1 and a length taken from byte 0; failures are
 * logged. The second overload sets data and result directly without any bytes. Finished hands
 * result, data and ResultsCallback to the constructor's callback once, then clears the callbacks
 * so a repeated Finished reports nothing.
 */
using System;
using System.Linq;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class ReportCameraCalibrationDataCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        public Action<CommandResults> ResultsCallback { get; set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; set; } = 2000;
        public HardwareResponseCodes Response { get; private set; }

        private CommandResults mResult = CommandResults.Unknown;
        private Action<CommandResults, CameraCalibrationData, Action<CommandResults>> mDataCallback;
        private CameraCalibrationData mCameraCalibrationData;

        public ReportCameraCalibrationDataCommand(Action<CommandResults, CameraCalibrationData, Action<CommandResults>> callback)
        {
            mDataCallback = callback;
        }

        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReportCalibrationData;
        }

        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            if (responsePayload.Length < 2)
            {
                mResult = CommandResults.Error;
            }
            else
            {
                // Works out to byte 0 minus 1; for example a first byte of 20 gives 19.
                int dataLength = (responsePayload[0] - 2) + 1;

                Response = (HardwareResponseCodes) responsePayload[1];

                // Preset to Error so only the Success branch can change it.
                mResult = CommandResults.Error;

                if (Response == HardwareResponseCodes.Success)
                {
                    // Skip(2) drops the length byte and the response code, so the data starts at
                    // index 2.
                    mCameraCalibrationData = new CameraCalibrationData(responsePayload.Skip(2).ToArray(), dataLength);
                    mResult = CommandResults.Success;
                }
            }

            // Only failed replies are logged.
            if (mResult != CommandResults.Success)
            {
                LogResult(responsePayload);
            }

            return true;
        }

        public bool ProcessResponse(CameraCalibrationData testData, bool success = true)
        {
            mCameraCalibrationData = testData;
            mResult = success ? CommandResults.Success : CommandResults.Error;
            // Unlike the byte overload, which always returns true, this returns the success flag.
            return success;
        }

        private void LogResult(byte[] responsePayload)
        {
            Log.Write($"{HardwareCommands.ReportCalibrationData}: {mResult} (payload length {responsePayload.Length})");
        }

        public void Finished()
        {
            if (mDataCallback != null)
            {
                // ResultsCallback is handed on rather than called here.
                mDataCallback?.Invoke(mResult, mCameraCalibrationData, ResultsCallback);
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
