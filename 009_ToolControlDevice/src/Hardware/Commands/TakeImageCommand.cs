/*
 * Requests an image from the camera board and turns the reply into a CalibrationImage.
 * TakeImageCommand sends an empty payload unless debug info supplies one, and it treats any reply
 * as final. On success, byte 0 gives the camera id, byte 1 the response code, and the rest goes to
 * the CalibrationImage byte constructor. Finished then hands the result and image to the data
 * callback, or only the result to ResultsCallback. CalibrationImage either decodes a little-endian
 * header whose size is read from the data itself, or is built directly from camera configuration
 * data.
 */
using System;
using System.Drawing;
using System.Linq;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class TakeImageCommand : IHardwareCommandProvider
{
    private CommandResults mResult = CommandResults.Failure_Unknown;

    private System.Action<CommandResults, CalibrationImage, System.Action<CommandResults>>
        mDataCallback;

    private readonly TakeImageCommandDebugInfo mDebugInfo;
    private CalibrationImage mCalibrationImage;

    public System.Action<CommandResults> ResultsCallback { get; set; }

    /// <inheritdoc />
    public string DeviceID { get; set; }

    /// <inheritdoc />
    public int TimeoutMillisecs { get; set; } = 8000;

    public HardwareResponseCodes Response { get; private set; }

    /// <summary>
    ///     Take Image Command
    /// </summary>
    public TakeImageCommand(System.Action<CommandResults, CalibrationImage, System.Action<CommandResults>> callback,
        TakeImageCommandDebugInfo customDebug = null)
    {
        mDataCallback = callback;
        mDebugInfo = customDebug;
    }
    public HardwareCommands GetHardwareCommand()
    {
        return HardwareCommands.TakeImage;
    }

    public byte[] GetCommandPayload()
    {
        // Without debug info, the command is sent with an empty payload.
        return mDebugInfo?.GetCommandPayload() ?? new byte[] { };
    }


    public bool ProcessResponse(byte[] responsePayload)
    {
        // Fewer than two bytes cannot hold both the camera id and the response code.
        if (responsePayload.Length < 2)
        {
            mResult = CommandResults.Failure_BadData;
        }
        else
        {
            // This amounts to subtracting one from the first byte; a value of 3 gives camera id 2.
            var id = responsePayload[0] - 2 + 1;
            Response = (HardwareResponseCodes)responsePayload[1];

            if (Response == HardwareResponseCodes.Success)
            {
                mResult = CommandResults.Success;
                mCalibrationImage = new CalibrationImage(
                    responsePayload.Skip(2).ToArray(),
                    id
                );
            }
            else
            {
                // Any response code other than Success is reported as bad data, and no image is
                // created here.
                mResult = CommandResults.Failure_BadData;
            }
        }

        if (mResult != CommandResults.Success) LogResult(responsePayload);

        // Every branch returns true, so a single reply always ends the command.
        return true; //is final
    }

    /// <summary>
    /// Sets the result, response code and image directly without parsing any bytes, for callers
    /// that already hold an image.
    /// </summary>
    public void ProcessResponse(CalibrationImage testImage, CommandResults result = CommandResults.Success,
        HardwareResponseCodes response = HardwareResponseCodes.Success)
    {
        Response = response;
        mResult = result;
        mCalibrationImage = testImage;
    }

    private void LogResult(byte[] responsePayload)
    {
        Common.Log.Write(
            $"{HardwareCommands.TakeImage}: {mResult} (payload length {responsePayload.Length})");
    }

    public void Finished()
    {
        // The data callback receives ResultsCallback as its third argument, so reporting the
        // result becomes its job, and ResultsCallback is not invoked here.
        if (mDataCallback != null)
        {
            mDataCallback?.Invoke(mResult, mCalibrationImage, ResultsCallback);
            mDataCallback = null;
        }
        else
        {
            ResultsCallback?.Invoke(mResult);
        }

        // With both callbacks cleared, a repeated Finished call invokes nothing.
        ResultsCallback = null;
    }
}

/// <summary>
/// Holds one image and its header fields, either decoded from a camera reply or synthesized from
/// configuration data.
/// </summary>
public class CalibrationImage
{
    public int CameraId { get; }
    public byte[] ImageData_Raw { get; }
    public byte HeaderType { get; }
    public byte HeaderSize { get; }
    public int ColumnStart { get; }
    public int RowStart { get; }
    /// <summary>
    /// Y is negative: with RowStart 100 and a height of 480, the origin is (ColumnStart, -580).
    /// </summary>
    public Point Origin => new(ColumnStart, -RowStart - Resolution.Height);
    public Size Resolution { get; }
    public byte NumFrames { get; }
    public int OffsetY { get; }
    public int Exposure { get; }
    public int FrameTime { get; }
    public int Frequency { get; }
    public byte RedGainAnalog { get; }
    public byte RedGainDigital { get; }
    public byte GreenGainAnalog { get; }
    public byte GreenGainDigital { get; }
    public byte BlueGainAnalog { get; }
    public byte BlueGainDigital { get; }

    public int DetectedDrawerNumber { get; }
    public int DetectedBrightness { get; }
    public int DetectedBrightnessDarkMode { get; }
    public int ShutterWidth { get; }

    public CalibrationImage(byte[] data, int cameraId)
    {
        CameraId = cameraId;
        HeaderType = data[0];
        HeaderSize = data[1];
        // Multi-byte fields are little-endian; bytes 2 and 3 holding 0x80 and 0x02 give a width of
        // 640.
        Resolution = new Size(
            data[3] << 8 | data[2],
            data[5] << 8 | data[4]
        );
        ColumnStart = data[7] << 8 | data[6];
        RowStart = data[9] << 8 | data[8];
        NumFrames = data[10];
        OffsetY = data[12] << 8 | data[11];
        Exposure = data[16] << 24 | data[15] << 16 | data[14] << 8 | data[13];
        FrameTime = data[20] << 24 | data[19] << 16 | data[18] << 8 | data[17];
        Frequency = data[24] << 24 | data[23] << 16 | data[22] << 8 | data[21];
        // Analog gains keep only the bits in CAMERA_ANALOG_GAIN_REPORT_MASK, while digital gains
        // are taken whole.
        RedGainAnalog = (byte)(data[25] & CameraChipConfigData.CAMERA_ANALOG_GAIN_REPORT_MASK);
        RedGainDigital = data[26];
        GreenGainAnalog = (byte)(data[27] & CameraChipConfigData.CAMERA_ANALOG_GAIN_REPORT_MASK);
        GreenGainDigital = data[28];
        BlueGainAnalog = (byte)(data[29] & CameraChipConfigData.CAMERA_ANALOG_GAIN_REPORT_MASK);
        BlueGainDigital = data[30];

        // Header fields up to byte 30 are read regardless of HeaderSize. The detected drawer and
        // brightness fields need a header of at least 36 bytes and are zero otherwise.
        if (HeaderSize >= 36)
        {
            DetectedDrawerNumber = data[31];
            DetectedBrightness = data[33] << 8 | data[32];
            DetectedBrightnessDarkMode = data[35] << 8 | data[34];
        }
        else
        {
            DetectedDrawerNumber = 0;
            DetectedBrightness = 0;
            DetectedBrightnessDarkMode = 0;
        }

        // Headers shorter than 38 bytes lack the shutter width, so it is computed from exposure
        // and width instead. With Exposure 5000 and width 640: (640 + 1) / 2 + 450 = 770, which is
        // above the floor of 486, and 5426 / 1540 gives 3 by integer division.
        if (HeaderSize >= 38)
        {
            ShutterWidth = data[37] << 8 | data[36];
        }
        else
        {
            //add one to width to round up
            ShutterWidth = (Exposure + 426) /
                           (2 *
                            Math.Max((Resolution.Width + 1) / 2 +
                                     450,
                                486));
            Common.Log.Write($"jdoe debug - not expected: header size {HeaderSize}");
        }


        // Pixel bytes are everything after the first HeaderSize bytes, so the header length comes
        // from the data rather than from a fixed offset.
        ImageData_Raw = new byte[data.Length - HeaderSize];
        Array.Copy(data, HeaderSize, ImageData_Raw, 0, ImageData_Raw.Length);
    }

    /// <summary>
    /// Builds an image from camera configuration instead of a reply; header fields with no
    /// configuration source get fixed values.
    /// </summary>
    public CalibrationImage(CameraChipConfigData camData, int cameraId, int detectedDrawerNumber = 0, byte[] rawImageArray = null)
    {
        CameraId = cameraId;
        HeaderType = 42;
        HeaderSize = 42;
        //get resolution of camera to get size of vision system diag
        Resolution = new Size(camData.ColumnSize.Value, camData.RowSize.Value);
        ColumnStart = camData.ColumnStart.Value;
        RowStart = camData.RowStart.Value;
        NumFrames = 1;
        OffsetY = 42;
        Exposure = camData.ShutterWidth.Value;
        ShutterWidth = camData.ShutterWidth.Value;
        FrameTime = 42;
        Frequency = 42;
        RedGainAnalog = (byte)camData.GetRedGain().Value;
        RedGainDigital = 42;
        GreenGainAnalog = (byte)camData.GetGreenGain().Value;
        GreenGainDigital = 42;
        BlueGainAnalog = (byte)camData.GetBlueGain().Value;
        BlueGainDigital = 42;

        DetectedDrawerNumber = detectedDrawerNumber;
        DetectedBrightness = camData.ShutterWidth.Value;
        // Both brightness values are derived from shutter width. Dark mode uses integer division,
        // so a shutter width of 100 gives 33.
        DetectedBrightnessDarkMode = camData.ShutterWidth.Value / 3;

        // The pixel buffer is always width times height bytes. A longer rawImageArray is
        // truncated, and a shorter or null one leaves trailing zero bytes.
        var numPixel = Resolution.Height * Resolution.Width;
        ImageData_Raw = new byte[numPixel];
        if (rawImageArray != null)
        {
            var copyLength = Math.Min(numPixel, rawImageArray.Length);
            Array.Copy(rawImageArray, ImageData_Raw, copyLength);
        }
    }
    public string LogInfo()
    {
        var sb = new System.Text.StringBuilder();

        void Add(string key, object value)
        {
            sb.Append($"{key}: {value}; ");
        }

        Add(nameof(CameraId), CameraId);
        Add(nameof(HeaderType), HeaderType);
        Add(nameof(HeaderSize), HeaderSize);
        Add(nameof(Resolution), Resolution);
        Add(nameof(Origin), Origin);
        Add(nameof(NumFrames), NumFrames);
        Add(nameof(OffsetY), OffsetY);
        Add(nameof(Exposure), Exposure);
        Add(nameof(FrameTime), FrameTime);
        Add(nameof(Frequency), Frequency);
        Add(nameof(RedGainAnalog), RedGainAnalog);
        Add(nameof(RedGainDigital), RedGainDigital);
        Add(nameof(GreenGainAnalog), GreenGainAnalog);
        Add(nameof(GreenGainDigital), GreenGainDigital);
        Add(nameof(BlueGainAnalog), BlueGainAnalog);
        Add(nameof(BlueGainDigital), BlueGainDigital);
        Add(nameof(ShutterWidth), ShutterWidth);

        // A drawer number of zero is treated as no detection, so the three detected fields are
        // left out of the log line.
        if (DetectedDrawerNumber != 0)
        {
            Add(nameof(DetectedDrawerNumber), DetectedDrawerNumber);
            Add(nameof(DetectedBrightness), DetectedBrightness);
            Add(nameof(DetectedBrightnessDarkMode), DetectedBrightnessDarkMode);
        }

        return sb.ToString();
    }
}
