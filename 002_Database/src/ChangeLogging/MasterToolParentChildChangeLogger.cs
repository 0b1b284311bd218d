/*
 * Logs changes to a parent-child link between master tools, identified by parent, child and
 * generic location. A null previous state logs Added and then compares against a record built with
 * the same keys and the fixed arguments 1 and null, so quantities are logged only where they
 * differ from whatever that constructor sets. Each quantity entry carries a localized label and
 * both values.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace Database.ChangeLogging
{
    public static class MasterToolParentChildChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfMasterToolParentChild update, WcfMasterToolParentChild old, LogInfo info)
        {
            List<WcfEventLog> events = new List<WcfEventLog>();

            if (old == null)
            {
                events.Add(MasterToolParentChildLogBuilder.Added(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId));
                old = new WcfMasterToolParentChild(update.ParentId, update.ChildId, update.LocationGenericsId, 1, null);
            }

            // Quantities are passed as they are, leaving formatting of nulls to the builder.
            if (old.MinQuantity != update.MinQuantity)
            {
                events.Add(MasterToolParentChildLogBuilder.MinQuantityChanged(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId, GUIStrings.MinQuantity, old.MinQuantity, update.MinQuantity));
            }

            if (old.ReloadQuantity != update.ReloadQuantity)
            {
                events.Add(MasterToolParentChildLogBuilder.ReloadQuantityChanged(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId, GUIStrings.ReloadQuantity, old.ReloadQuantity, update.ReloadQuantity));
            }

            return events;

        }
    }
}
