using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Builds Employee_Location_Profile event logs.
    /// </summary>
    public class Employee_Location_ProfileLogBuilder
    {
        #region Build EventLog Methods

        /// <summary>
        /// Inserts a row in EventLog table, for Profile changed.
        /// </summary>
        public static WcfEventLog ProfileChanged(
            DateTime? eventTime,
            int employeeId,
            int affectedEmployeeId,
            int locationId,
            int profileIdWas,
            string profileNameWas,
            int profileIdIs,
            string profileNameIs,
            int affectedEmployeeHomeLocationId,
            int locationParentId
        )
        {
            // The entry holds both the ids (DataIDWas/DataIDIs against the Profiles table) and the
            // names in Data. The names keep the entry readable after a profile is renamed or
            // removed.
            return new WcfEventLog
            {
                Action = LogActions.LocationProfileChanged,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                AffectedEmployeeId = affectedEmployeeId, // Employee the change is for.
                LocationSourceID = locationId, // Employee's Home Location for the Profile.
                ParentAffEmpID = affectedEmployeeHomeLocationId, // Employee's Home Location.
                ParentSourceID = locationParentId, // Employee's Home Location's Parent.
                DataType = EventLogDataTypes.Profiles, // DataIDIs & DataIDWas pertain to the Profiles table.
                DataIDIs = profileIdIs, // The new Profile for the Employee's Home Location.
                DataIDWas = profileIdWas, // The old Profile the Employee's Home Location.
                Data = EventLog.FormatDataFieldForChange(profileNameWas, profileNameIs), // Old Profile Name / New Profile Name
            };
        }

        #endregion
    }
}
