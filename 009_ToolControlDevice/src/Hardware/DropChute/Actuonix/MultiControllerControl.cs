/*
 * Treats every connected actuator as one motor that can only move to fully extended or fully
 * retracted. Init counts the devices, sets each device's tolerance and stores the callback that
 * later reports results. Forward and Reverse send the same target to every device; when a callback
 * is present, a background task then checks each device and reports whether all of them arrived.
 * For every operation, DoForAll opens a new controller for each device index and disposes it
 * afterwards.
 */
using Common;
using System;

namespace ToolControlDevice.Hardware.DropChute.Actuonix
{
    public class MultiControllerControl : IMotorController, IDisposable
    {
        private readonly double mTargetAccuracyPercentage;
        private int mDeviceCnt;
        private Action<bool> mCommandCallback;
        /// <summary>
        /// Holds the accuracy returned by the last device in Init, and is used as the tolerance
        /// when checking every device.
        /// </summary>
        private int mActualAccuracy;

        public MultiControllerControl(double targetAccuracyPercentage) => this.mTargetAccuracyPercentage = targetAccuracyPercentage;

        public int Init(Action<bool> commandCallback)
        {
            this.mCommandCallback = commandCallback;
            this.mDeviceCnt = LinearActuatorController.GetDeviceCount();
            if (this.mDeviceCnt > 0)
                this.DoForAll(c => this.mActualAccuracy = c.SetAccuracy(this.mTargetAccuracyPercentage));
            return this.mDeviceCnt;
        }

        public void Dispose()
        {
        }

        public void Forward(uint percentOfMaxSpeed = 100) => this.SetPositionAndVerify(100.0, this.mCommandCallback, percentOfMaxSpeed);

        public void Reverse(uint percentOfMaxSpeed = 100) => this.SetPositionAndVerify(0.0, this.mCommandCallback, percentOfMaxSpeed);

        /// <summary>
        /// Sends nothing to the hardware; it only reports success to the stored callback on a
        /// background task.
        /// </summary>
        public void Stop() => Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
        {
            this.mCommandCallback?.Invoke(true);
        });

        private void SetPositionAndVerify(double positionPercentOfStroke, Action<bool> callback, uint percentOfMaxSpeed)
        {
            // Only full speed (100) is accepted; any other value throws before any device is
            // moved.
            if (percentOfMaxSpeed != 100U)
                throw new NotSupportedException("Speed control not supported");
            int actualTargetPosition = -1;
            // Every device gets the same percentage, so the last value captured is the shared
            // target: 100% gives 1023 and 0% gives 0.
            this.DoForAll(c => actualTargetPosition = c.SetPosition(positionPercentOfStroke));
            // The callback passed in is the one stored by Init, so without one the move is sent
            // but never checked.
            if (callback == null)
                return;
            Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                bool allInRange = true;
                // The devices are checked one after another, each for up to VerifyPosition's
                // default of 5000 ms. Because of &=, one failure makes the overall result false,
                // but every remaining device is still checked.
                this.DoForAll(c => allInRange &= c.VerifyPosition(actualTargetPosition, this.mActualAccuracy));
                callback?.Invoke(allInRange);
            });
        }

        private void DoForAll(Action<LinearActuatorController> action)
        {
            // mDeviceCnt is zero until Init runs, so before Init this loop does nothing.
            for (int instance = 0; instance < this.mDeviceCnt; ++instance)
            {
                using (LinearActuatorController actuatorController = new LinearActuatorController(instance))
                    action(actuatorController);
            }
        }
    }
}
