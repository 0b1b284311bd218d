/*
 * Wraps one TCP socket that either connects out to a fixed IPv4 endpoint or listens on it and
 * accepts one peer at a time. It keeps a single asynchronous receive pending and hands each
 * received chunk to DataReceived. StartConnecting picks the client or server path, and the connect
 * or accept callback sets mSocket, starts the receive loop and raises ConnectionChangedEvent. Each
 * receive callback copies out the bytes, raises DataReceived and queues the next receive until the
 * peer closes or a socket error resets the connection. mDisposeLock guards closing and clearing
 * mSocket between Dispose, CloseSocket and the thread-pool callbacks.
 */
using Common;
using System;
using System.Net;
using System.Net.Sockets;

namespace ToolControlHardware.Communication.Sockets
{
    public class HardwareSocket
    {
        public string mIdentifier;
        private Socket mListenerSocket = null;
        private Socket mSocket = null;
        /// <summary>
        /// Parsed once from the constructor arguments; a client uses it as the remote address and a
        /// server as the bind address.
        /// </summary>
        private readonly IPEndPoint mSocketEndPoint;
        private int mReceiveBufferSize;
        /// <summary>
        /// One buffer is reused for every receive, so each callback must copy out the bytes it read
        /// before the next receive overwrites them.
        /// </summary>
        private byte[] mReceiveBuffer;
        private bool mIsServer;
        /// <summary>
        /// True from the start of a connect or accept until its callback runs; BeginConnecting uses
        /// it to tell a pending attempt from a finished one.
        /// </summary>
        private bool mMakingConnection;

        public bool Connected
        {
            get
            {
                return mSocket?.Connected ?? false;
            }
        }

        public event Action<byte[]> DataReceived;
        public event Action<bool> ConnectionChangedEvent;

        private readonly object mDisposeLock = new object();

        public HardwareSocket(string identity, string IpAddress, int port, int receiveBufferSize, bool isServer)
        {
            mIdentifier = identity;
            mReceiveBufferSize = receiveBufferSize;
            mReceiveBuffer = new byte[receiveBufferSize];
            mIsServer = isServer;
            mSocketEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), port);
        }

        /// <summary>
        /// Only shuts down a socket that is still connected; any mSocket is closed and cleared
        /// here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (mDisposeLock)
                {
                    if (mSocket != null)
                    {
                        if (mSocket.Connected)
                        {
                            mSocket.Shutdown(SocketShutdown.Both);
                        }
                        mSocket.Close();
                        mSocket = null;
                    }

                    if (mListenerSocket != null)
                    {
                        // Closing the listener makes a pending accept complete with
                        // ObjectDisposedException, which OnAcceptComplete catches before clearing
                        // mListenerSocket.
                        mListenerSocket.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write($"safety catch on socket dispose: {e}");
            }
        }

        public void StartConnecting()
        {
            if (mIsServer)
            {
                BeginListening();
            }
            else
            {
                BeginConnecting();
            }
        }

        void BeginConnecting()
        {
            if (!Connected)
            {
                // close previous connection if it is still currently connecting
                if (mSocket != null && mMakingConnection)
                {
                    mSocket.Close();
                    // No new attempt is started on this call. Closing the pending socket makes its
                    // OnConnectComplete fail and report false, and it resets mMakingConnection, so
                    // a later call creates a fresh socket.
                    return;
                }

                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mSocket.Blocking = false;
                mMakingConnection = true;
                // The socket is passed as state so the callback picks up the socket this attempt
                // started with.
                mSocket.BeginConnect(mSocketEndPoint, OnConnectComplete, mSocket);
            }
        }

        void OnConnectComplete(IAsyncResult iar)
        {
            bool connected = false;

            try
            {
                mMakingConnection = false;
                mSocket = (Socket)iar.AsyncState;
                // EndConnect throws if the attempt failed or the socket was closed; the catch logs
                // this and connected stays false.
                mSocket.EndConnect(iar);
                connected = mSocket.Connected;
                if (connected)
                {
                    SocketRead();
                }
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
            }

            // Raised after every attempt, with either true or false, so subscribers learn of
            // failed connects as well as successful ones.
            ConnectionChangedEvent?.Invoke(connected);
        }

        void BeginListening()
        {
            if (mListenerSocket == null)
            {
                mListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mListenerSocket.ExclusiveAddressUse = false;

                mListenerSocket.Bind(mSocketEndPoint);
                mListenerSocket.Listen(100);
                mListenerSocket.LingerState = new LingerOption(false, 0);   // do not linger on close
            }

            // Only one peer is served at a time: while mSocket is set, no further accept is
            // queued.
            if (mSocket == null)
            {
                mMakingConnection = true;
                mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
            }
        }

        private void OnAcceptComplete(IAsyncResult iar)
        {
            bool connected = false;

            try
            {
                mMakingConnection = false;
                mSocket = mListenerSocket.EndAccept(iar);
                if (mSocket != null)
                {
                    connected = mSocket.Connected;
                }
                if (connected)
                {
                    SocketRead();
                    // Unlike the client path, the event is raised here only on success; an
                    // accepted socket that is not connected just queues another accept.
                    ConnectionChangedEvent?.Invoke(connected);
                }
                else
                {
                    mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
                }
            }
            catch (ObjectDisposedException)
            {
                Log.Write("debug - expected objectdisposedexception");
                mListenerSocket = null;
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
                try
                {
                    // After other errors the listener keeps accepting; if queuing that accept also
                    // fails, the failure is only logged.
                    mListenerSocket?.BeginAccept(OnAcceptComplete, mSocket);
                }
                catch (Exception ex)
                {
                    Log.Write($"{mIdentifier}: {ex}");
                }
            }
        }

        public void Send(byte[] buffer)
        {
            // Send is fire-and-forget: errors surface only as log lines from OnSocketSendComplete,
            // and mSocket must be set when this is called.
            mSocket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSocketSendComplete, null);
        }

        private void OnSocketSendComplete(IAsyncResult result)
        {
            try
            {
                if (mSocket != null)
                {
                    mSocket.EndSend(result);
                }
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
            }
        }

        void SocketRead()
        {
            // Only a connected socket gets a new receive, so the loop stops by itself once
            // ResetConnection has cleared mSocket.
            if (mSocket?.Connected ?? false)
            {
                mSocket.BeginReceive(mReceiveBuffer, 0, mReceiveBufferSize, SocketFlags.None, OnSocketDataReceived, null);
            }
        }

        private void OnSocketDataReceived(IAsyncResult result)
        {
            bool readNextChunkOfData = false;
            try
            {
                int bytesRead = mSocket.EndReceive(result);

                // A zero-byte read means the peer closed its side, so the socket is reset and no
                // further receive is queued.
                if (bytesRead == 0)
                {
                    Log.Write(mIdentifier + ": closed our socket nicely.");
                    ResetConnection();
                    ConnectionChangedEvent?.Invoke(false);
                }
                else
                {
                    // we got data, so need to parse this out, but regardless, we're returning it
                    readNextChunkOfData = true;
                    // Example: with a 1024-byte buffer and 10 bytes read, a new 10-byte array is
                    // handed out.
                    byte[] bytesRetrieved = new byte[bytesRead];
                    Array.Copy(mReceiveBuffer, bytesRetrieved, bytesRead);

                    DataReceived?.Invoke(bytesRetrieved);
                }
            }
            catch (SocketException e)
            {
                Log.Write($"{mIdentifier}: {e}");

                // connection reset by peer: 10054
                if (e.ErrorCode == 10054)
                {
                    Log.Write("got that error code");
                }
                // Every socket error, not only that reset code, ends the connection and reports
                // false.
                ResetConnection();
                ConnectionChangedEvent?.Invoke(false);
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
                readNextChunkOfData = true;
                // there were issues on the handling side of this, throw the bytes away and start reading again
            }
            finally
            {
                if (readNextChunkOfData)
                {
                    SocketRead();
                }
            }
        }

        /// <summary>
        /// Both branches close and clear mSocket; when a listener exists, the connected socket is
        /// shut down first. The listener itself stays open.
        /// </summary>
        public void ResetConnection()
        {
            if (mListenerSocket != null) // this would mean they really wanted us to close.
            {
                if (mSocket?.Connected ?? false)
                {
                    mSocket.Shutdown(SocketShutdown.Both);
                }

                CloseSocket();
            }
            else
            {
                CloseSocket();
            }
        }

        private void CloseSocket()
        {
            lock (mDisposeLock)
            {
                mSocket?.Close();
                mSocket = null;
            }
        }
    }
}
