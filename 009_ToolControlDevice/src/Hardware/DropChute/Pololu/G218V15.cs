/*
 * Drives every Pololu Simple Motor Controller G2 device found at Init with one shared signed
 * speed. Forward, Reverse and Stop all go through Go. Go scales a percentage to the controller's
 * speed range, resumes each device and sets its speed. If a device fails during a motion command,
 * Go stops all devices and throws. After a successful command, the command callback is reported as
 * true after a 5000 ms one-shot timer. Dispose releases each device and logs per-device errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Pololu.SimpleMotorControllerG2;
using Pololu.UsbWrapper;

namespace ToolControlDevice.Hardware.DropChute.Pololu
{
    public class G218V15 : IMotorController, IDisposable
    {
        #region Constants

        /// <summary>
        /// Full-scale value passed to setSpeed. Percentages are scaled against it and clamped to
        /// it.
        /// </summary>
        private const int MAX_SPEED = 3200;

        #endregion

        #region Variables

        private Action<bool> mCommandCallback;
        private List<Smc> mDevices;

        #endregion

        #region Methods
        /// <summary>
        /// Returns the number of devices found. With zero devices, Go has nothing to loop over and
        /// still reports success through the callback.
        /// </summary>
        public int Init(Action<bool> commandCallback)
        {
            mCommandCallback = commandCallback;

            var devices = Smc.getConnectedDevices();
            mDevices = devices.Select(d => new Smc(d)).ToList();
            return devices.Count();
        }

        public void Forward(uint percentOfMaxSpeed = 100)
        {
            Go(percentOfMaxSpeed, false);
        }

        public void Reverse(uint percentOfMaxSpeed = 100)
        {
            Go(percentOfMaxSpeed, true);
        }

        public void Stop()
        {
            Go(0, false);
        }

        private void Go(uint percentOfMaxSpeed, bool inReverse)
        {
            // Worked examples: 50% gives Round(3200*50/100.0) = 1600, and in reverse -1600. 150%
            // gives 4800, which is clamped to 3200. Stop passes 0 and so sets speed 0.
            double speed = (inReverse ? -1 : 1) * Math.Max(0, Math.Min(MAX_SPEED, Math.Round(MAX_SPEED * percentOfMaxSpeed / 100.0)));
            bool ok = true;
            try
            {
                foreach (var d in mDevices)
                {
                    try
                    {
                        // Every device is resumed on every command, not only once at Init.
                        d.resume();
                        d.setSpeed((short)speed);
                    }
                    catch(Exception ex)
                    {
                        Log.Write(ex);
                        ok = false;
                        // If a failure happens while commanding motion, all devices are set to 0
                        // and the loop stops, so no device is left moving alone. For a stop
                        // command, the loop keeps trying the remaining devices.
                        if (speed != 0)
                        {
                            foreach (var s in mDevices) { try { s.resume(); s.setSpeed(0); } catch (Exception stopEx) { Log.Write(stopEx); } }
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                ok = false;
            }
            //emulate wait for command to complete
            if (ok)
            {
                if (mCommandCallback != null)
                {
                    // Within this code the callback is only ever called with true. Failures are
                    // reported by the exception thrown below instead.
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        new Common.Timers.OneShotTimer(timer => { timer.Dispose(); mCommandCallback(true); }, 5000).Start();
                    });
                }
            }
            else
            {
                throw new Exception("Hardware communication failure");
            }
        }

        public void Dispose()
        {
            // Each disposal error is logged and swallowed, so one faulty device does not prevent
            // the others from being released.
            mDevices?.ForEach(d => { try { d.Dispose(); } catch (Exception ex) { Log.Write(ex); } });
        }

        #endregion
    }
}
