/*
 * Packs a camera chip configuration into the 52-byte payload of the SendCalData command. Each of
 * the twelve optional values has a fixed slot: 0x01, 0x00 and the value's bytes 0 and 1 from
 * GetByte, except the shutter width, whose slot is eight bytes with four leading zeros. A value
 * without HasValue leaves its whole slot zero, so its flag byte reads 0x00 instead of 0x01. The
 * slots follow one another with no gaps from RowStart to GlobalAnalogGain.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SendCalDataCommand : AbstractCommandProvider
    {
        public SendCalDataCommand(CameraCalibrationData.CameraChipConfigData calData, Action<CommandResults> callback = null, bool logSuccessResponse = true) :
            base(HardwareCommands.SendCalData, callback, logSuccessResponse, 2000)
        {
            // mPayload is inherited from AbstractCommandProvider; a new byte array starts all
            // zero, which is what unset slots rely on.
            mPayload = new byte[52];
            if (calData.RowStart.HasValue)
            {
                // Slot layout at offsets 0 to 3: flag 0x01, a zero byte, then the value's bytes 0
                // and 1.
                mPayload[0] = 0x01;
                mPayload[1] = 0x00;
                mPayload[2] = calData.RowStart.Value.GetByte(0);
                mPayload[3] = calData.RowStart.Value.GetByte(1);
            }

            // ColumnStart takes offsets 4 to 7, RowSize 8 to 11 and ColumnSize 12 to 15, all in
            // the same layout.
            if (calData.ColumnStart.HasValue)
            {
                mPayload[4] = 0x01;
                mPayload[5] = 0x00;
                mPayload[6] = calData.ColumnStart.Value.GetByte(0);
                mPayload[7] = calData.ColumnStart.Value.GetByte(1);
            }

            if (calData.RowSize.HasValue)
            {
                mPayload[8] = 0x01;
                mPayload[9] = 0x00;
                mPayload[10] = calData.RowSize.Value.GetByte(0);
                mPayload[11] = calData.RowSize.Value.GetByte(1);
            }

            if (calData.ColumnSize.HasValue)
            {
                mPayload[12] = 0x01;
                mPayload[13] = 0x00;
                mPayload[14] = calData.ColumnSize.Value.GetByte(0);
                mPayload[15] = calData.ColumnSize.Value.GetByte(1);
            }

            // Shutter width takes offsets 16 to 23: four zero bytes, then the same flag, zero and
            // two value bytes at 20 to 23, so RedGain starts at 24 rather than 20.
            if (calData.ShutterWidth.HasValue)
            {
                mPayload[16] = 0x00;
                mPayload[17] = 0x00;
                mPayload[18] = 0x00;
                mPayload[19] = 0x00;
                mPayload[20] = 0x01;
                mPayload[21] = 0x00;
                mPayload[22] = calData.ShutterWidth.Value.GetByte(0);
                mPayload[23] = calData.ShutterWidth.Value.GetByte(1);
            }

            // The three gain values and the two target intensities that follow keep the four-byte
            // layout at offsets 24 to 47.
            if (calData.RedGain.HasValue)
            {
                mPayload[24] = 0x01;
                mPayload[25] = 0x00;
                mPayload[26] = calData.RedGain.Value.GetByte(0);
                mPayload[27] = calData.RedGain.Value.GetByte(1);
            }

            if (calData.Green1Gain.HasValue)
            {
                mPayload[28] = 0x01;
                mPayload[29] = 0x00;
                mPayload[30] = calData.Green1Gain.Value.GetByte(0);
                mPayload[31] = calData.Green1Gain.Value.GetByte(1);
            }

            if (calData.BlueGain.HasValue)
            {
                mPayload[32] = 0x01;
                mPayload[33] = 0x00;
                mPayload[34] = calData.BlueGain.Value.GetByte(0);
                mPayload[35] = calData.BlueGain.Value.GetByte(1);
            }

            if (calData.Green2Gain.HasValue)
            {
                mPayload[36] = 0x01;
                mPayload[37] = 0x00;
                mPayload[38] = calData.Green2Gain.Value.GetByte(0);
                mPayload[39] = calData.Green2Gain.Value.GetByte(1);
            }

            if (calData.TargetIntensity.HasValue)
            {
                mPayload[40] = 0x01;
                mPayload[41] = 0x00;
                mPayload[42] = calData.TargetIntensity.Value.GetByte(0);
                mPayload[43] = calData.TargetIntensity.Value.GetByte(1);
            }

            if (calData.DarkTargetIntensity.HasValue)
            {
                mPayload[44] = 0x01;
                mPayload[45] = 0x00;
                mPayload[46] = calData.DarkTargetIntensity.Value.GetByte(0);
                mPayload[47] = calData.DarkTargetIntensity.Value.GetByte(1);
            }

            // The last slot, offsets 48 to 51, fills the 52 bytes exactly.
            if (calData.GlobalAnalogGain.HasValue)
            {
                mPayload[48] = 0x01;
                mPayload[49] = 0x00;
                mPayload[50] = calData.GlobalAnalogGain.Value.GetByte(0);
                mPayload[51] = calData.GlobalAnalogGain.Value.GetByte(1);
            }
        }
    }
}
