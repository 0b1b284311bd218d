/*
 * Builds WcfEventLog records for drawer and single-tool training on a device, plus a manual
 * scale-factor correction. Every method starts from deviceInfo.CreateEventLogDevice with its
 * action, the optional time and a text argument, then sets the drawer. Tool-level methods also set
 * the tool and store the pocket id in DataIDIs with DataType Pockets. eventTime is passed on as
 * given, null included, so any default time comes from CreateEventLogDevice rather than this
 * class.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class TrainingLogBuilder
    {
        /// <summary>
        /// trainingOptions goes to CreateEventLogDevice as its text argument. Drawer is set
        /// afterward, so it replaces any drawer the helper filled.
        /// </summary>
        public static WcfEventLog DrawerStarted(int drawer, EventLogInfo deviceInfo, string trainingOptions, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.DrawerTrainingStart, eventTime, trainingOptions);
            eventLogItem.Drawer = drawer;
            return eventLogItem;
        }

        public static WcfEventLog DrawerCompleted(int drawer, EventLogInfo deviceInfo, string trainingOptions, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.DrawerTrainingComplete, eventTime, trainingOptions);
            eventLogItem.Drawer = drawer;
            return eventLogItem;
        }

        /// <summary>
        /// The failure text takes the place of the training options in the same argument slot.
        /// </summary>
        public static WcfEventLog DrawerFailed(int drawer, EventLogInfo deviceInfo, string failure, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.DrawerTrainingFailed, eventTime, failure);
            eventLogItem.Drawer = drawer;
            return eventLogItem;
        }

        public static WcfEventLog DrawerNewTools(int drawer, EventLogInfo deviceInfo, string trainingOptions, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.DrawerTrainingNewTools, eventTime, trainingOptions);
            eventLogItem.Drawer = drawer;
            return eventLogItem;
        }

        /// <summary>
        /// Passes null text, since a tool start carries no options. pocketId is stored in DataIDIs
        /// with DataType Pockets, so the id reads as a pocket.
        /// </summary>
        public static WcfEventLog ToolStarted(int drawer, int toolId, int pocketId, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.SingleToolTrainingStart, eventTime, null);
            eventLogItem.ToolId = toolId;
            eventLogItem.Drawer = drawer;
            eventLogItem.DataIDIs = pocketId;
            eventLogItem.DataType = EventLogDataTypes.Pockets;
            return eventLogItem;
        }

        public static WcfEventLog ToolCompleted(int drawer, int toolId, int pocketId, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.SingleToolTrainingComplete, eventTime, null);
            eventLogItem.ToolId = toolId;
            eventLogItem.Drawer = drawer;
            eventLogItem.DataIDIs = pocketId;
            eventLogItem.DataType = EventLogDataTypes.Pockets;
            return eventLogItem;
        }

        /// <summary>
        /// Unlike ToolStarted and ToolCompleted, this passes the failure text as the text argument.
        /// </summary>
        public static WcfEventLog ToolFailed(int drawer, int toolId, int pocketId, EventLogInfo deviceInfo, string failure, DateTime? eventTime = null)
        {
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.SingleToolTrainingFailed, eventTime, failure);
            eventLogItem.ToolId = toolId;
            eventLogItem.Drawer = drawer;
            eventLogItem.DataIDIs = pocketId;
            eventLogItem.DataType = EventLogDataTypes.Pockets;
            return eventLogItem;
        }

        public static WcfEventLog DrawerRectanglesScaleFactorCorrected(int drawer, double newScaleFactor, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            // "F4" formats the factor as fixed-point with four decimals in the current culture;
            // for example, 1.23456 gives "1.2346" and 0.5 gives "0.5000".
            var eventLogItem = deviceInfo.CreateEventLogDevice(LogActions.DrawerRectanglesScaleManualCorrection, eventTime, newScaleFactor.ToString("F4"));
            eventLogItem.Drawer = drawer;
            return eventLogItem;
        }
    }
}
