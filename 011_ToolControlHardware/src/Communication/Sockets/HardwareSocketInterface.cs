/*
 * Turns raw chunks from a HardwareSocket into whole commands, and sends commands out through the
 * same socket. A derived class creates the socket and passes it to AtSocketCreated, which
 * subscribes to its events. From then on every chunk goes through OnSocketDataReceived, which
 * reads a 6-byte header of command and payload size, collects the payload across as many chunks as
 * needed and raises MessageReceived. Between chunks, mCurrentDataSet holds a partly read payload
 * and mPendingHeader holds a partly read header; a connection change clears only the header.
 */
using System;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.Communication.Sockets
{
    public abstract class HardwareSocketInterface : ICommandExchanger, IDisposable
    {
        /// <summary>
        /// Tracks one payload being filled: PayloadBytesRead grows from 0 to PayloadSize as chunks
        /// arrive.
        /// </summary>
        private class CurrentDataSet
        {
            public HardwareCommands Command;
            public int PayloadSize;
            public int PayloadBytesRead;
            public byte[] Payload;

            public CurrentDataSet(HardwareCommands command, int commandPayloadSize )
            {
                Command = command;
                PayloadSize = commandPayloadSize;
                Payload = new byte[ PayloadSize ];
                PayloadBytesRead = 0;
            }

            public string LogInfo()
            {
                return $"{nameof(Command)}: {Command}; {nameof(PayloadSize)}: {PayloadSize}; {nameof(PayloadBytesRead)}: {PayloadBytesRead}; {nameof(Payload)}:\n{Payload?.ToHexString()}";
            }
        }

        protected HardwareSocket mHardwareSocket;

        public bool Connected
        {
            get
            {
                return mHardwareSocket?.Connected ?? false;
            }
        }

        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        public abstract void StartConnecting();

        /// <summary>
        /// Must run before CommandSend or Dispose, which use mHardwareSocket without a null check.
        /// </summary>
        protected void AtSocketCreated(HardwareSocket socket)
        {
            mHardwareSocket = socket;
            mHardwareSocket.ConnectionChangedEvent += OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived += OnSocketDataReceived;
        }

        /// <summary>
        /// Unsubscribes first, so events the socket raises while closing no longer reach this
        /// object.
        /// </summary>
        public void Dispose()
        {
            mHardwareSocket.ConnectionChangedEvent -= OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived -= OnSocketDataReceived;
            mHardwareSocket.Dispose();
            mHardwareSocket = null;
        }

        private void OnHardwareSocketConnectionChanged(bool connected)
        {
            // A partial header from the old connection must not be joined to the first chunk of
            // the next one.
            mPendingHeader = null;
            ConnectionChangedEvent?.Invoke(this, connected);
        }

        public void CommandSend(HardwareCommands command, byte[] data)
        {
            mHardwareSocket.Send(EE_CommandWrapper.CreateEECommand(command, data));
        }

        CurrentDataSet mCurrentDataSet;
        /// <summary>
        /// Used only in the diagnostic logs written when a header or chunk cannot be parsed.
        /// </summary>
        CurrentDataSet mLastSuccessfulDataSet;

        /// <summary>
        /// Header bytes left at the end of a chunk, joined to the front of the next chunk; dropped
        /// when the connection changes.
        /// </summary>
        byte[] mPendingHeader;

        private void OnSocketDataReceived(byte[] data)
        {
            int bytesRead = 0;
            try
            {
                // Example: 4 header bytes left from the last chunk plus a 100-byte chunk give a
                // 104-byte array, which is parsed from the start.
                if (mPendingHeader != null)
                {
                    byte[] joined = new byte[mPendingHeader.Length + data.Length];
                    Array.Copy(mPendingHeader, joined, mPendingHeader.Length);
                    Array.Copy(data, 0, joined, mPendingHeader.Length, data.Length);
                    data = joined;
                    mPendingHeader = null;
                }
                // Each pass either finishes or extends the pending payload, or reads one header
                // and its payload, so a single chunk can yield several messages.
                while (bytesRead < data.Length)
                {
                    if (mCurrentDataSet != null)
                    {
                        int bytesRemainingToSet = mCurrentDataSet.PayloadSize - mCurrentDataSet.PayloadBytesRead;
                        // Example: a 50-byte payload with 30 bytes already read needs 20 more; a
                        // chunk with 25 unread bytes completes it and leaves 5 bytes for the next
                        // header.
                        if (bytesRemainingToSet <= data.Length - bytesRead )
                        {
                            int bytesToSet = bytesRemainingToSet;
                            Array.Copy(data, bytesRead, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToSet);
                            mCurrentDataSet.PayloadBytesRead += bytesToSet;
                            bytesRead += bytesToSet;

                            // Handlers receive the Payload array itself, not a copy.
                            MessageReceived?.Invoke(mCurrentDataSet.Command, mCurrentDataSet.Payload);
                            mLastSuccessfulDataSet = mCurrentDataSet;
                            mCurrentDataSet = null;
                        }
                        else
                        {
                            // When fewer bytes than needed are left, all of them are taken;
                            // bytesRead then equals data.Length, so the loop ends and the next
                            // chunk continues this payload.
                            int bytesToSet = data.Length - bytesRead;
                            Array.Copy(data, bytesRead, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToSet);
                            mCurrentDataSet.PayloadBytesRead += bytesToSet;
                            bytesRead += bytesToSet;
                            // still waiting for the rest
                        }
                    }
                    else
                    {
                        // A header split across chunks is reassembled: the tail is kept and
                        // joined to the front of the next chunk.
                        if (data.Length - bytesRead < 6)  // we must be receiving messages < 6 bytes sometimes
                        {
                            // keep the partial header for the next chunk
                            Log.Write(Log.Type.Error, $"id {mHardwareSocket?.mIdentifier} Not enough data to parse command: data.Length: {data.Length}, bytesRead: {bytesRead}");
                            Log.Write($"id {mHardwareSocket?.mIdentifier} mLastSuccessfulDataSet: {mLastSuccessfulDataSet?.LogInfo()}\n{nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length}; data: {data?.ToHexString()}" );
                            // The 1 to 5 leftover bytes are saved, and the break skips the rest of
                            // this chunk.
                            mPendingHeader = new byte[data.Length - bytesRead];
                            Array.Copy(data, bytesRead, mPendingHeader, 0, mPendingHeader.Length);
                            break;
                        }
                        // Both fields are little-endian: bytes 34 12 0A 00 00 00 give command
                        // 0x1234 and a 10-byte payload. A size whose top byte has its high bit set
                        // comes out negative.
                        int cmd = data[bytesRead++] | data[bytesRead++] << 8;
                        int commandPayloadSize = data[bytesRead++] | (data[bytesRead++] << 8) | (data[bytesRead++] << 16) | (data[bytesRead++] << 24);

                        // An unknown command or a negative size discards the rest of the chunk
                        // with no data set started, so the next chunk is read from its first byte
                        // as a new header.
                        if (!Enum.IsDefined(typeof(HardwareCommands), cmd) || commandPayloadSize < 0)
                        {
                            Log.Write(Log.Type.Error, $"id {mHardwareSocket?.mIdentifier} Invalid command/payload {cmd:X4}/{commandPayloadSize}: {nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length};\ndata: {data?.ToHexString()}");
                            Log.Write($"id {mHardwareSocket?.mIdentifier} mLastSuccessfulDataSet: {mLastSuccessfulDataSet?.LogInfo()}\n{nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length}; data: {data?.ToHexString()}" );
                            return;
                        }

                        if (cmd == (int)HardwareCommands.ResponseCmd)
                        {
                            // The size limit is 6,000,000 bytes for ResponseCmd and 1,000,000 for
                            // every other command; a larger size drops the rest of the chunk, as
                            // an invalid header does.
                            if (commandPayloadSize > 6000000)
                            {
                                Log.Write(Log.Type.Error, $"id {mHardwareSocket?.mIdentifier} Unexpected payload size for command {cmd} of {commandPayloadSize}: {nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length};\ndata: {data?.ToHexString()}");
                                return;
                            }
                        }
                        else if (commandPayloadSize > 1000000)
                        {
                            Log.Write(Log.Type.Error, $"id {mHardwareSocket?.mIdentifier} Unexpected payload size for command {cmd} of {commandPayloadSize}: {nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length};\ndata: {data?.ToHexString()}");
                            return;
                        }

                        if (commandPayloadSize <= data.Length - bytesRead)
                        {
                            // The whole payload is inside this chunk: one copy goes to
                            // MessageReceived, and a second copy is recorded as the last
                            // successful data set for logging.
                            byte[] block = new byte[commandPayloadSize];
                            Array.Copy(data, bytesRead, block, 0, commandPayloadSize);
                            MessageReceived?.Invoke((HardwareCommands)cmd, block);

                            mCurrentDataSet = new CurrentDataSet((HardwareCommands)cmd, commandPayloadSize);
                            Array.Copy(data, bytesRead, mCurrentDataSet.Payload, 0, commandPayloadSize);
                            mCurrentDataSet.PayloadBytesRead += commandPayloadSize;
                            mLastSuccessfulDataSet = mCurrentDataSet;
                            mCurrentDataSet = null;

                            bytesRead += commandPayloadSize;
                        }
                        else
                        {
                            // Only part of the payload is here, so the data set is kept for later
                            // chunks to finish. A zero-byte payload never reaches this branch,
                            // because 0 is always within the bytes left.
                            int bytesToSet = data.Length - bytesRead;
                            mCurrentDataSet = new CurrentDataSet((HardwareCommands)cmd, commandPayloadSize);
                            Array.Copy(data, bytesRead, mCurrentDataSet.Payload, mCurrentDataSet.PayloadBytesRead, bytesToSet);
                            mCurrentDataSet.PayloadBytesRead += bytesToSet;
                            bytesRead += bytesToSet;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged along with both data sets; the chunk's remaining bytes are
                // lost and mCurrentDataSet is left as it was.
                Log.Write(e);
                Log.Write($"id {mHardwareSocket?.mIdentifier} mCurrentDataSet: {mCurrentDataSet?.LogInfo()}\n{nameof(bytesRead)}: {bytesRead}; data.Length: {data?.Length}; data: {data?.ToHexString()}");
                Log.Write("id " + mHardwareSocket?.mIdentifier + " LastSuccessfulDataSet: " + mLastSuccessfulDataSet?.LogInfo() + "\nbytesRead");
            }
        }

        public string GetDataSetDebugInfo()
        {
            return mCurrentDataSet?.LogInfo() ?? "{empty data set}";
        }
    }
}
