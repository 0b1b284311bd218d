using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Builds EmployeeGroup event logs.
    /// </summary>
    public class Employee_GroupLogBuilder
    {
        #region Build EventLog Methods

        /// <summary>
        /// Inserts a row in EventLog table, for EmployeeGroup being added.
        /// </summary>
        public static WcfEventLog Added(
            DateTime? eventTime,
            int employeeId,
            int affectedEmployeeId,
            int groupId,
            int affectedEmployeeHomeLocationId,
            int groupHomeLocationId
        )
        {
            // The acting employee, affected employee, group and the two home locations are
            // recorded. No location id is written.
            return new WcfEventLog
            {
                Action = LogActions.EmployeeGroupAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = affectedEmployeeId, // Employee added to the group.
                GroupID = groupId, // Group employee was added to.
                ParentAffEmpID = affectedEmployeeHomeLocationId, // Employee's Home Location.
                ParentGroupID = groupHomeLocationId, // Group's Home Location.
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for EmployeeGroup being deleted.
        /// </summary>
        public static WcfEventLog Deleted(
            DateTime? eventTime,
            int employeeId,
            int groupId,
            int locationId,
            int affectedEmployeeHomeLocationId,
            int groupHomeLocationId
        )
        {
            // Mirrors Added, with no AffectedEmployeeId set. The locationId argument is not copied
            // into the entry.
            return new WcfEventLog
            {
                Action = LogActions.EmployeeGroupDeleted,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                GroupID = groupId, // Group employee was removed from.
                ParentAffEmpID = affectedEmployeeHomeLocationId, // Employee's Home Location.
                ParentGroupID = groupHomeLocationId, // Group's Home Location.
            };
        }

        #endregion
    }
}
