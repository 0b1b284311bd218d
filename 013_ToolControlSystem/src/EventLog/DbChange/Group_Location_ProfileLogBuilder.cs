using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Builds Group event logs.
    /// </summary>
    public class Group_Location_ProfileLogBuilder
    {
        #region Build EventLog Methods

        /// <summary>
        /// Inserts a row in EventLog table, for Profile changed.
        /// </summary>
        public static WcfEventLog ProfileChanged(
            DateTime? eventTime,
            int employeeId,
            int affectedGroupId,
            int groupHomeLocationId,
            int locationId,
            int locationParentId,
            int profileIdWas,
            string profileNameWas,
            int profileIdIs,
            string profileNameIs
        )
        {
            // This uses the same action as the employee profile change. GroupID being set, rather
            // than AffectedEmployeeId, is what marks it as a group entry.
            return new WcfEventLog
            {
                Action = LogActions.LocationProfileChanged,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the change.
                GroupID = affectedGroupId, // Group the Profile is for.
                ParentGroupID = groupHomeLocationId, // Group's Home Location.
                LocationSourceID = locationId, // Group's Home Location (Profile is associated with Location / Parent Location).
                ParentSourceID = locationParentId, // Group's Home Location's Parent (Profile is associated with Location / Parent Location).
                DataType = EventLogDataTypes.Profiles, // DataIDIs & DataIDWas pertain to the Profiles table.
                DataIDIs = profileIdIs, // The new Profile for the Group's Home Location.
                DataIDWas = profileIdWas, // The old Profile the Group's Home Location.
                Data = EventLog.FormatDataFieldForChange(profileNameWas, profileNameIs), // Old Profile Name / New Profile Name
            };
        }

        #endregion
    }
}
