/*
 * Builds the log entries for changes to an employee record. Every factory names the acting
 * employee in EmployeeId, the changed employee in AffectedEmployeeId, and a home location id in
 * ParentAffEmpID. Text-valued changes turn old and new values into Data through
 * EventLog.FormatDataFieldForChange, while entries such as photo, cell phone, carrier or
 * reactivation leave Data unset. Four factories take a non-nullable DateTime and copy it directly;
 * the rest fall back to DateTime.UtcNow when eventTime is null.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class EmployeeLogBuilder
    {
        /// <summary>
        /// Records only who created whom and the employee's home; no employee details go into Data.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeAddedChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }

        /// <summary>
        /// Both shift ids and both shift names are kept. The ids go to DataIDWas and DataIDIs under
        /// EventLogDataTypes.Shifts, and the names are formatted into Data. Either id may be null
        /// and is then stored as null.
        /// </summary>
        public static WcfEventLog ShiftChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                int? shiftIdWas, int? shiftIdIs, string shiftNameWas, string shiftNameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeShiftChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                DataType = EventLogDataTypes.Shifts,
                DataIDIs = shiftIdIs,
                DataIDWas = shiftIdWas,
                Data = EventLog.FormatDataFieldForChange(shiftNameWas, shiftNameIs)
            };
        }

        /// <summary>
        /// Unlike ShiftChanged, no DataType or ids are set; the change lives only in Data.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                string nameWas, string nameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.EmployeeNameChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs),
            };
        }

        /// <summary>
        /// No image data is logged; the entry only marks that the photo changed.
        /// </summary>
        public static WcfEventLog ImageUpdatedChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeePhotoChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }


        /// <summary>
        /// The one home location id is written into ParentAffEmpID, LocationDestID and ParentDestID
        /// alike. It appears both as the employee's home and as the destination location and its
        /// parent.
        /// </summary>
        public static WcfEventLog HomeLocationAdded(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationIdIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeHomeLocationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = homeLocationIdIs,
                LocationDestID = homeLocationIdIs,
                ParentDestID = homeLocationIdIs,
            };
        }

        /// <summary>
        /// Mirrors HomeLocationAdded using the removed location. The old id still fills the
        /// destination fields, not the source fields.
        /// </summary>
        public static WcfEventLog HomeLocationRemoved(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationIdWas)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeHomeLocationRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = homeLocationIdWas,
                LocationDestID = homeLocationIdWas,
                ParentDestID = homeLocationIdWas,
            };
        }

        /// <summary>
        /// The old and new email addresses both reach Data through the shared change formatter.
        /// </summary>
        public static WcfEventLog EmailChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                string emailWas, string emailIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.EmployeeEmailChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                Data = EventLog.FormatDataFieldForChange(emailWas, emailIs),
            };
        }

        /// <summary>
        /// Uses the nullable time with the UtcNow fallback, unlike Deactivated below.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }

        /// <summary>
        /// Takes a non-nullable DateTime, so the caller must supply the time. There is no UtcNow
        /// fallback, and a default(DateTime) argument is stored as is.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeDeactivated,
                EventTime = eventTime,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }

        /// <summary>
        /// Logged under LogActions.EmployeeNumberChange. As in Deactivated, eventTime is required
        /// and copied directly.
        /// </summary>
        public static WcfEventLog CustomIdChanged(DateTime eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                string customIdWas, string customIdIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeNumberChange,
                EventTime = eventTime,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                Data = EventLog.FormatDataFieldForChange(customIdWas, customIdIs)
            };
        }

        /// <summary>
        /// Follows the same pattern as EmailChanged and NameChanged, with the old and new usernames
        /// formatted into Data.
        /// </summary>
        public static WcfEventLog UsernameChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                string usernameWas, string usernameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeUserNameChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                Data = EventLog.FormatDataFieldForChange(usernameWas, usernameIs),
            };
        }

        /// <summary>
        /// The phone number is not recorded; only the action, the people and the time are. As in
        /// CarrierChanged, eventTime is required.
        /// </summary>
        public static WcfEventLog CellPhoneChanged(DateTime eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeCellPhoneChange,
                EventTime = eventTime,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }

        public static WcfEventLog CarrierChanged(DateTime eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeCarrierChange,
                EventTime = eventTime,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
            };
        }

        /// <summary>
        /// nameWas and nameIs are the old and new values for this change and are formatted into
        /// Data like the other text changes.
        /// </summary>
        public static WcfEventLog LanguageChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeId,
                                                string nameWas, string nameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeLanguageChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeId,
                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs),
            };
        }
    }
}
