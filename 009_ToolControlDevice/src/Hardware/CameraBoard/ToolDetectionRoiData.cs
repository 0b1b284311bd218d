/*
 * Parses a tool detection payload. It starts with a 2-byte little-endian drawer number, followed
 * by 44-byte records. Each record is a 2-byte region id, a 2-byte partial flag and ten 4-byte
 * colors, and colors with zero percent are dropped. A record that fails to parse is logged and
 * left out, and parsing moves on.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ToolDetectionRoiData
    {
        public int Drawer;
        public List<SignatureData> Signatures;
        public const int NUM_COLORS_PER_SIGNATURE = 10;
        /// <summary>
        /// 2 + 2 + 10 * 4 = 44.
        /// </summary>
        private const int BYTES_PER_REGION_SIGNATURE = 2 + 2 + NUM_COLORS_PER_SIGNATURE * 4; // max colors

        public ToolDetectionRoiData(byte[] payload)
        {
            int payloadIndex = 0;

            Drawer = (payload[payloadIndex++] + (payload[payloadIndex++] << 8));
            // The 2 drawer bytes count toward the length here. With 2 + 44k bytes this gives k,
            // but 88 bytes gives 2, and the second record then runs past the end and is left out
            // by the catch.
            int nRois = payload.Length / BYTES_PER_REGION_SIGNATURE;
            Signatures = new List<SignatureData>(nRois);
            for (int i = 0; i < nRois; i++)
            {
                try
                {
                    SignatureData signature = new SignatureData(NUM_COLORS_PER_SIGNATURE);
                    signature.CameraRegionID = payload[payloadIndex++] + (payload[payloadIndex++] << 8);
                    // Any nonzero 16-bit value means partial.
                    signature.Partial = (payload[payloadIndex++] + (payload[payloadIndex++] << 8)) != 0;
                    for (int colorIdx = 0; colorIdx < NUM_COLORS_PER_SIGNATURE; colorIdx++)
                    {
                        // Each color's bytes come in the order hue, saturation, intensity,
                        // percent.
                        ColorData color = new ColorData(payload[payloadIndex++], payload[payloadIndex++], payload[payloadIndex++], payload[payloadIndex++]);
                        if (color.Percent > 0)
                        {
                            signature.Colors.Add(color);
                        }
                    }

                    Signatures.Add(signature);
                }
                catch (Exception e)
                {
                    Common.Log.Write(e);
                    Common.Log.Write($"debug payloadIndex {payloadIndex} nRois {nRois} i {i} ");
                }
            }
        }
    }

    public class SignatureData
    {
        public bool Partial;
        public int CameraRegionID;
        public List<ColorData> Colors;
        public SignatureData(int maxColors)
        {
            Colors = new List<ColorData>(maxColors);
        }
    }

}
