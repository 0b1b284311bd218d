/*
 * Builds event-log entries for a tool moving through an in-process workflow. The LogActions value
 * for each step is exposed as a property, so callers can pick one and pass it to LogBuilder.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ToolsInProcessLogBuilder
    {
        /// <summary>
        /// Each property returns one fixed LogActions value. LogBuilder accepts any action, not
        /// only these.
        /// </summary>
        public static LogActions DroppedOff => LogActions.ToolInProcessDroppedOff;
        public static LogActions PickedUp => LogActions.ToolInProcessPickedUp;
        public static LogActions Delivering => LogActions.ToolInProcessDelivering;
        public static LogActions WaitingToBeReceived => LogActions.ToolInProcessWaitingToBeReceived;
        public static LogActions Received => LogActions.ToolInProcessReceived;
        public static LogActions Confirmed => LogActions.ToolInProcessConfirmed;
        public static LogActions Completed => LogActions.ToolInProcessCompleted;
        public static LogActions NotConfirmed => LogActions.ToolInProcessNotConfirmed;

        /// <summary>
        /// The originator is recorded as the affected employee, with their home location in
        /// ParentAffEmpID, while respEmployeeId is the acting employee. When personalToolId is
        /// non-null, the entry is typed PersonalTool with that id as DataIDIs. Otherwise it is
        /// typed Tools and DataIDIs is null, which leaves toolId to identify the tool. The process
        /// location becomes the destination, and tag goes to Data.
        /// </summary>
        public static WcfEventLog LogBuilder(LogActions action, DateTime? eventTime, int originatorEmployeeId, int originatorHomeLocationId, int? toolId, int? personalToolId, int? toolDeviceId, int toolHomeLocationId, int toolHomeLocationParentId, int respEmployeeId, int processLocationId, int processLocationParentId, string tag)
        {
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = respEmployeeId,
                ToolId = toolId,
                DeviceID = toolDeviceId,
                DataType = personalToolId != null ? EventLogDataTypes.PersonalTool : EventLogDataTypes.Tools,
                DataIDIs = personalToolId,
                LocationSourceID = toolHomeLocationId,
                ParentSourceID = toolHomeLocationParentId,
                AffectedEmployeeId = originatorEmployeeId,
                ParentAffEmpID = originatorHomeLocationId,
                LocationDestID = processLocationId,
                ParentDestID = processLocationParentId,
                Data = tag
            };
        }
    }
}
