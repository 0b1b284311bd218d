/*
 * Frames a data payload once, in the constructor, into the board's checksummed packet and returns
 * those same bytes on every send under PortalControlSend. A reply counts as success only when it
 * is a single ACK byte; until then Finished reports HwCommResult_NoAck.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    internal class SendCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        private readonly byte[] mData;
        private CommandResults mResult = CommandResults.HwCommResult_NoAck;

        public SendCommand(byte[] data, int timeoutMillisecs = 2000, Action<CommandResults> callback = null)
        {
            ResultsCallback = callback;
            mData = ConstructCommandData(data);
            TimeoutMillisecs = timeoutMillisecs;
        }

        public static byte[] ConstructCommandData(byte[] data)
        {
            // Twelve bytes wrap the data. SOH, two addresses, STX and four spaces come before it;
            // ETX, two checksum characters and EOT come after. One data byte gives a 13-byte
            // packet.
            int len = data.Length + 4 + 4 + 4;
            byte[] result = new byte[len];

            int position = 0;

            result[position++] = HardwareInterface.SOH;
            result[position++] = HardwareInterface.C_ADDR; //unit address
            result[position++] = HardwareInterface.T_ADDR; //source address
            result[position++] = HardwareInterface.STX;
            result[position++] = HardwareInterface.ASCII_SPACE;
            result[position++] = HardwareInterface.ASCII_SPACE;
            result[position++] = HardwareInterface.ASCII_SPACE;
            result[position++] = HardwareInterface.ASCII_SPACE;

            Array.Copy(data, 0, result, position, data.Length);
            position += data.Length;

            result[position++] = HardwareInterface.ETX;

            byte xorTotal = 0;
            // Stopping three short of the end XORs SOH through ETX and leaves out the two checksum
            // places and EOT.
            for (int idx = 0; idx < result.Length - 3; ++idx)
            {
                xorTotal ^= result[idx];
            }

            // Example: data {REQUEST_SWITCHES} gives xorTotal 0x1E. The msb is then (0x10 >> 4) |
            // 0x30 = 0x31 and the lsb is 0x0E | 0x30 = 0x3E; bit 7 of the total is dropped.
            result[position++] = (byte)(((xorTotal & 0x70) >> 4) | 0x30); //msb
            result[position++] = (byte)((xorTotal & 0x0F) | 0x30); //lsb

            result[position++] = HardwareInterface.EOT; //End of transmission

            //Force odd parity on packet
            for (int idx = 0; idx < result.Length; ++idx)
            {
                // Parity is applied only after the checksum is written, so the checksum covers the
                // seven-bit values alone.
                result[idx] = HardwareInterface.ODD_PARITY_LOOKUP_TABLE[result[idx] & 0x7F];
            }

            return result;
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
            return mData;
        }

        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.PortalControlSend;
        }

        public bool ProcessResponse(byte[] responsePayload)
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
    }
}
