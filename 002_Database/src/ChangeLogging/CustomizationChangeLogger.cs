using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfCustomization class to generate event log entries with the
    /// changes between the passed WcfCustomization object and the old one.
    /// </summary>
    public static class CustomizationChangeLogger
    {
        /// <summary>
        /// Returns a List of WcfEventLogs containing change events for each property on the item that changed
        /// compared to the old item.
        /// </summary>
        /// <param name="update">The updated wcf customization whose changes will be logged as events.</param>
        /// <param name="old">The presumed unchanged wcf customization whose value will be compared to for changes.</param>
        /// <param name="info">Log info of the user triggering the change.</param>
        /// <returns>A list of WcfEventLog entries with change event data.</returns>
        public static List<WcfEventLog> LogChanges(this WcfCustomizationUpdate update, WcfCustomization old, LogInfo info)
        {
            List<WcfEventLog> eventLogs = new List<WcfEventLog>();
            // A new item produces Added. A delete takes priority even when no old item exists, so
            // deleting an unknown customization still logs Deleted.
            if (old == null && !update.Delete)
            {
                eventLogs.Add(CustomizationLogBuilder.Added(info.LogTime, info.EmployeeId,
                    update.Customization.ID, update.Customization.Name));
            }
            if (update.Delete)
            {
                eventLogs.Add(CustomizationLogBuilder.Deleted(info.LogTime, info.EmployeeId,
                    update.Customization.ID, update.Customization.Name));
            }
            else if (old != null)
            {
                // Name and data are compared only for an existing item that is not being deleted.
                if (old.Name != update.Customization.Name)
                {
                    eventLogs.Add(CustomizationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Customization.ID,
                        GUIStrings.Name, old.Name, update.Customization.Name));
                }
                if (old.SerializedData != update.Customization.SerializedData)
                {
                    // The serialized data is compared as a whole string. Only the fact that it
                    // changed is logged, not its contents.
                    eventLogs.Add(CustomizationLogBuilder.DataChanged(info.LogTime, info.EmployeeId, update.Customization.ID,
                        update.Customization.Name));
                }
            }
            return eventLogs;
        }
    }
}
