/*
 * Builds WcfEventLog entries that record changes to profiles, with one static factory per kind of
 * change. Each factory only returns the entry for a caller to send or store. Every entry is filed
 * under EventLog.ROOT_LOCATION_ID with DataType Profiles, and a null eventTime becomes the current
 * UTC time. The factories differ in four ways: the LogActions value, which ID slots they fill,
 * whether they map an employee ID of -1 to null, and how they build the Data text. For changes,
 * the Data text comes from EventLog's shared formatting helpers.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ProfileLogBuilder
    {
        #region Static Public methods

        /// <summary>
        /// Records a new profile, with its name as plain Data. An employeeId of -1 is stored as a
        /// null EmployeeId, so an entry can be logged without an acting employee. Any other value,
        /// including 0, is kept as is.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = (employeeId == -1)
                    ? null
                    : (int?)employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        /// <summary>
        /// Unlike Added, this copies employeeId straight into EmployeeId, so a -1 here is logged as
        /// -1 rather than null.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        /// <summary>
        /// The old profile ID goes in DataIDWas and the new one in DataIDIs. Both names are
        /// combined by FormatDataFieldForChange in was-then-new order, so swapping the name
        /// arguments reverses the recorded direction. employeeId is stored as given, with no -1
        /// mapping.
        /// </summary>
        public static WcfEventLog Migrated(DateTime? eventTime, int employeeId, int profileId, int newProfileId, string profileName, string newProfileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileMigrated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDWas = profileId,
                DataIDIs = newProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, newProfileName)
            };
        }

        /// <summary>
        /// Only DataIDIs is set, because the profile keeps its ID. The old and new names go through
        /// FormatDataFieldForChange in that order. employeeId is stored as given.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int profileId, string profileNameWas, string profileNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForChange(profileNameWas, profileNameIs)
            };
        }

        /// <summary>
        /// The permission's enum name labels the profile name in Data. Enum.GetName returns null
        /// for a value with no defined name in Permissions, such as an undefined number or a
        /// combination of flags, so such a task reaches the formatter as a null label. employeeId
        /// -1 becomes null, as in Added.
        /// </summary>
        public static WcfEventLog PermissionEnabled(DateTime? eventTime, int employeeId, int profileId, string profileName, Permissions task)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfilePermissionEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = (employeeId == -1)
                    ? null
                    : (int?)employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForNameWithLabel(Enum.GetName(typeof(Permissions), task), profileName)
            };
        }

        /// <summary>
        /// Mirrors PermissionEnabled and differs only in the LogActions value, so the two need to
        /// be kept in step when either changes.
        /// </summary>
        public static WcfEventLog PermissionDisabled(DateTime? eventTime, int employeeId, int profileId, string profileName, Permissions task)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfilePermissionDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = (employeeId == -1)
                    ? null
                    : (int?)employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForNameWithLabel(Enum.GetName(typeof(Permissions), task), profileName)
            };
        }

        /// <summary>
        /// The granting profile goes in DataIDIs and the target profile in DataIDWas, so readers of
        /// these entries must take DataIDWas as the target, not as an earlier ID. The two names go
        /// to FormatDataFieldForChange with the granting profile's name first.
        /// </summary>
        public static WcfEventLog ProfileGrantingEnabled(DateTime? eventTime, int employeeId, int profileId, int targetProfileId, string profileName, string targetProfileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileGrantingEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = (employeeId == -1)
                    ? null
                    : (int?)employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                DataIDWas = targetProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, targetProfileName)
            };
        }

        /// <summary>
        /// Uses the same field layout as ProfileGrantingEnabled, including the target in DataIDWas.
        /// Only the action differs.
        /// </summary>
        public static WcfEventLog ProfileGrantingDisabled(DateTime? eventTime, int employeeId, int profileId, int targetProfileId, string profileName, string targetProfileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileGrantingDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = (employeeId == -1)
                    ? null
                    : (int?)employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                DataIDWas = targetProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, targetProfileName)
            };
        }

        /// <summary>
        /// Takes no employee ID, so EmployeeId is always null and the entry carries only the
        /// profile's ID and name.
        /// </summary>
        public static WcfEventLog ProtectedBitCorrection(DateTime? eventTime, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = LogActions.ProfileProtectedBitCorrection,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        #endregion
    }
}
