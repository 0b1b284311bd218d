/*
 * Drives a set of status LEDs from a background loop that alternates two phases. Each colour's
 * mode becomes an on/off state, and the colour's controller is called only when that state
 * changes. Every colour passed to the constructor starts in Blink mode. ChangeColorMode can change
 * a mode at any time, and the change takes effect at the next phase. Dispose only sets a flag, so
 * the loop ends after its current pass.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ToolControlHardware.LockBoardPi.StatusLeds
{
    public class StatusLedManager
    {
        public enum Colors
        {
            Red = 0,
            Green,
        }

        public enum Modes
        {
            Off = 0,
            Solid,
            Blink,
            Blink_Inverted
        }

        private const string LOG_PREFIX = "LED";

        private readonly Dictionary<Colors, System.Action<bool>> mLedControllers;

        private readonly Dictionary<Colors, Modes> mColorModes = new Dictionary<Colors, Modes>();

        private readonly Dictionary<Colors, bool?> mColorStates = new Dictionary<Colors, bool?>();

        private volatile bool mDisposed = false;

        public StatusLedManager(Dictionary<Colors, System.Action<bool>> ledControllers)
        {
            mLedControllers = ledControllers;

            foreach(var c in mLedControllers.Keys)
            {
                mColorModes.Add(c, Modes.Blink);
                mColorStates.Add(c, null);
            }
        }

        public void Dispose()
        {
            mDisposed = true;
        }

        public void Start()
        {
            // Each pass waits 500 ms, switches to the false phase for 4500 ms, then to the true
            // phase, which lasts 500 ms until the next pass; so Blink is on 500 ms in every 5 s. A
            // repeated exception message is logged only once, until a pass succeeds.
            Task.Run(async () =>
            {
                var lastError = string.Empty;

                while (!mDisposed)
                {
                    try
                    {
                        await Task.Delay(500);

                        UpdateLeds(false);

                        await Task.Delay(4500);

                        UpdateLeds(true);

                        lastError = string.Empty;
                    }
                    catch(Exception ex)
                    {
                        if(!lastError.Equals(ex.Message))
                        {
                            lastError = ex.Message;
                            DisplayLogHelper.Add(LOG_PREFIX, ex.Message);
                        }
                    }
                }
            });
        }

        private void UpdateLeds(bool isOdd)
        {
            foreach(var c in mLedControllers.Keys)
            {
                var state = mColorModes[c] switch
                {
                    Modes.Off => false,
                    Modes.Solid => true,
                    Modes.Blink => isOdd,
                    Modes.Blink_Inverted => !isOdd,
                    _ => false,
                };

                // Don't need to write state if it hasn't changed
                if(state != mColorStates[c])
                {
                    // Stored states start as null, and null never equals a bool, so the first pass
                    // writes every LED.
                    mLedControllers[c].Invoke(state);
                    mColorStates[c] = state;
                }
            }
        }

        public void ChangeColorMode(Colors c, Modes mode)
        {
            mColorModes[c] = mode;
            DisplayLogHelper.Add(LOG_PREFIX, $"color = {c}; mode = {mode}");
        }
    }
}
