using System;
using Common.Timers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    /// <summary>
    /// The first check runs 24 hours after start. After that the check repeats every 2 minutes, and
    /// pauses for 24 hours once a reboot has been requested.
    /// </summary>
    public class ScheduledRebootMonitor : IDisposable
    {
        private readonly IDeviceInfoBase mInfo;
        private OneShotTimer mRebootCheckTimer;

        private const int REBOOT_CHECK_TIMER_INITIAL_MSECS = 24 * 60 * 60 * 1000;
        private const int REBOOT_CHECK_TIMER_INTERVAL_MSECS = 120000;
        private readonly object mRebootCheckTimerLock = new object();

        public ScheduledRebootMonitor(IDeviceInfoBase info)
        {
            mInfo = info;

            // Start the initial check
            mRebootCheckTimer = new OneShotTimer(RebootCheck, REBOOT_CHECK_TIMER_INITIAL_MSECS);
            mRebootCheckTimer.Start();
        }

        public void Dispose()
        {
            if (mRebootCheckTimer != null)
            {
                mRebootCheckTimer.Dispose();
                mRebootCheckTimer = null;
            }
        }

        private void RebootCheck()
        {
            // Lock so we don't run this check multiple times at once
            lock (mRebootCheckTimerLock)
            {
                // Stop the timer so we don't start it again between now and the end of this method...
                mRebootCheckTimer?.Stop();

                // Default to the configured interval
                int checkMSecs = REBOOT_CHECK_TIMER_INTERVAL_MSECS;

                try
                {
                    // Get client side config - this is the desired reboot day/time...
                    var desiredRebootTimeMinutes = mInfo.DeviceConfig.RebootDayTimeMinutes;

                    // Is scheduled reboot enabled?
                    if (desiredRebootTimeMinutes != null)
                    {
                        // Calculate the difference in day and time minutes between export time and current actual time
                        DateTime currentTime = DateTime.Now;
                        var currentTimeMinutes = WcfConfig.RebootDayTimeToMinutes((int)currentTime.DayOfWeek, new TimeSpan(currentTime.Hour, currentTime.Minute, currentTime.Second));
                        var minutesDelta = desiredRebootTimeMinutes - currentTimeMinutes;
                        // The delta is wrapped into a window of about half a week on either side.
                        // Example: desired Sunday 00:10 and current Saturday 23:59 give 10 - 10079
                        // = -10069, which becomes +11, so it is not yet due.
                        if (minutesDelta > 7 * 24 * 60 / 2)
                        {
                            minutesDelta -= 7 * 24 * 60;
                        }
                        else if (minutesDelta < -7 * 24 * 60 / 2)
                        {
                            minutesDelta += 7 * 24 * 60;
                        }

                        // Check that is within 2 minutes since the timer is just 2 minutes, and we don't want to accidently miss the window.
                        if (minutesDelta <= 0 && minutesDelta > -(REBOOT_CHECK_TIMER_INTERVAL_MSECS / 1000 / 60))
                        {
                            mInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.ScheduledReboot, nameof(ScheduledRebootMonitor)));

                            // We know we are in the time range for the desiredRebootTimeMinutes, and our code ticks start every ~2 minutes
                            // Default to starting another INITIAL period so when the new GUI starts up it won't get a shutdown/reboot.
                            checkMSecs = REBOOT_CHECK_TIMER_INITIAL_MSECS;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // We want this to start again.
                    Common.Log.Write(ex);
                }

                // ...and restart it.
                mRebootCheckTimer?.Start(checkMSecs);
            }
        }
    }
}
