/*
 * Builds a response message whose payload is a board id byte fixed to the lock board, then the
 * response code byte, then any extra data. It is sent as ResponseCmd along with a log line naming
 * both values.
 */
using System;
using System.Collections.Generic;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class ResponseHandler : ICommandHandler
    {
        private readonly HardwareResponseCodes mCode;
        private const HardwareResponseBoardIds mBoardId = HardwareResponseBoardIds.LockBoard;
        private readonly byte[] mData;
        public bool BootModeSupport => true;

        public ResponseHandler(HardwareResponseCodes code, byte[] data = null)
        {
            mCode = code;
            mData = data;
        }


        public void ProcessData(byte[] b)
        {
            // does nothing
        }

        public string LogData()
        {
            return string.Empty;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            List<byte> data = new List<byte>
            {
                (byte) mBoardId,
                (byte) mCode
            };
            // With null data nothing is appended, so the payload is just the two header bytes;
            // three extra bytes would give five.
            if (mData != null)
            {
                data.AddRange(mData);
            }
            sendMessage(HardwareCommands.ResponseCmd, data.ToArray(), LogInfo());
        }

        private string LogInfo()
        {
            return $"{nameof(mBoardId)}={mBoardId}; {nameof(mCode)}={mCode}";
        }
    }
}
