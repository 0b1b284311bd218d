/*
 * Splits the bytes received from the rotary tambour board into packets that end in a carriage
 * return (0x0D), clears the high bit of each byte, and broadcasts each packet. It works on the
 * base class's circular buffer state: mReadBuffer, mGetIndex, mPutIndex and mBufferedBytes.
 */
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class HardwareInterface : AbstractSerialPortHardware<HardwareCommands>, IHardwareInterface
    {
        /// <summary>
        /// Indices wrap by masking with ReadBufferSize - 1, which only works because 512 is a power
        /// of two.
        /// </summary>
        private const int ReadBufferSize = 512;

        #region C'tors - public

        public HardwareInterface(string comPortName) : base(9600, comPortName, "Rotary Tambour Control Board", ConditionLocations.RotaryTambour_HwInterface)
        {
        }

        #endregion

        #region Functions - protected override

        /// <summary>
        /// Scans from mGetIndex up to mPutIndex. mGetIndex only moves past a terminator, so bytes
        /// after the last CR stay buffered and are scanned again on the next call.
        /// </summary>
        protected override void SearchCircularBufferForValidPackets()
        {
            // This one is a bit different
            // Overridden because ROT commands are terminated by CR
            var bytesInPacket = 0;
            var getIndex = mGetIndex;
            var startIndex = getIndex;

            while (getIndex != mPutIndex)
            {
                var value = mReadBuffer[getIndex] & 0x7F; // ROT test tool sends high bit set, clear it out
                bytesInPacket++;

                // The terminator is counted in bytesInPacket, so it is part of the broadcast
                // payload. RotaryTambourControlBoard later removes it with Trim.
                if (value == 0x0D)  // got a terminator, broadcast packet
                {
                    var buffer = new byte[bytesInPacket];

                    if (bytesInPacket > 0)
                    {
                        var index = startIndex;
                        var bufferIndex = 0;
                        // Handles a packet that straddles the end of the buffer. Example: the
                        // packet starts at 510 and the CR is at 1, so there are 4 bytes. Bytes
                        // 510–511 are copied first, then 2 bytes from index 0.
                        if (index > getIndex)  // Wrapped Around
                        {
                            System.Array.Copy(mReadBuffer, index, buffer, 0, ReadBufferSize - index);
                            bufferIndex = ReadBufferSize - index;
                            index = 0;
                            bytesInPacket -= bufferIndex;
                        }
                        System.Array.Copy(mReadBuffer, index, buffer, bufferIndex, bytesInPacket);
                    }

                    for(var i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] &= 0x7F;
                    }

                    BroadCastReceivedPacket(HardwareCommands.Reserved, buffer);
                        
                    // Because + binds tighter than &, this computes (getIndex + 1) & 511. For
                    // example, 511 wraps to 0.
                    startIndex = getIndex + 1 & ReadBufferSize - 1;
                    bytesInPacket = 0;
                    mGetIndex = getIndex + 1 & ReadBufferSize - 1;
                    // The two's-complement mask gives the unread count across the wrap. Example:
                    // put 5 and get 510 give -505 & 511 = 7.
                    mBufferedBytes = mPutIndex - mGetIndex & ReadBufferSize - 1;
                }

                getIndex = getIndex + 1 & ReadBufferSize - 1;
            }
        }

        #endregion
    }
}
