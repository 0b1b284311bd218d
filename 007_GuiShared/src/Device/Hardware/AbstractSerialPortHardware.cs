/*
 * Opens a serial port (8 data bits, no parity, one stop bit, at the given baud rate and name) and
 * copies incoming bytes into a 512-byte circular buffer. After every read it calls the subclass's
 * packet search, which publishes packets through BroadCastReceivedPacket to MessageReceived.
 * Writes go straight to the port; when built with reconnectIfNotOpen, a closed port is disposed
 * and reopened under a lock before the write. The buffer fields are shared with the subclass, and
 * this class advances only mPutIndex and mBufferedBytes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using ToolControlHardware.Communication.Commands;

using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware
{
    public abstract class AbstractSerialPortHardware<TCmd>
        : Interfaces.IHwCommInterface<TCmd>
        , IDisposable
    {
        SerialPort mSerialPort;

        protected          int                       mBufferedBytes;
        protected          int                       mPutIndex;
        protected          int                       mGetIndex;
        protected          string                    mHardwareName;

        protected const    int                       CIRCULAR_BUFFER_SIZE = 512;
        /// <summary>
        /// The mask works because 512 is a power of two: an index of 520 masked with 511 wraps to
        /// 8.
        /// </summary>
        protected const    int                       CBUFF_INDEX_MASK     = CIRCULAR_BUFFER_SIZE - 1;

        protected readonly byte[]                    mReadBuffer          = new byte[CIRCULAR_BUFFER_SIZE];

        private readonly bool mReconnectIfNotOpen;
        readonly Action<ConditionLocations> mSerialPortInit;
        /// <summary>
        /// Serializes the open check and reopen in CommandSend, so two writers cannot reopen the
        /// port at the same time.
        /// </summary>
        readonly object mReinitLock = new object();
        
        protected abstract void SearchCircularBufferForValidPackets();

        public event    Action<TCmd, byte[]>                       MessageReceived;
        public event    Action<ICommandExchanger, bool>            ConnectionChangedEvent;

        protected AbstractSerialPortHardware(int baudRate, string portName, string hardwareName, ConditionLocations initLocation,  
                                             bool reconnectIfNotOpen = false)
        {
            mHardwareName = hardwareName;
            mReconnectIfNotOpen = reconnectIfNotOpen;

            // Captures the baud rate and port name so that CommandSend can reopen the port later
            // with the same settings.
            mSerialPortInit = (cl) => SerialPortInit(baudRate, portName, cl);

            // The port is opened in the constructor, so a failure to open propagates out of
            // construction.
            mSerialPortInit(initLocation);
        }

        public void Dispose()
        {
            DisposeSerialPort();
        }

        private void DisposeSerialPort()
        {
            if (mSerialPort != null)
            {
                // The handler is detached before Close, so a closing port raises no further reads
                // into the buffer.
                mSerialPort.DataReceived -= OnDataReceived;
                mSerialPort.Close();
                mSerialPort = null;
            }
        }

        protected bool IsOpen => mSerialPort?.IsOpen == true;

        public virtual void CommandSend(TCmd command, byte[] data)
        {
            try
            {
                lock (mReinitLock)
                {
                    if (mReconnectIfNotOpen && !IsOpen)
                    {
                        DisposeSerialPort();                        

                        // A reopen always reports ConditionLocations.CarouselSerialConnect,
                        // whatever location was given at construction.
                        mSerialPortInit(ConditionLocations.CarouselSerialConnect);
                    }
                }
                
                // Exceptions from the reopen and from Write are both logged and swallowed here, so
                // the caller sees no error.
                mSerialPort.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void SerialPortInit(int baudRate, string portName, ConditionLocations initLocation)
        {
            mSerialPort = new SerialPort()
            {
                ReceivedBytesThreshold = 1,
                StopBits = StopBits.One,
                Parity = Parity.None,
                BaudRate = baudRate,
                DataBits = 8,
                PortName = portName
            };

            if (mSerialPort.IsOpen)
            {
                Log.Write(mHardwareName + ": Serial port already open, closing and waiting for dispose");
            
                mSerialPort.Close();

                // Polls at most four times at 250 ms, about one second, before throwing
                // ConnectionFailed with the init location.
                for (int i = 4; mSerialPort.IsOpen && i > 0; --i)
                {
                    Thread.Sleep(250);
                }

                if (mSerialPort.IsOpen)
                {
                    Log.Write(mHardwareName + ": Serial port still open after sleeping, giving up");

                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ConnectionFailed, initLocation, "port exists but already open"), null);
                }

                Log.Write(mHardwareName + ": Successfully closed already open serial port");
            }

            // The handler is attached before Open, so bytes arriving right after opening are not
            // missed.
            mSerialPort.DataReceived += OnDataReceived;
            mSerialPort.Open();
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int bytesToRead = mSerialPort.BytesToRead;

                // At most one buffer's worth is taken per event; any extra bytes stay in the port
                // for a later event.
                if (bytesToRead > CIRCULAR_BUFFER_SIZE)
                {
                    bytesToRead = CIRCULAR_BUFFER_SIZE;
                }

                mBufferedBytes += bytesToRead;
                // The count saturates at 512 because the buffer holds no more; further writes
                // overwrite older bytes as the put index wraps.
                if (mBufferedBytes > CIRCULAR_BUFFER_SIZE)
                {
                    mBufferedBytes = CIRCULAR_BUFFER_SIZE;
                }

                // A read that would cross the end is split in two. With put index 500 and 20
                // bytes, 12 go to 500..511, 8 remain and the index resets to 0. Because
                // bytesToRead is capped at 512, the loop body runs at most once.
                while (mPutIndex + bytesToRead > CIRCULAR_BUFFER_SIZE)
                {
                    try
                    {
                        mSerialPort.Read(mReadBuffer, mPutIndex, CIRCULAR_BUFFER_SIZE - mPutIndex);
                    }
                    catch(Exception ex)
                    {
                        Log.Write(Log.Type.Error, $"Failed trying to read {mHardwareName} serial port to end of read buffer: {ex}");
                    }


                    // Subtracts the bytes that fit before the end, leaving the rest for the read
                    // at index 0.
                    bytesToRead -= CIRCULAR_BUFFER_SIZE - mPutIndex;
                    mPutIndex = 0;
                }

                try
                {
                    mSerialPort.Read(mReadBuffer, mPutIndex, bytesToRead);
                }
                catch(Exception ex)
                {
                    Log.Write(Log.Type.Error, $"{mHardwareName}: Failed trying to read serial buffer: size {bytesToRead} putIndex {mPutIndex} : {ex}");
                }

                // Advances and wraps the put index. A read that ends exactly at 512 yields 0.
                mPutIndex = (mPutIndex + bytesToRead) & CBUFF_INDEX_MASK;
                // The subclass search runs on the serial event thread right after each read.
                SearchCircularBufferForValidPackets();
            }
            catch (Exception ex)
            {

                // The outer catch keeps any exception, including one from the subclass search, off
                // the serial event thread.
                Log.Write(ex);
            }
        }

        protected void BroadCastReceivedPacket(TCmd command, byte[] payload)
        {
            // Subscribers run synchronously on the calling thread, which is the serial event
            // thread when called from the packet search.
            MessageReceived?.Invoke(command, payload);
        }
    }
}
