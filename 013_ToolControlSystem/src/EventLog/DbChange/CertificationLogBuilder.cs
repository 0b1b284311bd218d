using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for Certifications
    /// </summary>
    public static class CertificationLogBuilder
    {
        /// <summary>
        /// Created a new Wcf Event Log for a Certification being Added
        /// </summary>
        /// <param name="certificationId"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="language">The language for this Certification if any</param>
        /// <param name="certificationName">The Name of the Certification</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int certificationId,
            string language, string certificationName)
        {
            // DataFieldCreator chooses the format depending on whether a language is given, so
            // entries for certifications with and without a language differ in shape.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.CertificationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = DataFieldCreator(language, certificationName),
            };
        }
        /// <summary>
        /// Created a new Wcf Event Log for a Certification being Deleted
        /// </summary>
        /// <param name="certificationId"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="language">The language for this Certification if any</param>
        /// <param name="certificationName">The Name of the Certification</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int certificationId,
            string language, string certificationName)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.CertificationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = DataFieldCreator(language, certificationName),
            };
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Certification's Name Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="certificationId"></param>
        /// <param name="language">The language for this Certification if any</param>
        /// <param name="certificationNameWas">The Name of the Certification before the change</param>
        /// <param name="certificationNameIs">The Name of the Certification after the change</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int certificationId,
            string language,string certificationNameWas, string certificationNameIs)
        {
            // The arguments are passed in the order new then old, because DataFieldCreator takes
            // the current name first and the previous name as an optional last argument.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.CertificationNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = DataFieldCreator(language, certificationNameIs, certificationNameWas),
            };
        }
        /// <summary>
        /// Created a new Wcf Event Log for a Certification's PIN Required Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="certificationId"></param>
        /// <param name="language">The language for this Certification if any</param>
        /// <param name="certificationName">The Name of the Certification</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog PinRequiredChanged(DateTime? eventTime, int employeeId, int certificationId,
            string language, string certificationName, bool isEnabled)
        {
            // The flag is expressed through two distinct Actions, and Data keeps the same
            // name/language format as Added.
            return new Wcf.WcfEventLog
            {
                Action = isEnabled
                        ? LogActions.CertificationPinRequiredEnabled
                        : LogActions.CertificationPinRequiredDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = DataFieldCreator(language, certificationName),
            };
        }

        /// <summary>
        /// Whitespace-only and null languages are treated as no language. A null
        /// certificationNameWas means a plain name entry rather than a change, so a real previous
        /// name of null cannot be logged as a change.
        /// </summary>
        private static string DataFieldCreator(string language, string certificationNameIs,
            string certificationNameWas = null)
        {
            if (String.IsNullOrWhiteSpace(language))
            {

                if (certificationNameWas == null)
                    return certificationNameIs;
                return EventLog.FormatDataFieldForChange(certificationNameWas, certificationNameIs);

            }

            // With a language, the language becomes the label, for example language "fr" with a
            // name labelled by "fr", or a was/is change labelled by "fr".
            if (certificationNameWas == null)
                return EventLog.FormatDataFieldForNameWithLabel(language, certificationNameIs);
            return EventLog.FormatDataFieldForChangeWithLabel(language, certificationNameWas, certificationNameIs);
        }
    }
}
