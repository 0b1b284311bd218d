/*
 * Frames and unframes the portal board's serial protocol at 9600 baud. Outgoing data is checked
 * against the board's receive buffer size before it reaches the base serial class. Incoming bytes
 * collect in the base class's circular buffer, and SearchCircularBufferForValidPackets scans it
 * for SOH...EOT frames, masking off bit 7 of each byte. Each frame goes to BroadcastIfValidPacket,
 * which checks addresses, layout and checksum. It then broadcasts ACK/NAK frames as
 * PortalControlSendRequest, or the bytes between STX and ETX as PortalControlRead, and
 * acknowledges each accepted data frame. The constants are shared with the command classes that
 * build outgoing packets.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class HardwareInterface : AbstractSerialPortHardware<HardwareCommands>, IHardwareInterface
    {
        public HardwareInterface(string comPortName) : 
          base(9600, comPortName, "Portal Control Board", ConditionLocations.ControlBoardInterface)
        {
        }

        /// <summary>
        /// Both addresses hold the same value. Received frames are accepted only when bytes 1 and 2
        /// both equal 0x21, and outgoing frames carry 0x21 twice.
        /// </summary>
        public const byte C_ADDR = 0x21;
        public const byte T_ADDR = 0x21;

        /// <summary>
        /// Indexed by the low seven bits of a byte. RequestCommand and SendCommand replace each
        /// outgoing byte with its entry here, and received bytes have bit 7 masked off again before
        /// any check.
        /// </summary>
        public static readonly byte[] ODD_PARITY_LOOKUP_TABLE = new byte[]
        {
        0x80, 0x01, 0x02, 0x83, 0x04, 0x85, 0x86, 0x07, 0x08, 0x89, 0x8A, 0x0B, 0x8C, 0x0D, 0x0E, 0x8F, //0-15
        0x10, 0x91, 0x92, 0x13, 0x94, 0x15, 0x16, 0x97, 0x98, 0x19, 0x1A, 0x9B, 0x1C, 0x9D, 0x9E, 0x1F, //16-31
        0x20, 0xA1, 0xA2, 0x23, 0xA4, 0x25, 0x26, 0xA7, 0xA8, 0x29, 0x2A, 0xAB, 0x2C, 0xAD, 0xAE, 0x2F, //32-47
        0xB0, 0x31, 0x32, 0xB3, 0x34, 0xB5, 0xB6, 0x37, 0x38, 0xB9, 0xBA, 0x3B, 0xBC, 0x3D, 0x3E, 0xBF, //48-63
        0x40, 0xC1, 0xC2, 0x43, 0xC4, 0x45, 0x46, 0xC7, 0xC8, 0x49, 0x4A, 0xCB, 0x4C, 0xCD, 0xCE, 0x4F, //64-79
        0xD0, 0x51, 0x52, 0xD3, 0x54, 0xD5, 0xD6, 0x57, 0x58, 0xD9, 0xDA, 0x5B, 0xDC, 0x5D, 0x5E, 0xDF, //80-95
        0xE0, 0x61, 0x62, 0xE3, 0x64, 0xE5, 0xE6, 0x67, 0x68, 0xE9, 0xEA, 0x6B, 0xEC, 0x6D, 0x6E, 0xEF, //96-111
        0x70, 0xF1, 0xF2, 0x73, 0xF4, 0x75, 0x76, 0xF7, 0xF8, 0x79, 0x7A, 0xFB, 0x7C, 0xFD, 0xFE, 0x7F  //112-127
        };

        public const byte SOH = 0x01; //goes before start address
        public const byte STX = 0x02; //goes after start address
        public const byte ETX = 0x03; //goes after last data
        public const byte EOT = 0x04; //goes after Checksum
        public const byte ENQ = 0x05; //used alone with start and target addresses
        public const byte ACK = 0x06;
        public const byte BEL = 0x07;
        public const byte BS = 0x08;
        public const byte ENABLE_NUM_PAD = 0x09; //enable number pad
        public const byte FIELD_HIDE_MODE = 0x0b; //enable field hide mode
        public const byte CLEAR_LCD = 0x0c; //clear display
        public const byte SO = 0x0e;
        public const byte DATA_TO_AUX = 0x0f; //send to auxiliary port
        public const byte SHOW_AUX_ON_LCD = 0x12; //display data from aux on LCD
        public const byte HIDE_AUX_ON_LCD = 0x14; //stop displaying auxiliary port on LCD
        public const byte NAK = 0x15;
        public const byte SYN = 0x16;
        public const byte ENABLE_BAR_CODE = 0x17;
        public const byte DISABLE_BAR_CODE = 0x18;
        public const byte SET_SWITCH_MODE = 0x1a;
        /// <summary>
        /// Shares the value 0x1A with SET_SWITCH_MODE; ControlBoard compares the first payload byte
        /// against it to spot event reports.
        /// </summary>
        public const byte EVENT_HEADER = 0x1A;
        public const byte ACTUATE_SOLENOID = 0X1C;
        public const byte REQUEST_MODE = 0X1D;
        public const byte REQUEST_SWITCHES = 0X1E;
        public const byte JOG_MOTOR = 0X1F;
        public const byte ASCII_SPACE = 0X20;

        public const int MAX_PACKET_SEND_SIZE = 54;

        public override void CommandSend(HardwareCommands command, byte[] data)
        {
            // Checked on every send, acknowledgements included. Data longer than 54 bytes throws a
            // ToolControlException carrying IC_ExceedPortalBoardBuffer instead of being sent;
            // exactly 54 bytes still passes.
            if (data.Length > MAX_PACKET_SEND_SIZE)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.IC_ExceedPortalBoardBuffer,
                    ConditionLocations.ControlBoardInterface, 
                    $"Data length {data.Length} exceeds board receive buffer size of {MAX_PACKET_SEND_SIZE}"));
            }

            base.CommandSend(command, data);
        }

        protected override void SearchCircularBufferForValidPackets()
        {
            int packetLen = 0;
            int runningCrc = 0;
            // Each call restarts at mGetIndex. mGetIndex moves only past an EOT or past bytes
            // outside any packet, so a packet whose EOT has not yet arrived is scanned again on
            // the next call.
            int position = mGetIndex;
            bool inPacket = false;
            int startOfPacketPosition = 0;

            // 'position + 1 & CBUFF_INDEX_MASK' parses as (position + 1) & CBUFF_INDEX_MASK, which
            // wraps the index around the circular buffer.
            for (; position != mPutIndex; position = position + 1 & CBUFF_INDEX_MASK) //Search for next 0x01
            {
                int data = ((mReadBuffer[position]) & 0x7F); //strip off parity and use for CRC
                packetLen++;
                // A new SOH restarts the packet even inside one, so bytes of the earlier partial
                // packet drop out of both the checksum and the length.
                if (data == SOH) //start of packet
                {
                    inPacket = true;
                    startOfPacketPosition = position;
                    runningCrc = data;
                    packetLen = 1;
                    continue;
                }
                if (data == EOT)
                {
                    if (inPacket)
                    {
                        // packetLen counts bytes from SOH through EOT inclusive, since it is
                        // set to one at the SOH.
                        int rawDataLength = packetLen;
                        byte[] rawData = new byte[rawDataLength];
                        if (rawDataLength > 0)
                        {
                            int src = startOfPacketPosition;
                            int dst = position;
                            int offset = 0;
                            // The packet wraps past the buffer end, so it is copied in two parts:
                            // from src to the end first, then the rest from index 0. Example: SOH
                            // at CIRCULAR_BUFFER_SIZE - 2 and EOT at 3 give packetLen 6, copied as
                            // 2 bytes and then 4.
                            if (src > dst)
                            {
                                Array.Copy(mReadBuffer, src, rawData, offset, CIRCULAR_BUFFER_SIZE - src);
                                offset = CIRCULAR_BUFFER_SIZE - src;
                                src = 0;
                                rawDataLength -= offset; 
                            }
                            Array.Copy(mReadBuffer, src, rawData, offset, rawDataLength);
                        }

                        //strip parity
                        for (int idx = 0; idx < rawData.Length; ++idx)
                        {
                            // The copy comes from raw buffer bytes, so bit 7 is masked here too;
                            // the running checksum was already built from masked values.
                            rawData[idx] = (byte)(rawData[idx] & 0x7F);
                        }

                        BroadcastIfValidPacket(rawData, runningCrc);
                    }
                    else
                    {
                        // An EOT with no SOH before it is broadcast as an empty PortalControlRead
                        // payload and is still acknowledged.
                        BroadCastReceivedPacket(HardwareCommands.PortalControlRead, new byte[0]);
                        SendAckPacket();
                    }

                    inPacket = false;
                    packetLen = 0;
                    // Everything through the EOT is consumed, whether or not the frame turns out
                    // to be valid.
                    mGetIndex = position + 1 & CBUFF_INDEX_MASK;
                    mBufferedBytes = mPutIndex - mGetIndex & CBUFF_INDEX_MASK;
                    continue;
                }

                if (inPacket)
                {
                    // runningCrc is the XOR of SOH and every later byte before EOT, so it also
                    // includes the two checksum characters; BroadcastIfValidPacket XORs those back
                    // out.
                    runningCrc ^= data;
                    continue;
                }

                // Bytes outside a packet are dropped at once.
                packetLen = 0;
                mGetIndex = position + 1 & CBUFF_INDEX_MASK;
                mBufferedBytes = mPutIndex - mGetIndex & CBUFF_INDEX_MASK;
                continue;
            }
        }

        /// <summary>
        /// Takes a masked SOH...EOT frame and its running XOR. A five-byte frame with ACK or NAK in
        /// the fourth place is broadcast without any checksum check or acknowledgement. A longer
        /// frame needs STX in the fourth place and ETX fourth from the end.
        /// </summary>
        private void BroadcastIfValidPacket(byte[] packet, int runningCrc)
        {
            int len = packet.Length;
            if (len < 5)
            {
                //too small to be a valid packet
                return;
            }

            if (packet[0] != SOH) return;

            byte destAddress = packet[1];
            byte srcAddress = packet[2];
            byte responseByte = packet[3];

            if (destAddress != C_ADDR || srcAddress != T_ADDR)
            {
                //invalid addresses
                return;
            }

            if (len == 5 && 
                (responseByte == ACK || 
                 responseByte == NAK))
            {
                //ACK or NAK packet

                BroadCastReceivedPacket(HardwareCommands.PortalControlSendRequest,
                    new [] {responseByte});
                return;
            }

            //requires at least SOH, Caddr, Taddr, STX, EOT, cksum(2)
            if (len < 8 || responseByte != STX ||
                packet[len - 4] != ETX) //ETX is 4th to last byte
            {
                //invalid packet format
                return;
            }

            //verify the checksum
            byte crcMsb = packet[len - 3];
            byte crcLsb = packet[len - 2];
            // Removing both checksum characters leaves the XOR of SOH through ETX. From it, bits 4
            // to 6 and bits 0 to 3, each ORed with 0x30, must equal the characters
            // SendCommand.ConstructCommandData derives the same way.
            int crc = runningCrc ^ crcLsb;
            crc ^= crcMsb;

            int expectedMsb = ((crc & 0x70) >> 4) | 0x30;
            int expectedLsb = (crc & 0x0F) | 0x30;

            if (crcLsb != expectedLsb || crcMsb != expectedMsb)
            {
                //checksum mismatch
                Log.Write(Common.Log.Type.Debug, "Crc mismatch, packet discarded");
                return;
            }

            //strip out first 4 and last 4 bytes
            byte[] result = new byte[len - 4 - 4];
            Array.Copy(packet, 4, result, 0, result.Length);
            BroadCastReceivedPacket(HardwareCommands.PortalControlRead, result);

            // Only frames that pass every check above are acknowledged; frames that are discarded
            // get no reply.
            SendAckPacket();
        }

        private void SendAckPacket()
        {
            // This is the same five-byte shape, with no STX, data or checksum, that
            // BroadcastIfValidPacket accepts as an ACK or NAK.
            byte[] ack =
            {
                SOH, //start of packet
                C_ADDR, //unit address
                T_ADDR, //source address
                ACK, //ACK
                EOT //End of data, calc checksum, transmit
            };

            CommandSend(HardwareCommands.PortalControlAck, ack);
        }
    }
}
