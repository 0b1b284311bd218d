/*
 * Logs only the creation and deletion of units. An edit to an existing unit that is not marked for
 * deletion produces no events.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Change Logging for Unit Edits
    /// </summary>
    public static class UnitChangeLogger
    {
        /// <summary>
        /// Logs Changes but not specific changes. General Changes Only
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old"></param>
        /// <returns>list of events</returns>
        public static List<WcfEventLog> LogChanges(
            this WcfUnit update,
            WcfUnit old,
            LogInfo info)
        {
            var events = new List<WcfEventLog>();
            // A null old state means a new unit: one Added event is made for each active custom
            // text string, each with its language and text.
            if (old == null)
            {
                if (update.CustomText != null)
                {
                    var changedText = CustomTextChangeLogger.LogActiveStrings(update.CustomText);
                    foreach (var ct in changedText)
                    {
                        events.Add(UnitLogBuilder.Added(
                            info.LogTime,
                            info.EmployeeId,
                            update.Id,
                            ct.Language,
                            ct.NewText));
                    }
                }
                // Returns early so a new unit is never also checked for deletion.
                return events;
            }
            // On delete, the events come from the old unit's strings. The old text travels in the
            // entry's NewText field.
            if (update.Delete)
            {
                if (old.CustomText != null)
                {
                    var deletedText = CustomTextChangeLogger.LogActiveStrings(old.CustomText);
                    foreach (var ct in deletedText)
                    {
                        events.Add(UnitLogBuilder.Deleted(
                            info.LogTime,
                            info.EmployeeId,
                            update.Id,
                            ct.Language,
                            ct.NewText));
                    }
                }
            }
            // An existing unit without the Delete flag, or one with no custom text, returns an
            // empty list.
            return events;
        }
    }
}
