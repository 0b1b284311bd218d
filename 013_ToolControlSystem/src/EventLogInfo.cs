/*
 * Holds a device's location ids, the current employee, and the session's work location,
 * sub-location and work order, and stamps them into WcfEventLog records. StartSession sets a
 * session id and the work location data. UpdateWorkLocationData replaces that data and keeps the
 * id. EndSession clears all of it, and Clear also drops the employee. The CreateEventLog methods
 * read this shared state when they are called, so events built after EndSession carry no session
 * or destination fields. LogInfo and WorkLocationDisplayString render the state as text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem
{
    [Serializable]
    [DataContract]
    public class EventLogInfo : Interfaces.ILoggable
    {
        /// <summary>
        /// Reference point for session ids. StartSession and GetDateTimeFromSessionId both count
        /// seconds from it, so an id converts back to its start time.
        /// </summary>
        [NonSerialized]
        private static readonly DateTime BaseDateTime = new DateTime(2019, 1, 1);

        public static DateTime GetDateTimeFromSessionId(int sessionId)
        {
            // Example: sessionId 86400 gives one day after BaseDateTime. The result has Kind
            // Unspecified, but because StartSession measures from UtcNow it stands for a UTC time.
            return BaseDateTime.AddSeconds(sessionId);
        }


        [DataMember]
        public WcfLocation WorkLocation { get; private set; }

        [DataMember]
        public WcfLocationGeneric LocationGeneric { get; private set; }

        /// <summary>
        /// The device ids are set from outside and are not cleared by EndSession or Clear.
        /// </summary>
        [DataMember]
        public int DeviceLocationId { get; set; }

        [DataMember]
        public int DeviceParentLocationId { get; set; }

        [DataMember]
        public Int32? CurrentEmployeeId { get; set; }

        [DataMember]
        public Int32? WorkLocationParentId { get; private set; }

        [DataMember]
        public string WorkOrder { get; private set; }

        /// <summary>
        /// Holds a value only between StartSession and EndSession or Clear.
        /// </summary>
        [DataMember]
        public Int32? SessionID { get; private set; }



        public void StartSession(Int32? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric subLocation, string workOrder)
        {
            // The int cast truncates toward zero, so sessions started within the same second share
            // an id. The int range covers about 68 years after BaseDateTime.
            SessionID = (int)(DateTime.UtcNow - BaseDateTime).TotalSeconds;
            WorkLocation = workLocation;
            WorkLocationParentId = workLocationParentId;
            LocationGeneric = subLocation;
            WorkOrder = workOrder;
        }

        /// <summary>
        /// Unlike StartSession, this keeps the current SessionID, so the new location data belongs
        /// to the same session.
        /// </summary>
        public void UpdateWorkLocationData(Int32? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric subLocation, string workOrder)
        {
            WorkLocation = workLocation;
            WorkLocationParentId = workLocationParentId;
            LocationGeneric = subLocation;
            WorkOrder = workOrder;
        }

        public void EndSession()
        {
            SessionID = null;
            WorkLocation = null;
            WorkLocationParentId = null;
            LocationGeneric = null;
            WorkOrder = null;
        }

        /// <summary>
        /// eventTime falls back to UtcNow when null, and employeeIdOverride takes precedence over
        /// CurrentEmployeeId. The device location is both the source and DeviceID, and the
        /// session's work location data becomes the destination.
        /// </summary>
        public WcfEventLog CreateEventLogDevice(LogActions action, DateTime? eventTime, string data = null, Int32? employeeIdOverride = null)
        {
            WcfEventLog newEvent = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,

                // Location ID's needed to route to tree items
                LocationSourceID = DeviceLocationId,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = employeeIdOverride ?? CurrentEmployeeId,

                // sess for work location info
                LocationDestID = WorkLocation?.Id,
                ParentDestID = WorkLocationParentId,
                LocationGenericID = LocationGeneric?.Id,
                WorkOrder = WorkOrder,

                Data = data,
                SessionID = SessionID,
                DeviceID = DeviceLocationId
            };

            return newEvent;
        }

        /// <summary>
        /// Creates a Device Action for the provided action and time, where the action occured after the employee has their work
        /// location set to None.
        /// </summary>
        public WcfEventLog CreateEventLogDeviceLoggedOut(LogActions action, DateTime? eventTime, string data = null)
        {
            // This record sets no employee, destination, generic location, work order or session
            // fields.
            WcfEventLog newEvent = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = DeviceLocationId,
                ParentSourceID = DeviceParentLocationId,
                Data = data,
                DeviceID = DeviceLocationId
            };

            return newEvent;
        }
        /// <summary>
        /// The source location is the tool's home location rather than the device. ParentSourceID
        /// stays the device's parent, and destination, employee and session come from the current
        /// state.
        /// </summary>
        public WcfEventLog CreateEventLogForToolInDevice(LogActions action, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawerNumber, string data = null)
        {
            WcfEventLog newEvent = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                ToolId = toolId,
                LocationSourceID = toolHomeLocationId,
                Drawer = drawerNumber,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = CurrentEmployeeId,
                LocationDestID = WorkLocation?.Id,
                ParentDestID = WorkLocationParentId,
                LocationGenericID = LocationGeneric?.Id,
                WorkOrder = WorkOrder,
                Data = data,
                SessionID = SessionID,
                DeviceID = DeviceLocationId
            };

            return newEvent;
        }

        /// <summary>
        /// Destination and work order come from the arguments, which record where the tool was
        /// issued, instead of from the current session. Employee and SessionID are still taken from
        /// the current state.
        /// </summary>
        public WcfEventLog CreateEventLogForPreviouslyIssuedToolInDevice(LogActions action, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawerNumber,
            int? issuedLocationId, int? issuedLocationParentId, int? issuedGenericId, string workOrder, string data = null)
        {
            WcfEventLog newEvent = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                ToolId = toolId,
                Drawer = drawerNumber,
                LocationSourceID = toolHomeLocationId,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = CurrentEmployeeId,
                LocationDestID = issuedLocationId,
                ParentDestID = issuedLocationParentId,
                LocationGenericID = issuedGenericId,
                WorkOrder = workOrder,
                Data = data,
                SessionID = SessionID,
                DeviceID = DeviceLocationId
            };

            return newEvent;
        }

        /// <summary>
        /// Resets the employee and the session state. The device location ids are kept.
        /// </summary>
        public void Clear()
        {
            CurrentEmployeeId = null;

            EndSession();
        }

        /// <summary>
        /// The two device ids always appear; the other fields appear only when non-null. Example:
        /// "DeviceLocationId = 4; DeviceParentLocationId = 1; SessionID = 500; ".
        /// </summary>
        public string LogInfo()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(
                string.Format("{0} = {1}; ", "DeviceLocationId", DeviceLocationId)
                );

            builder.Append(
                string.Format("{0} = {1}; ", "DeviceParentLocationId", DeviceParentLocationId)
                );

            if (CurrentEmployeeId != null)
            {
                builder.Append(
                    string.Format("{0} = {1}; ", "CurrentEmployeeId", CurrentEmployeeId.Value)
                    );
            }
            if (WorkLocation != null)
            {
                builder.Append(
                    string.Format("{0} = {1} / {2}; ", "WorkLocation", WorkLocation.Id, WorkLocation.DisplayName)
                    );
            }

            if (WorkLocationParentId != null)
            {
                builder.Append(
                    string.Format("{0} = {1}; ", "WorkLocationParentId", WorkLocationParentId.Value)
                    );
            }

            if (LocationGeneric != null)
            {
                builder.Append(
                    string.Format("{0} = {1} / {2}; ", "LocationGeneric", LocationGeneric.Id, LocationGeneric.DisplayName)
                    );
            }

            if (WorkOrder != null)
            {
                builder.Append("WorkOrder = " + WorkOrder + "; ");
            }

            if (SessionID != null)
            {
                builder.Append(
                    string.Format("{0} = {1}; ", "SessionID", SessionID.Value)
                    );
            }

            return builder.ToString();
        }

        /// <summary>
        /// Joins the work location name, the generic location name and the work order with " / ",
        /// skipping any that are null. Example: only a generic location "Engine" and work order
        /// "W17" give "Engine / W17". With none set, the result is empty.
        /// </summary>
        public string WorkLocationDisplayString
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                // This flag tracks whether a part has been written, so a separator goes only
                // between parts and never at the start.
                bool hasPriorValue = false;

                if (WorkLocation != null)
                {
                    builder.Append(WorkLocation.DisplayName);
                    hasPriorValue = true;
                }
                if (LocationGeneric != null)
                {
                    if (hasPriorValue)
                    {
                        builder.Append(" / ");
                    }
                    builder.Append(LocationGeneric.DisplayName);
                    hasPriorValue = true;
                }
                if (WorkOrder != null)
                {
                    if (hasPriorValue)
                    {
                        builder.Append(" / ");
                    }
                    builder.Append(WorkOrder);
                    hasPriorValue = true;
                }
                return builder.ToString();
            }
        }
    }
}
