/*
 * Builds the short enquiry packet that comes before a data send ('S') or asks the board to report
 * ('P'), and judges the reply. A send request maps to PortalControlSendRequest, which
 * HardwareInterface uses for one-byte ACK/NAK replies. A poll maps to PortalControlRead, which is
 * used for data frames and lone EOTs. The result starts as HwCommResult_NoAck, and Finished
 * reports whatever ProcessResponse last left.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    internal class RequestCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        private readonly bool mIsSendRequest;
        private CommandResults mResult = CommandResults.HwCommResult_NoAck;

        public RequestCommand(bool isSendRequest, int timeoutMillisecs = 2000, Action<CommandResults> callback = null)
        {
            mIsSendRequest = isSendRequest;
            TimeoutMillisecs = timeoutMillisecs;
            ResultsCallback = callback;
        }
        public HardwareResponseCodes Response { get; private set; }
        public Action<CommandResults> ResultsCallback { get; set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; protected set; }

        public void Finished()
        {
            ResultsCallback?.Invoke(mResult);
        }

        public byte[] GetCommandPayload()
        {
            byte[] result =
            {
                HardwareInterface.ENQ, //enquiry
                HardwareInterface.C_ADDR, //unit address
                HardwareInterface.T_ADDR, //source address
                (byte) (mIsSendRequest ? 'S' : 'P'), //Send/Poll request
                HardwareInterface.EOT //End of data, calc checksum, transmit
            };

            //Force odd parity on packet
            for (int idx = 0; idx < result.Length; ++idx)
            {
                // This packet carries no checksum; each of its five bytes is replaced through the
                // parity table using its low seven bits.
                result[idx] = HardwareInterface.ODD_PARITY_LOOKUP_TABLE[result[idx] & 0x7F];
            }

            return result;

        }

        public HardwareCommands GetHardwareCommand()
        {
            return mIsSendRequest ?
                HardwareCommands.PortalControlSendRequest : 
                HardwareCommands.PortalControlRead;
        }

        public bool ProcessResponse(byte[] responsePayload)
        {
            // A send request succeeds only on exactly one ACK byte. A NAK or any other payload
            // returns false and leaves the result unchanged.
            if (mIsSendRequest)
            {
                //Response will be ACK (0x06) or NACK (0x15)
                if (responsePayload.Length == 1)
                {
                    if (responsePayload[0] == HardwareInterface.ACK)
                    {
                        mResult = CommandResults.Success;
                        return true;
                    }
                }

                return false;
            }

            // A poll accepts any payload, including the empty one HardwareInterface broadcasts for
            // a lone EOT.
            mResult = CommandResults.Success; //Nothing was expected back
            return true;
        }
    }
}
