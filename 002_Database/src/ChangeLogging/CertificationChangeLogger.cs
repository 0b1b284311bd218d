/*
 * Builds event-log entries for a certification save, where the name is per-language custom text
 * rather than a single string. Deletion and addition log one entry per active language string, and
 * edits log one entry per changed language.
 */
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace Database.ChangeLogging
{
    public static class CertificationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfCertification update, WcfCertification old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // The delete path reads old.CustomText, so a stored certification must exist whenever
            // Delete is set.
            if (update.Delete)
                foreach (var t in CustomTextChangeLogger.LogActiveStrings(old.CustomText))
                    logs.Add(CertificationLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, t.Language, t.NewText));
            else
            {
                if (update.CustomText != null)
                {
                    if (old == null)
                        foreach (var added in CustomTextChangeLogger.LogActiveStrings(update.CustomText))
                            logs.Add(CertificationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, added.Language, added.NewText));
                    else foreach (var nameChanged in CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText))
                            logs.Add(CertificationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, nameChanged.Language, nameChanged.OldText, nameChanged.NewText));
                }
                // Runs even when CustomText is null, and the old certification's text is then used,
                // so callers must supply text for new certifications.
                if (old == null || update.PinRequired != old.PinRequired)
                {
                    // ToString reduces the text to one name and returns its language through the
                    // out parameter, so the PinRequired entry carries a single name, not one per
                    // language.
                    var name = (update.CustomText ?? old.CustomText).ToString(out var language);
                    logs.Add(CertificationLogBuilder.PinRequiredChanged(info.LogTime, info.EmployeeId, update.Id, language, name, update.PinRequired));
                }
            }
            return logs;
        }
    }
}
