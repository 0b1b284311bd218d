/*
 * Controls front LEDs, rear LEDs, an LED enable line and a power enable line through four
 * callbacks, and keeps the last value written for each in a field. Initialize either powers
 * everything down or turns power on, and only then sets the bypass flag. Once bypass is set, every
 * setter ignores writes, while the command methods still report Success.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.IlluminationSystem
{
    public class IlluminationManager
    {
        private readonly Action<bool> mFrontLedController;
        private readonly Action<bool> mRearLedController;
        private readonly Action<bool> mLedEnableController;
        private readonly Action<bool> mPowerEnableController;
        /// <summary>
        /// False until Initialize runs, so the FullPowerDown called inside Initialize still reaches
        /// the hardware before bypass takes effect.
        /// </summary>
        private bool mBypassAllOperations;
        private bool mFrontLeds;
        private bool mRearLeds;
        private bool mLedEnable;
        private bool mPowerEnable;

        public IlluminationManager(Action<bool> frontLedController, Action<bool> rearLedController, Action<bool> ledEnableController, Action<bool> powerEnableController)
        {
            mFrontLedController = frontLedController;
            mRearLedController = rearLedController;
            mLedEnableController = ledEnableController;
            mPowerEnableController = powerEnableController;
        }

        public void Initialize(bool powerDownBypassMode)
        {
            if (powerDownBypassMode)
            {
                FullPowerDown();
            }
            else
            {
                PowerEnable = true;
            }
            // Must stay after the power-down branch. Setting it first would make FullPowerDown and
            // its setters do nothing.
            mBypassAllOperations = powerDownBypassMode;
        }

        public bool FrontLeds
        {
            get => mFrontLeds;
            set
            {
                if (mBypassAllOperations == false)
                {
                    // Turning either LED group on first enables the LED line if it is off. Turning
                    // LEDs off never disables that line.
                    if (value && LedEnable == false)
                    {
                        LedEnable = true;
                    }
                    // The field is written after the callback, so a callback that throws leaves
                    // the old value in place.
                    mFrontLedController.Invoke(value);
                    mFrontLeds = value;
                }
            }
        }

        public bool RearLeds
        {
            get => mRearLeds;
            set
            {
                if (mBypassAllOperations == false)
                {
                    if (value && LedEnable == false)
                    {
                        LedEnable = true;
                    }
                    mRearLedController.Invoke(value);
                    mRearLeds = value;
                }
            }
        }

        public bool LedEnable
        {
            get => mLedEnable;
            set
            {
                if (mBypassAllOperations == false)
                {
                    mLedEnableController.Invoke(value);
                    mLedEnable = value;
                }
            }
        }

        public bool PowerEnable
        {
            get => mPowerEnable;
            set
            {
                if (mBypassAllOperations == false)
                {
                    mPowerEnableController.Invoke(value);
                    mPowerEnable = value;
                }
            }
        }

        public void AllOff(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllOperations == false)
            {
                FrontLeds = false;
                RearLeds = false;
            }

            // Success is reported even in bypass mode, when no LED was touched.
            callback?.Invoke(HardwareResponseCodes.Success);
        }

        public void RearOnly(Action<HardwareResponseCodes> callback)
        {
            if (mBypassAllOperations == false)
            {
                FrontLeds = false;
                RearLeds = true;
            }

            callback?.Invoke(HardwareResponseCodes.Success);
        }

        /// <summary>
        /// Leaves LedEnable as it is; only the two LED groups and the power enable line are
        /// switched off.
        /// </summary>
        public void FullPowerDown()
        {
            if (mBypassAllOperations == false)
            {
                AllOff(callback: null);
                PowerEnable = false;
            }
        }
    }
}
