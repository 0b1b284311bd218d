/*
 * Connects to the CBI board over TCP and splits the incoming byte stream into messages that each
 * end with a carriage return (0x0d). It raises MessageReceived once per message, always tagged
 * HardwareCommands.Reserved. Any bytes after the last carriage return in a chunk are kept in a
 * leftover buffer and put in front of the first message of the next chunk, so a message split
 * across socket reads arrives whole. Socket connection changes are passed on as
 * ConnectionChangedEvent, with this instance as the sender. The socket is built and wired in the
 * constructor. StartConnecting opens it after a delay, and Dispose unhooks it and sets it to null,
 * so the instance cannot be used after Dispose.
 */
using System;
using System.Threading;
using Common;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.CbiBoard
{
   /* Don't to use the AbstractHardwareCommandExecutor because of exceptions stopping the socket sends
    * and no good way to specify our own communication interface. */

   public class DralaNixSocketInterface : ICommandExchanger, IDisposable
   {
      protected HardwareSocket mHardwareSocket;
      /// <summary>
      /// Bytes received after the last carriage return of earlier chunks, or null when no partial
      /// message is waiting. It is only read or written while mBufferLock is held.
      /// </summary>
      private byte[] mLeftOverBuffer;
      private readonly object mBufferLock = new object();

      public bool Connected => mHardwareSocket?.Connected ?? false;

      public event Action<HardwareCommands, byte[]> MessageReceived;
      public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

      public DralaNixSocketInterface(string ipAddress)
      {
         // The socket is created and its events are hooked up here, so both handlers are attached
         // before StartConnecting can open it.
         AtSocketCreated(new HardwareSocket("DralaNix FX", ipAddress, 10001, 4096, false));
      }

      /// <summary>
      /// This is protected so a derived type can supply its own socket. Dispose removes exactly the
      /// two subscriptions added here.
      /// </summary>
      protected void AtSocketCreated(HardwareSocket socket)
      {
         mHardwareSocket = socket;
         mHardwareSocket.ConnectionChangedEvent += OnHardwareSocketConnectionChanged;
         mHardwareSocket.DataReceived += OnSocketDataReceived;
      }

      public void StartConnecting()
      {
         // Connected is checked at call time, not after the delay. If the socket is already
         // connected, no attempt is scheduled.
         if (!Connected)
         {
            // do it after a delay, since we don't want to try connecting before the DralaNix board is connected
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
               // The 4-second wait runs on the background task, so the caller returns at once.
               Thread.Sleep(4000);
               Log.Write("Connecting to cbi board");
               mHardwareSocket.StartConnecting();
            });
         }
      }

      public void Dispose()
      {
         mHardwareSocket.ConnectionChangedEvent -= OnHardwareSocketConnectionChanged;
         mHardwareSocket.DataReceived -= OnSocketDataReceived;
         mHardwareSocket.Dispose();
         mHardwareSocket = null;
      }

      private void OnHardwareSocketConnectionChanged(bool connected)
      {
         ConnectionChangedEvent?.Invoke(this, connected);
      }

      /// <summary>
      /// The command argument is ignored and only the raw bytes are sent, so the caller's data must
      /// already include whatever terminator the board expects.
      /// </summary>
      public void CommandSend(HardwareCommands a, byte[] data)
      {
         mHardwareSocket.Send(data);
      }

      /// <summary>
      /// Example: with leftover "AB" and a chunk "C\rDE\r\nF", the CR at index 1 gives the payload
      /// "ABC\r" and clears the leftover. The CR at index 4 gives "DE\r". The tail "\nF" is two
      /// bytes long, so it is kept, and the next message will begin with "\n". Each payload keeps
      /// its trailing CR.
      /// </summary>
      private void OnSocketDataReceived(byte[] data)
      {
         try
         {
            lock (mBufferLock)
            {
               // Index where the message being scanned starts within this chunk.
               int startIndex = 0;
               for (int i = 0; i < data.Length; ++i)
               {
                  if (data[i] == 0x0d)// carriage return 
                  {
                     int payloadLength = i - startIndex + 1;
                     byte[] payload;
                     // Leftover bytes are joined only to the first message of a chunk. Later
                     // messages in the same chunk begin right after a CR inside this chunk.
                     if ((startIndex == 0) && (mLeftOverBuffer != null && mLeftOverBuffer.Length != 0))
                     {
                        payload = new byte[payloadLength + mLeftOverBuffer.Length];
                        Array.Copy(mLeftOverBuffer, 0, payload, 0, mLeftOverBuffer.Length);
                        Array.Copy(data, startIndex, payload, mLeftOverBuffer.Length, payloadLength);
                        mLeftOverBuffer = null;
                     }
                     else
                     {
                        payload = new byte[payloadLength];
                        Array.Copy(data, startIndex, payload, 0, payloadLength);
                     }

                     // This is raised while mBufferLock is held, so receive processing for the
                     // next chunk waits until every handler returns.
                     MessageReceived?.Invoke(HardwareCommands.Reserved, payload);
                     // The next message starts after this CR.
                     startIndex = i + 1;
                  }
               }
               if (startIndex < data.Length)
               {
                  int remainingLength = data.Length - startIndex;
                  // A tail that is only the LF after the final CR is dropped. Any other tail
                  // is held over.
                  if (remainingLength != 1 || data[data.Length - 1] != 0x0a)
                  {
                     // A chunk with no carriage return adds to any existing leftover, so a long
                     // message spread over several reads builds up here until its CR arrives.
                     if (mLeftOverBuffer != null)
                     {
                        byte[] newBuffer = new byte[mLeftOverBuffer.Length + remainingLength];
                        Array.Copy(mLeftOverBuffer, 0, newBuffer, 0, mLeftOverBuffer.Length);
                        Array.Copy(data, startIndex, newBuffer, mLeftOverBuffer.Length, remainingLength);
                        mLeftOverBuffer = newBuffer;
                     }
                     else
                     {
                        mLeftOverBuffer = new byte[remainingLength];
                        Array.Copy(data, startIndex, mLeftOverBuffer, 0, remainingLength);
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // The exception is logged and does not leave the handler. Whatever was added to the
            // leftover buffer before the failure stays there.
            Log.Write(ex);
         }
      }

      /// <summary>
      /// Throws away any partial message. FxCbiBoard.FlushCommunicationBuffer reaches this method.
      /// </summary>
      public void ResetBuffer()
      {
         lock (mBufferLock)
         {
            mLeftOverBuffer = null;
         }
      }
   }
}
