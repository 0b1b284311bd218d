using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfVerification class to generate event log entries with
    /// the changes between the passed WcfVerification object and the old one.
    /// </summary>
    public static class VerificationChangeLogger
    {
        /// <summary>
        /// A null old record logs one Added entry; otherwise one entry per changed field.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfVerification update, WcfVerification old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(VerificationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                return logs;
            }

            if (update.Name != old.Name)
                logs.Add(VerificationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Name, update.Name));
            if (update.Description != old.Description)
                logs.Add(VerificationLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Description, update.Description));
            if (update.ImageUpdated != old.ImageUpdated)
                logs.Add(VerificationLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
            if (update.SoundUpdated != old.SoundUpdated)
                logs.Add(VerificationLogBuilder.SoundUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
            // Custom text changes are skipped when either side has no text.
            if (update.CustomText != null && old.CustomText != null)
                foreach (var textChanged in CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText))
                    logs.Add(VerificationLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, textChanged.Language, textChanged.NewText));
            if (update.DualUserVerify != old.DualUserVerify)
                logs.Add(VerificationLogBuilder.DualUserVerifyChanged(info.LogTime, info.EmployeeId, update.Id, update.DualUserVerify, update.Name));
            if (update.ImageCapture != old.ImageCapture)
                logs.Add(VerificationLogBuilder.ImageCaptureChanged(info.LogTime, info.EmployeeId, update.Id, update.ImageCapture, update.Name));
            return logs;
        }
    }
}
