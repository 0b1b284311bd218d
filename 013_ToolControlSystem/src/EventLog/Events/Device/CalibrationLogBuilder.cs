/*
 * Builds calibration and camera-setting event-log records through
 * EventLogInfo.CreateEventLogDevice, putting the calibration type or a before/after value pair
 * into the data text. Started, Completed and Canceled also record the drawer, which may be null.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class CalibrationLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, string calibrationType, int? drawer, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(LogActions.SystemCalibrationStarted, eventTime, calibrationType);
            log.Drawer = drawer;
            return log;
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, string calibrationType, int? drawer, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(LogActions.SystemCalibrationCompleted, eventTime, calibrationType);
            log.Drawer = drawer;
            return log;
        }

        public static WcfEventLog Canceled(EventLogInfo deviceInfo, string calibrationType, int? drawer, ConditionInfo errorCondition, DateTime? eventTime = null)
        {
            // The cancel reason is appended to the calibration type as "type: " followed by
            // errorCondition.DevInfo(), so errorCondition must not be null.
            var log = deviceInfo.CreateEventLogDevice(LogActions.SystemCalibrationCanceled, eventTime, $@"{calibrationType}: {errorCondition.DevInfo()}");
            log.Drawer = drawer;
            return log;
        }

        public static WcfEventLog TargetIntensityChanged(EventLogInfo deviceInfo, string valueWas, string valueIs, bool isDarkTargetIntensity = false, DateTime? eventTime = null)
        {
            // Dark-target changes get a "DT: " prefix before the formatted old and new values,
            // while other changes have no prefix.
            return deviceInfo.CreateEventLogDevice(LogActions.CameraTargetIntensityChanged, eventTime, $@"{(isDarkTargetIntensity ? "DT: " : string.Empty)}{EventLog.FormatDataFieldForChange(valueWas, valueIs)}");
        }

        public static WcfEventLog ShutterWidthChanged(EventLogInfo deviceInfo, string valueWas, string valueIs, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.CameraShutterWidthChanged, eventTime, EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }

        public static WcfEventLog ColorTagBinsChanged(EventLogInfo deviceInfo, int[] valueWas, int[] valueIs, DateTime? eventTime = null)
        {
            // Both arrays are joined with commas before formatting, so {1, 2, 3} becomes "1,2,3".
            // A null result from FormatDataFieldForChange is replaced by an empty string.
            return deviceInfo.CreateEventLogDevice(LogActions.ColorTagBinsChanged, eventTime, EventLog.FormatDataFieldForChange(string.Join(@",", valueWas), string.Join(@",", valueIs)) ?? @"");
        }

        public static WcfEventLog CameraRgbProtectionChanged(EventLogInfo deviceInfo, bool isEnabled, DateTime? eventTime = null)
        {
            // The flag selects between two separate actions, so no data text is attached.
            return deviceInfo.CreateEventLogDevice(isEnabled ? LogActions.RgbGainProtectionEnabled : LogActions.RgbGainProtectionDisabled, eventTime);
        }
    }
}
