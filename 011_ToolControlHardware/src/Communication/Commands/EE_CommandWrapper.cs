using System;
using Common;

namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// Frames outgoing EE messages as a 6-byte header followed by the payload.
    /// </summary>
    public static class EE_CommandWrapper
    {
        public const int
            EE_HEADER_SIZE = 6; // EE commands have uint16 Command Code and uint32 Data Length that we must prepend to every message we send

        /// <summary>
        /// Header layout is 2 bytes of command code, then 4 bytes of payload length, then the
        /// payload. An empty payload gives a 6-byte message; a null payload throws on
        /// payload.Length.
        /// </summary>
        public static byte[] CreateEECommand(HardwareCommands command, byte[] payload)
        {
            var payloadLen = payload.Length;
            var message = new byte[EE_HEADER_SIZE + payloadLen];
            var cmd = (int) command;
            // Only the low two bytes of the command code are written, so codes must fit in 16
            // bits. For example, 0xDEAD is written as bytes 0 and 1 of that value.
            message[0] = ExtensionMethods.GetByte(cmd, 0);
            message[1] = ExtensionMethods.GetByte(cmd, 1);

            message[2] = ExtensionMethods.GetByte(payloadLen, 0);
            message[3] = ExtensionMethods.GetByte(payloadLen, 1);
            message[4] = ExtensionMethods.GetByte(payloadLen, 2);
            message[5] = ExtensionMethods.GetByte(payloadLen, 3);
            Array.Copy(payload, 0, message, EE_HEADER_SIZE, payloadLen);
            return message;
        }
    }
}
