using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    /// <summary>
    /// Base for devices on an I2C bus. It owns the connection obtained from the provider and sends
    /// every transfer through one retry loop. Connect must run before any read or write, because
    /// mDevice stays null until then.
    /// </summary>
    public abstract class AbstractI2cDeviceManager : IDisposable
    {
        protected virtual int ResetDuration_MS { get; } = 10;
        protected virtual int ResetRecoveryDuration_MS { get; } = 10;

        // Low level device reference
        //      With this initialization approach, all WindowsIoT specific 
        //      types can be isolated to the Common library
        private readonly byte mAddress;
        private II2cProvider mI2cHal;
        private II2cOps mDevice;
        /// <summary>
        /// This is static, so the lock serializes transfers across every device manager instance in
        /// the process, not just this one.
        /// </summary>
        private static readonly object mLockObject = new object();

        private readonly Action mResetEngage;
        private readonly Action mResetRelease;

        protected AbstractI2cDeviceManager(byte address, II2cProvider i2cHal, Action resetEngage = null, Action resetRelease = null)
        {
            mI2cHal = i2cHal;
            mAddress = address;
            mResetEngage = resetEngage;
            mResetRelease = resetRelease;
        }

        public void Dispose()
        {
            mDevice = null;
            mI2cHal.Dispose();
            mI2cHal = null;
        }

        /// <summary>
        /// Reset runs after the connection is made, so each device starts from a known state on
        /// every connect.
        /// </summary>
        public virtual async Task Connect()
        {
            mDevice = await mI2cHal.Connect(mAddress);

            // Force a known clean state during construction, since we can't control when we might
            // power when reference voltages are still active, or after a code crash.
            Reset();
        }

        public virtual void Reset()
        {
            HardwareHelper.Reset(mResetEngage, mResetRelease, ResetDuration_MS, ResetRecoveryDuration_MS);
        }

        // Common Helpers ////////////////////////////////////////////////////

        protected void DeviceWriteWithRetry(byte command, int nRetries = 2)
        {
            DeviceWriteWithRetry(command, new byte[] { }, nRetries);
        }
        protected void DeviceWriteWithRetry(byte command, byte data, int nRetries = 2)
        {
            DeviceWriteWithRetry(command, new byte[] { data }, nRetries);
        }
        /// <summary>
        /// The command byte goes first, then the buffer; e.g. command 0x10 with {0xAA} writes
        /// {0x10, 0xAA}. The list is rebuilt inside the action, so each retry sends the same bytes.
        /// </summary>
        protected void DeviceWriteWithRetry(byte command, byte[] writeBuffer, int nRetries = 2)
        {
            InvokeWithRetry(() =>
            {
                List<byte> outBytes = writeBuffer.ToList();
                outBytes.Insert(0, command);
                mDevice.Write(outBytes.ToArray());
            }, nRetries);
        }

        private void DeviceReadWithRetry(byte command, byte[] readBuffer, int nRetries = 2)
        {
            InvokeWithRetry(() =>
            {
                mDevice.WriteRead(command, readBuffer);
            }, nRetries);
        }

        private void DeviceReadWithRetry(byte[] readBuffer, int nRetries = 2)
        {
            InvokeWithRetry(() =>
            {
                mDevice.Read(readBuffer);
            }, nRetries);
        }

        /// <summary>
        /// Runs the action up to nRetries + 1 times. COM, file-not-found and IO exceptions each
        /// count as one failed attempt. Any other exception is logged and rethrown at once. Throws
        /// once all attempts fail; a negative nRetries throws without running the action.
        /// </summary>
        private void InvokeWithRetry(Action theAction, int nRetries = 2)
        {
            while (nRetries >= 0)
            {
                lock (mLockObject)
                {
                    try
                    {
                        theAction();
                        break;
                    }
                    catch (COMException)
                    {
                        //Thrown when something bad happens with this or another I2C
                        nRetries--;
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        //Transient exception - appears that an I2C call was made at the same time as a i2c reclaim was in progress
                        //One way to mitigate is just to wait for a little bit (not sure if there is a good way to know how long....)
                        //and attempt the command again
                        nRetries--;
                        continue;
                    }
                    catch (System.IO.IOException)
                    {
                        //Transient exception - appears that an I2C call was made at the same time as a i2c reclaim was in progress
                        //One way to mitigate is just to wait for a little bit (not sure if there is a good way to know how long....)
                        //and attempt the command again
                        nRetries--;
                        continue;
                    }
                    catch (Exception ex)
                    {
                        DisplayLogHelper.Add("I2C", $"{ex.ToString()}", "-");
                        throw;
                    }
                    finally
                    {
                        // Spins for about 2 ms after every attempt, success or not, while still
                        // holding the lock. This spaces out consecutive transfers on the bus.
                        var stopwatch = Stopwatch.StartNew();
                        while (stopwatch.ElapsedMilliseconds < 2)
                        {
                        }
                    }
                }
            }
            if (nRetries < 0)
            {
                throw new Exception("Retry attempts exhausted");
            }
        }

        public int ReadWord(byte command, int nRetries = 2)
        {
            var readBuffer = new byte[2];
            DeviceReadWithRetry(command, readBuffer, nRetries);
            // Low byte first: {0x34, 0x12} gives 0x1234 = 4660.
            return readBuffer[1] * 0x100 + readBuffer[0];
        }

        protected byte ReadByte(byte command, int nRetries = 2)
        {
            var readBuffer = new byte[1];
            DeviceReadWithRetry(command, readBuffer, nRetries);
            return readBuffer[0];
        }

        protected byte ReadByte(int nRetries = 2)
        {
            var readBuffer = new byte[1];
            DeviceReadWithRetry(readBuffer, nRetries);
            return readBuffer[0];
        }

        /// <summary>
        /// Runs the action and then the check, up to nRetries + 1 times. A null isVerified accepts
        /// the first attempt. Exceptions from either delegate are not caught here.
        /// </summary>
        protected void InvokeWithVerification(Action theAction, Func<bool> isVerified, int nRetries = 2)
        {
            while (nRetries >= 0)
            {
                theAction();
                if (isVerified == null || isVerified())
                {
                    break;
                }
                else
                {
                    nRetries--;
                    continue;
                }
            }
            if (nRetries < 0)  // throw error
            {
                throw new Exception("Verification attempts exhausted");
            }
        }
    }

    public static class HardwareHelper
    {
        /// <summary>
        /// Does nothing when engage is null; otherwise release is required. Blocks the calling
        /// thread for resetDuration_ms + recoveryDuration_ms, e.g. 10 + 10 = 20 ms with the
        /// defaults.
        /// </summary>
        public static void Reset(Action engage, Action release, int resetDuration_ms, int recoveryDuration_ms)
        {
            if (engage != null)
            {
                if (release == null)
                {
                    throw new ArgumentNullException($"Release action cannot be null when {nameof(engage)} action is not null");
                }

                engage();
                Task.Delay(resetDuration_ms).Wait();
                release();
                Task.Delay(recoveryDuration_ms).Wait();
            }
        }
    }
}
