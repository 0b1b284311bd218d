/*
 * Drives one USB linear actuator through a native USB library, using two pipes on the same
 * endpoint: one opened for writing and one for reading. The constructor opens both pipes, and
 * Dispose closes them. Every command goes through SendRequest, which writes a three-byte packet (a
 * command byte and two data bytes) and reads the reply back into the same buffer. The percentage
 * helpers turn a percent of stroke into device units. VerifyPosition polls the feedback reading
 * until two readings in a row are within tolerance or the timeout runs out.
 */
using Common;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ToolControlDevice.Hardware.DropChute.Actuonix
{
    public class LinearActuatorController : IDisposable
    {
        /// <summary>
        /// Declarations of the native library's entry points; all of them except the version query
        /// use the C calling convention.
        /// </summary>
        [DllImport("mpusbapi.dll", EntryPoint = "MPUSBGetDLLVersion")]
        private static extern int MPUSBGetDLLVersion();

        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBGetDeviceCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MPUSBGetDeviceCount(string pVID_PID);

        /// <summary>
        /// dwDir picks the pipe direction, 0 for writing and 1 for reading (see DP_WRITE and
        /// DP_READ); the return value is a handle, and the code treats values above zero as
        /// success.
        /// </summary>
        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBOpen(
          uint instance,
          string pVID_PID,
          string pEP,
          uint dwDir,
          uint dwReserved);

        /// <summary>
        /// pData is marshalled in and out, so the device's reply lands in the caller's array and
        /// overwrites the request bytes.
        /// </summary>
        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBRead(
          int handle,
          [In, Out] byte[] pData,
          uint dwLen,
          out uint pLength,
          uint dwMilliseconds);

        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBWrite(
          int handle,
          byte[] pData,
          uint dwLen,
          out uint pLength,
          uint dwMilliseconds);

        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBReadInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBReadInt(
          int handle,
          string pData,
          uint dwLen,
          string pLength,
          uint dwMilliseconds);

        [DllImport("mpusbapi.dll", EntryPoint = "_MPUSBClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MPUSBClose(int handle);

        private const int DP_WRITE = 0;
        private const int DP_READ = 1;
        /// <summary>
        /// The constructor and GetDeviceCount pass this same string as a literal, so a change here
        /// must be repeated in both places.
        /// </summary>
        private const string DEVICE_VID_PID = "VID_04D8&PID_FC5F";
        private const string ENDPOINT = "\\MCHP_EP1";
        /// <summary>
        /// STROKE_LENGTH (1024) is the scale SetAccuracy uses, and MAX_POSITION (1023) is the scale
        /// SetPosition uses; the command codes below are likewise passed as plain numbers in the
        /// methods.
        /// </summary>
        public const int STROKE_LENGTH = 1024; // 0x00000400
        public const int MAX_POSITION = 1023; // 0x000003FF
        private const int DW_RESERVED = 0;
        /// <summary>
        /// Each handle keeps -1 if its open call is never made.
        /// </summary>
        private readonly int mWriteHandle = -1;
        private readonly int mReadHandle = -1;
        private int mInstance;
        private const byte SET_ACCURACY = 1;
        private const byte SET_RETRACT_LIMIT = 2;
        private const byte SET_EXTEND_LIMIT = 3;
        private const byte SET_MOVEMENT_THRESHOLD = 4;
        private const byte SET_STALL_TIME = 5;
        private const byte SET_PWM_THRESHOLD = 6;
        private const byte SET_DERIVATIVE_THRESHOLD = 7;
        private const byte SET_DERIVATIVE_MAXIMUM = 8;
        private const byte SET_DERIVATIVE_MINIMUM = 9;
        private const byte SET_PWM_MAXIMUM = 10;
        private const byte SET_PWM_MINIMUM = 11;
        private const byte SET_PROPORTIONAL_GAIN = 12;
        private const byte SET_DERIVATIVE_GAIN = 13;
        private const byte SET_AVERAGE_RC = 14;
        private const byte SET_AVERAGE_ADC = 15;
        private const byte GET_FEEDBACK = 16;
        private const byte SET_POSITION = 32;
        private const byte SET_SPEED = 33;
        private const byte DISABLE_MANUAL = 48;
        private const byte RESET = byte.MaxValue;

        public LinearActuatorController(int instance)
        {
            this.mInstance = instance;
            this.mWriteHandle = LinearActuatorController.MPUSBOpen((uint)instance, "VID_04D8&PID_FC5F", "\\MCHP_EP1", 0U, 0U);
            // The read pipe is opened only after the write pipe succeeds, so a failure of either
            // open leaves mReadHandle at or below zero and the check below catches both cases.
            if (this.mWriteHandle > 0)
                this.mReadHandle = this.mWriteHandle > 0 ? LinearActuatorController.MPUSBOpen((uint)instance, "VID_04D8&PID_FC5F", "\\MCHP_EP1", 1U, 0U) : -1;
            if (this.mReadHandle <= 0)
                throw new Exception(string.Format("Failed to initialize Actuator {0}", mInstance));
        }

        public static int GetDeviceCount() => (int)LinearActuatorController.MPUSBGetDeviceCount("VID_04D8&PID_FC5F");

        /// <summary>
        /// Converts a percentage into a tolerance in stroke units: for example, 2% gives 1024 * 2 /
        /// 100 = 20.48, which rounds to 20; the device's reply is returned as the accuracy actually
        /// set.
        /// </summary>
        public int SetAccuracy(double percentOfStroke) => this.SendRequest(1, (int)Math.Round(1024.0 * percentOfStroke / 100.0));

        public int GetFeedback() => this.SendRequest(16, 0);

        /// <summary>
        /// In range means |actual - target| &lt;= accuracy: with target 512 and accuracy 20, a
        /// reading of 530 (difference 18) passes and a reading of 540 (difference 28) fails.
        /// </summary>
        public bool IsInRange(int targetPosition, int accuracy, out int actualPosition)
        {
            actualPosition = this.GetFeedback();
            return accuracy >= Math.Abs(actualPosition - targetPosition);
        }

        public int SetPosition(double percentOfStroke)
        {
            // For example, 50% gives 511.5; Math.Round rounds to the even neighbour, so the
            // position is 512. 100% gives 1023 and 0% gives 0.
            int position = (int)Math.Round(1023.0 * percentOfStroke / 100.0);
            this.SendRequest(32, position);
            return position;
        }

        public bool VerifyPosition(int targetPosition, int accuracy, int timeout_ms = 5000)
        {
            // The result of this first reading is thrown away; a communication failure here throws
            // before any timing starts.
            this.GetFeedback();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            bool previousInRange = false;
            bool failed = true;
            int actualPosition = -1;
            while (stopwatch.ElapsedMilliseconds < timeout_ms)
            {
                // Success needs two in-range readings in a row, about 100 ms apart; an
                // out-of-range reading resets the pair, so a single reading taken while the
                // actuator passes through the target does not count.
                if (this.IsInRange(targetPosition, accuracy, out actualPosition))
                {
                    if (previousInRange)
                    {
                        failed = false;
                        break;
                    }
                    previousInRange = true;
                }
                else
                    previousInRange = false;
                Thread.Sleep(100);
            }
            stopwatch.Stop();
            Common.Log.Write(string.Format("Actuator {0} {1} to position: \r\n    target={2}, actual={3}, accuracy={4}", this.mInstance, failed ? "failed to move" : "successfully moved", targetPosition, actualPosition, accuracy));
            // The failed flag starts true and is cleared only on a confirmed pair of
            // readings, so a timeout returns false. The logged actual position is the last reading
            // taken, or -1 if the loop never ran.
            return !failed;
        }

        private int SendRequest(byte command, int data)
        {
            // The command code comes first, then two bytes taken from data through the GetByte
            // extension.
            byte[] pData = new byte[]
            {
        command,
        data.GetByte(0),
        data.GetByte(1)
            };
            uint pLength;
            // The write and the read each wait up to 1000 ms, and both must return a positive
            // value. The reply's second and third bytes are combined into a 16-bit result, with
            // byte 2 as the high byte.
            if (0 < LinearActuatorController.MPUSBWrite(this.mWriteHandle, pData, (uint)pData.Length, out pLength, 1000U) && 0 < LinearActuatorController.MPUSBRead(this.mReadHandle, pData, (uint)pData.Length, out pLength, 1000U))
                return (pData[2] << 8) + pData[1];
            // Any write or read failure throws instead of returning a value, so callers never see
            // a partial result.
            throw new Exception(string.Format("Actuator {0} Comm Failure: cmd={1}, data={2}", mInstance, command, data));
        }

        public void Dispose()
        {
            LinearActuatorController.MPUSBClose(this.mWriteHandle);
            LinearActuatorController.MPUSBClose(this.mReadHandle);
        }
    }
}
