/*
 * Answers, per device operating mode, whether a behaviour stays active: optical tool detection,
 * the auto-logout timer, login blocking, locker door change and spontaneous lock handling, and
 * showing the issued tool picture. Each method is a switch naming every mode it knows and throwing
 * NotImplementedException for any other, so a new DeviceOperatingModes member must be added to
 * every switch.
 */
using System;

namespace GuiShared
{
    public static class DeviceOperatingModesExtensionMethods
    {
        public static bool PerformOpticalToolDetection(this DeviceOperatingModes mode)
        {
            // Only Normal, Audit and ServiceConnectionDiagnostics detect tools optically;
            // training, calibration, configuration and diagnostics modes do not.
            switch (mode)
            {
                case DeviceOperatingModes.Normal:
                case DeviceOperatingModes.Audit:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return true;

                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Configuration:
                case DeviceOperatingModes.Diagnostics:
                    return false;

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        public static bool SuspendAutoLogoutTimer(this DeviceOperatingModes mode)
        {
            // Here true suspends the timer and every mode except Normal returns true, so only in
            // Normal does the timer keep running.
            switch (mode)
            {
                case DeviceOperatingModes.Normal:
                    return false;  // false means, don't suspend the timer

                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Audit:
                case DeviceOperatingModes.Configuration:
                case DeviceOperatingModes.Diagnostics:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return true;  // true means, suspend the timer

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        public static bool BlockLoginRequests(this DeviceOperatingModes mode)
        {
            // Audit blocks login requests yet, unlike the other blocking modes, still detects
            // tools and shows the issued tool picture; ServiceConnectionDiagnostics accepts logins
            // like Normal.
            switch (mode)
            {
                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Audit:
                case DeviceOperatingModes.Configuration:
                case DeviceOperatingModes.Diagnostics:
                    return true;

                case DeviceOperatingModes.Normal:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return false;

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        public static bool ProcessLockerDoorChangeEvents(this DeviceOperatingModes mode)
        {
            // Same table as ProcessSpontaneousLockEvents, with Diagnostics as the only mode that
            // ignores door change events, so a change to one mode here may need the same change
            // there.
            switch (mode)
            {
                case DeviceOperatingModes.Normal:
                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Audit:
                case DeviceOperatingModes.Configuration:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return true;

                case DeviceOperatingModes.Diagnostics:
                    return false;

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        /// <summary>
        /// Actually manipulates door lock for spontaneous lock events, not just displaying messages
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static bool ProcessSpontaneousLockEvents(this DeviceOperatingModes mode)
        {
            // Diagnostics is the one mode in which spontaneous lock events do not reach the door
            // lock.
            switch (mode)
            {
                case DeviceOperatingModes.Normal:
                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Audit:
                case DeviceOperatingModes.Configuration:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return true;

                case DeviceOperatingModes.Diagnostics:
                    return false;

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        public static bool ShowUserIssuedToolPictureOnDrawerOpen(this DeviceOperatingModes mode)
        {
            // Only Normal and Audit return true; Diagnostics returns false in every method here
            // except SuspendAutoLogoutTimer and BlockLoginRequests.
            switch (mode)
            {
                case DeviceOperatingModes.Normal:
                case DeviceOperatingModes.Audit:

                    return true;

                case DeviceOperatingModes.DrawerTraining:
                case DeviceOperatingModes.Calibration:
                case DeviceOperatingModes.Configuration:

                case DeviceOperatingModes.Diagnostics:
                case DeviceOperatingModes.ServiceConnectionDiagnostics:
                    return false;

                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }
       
    }
}
