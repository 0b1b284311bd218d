/*
 * Builds event-log entries for changes to a verification: creation and deletion, name, description
 * and custom text, image and sound updates, and the dual-user and image-capture switches. Every
 * entry is typed Verifications, carries the verification id as DataIDIs, sits under the root
 * location, and uses the current UTC time when eventTime is null. The methods differ in the action
 * they choose and in how they build Data. Data is either the plain name, an old/new pair labelled
 * with the name, or new text labelled with the name and language.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class VerificationLogBuilder
    {
        /// <summary>
        /// Data is the verification name as given.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int verificationId, string verificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }

        /// <summary>
        /// Same shape as Added, with the delete action.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int verificationId, string verificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }

        /// <summary>
        /// The label is the verification name, not a language, so Data pairs the old and new
        /// descriptions under that name.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int verificationId, string verificationName, string descriptionWas, string descriptionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationDescriptionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(verificationName, descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Only the fact of an image update is logged. Data holds just the name, not the image.
        /// </summary>
        public static WcfEventLog ImageUpdatedChanged(DateTime? eventTime, int employeeId, int verificationId, string verificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationImageUpdatedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }

        /// <summary>
        /// The label joins the name and the language in parentheses; for example, name "Torque" and
        /// language "en" give "Torque(en)". This label is paired with the new text only, so the
        /// previous text is not recorded.
        /// </summary>
        public static WcfEventLog CustomTextChanged(DateTime? eventTime, int employeeId, int verificationId, string verificationName, string language, string messageIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationCustomTextChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = EventLog.FormatDataFieldForNameWithLabel(verificationName + "(" + language + ")", messageIs)
            };
        }

        /// <summary>
        /// verificationName serves as the label, while nameWas and nameIs form the change pair.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int verificationId, string verificationName, string nameWas, string nameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(verificationName, nameWas, nameIs)
            };
        }

        /// <summary>
        /// Like ImageUpdatedChanged, this records only that the sound changed, with the name in
        /// Data.
        /// </summary>
        public static WcfEventLog SoundUpdatedChanged(DateTime? eventTime, int employeeId, int verificationId, string verificationName)
        {
            return new WcfEventLog
            {
                Action = LogActions.VerificationSoundUpdatedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }

        /// <summary>
        /// The new value picks the action: true gives VerificationDualUserEnabled and false gives
        /// VerificationDualUserDisabled. The boolean itself is not stored in Data.
        /// </summary>
        public static WcfEventLog DualUserVerifyChanged(DateTime? eventTime, int employeeId, int verificationId, bool newValue, string verificationName)
        {
            return new WcfEventLog
            {
                Action = newValue ? LogActions.VerificationDualUserEnabled : LogActions.VerificationDualUserDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }

        /// <summary>
        /// Same pattern as DualUserVerifyChanged, for image capture: true gives
        /// VerificationImageCaptureEnabled and false gives VerificationImageCaptureDisabled.
        /// </summary>
        public static WcfEventLog ImageCaptureChanged(DateTime? eventTime, int employeeId, int verificationId, bool newValue, string verificationName)
        {
            return new WcfEventLog
            {
                Action = newValue ? LogActions.VerificationImageCaptureEnabled : LogActions.VerificationImageCaptureDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Verifications,
                DataIDIs = verificationId,
                Data = verificationName
            };
        }
    }
}
