/*
 * Builds configuration start, completion and cancel records that carry caller-supplied detail
 * text. It also formats drawer heights into a string that callers can use as that text.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class ConfigurationLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SystemConfigurationStarted, eventTime, details);
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SystemConfigurationCompleted, eventTime, details);
        }

        public static WcfEventLog Canceled(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SystemConfigurationCanceled, eventTime, details);
        }

        /// <summary>
        /// String that describes a drawer heights change (drawer heights change between startup and shutdown)
        /// </summary>
        public static string GetDrawerHeightsDataString(IEnumerable<int> drawerHeights)
        {
            // A null sequence yields null instead of a label with no values.
            if (drawerHeights == null) { return null; }
            // Heights follow the localized label and are separated by a comma and a space: 4, 6
            // and 8 give "label: 4, 6, 8". An empty sequence leaves nothing after the colon.
            return $"{GUIStrings.DrawerHeights}: {string.Join(", ", drawerHeights)}";
        }
    }
}
