using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Builds Group event logs.
    /// </summary>
    public static class GroupLogBuilder
    {
        #region Build EventLog Methods

        /// <summary>
        /// Inserts a row in EventLog table, for Group being added.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int groupId, int groupHomeId)
        {
            // A null eventTime means "now" in UTC. A caller passing a local DateTime stores it as
            // given, unconverted.
            return new WcfEventLog
            {
                Action = LogActions.GroupAddedChange,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = groupHomeId // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for Group being Deactivated.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int groupId, int groupHomeId)
        {
            // Same shape as Added, so only Action tells deactivation apart from creation.
            return new WcfEventLog
            {
                Action = LogActions.GroupDeactivated,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = groupHomeId // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for Group being Reactivated.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int groupId, int groupHomeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.GroupReactivated,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = groupHomeId // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for Group HomeLocation added.
        /// </summary>
        public static WcfEventLog HomeLocationAdded(DateTime? eventTime, int employeeId, int groupId, int homeLocationIdIs)
        {
            // The new home location goes into the group, destination and destination-parent fields
            // alike. This lets filters on any of those location columns find the entry.
            return new WcfEventLog
            {
                Action = LogActions.GroupHomeLocationAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = homeLocationIdIs, // Group's Home Location.
                LocationDestID = homeLocationIdIs, // Group's Home Location.
                ParentDestID = homeLocationIdIs // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for Group HomeLocation removed.
        /// </summary>
        public static WcfEventLog HomeLocationRemoved(DateTime? eventTime, int employeeId, int groupId, int homeLocationIdWas)
        {
            // Uses the previous home location in all three location fields, because after removal
            // the group has no current home to record.
            return new WcfEventLog
            {
                Action = LogActions.GroupHomeLocationRemoved,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = homeLocationIdWas, // Group's Home Location.
                LocationDestID = homeLocationIdWas, // Group's Home Location.
                ParentDestID = homeLocationIdWas // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for Group Name changed.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int groupId, int groupHomeId, string nameWas, string nameIs)
        {
            // Data holds old and new names in one field via FormatDataFieldForChange. The old name
            // comes first, as in the other change entries.
            return new WcfEventLog
            {
                Action = LogActions.GroupNameChange,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = groupId, // Group the change is for.
                ParentGroupID = groupHomeId, // Group's Home Location.
                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs), // Old Name / New Name
            };
        }

        #endregion
    }
}
