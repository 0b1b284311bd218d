using System;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.TorqCheck
{

/// <summary>
/// Implementation of the Hardware Interface for the Torque Wrench
/// </summary>
public class HardwareInterface : AbstractSerialPortHardware<HardwareCommands>, IHardwareInterface
{
  /// <summary>
  /// Payloads longer than this are rejected before any bytes are written to the port.
  /// </summary>
  public new const int MAX_PACKET_SEND_SIZE = 64;

  public HardwareInterface(string comPortName) :
    base(19200,
         comPortName,
         "TorqCheck",
         ConditionLocations.TorqCheckCommCreate,
         true)
  { }

  #region AbstractSerialPortHardware Overrides

  /// <summary>
  /// Sends a command to the hardware
  /// </summary>
  /// <param name="command">The command being sent</param>
  /// <param name="data">The associated data for the command</param>
  public override void CommandSend(HardwareCommands command, byte[] data)
  {
    // An oversized payload raises a ProgrammingError rather than being truncated or split.
    if (data.Length > MAX_PACKET_SEND_SIZE)
    {
      throw new ToolControlException(new ConditionInfo(ConditionCodes.ProgrammingError,
                                                       ConditionLocations.CommandPacketSendLength,
                                                         $"Data length {data.Length} exceeds board receive buffer size of {MAX_PACKET_SEND_SIZE}"));
    }

    base.CommandSend(command, data);
  }

  /// <summary>
  /// Search the circular buffer for a valid packets or packet fragments
  /// </summary>
  protected override void SearchCircularBufferForValidPackets()
  {
    // Scans from the read index to the write index and emits one packet for each carriage return,
    // with the '\r' included. Bytes after the last '\r' stay buffered for the next pass.
    int byteCount = 0;
    int currentIndex = mGetIndex;
    int temporaryIndex = currentIndex;

    while (currentIndex != mPutIndex)
    {
      // Only the low 7 bits are compared, so a byte with the high bit set still counts as '\r'
      // when its low bits match.
      int data = (mReadBuffer[currentIndex]) & 0x7F;
      byteCount++;

      // search for record termination
      if (data == '\r')
      {
        byte[] tmpBuf = new byte[byteCount];        // allocate temporary buffer based on start index and count

        if (byteCount > 0)
        {
          int temporaryIndex0 = temporaryIndex;
          int temporaryIndex1 = currentIndex;
          int put = 0;

          // The packet wraps past the end of the ring. The tail is copied first, then the rest
          // from index 0. For example, with a size of 256, a start of 250 and 10 bytes, 6 bytes
          // come from 250 to 255 and 4 from 0 to 3.
          if (temporaryIndex0 > temporaryIndex1)
          {
            Array.Copy(mReadBuffer, temporaryIndex0, tmpBuf, put, CIRCULAR_BUFFER_SIZE - temporaryIndex0);
            put = CIRCULAR_BUFFER_SIZE - temporaryIndex0;
            temporaryIndex0 = 0;
            byteCount -= put;
          }

          Array.Copy(mReadBuffer, temporaryIndex0, tmpBuf, put, byteCount);
        }

        for (int i = 0; i < tmpBuf.Length; i++)
        {
          tmpBuf[i] = (byte)(tmpBuf[i] & 0x7F);
        }

        BroadCastReceivedPacket(HardwareCommands.TorqCheckRead, tmpBuf);

        temporaryIndex = currentIndex + 1;
        // Masking wraps the index and works only while CIRCULAR_BUFFER_SIZE is a power of two.
        temporaryIndex &= (CIRCULAR_BUFFER_SIZE - 1);

        byteCount = 0;         // reset counter
        // The read index moves past the terminator only after the packet has been broadcast.
        mGetIndex = currentIndex + 1;
        mGetIndex &= (CIRCULAR_BUFFER_SIZE - 1);
        mBufferedBytes = mPutIndex - mGetIndex;
        mBufferedBytes &= (CIRCULAR_BUFFER_SIZE - 1);
      }

      currentIndex++;
      currentIndex &= (CIRCULAR_BUFFER_SIZE - 1);
    }

  }
  #endregion

}
}
