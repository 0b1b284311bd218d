/*
 * Controls a set of cameras through injected power, sleep and fast-boot actions, and talks to a
 * camera PC over UDP port 11000. The constructor stores the actions, and Start then either forces
 * all outputs off in bypass mode or launches a background receive loop. Each datagram's first byte
 * selects a command that is logged, forwarded to the host through the send callback, used to
 * confirm a pending system mode, or used to switch camera power. Every datagram is answered with
 * one byte holding the current mode, and OnSystemModeChanged arms a pending mode that the camera
 * PC must echo within five seconds.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using ToolBoxLockBoard;

using ToolControlHardware.Communication.Commands;

using Timer = System.Timers.Timer;

namespace ToolControlHardware.LockBoardPi.CameraSystem
{
    public class CameraManager
    {
        private const string LOG_PREFIX = "CAM";

        /// <summary>
        /// Mode reported in every UDP reply; it changes as soon as a new mode is requested, before
        /// the camera PC confirms it.
        /// </summary>
        private SystemModes mCurrentMode = SystemModes.Production;
        /// <summary>
        /// True while a requested mode awaits confirmation; only a matching mode message or the
        /// response timer clears it.
        /// </summary>
        private bool mIsModePending = false;
        /// <summary>
        /// Guards the pending flag and response callback, which the UDP task, the timer thread and
        /// outside callers all touch.
        /// </summary>
        private readonly object mLockObject = new object();

        private Action<bool> mSetFrontLeds = null;

        private CancellationTokenSource mCancelTokenSource = null;
        private Action<HardwareResponseCodes> mResponseCallback;
        private Timer mResponseTimer = null;

        public CameraManager(Action<bool> sleepController, Action<bool>[] powerControllers, Action<bool> fastBootController, bool bypassAllOperations)
        {
            // Stored before InitPower so the bypass flag is set before any power method can run.
            mBypassAllOperations = bypassAllOperations;
            mFastBootController = fastBootController;
            InitPower(sleepController, powerControllers);
        }

        public void Start(Action<HardwareCommands, byte[]> sendCommandCallback, Action<bool> setFrontLeds)
        {
            if (mBypassAllOperations)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "SETTING CAMERA POWER TO DISABLED FOR BYPASS MODE", "-");

                for (var ii = 0; ii < mPowerControllers.Length; ii++)
                {
                    // In bypass mode every camera output is driven to the bypass constant (off)
                    // and sleep and fast boot are released, so no camera traffic is ever expected.
                    mPowerControllers[ii](CAMERA_POWER_ON_FOR_BYPASS);
                }
                mSleepController(false);
                mFastBootController(false);
            }
            else
            {
                StartCommunication(sendCommandCallback, setFrontLeds);
            }
        }
        private void StartCommunication(Action<HardwareCommands, byte[]> sendCommandCallback, Action<bool> setFrontLeds)
        {
            mSetFrontLeds = setFrontLeds;

            // Created here but not started; OnSystemModeChanged starts it, so that method needs
            // Start to have run outside bypass mode first.
            mResponseTimer = new Timer(5000);
            mResponseTimer.Elapsed += Timer_Elapsed;

            mCancelTokenSource = new CancellationTokenSource();
            Task.Run(async () =>
            {
                // LockBoard will send state UDP messages to presetn device on port 11000.
                // Operations for this object must specify the same port.
                using (var udpClient = new System.Net.Sockets.UdpClient(11000))
                {
                    // Close when cancellation is requested.
                    while (!mCancelTokenSource.IsCancellationRequested)
                    {
                        try
                        {
                            // Wait for some UDP data to come in.
                            var result = await udpClient.ReceiveAsync().WithCancellation(mCancelTokenSource.Token);
                            // Any datagram from the camera PC counts as proof it has booted, so
                            // fast boot is released; FastBootUpdate only drives the output when
                            // the state changes, which keeps this cheap per message.
                            FastBootUpdate(false);

                            ProcessMessage(result.Buffer, sendCommandCallback);

                            // Reply byte is the mode value with the PendingMode bit OR-ed in while
                            // a change is unconfirmed, so a heartbeat reply tells the camera PC
                            // which mode to adopt.
                            byte returnValue = (byte)mCurrentMode;
                            if (mIsModePending)
                            {
                                returnValue |= (byte)SystemModes.PendingMode;
                            }

                            // Send Back a response. The update from above, back to sender.
                            var addr = new IPEndPoint(result.RemoteEndPoint.Address, 11000);
                            if (mIsModePending)
                            {
                                DisplayLogHelper.Add(LOG_PREFIX, $"{mCurrentMode} (PENDING)", new byte[] { returnValue}, true);
                            }
                            await udpClient.SendAsync(new byte[] { returnValue }, 1, addr).WithCancellation(mCancelTokenSource.Token);
                        }
                        catch (Exception ex)
                        {
                            // Errors, including a failed receive or a bad message, are logged and
                            // the loop keeps listening until cancellation.
                            DisplayLogHelper.Add(LOG_PREFIX, ex.ToString(), "-");
                        }
                    }
                }
            });
        }

        private void DisposeCommunication()
        {
            if (mCancelTokenSource != null)
            {
                // Cancelling ends the pending receive or send awaited through WithCancellation,
                // which lets the loop exit and close the socket.
                mCancelTokenSource.Cancel();
                mCancelTokenSource.Dispose();
                mCancelTokenSource = null;
            }
            if (mResponseTimer != null)
            {
                mResponseTimer.Stop();
                mResponseTimer.Elapsed -= Timer_Elapsed;
                mResponseTimer.Dispose();
                mResponseTimer = null;
            }
        }

        private void ProcessMessage(byte[] message, Action<HardwareCommands, byte[]> sendCommandCallback)
        {
            // The first byte is the command and the rest is the payload; an empty datagram throws
            // here, and the receive loop catches and logs it.
            CameraCommands command = (CameraCommands)message[0];
            byte[] payload = new byte[message.Length - 1];
            Array.Copy(message, 1, payload, 0, payload.Length);

            // RequestMode is the heartbeat and is only logged while a mode is pending; the loop
            // still sends the mode reply afterwards.
            if (command == CameraCommands.RequestMode)
            {
                // Ignore since this is used for heartbeat
                if (mIsModePending)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, command, string.Empty, payload);
                }
            }
            else if (command.IsPassthroughToPc())
            {
                DisplayLogHelper.Add(LOG_PREFIX, command, string.Empty, payload);

                // Pass command to PC
                sendCommandCallback?.Invoke((HardwareCommands)command, payload);
            }
            else if (command.IsSystemMode())
            {
                // A mode message confirms only if its value equals the requested mode; any other
                // mode is logged as unexpected and leaves the pending state untouched.
                if ((int)command == (int)mCurrentMode)
                {
                    lock (mLockObject)
                    {
                        if (mIsModePending)
                        {
                            // The timer is stopped before reporting Success so a late Elapsed
                            // cannot also report CameraFault; the lock makes the two paths
                            // exclusive.
                            mResponseTimer.Stop();
                            DisplayLogHelper.Add(LOG_PREFIX, $"{command} (CONFIRMED)", payload);
                            mResponseCallback?.Invoke(HardwareResponseCodes.Success);
                            mIsModePending = false;
                        }
                        else
                        {
                            DisplayLogHelper.Add(LOG_PREFIX, command.ToString(), payload);
                        }
                    }
                }
                else
                {
                    // Ignore wrong mode
                    DisplayLogHelper.Add(LOG_PREFIX, $"{command} (EXPECTED {mCurrentMode})", payload);
                    return;
                }
            }
            else if (command.IsDrawerStateChange())
            {
                DisplayLogHelper.Add(LOG_PREFIX, command.ToString(), payload);

                // Convert to generic payload
                byte[] genericPayload = new byte[message.Length];
                // The generic payload keeps the full message length: byte 0 becomes the drawer
                // state data and the remaining bytes are copied unchanged, e.g. [cmd, a, b]
                // becomes [state, a, b].
                genericPayload[0] = command.GetDrawerStateData();
                Array.Copy(message, 1, genericPayload, 1, message.Length - 1);

                // Update status lights
                SetFrontLeds(command.IsFrontLedsOn());

                // Pass command to PC
                sendCommandCallback?.Invoke(HardwareCommands.BoxStatus, genericPayload);
            }
            else if (command == CameraCommands.HardwareCommand_SetCameraPowerState)
            {
                SetCameraPowerStateHandler commandHandler = new SetCameraPowerStateHandler(this);
                // The handler receives the payload without its first five bytes.
                commandHandler.ProcessData(payload.Skip(5).ToArray());
                DisplayLogHelper.Add(LOG_PREFIX, command, commandHandler.LogData(), payload);
                var result = commandHandler.Execute();
                DisplayLogHelper.Add(LOG_PREFIX, result.ToString(), "-");
            }
            else
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"UNKNOWN COMMAND: {message[0]}", payload);
            }
        }

        /// <summary>
        /// Fires five seconds after a mode request with no matching confirmation; Stop prevents the
        /// auto-resetting timer from firing again.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mResponseTimer.Stop();
            lock (mLockObject)
            {
                // Checked under the lock because a confirmation may have cleared the flag while
                // this event was queued.
                if (mIsModePending)
                {
                    mIsModePending = false;
                    mResponseCallback?.Invoke(HardwareResponseCodes.CameraFault);  // Timeout waiting for camera PC
                }
            }
        }

        private void SetFrontLeds(bool isOn)
        {
            try
            {
                mSetFrontLeds?.Invoke(isOn);
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"SetFrontLeds: {ex.Message}", "-");
            }
        }

        public void OnSystemModeChanged(SystemModes mode, Action<HardwareResponseCodes> responseCallback)
        {
            lock (mLockObject)
            {
                if (mBypassAllOperations)
                {
                    responseCallback?.Invoke(HardwareResponseCodes.Success);
                }
                else if (mIsModePending)
                {
                    // Only one mode change may be outstanding; a second request gets Busy and
                    // keeps the first request's callback.
                    responseCallback?.Invoke(HardwareResponseCodes.Busy);  // Don't allow a new update while a prior message is pending
                }
                else
                {
                    // The callback is answered later, by a confirmation (Success) or the timer
                    // (CameraFault).
                    mResponseCallback = responseCallback;
                    mCurrentMode = mode;
                    mIsModePending = true;
                    mResponseTimer.Start();
                }
            }
        }

        public void Dispose()
        {
            DisposeCommunication();
        }

        #region Power

        /// <summary>
        /// Bypass mode switches every camera power output off.
        /// </summary>
        private const bool CAMERA_POWER_ON_FOR_BYPASS = false;

        private Action<bool> mSleepController = null;
        private Action<bool>[] mPowerControllers = null;
        private readonly Action<bool> mFastBootController;
        private readonly bool mBypassAllOperations;
        /// <summary>
        /// Last commanded state per camera, indexed by camera number minus one; it records
        /// commands, not measured hardware state.
        /// </summary>
        private bool[] mCameraStates;
        private bool mSleep;
        private bool mFastBoot;

        private void InitPower(Action<bool> sleepController, Action<bool>[] powerControllers)
        {
            mSleepController = sleepController;
            mPowerControllers = powerControllers;
            // One state slot per power controller, so the controller count fixes the valid camera
            // numbers.
            mCameraStates = new bool[powerControllers.Length];
        }

        public bool SetCamera(bool isOn, int camNum, bool suppressLogging = false)
        {
            if (mBypassAllOperations)
            {
                return true;
            }
            // Camera numbers are 1-based: with three controllers, camNum 3 maps to index 2, while
            // 0 or 4 returns false and changes nothing.
            if (camNum > 0 && camNum <= mCameraStates.Length)
            {
                if (mSleep)
                {
                    // Powering any camera releases sleep first, so the board is awake before power
                    // changes.
                    SleepUpdate(false);
                }
                int index = camNum - 1;
                mPowerControllers[index](isOn);
                mCameraStates[index] = isOn;
                if (!suppressLogging)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, $"CAM{camNum} => {(isOn ? "ON" : "OFF")}", "-");
                }
                return true;
            }
            return false;
        }

        public void SetAllCameras(bool isOn)
        {
            if (!mBypassAllOperations)
            {
                for (int camNum = 1; camNum <= mCameraStates.Length; camNum++)
                {
                    // Per-camera logging is suppressed and one summary line is logged instead.
                    SetCamera(isOn, camNum, true);
                }
                DisplayLogHelper.Add(LOG_PREFIX, $"ALL CAMS => {(isOn ? "ON" : "OFF")}", "-");
            }
        }

        public void Sleep()
        {
            if (!mBypassAllOperations)
            {
                // Fast boot is released before sleep is asserted.
                FastBootUpdate(false);
                SleepUpdate(true);
            }
        }

        public void Wake(Action<HardwareResponseCodes> callback = null)
        {
            if (mBypassAllOperations)
            {
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            else
            {
                if (mSleep)
                {
                    // Fast boot is raised only when leaving sleep; the next datagram from the
                    // camera PC releases it again.
                    FastBootUpdate(true);
                }

                // The callback gets the sleep-release result, so a failing sleep controller
                // reports CameraSleepFailed.
                var sleepResult = SleepUpdate(false);
                callback?.Invoke(sleepResult);
            }
        }

        private HardwareResponseCodes SleepUpdate(bool isSleep)
        {
            HardwareResponseCodes result;
            try
            {
                mSleepController(isSleep);
                DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(mSleep)}: {mSleep} => {isSleep}", "-");
                // mSleep is updated only after the controller call succeeds, so on an exception it
                // keeps its previous value.
                mSleep = isSleep;
                result = HardwareResponseCodes.Success;
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"SleepUpdate failed: {ex.Message}", "-");
                result = HardwareResponseCodes.CameraSleepFailed;
            }
            return result;
        }

        public void WaitForSleep(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllOperations)
            {
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            else
            {
                // Blocks the calling thread for up to 15 seconds, polling mSleep, which only
                // SleepUpdate changes.
                WaitForCondition(() => mSleep, callback, HardwareResponseCodes.StateChangeFailure, 15000);
            }
        }

        public void WaitForPowerDown(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllOperations)
            {
                callback(HardwareResponseCodes.Success);
            }
            else
            {
                // Power-down counts as complete only when every commanded camera state is off.
                WaitForCondition(() => mCameraStates.All(s => !s), callback, HardwareResponseCodes.StateChangeFailure, 15000);
            }
        }

        /// <summary>
        /// Volatile because the timer thread writes it while the polling loop reads it.
        /// </summary>
        private volatile bool mHasTimedOut = false;
        private void WaitForCondition(Func<bool> isConditionMet, Action<HardwareResponseCodes> callback, HardwareResponseCodes timeoutCode, int timeout_ms = 15000)
        {
            mHasTimedOut = false;
            Timer timer = new Timer()
            {
                Interval = timeout_ms
            };
            timer.Elapsed += timedOut;
            timer.Start();

            // Polls every 50 ms until the condition holds or the timer sets the timeout flag.
            while (!mHasTimedOut && !isConditionMet())
            {
                Thread.Sleep(50);
            }

            timer.Stop();
            timer.Elapsed -= timedOut;
            timer.Dispose();
            timer = null;

            // The condition is checked again after the loop, so if it became true just as the
            // timeout fired, Success is still reported.
            if (isConditionMet())
            {
                callback?.Invoke(HardwareResponseCodes.Success);
            }
            else
            {
                callback?.Invoke(timeoutCode);
            }
        }

        void timedOut(object sender, ElapsedEventArgs args)
        {
            mHasTimedOut = true;
        }

        private void FastBootUpdate(bool isFastBoot)
        {
            try
            {
                // The output is driven only on a change; mFastBoot is updated only after the call
                // succeeds, and failures are logged without being rethrown.
                if (isFastBoot != mFastBoot)
                {
                    mFastBootController(isFastBoot);
                    DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(isFastBoot)} = {isFastBoot}", "-");
                    mFastBoot = isFastBoot;
                }
            }
            catch (Exception ex)
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"FastBootUpdate failed: {ex.Message}", "-");
            }
        }

        #endregion Power
    }
}
