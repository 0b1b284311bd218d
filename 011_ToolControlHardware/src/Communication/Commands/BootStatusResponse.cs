/*
 * Decodes a 7-byte boot status payload into a mode, a version and two checksums, or builds the
 * same from given values, and formats them for the log.
 */
using System;
using Common;

namespace ToolControlHardware.Communication.Commands
{
    public class BootStatusResponse
    {
        public enum BootModeStatusValues
        {
            ApplicationMode,
            BootMode,
        }

        public BootModeStatusValues BootModeStatus { get; }
        public UInt16 Version { get; }
        public UInt16 StoredChecksum { get; }
        public UInt16 CalculatedChecksum { get; }
        /// <summary>
        /// Byte 0 is the mode, followed by three little-endian 16-bit values, so bytes 0x34 0x12 at
        /// positions 1 and 2 give Version 0x1234. The calculated checksum comes before the stored
        /// one in the payload, which is the reverse of the other constructor's parameter order. Any
        /// other length is logged and throws ArgumentException.
        /// </summary>
        public BootStatusResponse(byte[] payload)
        {
            if (payload.Length != 7)
            {
                Log.Write(Log.Type.Error, "Expected payload length 7, got " + payload.ToHexString());
                throw new ArgumentException("invalid payload received");
            }

            BootModeStatus = (BootModeStatusValues)payload[0];
            Version = (UInt16)(payload[1] + (payload[2] << 8));
            CalculatedChecksum = (UInt16)(payload[3] + (payload[4] << 8));
            StoredChecksum = (UInt16)(payload[5] + (payload[6] << 8));
        }

        public BootStatusResponse(BootModeStatusValues status, UInt16 version, UInt16 storedChecksum, UInt16 calculatedChecksum)
        {
            BootModeStatus = status;
            Version = version;
            CalculatedChecksum = calculatedChecksum;
            StoredChecksum = storedChecksum;
        }

        public string LogInfo()
        {
            // X2 pads to at least two hex digits, so these 16-bit values print with two to four
            // digits.
            return $"BootModeStatus={BootModeStatus.ToString()}; Version={Version.ToString("X2")}; StoredChecksum={StoredChecksum.ToString("X2")}; CalculatedChecksum={CalculatedChecksum.ToString("X2")}";

        }
    }
}
