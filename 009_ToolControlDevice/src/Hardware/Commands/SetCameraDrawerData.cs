/*
 * Packs one drawer's camera settings into a 21-byte payload: the drawer id in one byte, fidSpacing
 * and the offset in two bytes each, and the cosine, sine and X and Y shifts of an affine transform
 * in four bytes each. Fractional values go through ToFixedPoint with 8, 30 and 2 fractional bits
 * respectively.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraDrawerData : AbstractCommandProvider
    {
        public SetCameraDrawerData(int drawerId, double fidSpacing, int offset,
            CameraCalibrationData.AffineTransform rcp, Action<CommandResults> callback = null) 
            : base(HardwareCommands.SetCameraDrawerData, callback, true, 8000)
        {
            mPayload = new byte[21];
            // The cast keeps only the low eight bits; an id of 300 would be sent as 44.
            mPayload[0] = (byte) drawerId;

            // Eight fractional bits: a spacing of 1.5 becomes 384.
            int fixedFid = ToFixedPoint(fidSpacing, 8);
            mPayload[1] = fixedFid.GetByte(0);
            mPayload[2] = fixedFid.GetByte(1);

            mPayload[3] = offset.GetByte(0);
            mPayload[4] = offset.GetByte(1);

            // Thirty fractional bits: a cosine of 0.5 becomes 536870912.
            int rcpCosinus = ToFixedPoint(rcp.Cosine, 30);
            mPayload[5] = rcpCosinus.GetByte(0);
            mPayload[6] = rcpCosinus.GetByte(1);
            mPayload[7] = rcpCosinus.GetByte(2);
            mPayload[8] = rcpCosinus.GetByte(3);

            int rcpSine = ToFixedPoint(rcp.Sine, 30);
            mPayload[9] = rcpSine.GetByte(0);
            mPayload[10] = rcpSine.GetByte(1);
            mPayload[11] = rcpSine.GetByte(2);
            mPayload[12] = rcpSine.GetByte(3);

            // Two fractional bits: 3.3 becomes 13.2 and rounds to 13.
            int rcpDeltaX = ToFixedPoint(rcp.DeltaX, 2);
            mPayload[13] = rcpDeltaX.GetByte(0);
            mPayload[14] = rcpDeltaX.GetByte(1);
            mPayload[15] = rcpDeltaX.GetByte(2);
            mPayload[16] = rcpDeltaX.GetByte(3);

            int rcpDeltaY = ToFixedPoint(rcp.DeltaY, 2);
            mPayload[17] = rcpDeltaY.GetByte(0);
            mPayload[18] = rcpDeltaY.GetByte(1);
            mPayload[19] = rcpDeltaY.GetByte(2);
            mPayload[20] = rcpDeltaY.GetByte(3);
        }

        /// <summary>
        /// Scales by 2 to the power decimalPlaces and rounds to the nearest integer, with ties
        /// going to the even neighbour under Math.Round's default.
        /// </summary>
        private int ToFixedPoint(double dValue, int decimalPlaces)
        {
            return (int) Math.Round(dValue * Math.Pow(2, decimalPlaces));
        }
    }
}
