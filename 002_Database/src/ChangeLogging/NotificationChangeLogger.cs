/*
 * Turns one notification update into event-log entries describing what changed, for e-mail and for
 * text messages separately. LogChanges first resolves the parent locations that every entry
 * carries: the source location's parent, and the home location of the destination employee or
 * group. It then takes one of three paths. A deleted update logs everything it holds as removed,
 * an update with no previous state logs everything as added, and otherwise the old and new
 * checkboxes and status lists are compared. Per-status entries go through ProcessStatusList, which
 * appends to the same list that LogChanges returns.
 */
using System.Collections.Generic;
using System.Linq;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class NotificationChangeLogger
    {
        /// <summary>
        /// Which entry ProcessStatusList writes for each status of a list.
        /// </summary>
        private enum NotificationLogTypes
        {
            EmailAdded,
            EmailDeleted,
            TextAdded,
            TextDeleted
        }

        /// <summary>
        /// Returns all notification changes between the update and the info.
        /// If no previous is specified, assume adding new.
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old">The previous state the Notification was in before it was updated. If null, assume adding new</param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(this WcfNotificationUpdate update /* new state */, WcfNotificationUpdate old, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();
            LocationTreeDb ltDb = new LocationTreeDb(info.DbConnection);
            // The parent location is looked up once and passed unchanged to every entry on all
            // three paths.
            int parentLocationId = ltDb.GetParentLocationLoggingForLocationId(update.SourceLocationId);
            // Exactly one of these ends up set, depending on whether the destination is an
            // employee or a group; the other stays null, and both are passed to every entry.
            int? parentEmployeeId = null, parentGroupId = null;
            // An employee destination takes precedence: when DestEmployeeId is set, the group is
            // not read even if DestGroupId also has a value.
            if (update.DestEmployeeId != null)
            {
                var empgetter = new WcfEmployeeGetter(info.DbConnection, null, null);
                var emp = empgetter.GetByPrimaryKey(update.DestEmployeeId.Value);
                parentEmployeeId = emp.HomeLocationId;
            }
            else
            {
                var grpgetter = new WcfGroupGetter(info.DbConnection, null, null);
                // When DestEmployeeId is null, DestGroupId must hold a value; .Value on a null
                // DestGroupId throws InvalidOperationException before anything is logged.
                var grp = grpgetter.GetByPrimaryKey(update.DestGroupId.Value);
                parentGroupId = grp.HomeLocationId;
            }

            // log if the new state has deleted, even when the row is currently in DB, because of ON CASCADE
            if (update.Delete) 
            {
                // Each channel of a deleted or new row yields entries in a fixed precedence: all
                // statuses gives one entry, else alerts gives one entry, else there is one entry
                // per listed status, and the lower options are skipped once a higher one applies.
                // Example: EmailAllStatuses true with three EmailEvents yields a single
                // all-statuses e-mail entry and no per-status entries.
                if (update.EmailAllStatuses)
                    ret.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                else if (update.EmailAlerts)
                    ret.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.Email));
                else
                    ProcessStatusList(ret, info, NotificationLogTypes.EmailDeleted, update, update.EmailEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.Email);

                // The text-message channel is decided independently of the e-mail one, so one
                // deleted row can yield both e-mail and text entries.
                if (update.TextAllStatuses)
                    ret.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                else if (update.TextAlerts)
                    ret.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                else
                    ProcessStatusList(ret, info, NotificationLogTypes.TextDeleted, update, update.TextEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.TextMsg);

                // The delete check runs before the null check on old, so a deleted update with no
                // previous state is still logged as deleted, not added.
                return ret;
            }

            // log if whole row is new
            if (old == null)
            {
                // This uses the same precedence as the delete path but builds added entries.
                if (update.EmailAllStatuses)
                    ret.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
                else if (update.EmailAlerts)
                    ret.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.Email));
                else
                    ProcessStatusList(ret, info, NotificationLogTypes.EmailAdded, update, update.EmailEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.Email);

                if (update.TextAllStatuses)
                    ret.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
                else if (update.TextAlerts)
                    ret.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
                else
                    ProcessStatusList(ret, info, NotificationLogTypes.TextAdded, update, update.TextEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.TextMsg);

                // Returning here keeps the diff below from dereferencing a null old.
                return ret;
            }

            // log if checkbox is newly added
            if (update.EmailAllStatuses && !old.EmailAllStatuses)
                ret.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.Email));
            // log if checkbox is newly removed
            if (old.EmailAllStatuses && !update.EmailAllStatuses)
                ret.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.Email));

            // Unlike the new and delete paths, the two checkboxes and the status lists are
            // compared independently. Turning on alerts while also adding a status therefore
            // yields both an alerts entry and a per-status entry.
            if (update.EmailAlerts && !old.EmailAlerts)
                ret.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.Email));
            if (old.EmailAlerts && !update.EmailAlerts)
                ret.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.Email));

            if (update.TextAllStatuses && !old.TextAllStatuses)
                ret.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));
            if (old.TextAllStatuses && !update.TextAllStatuses)
                ret.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.AllStatuses + " " + GUIStrings.TextMsg));

            if (update.TextAlerts && !old.TextAlerts)
                ret.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));
            if (old.TextAlerts && !update.TextAlerts)
                ret.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                    parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, GUIStrings.Alerts + " " + GUIStrings.TextMsg));

            // list diff new email events
            var addedEmailEvents = update.EmailEvents.Except(old.EmailEvents).ToArray();
            // Except yields the distinct statuses of the new list that are missing from the old
            // one, so a repeated status is logged once. Example: old EmailEvents {A, B} and new
            // {B, C, C} give added {C} here and removed {A} further down. Both arrays must be
            // non-null, because Except throws ArgumentNullException on a null source.
            if (addedEmailEvents.Length > 0)
                ProcessStatusList(ret, info, NotificationLogTypes.EmailAdded, update, addedEmailEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.Email);

            // list diff new text events
            var addedTextEvents = update.TextEvents.Except(old.TextEvents).ToArray();
            if (addedTextEvents.Length > 0)
                ProcessStatusList(ret, info, NotificationLogTypes.TextAdded, update, addedTextEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.TextMsg);

            // list diff removed email events
            var removedEmailEvents = old.EmailEvents.Except(update.EmailEvents).ToArray();
            // Removals come after all additions, so the returned order is checkbox entries, then
            // added e-mail, added text, removed e-mail and removed text.
            if (removedEmailEvents.Length > 0)
                ProcessStatusList(ret, info, NotificationLogTypes.EmailDeleted, update, removedEmailEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.Email);

            // list diff removed text events
            var removedTextEvents = old.TextEvents.Except(update.TextEvents).ToArray();
            if (removedTextEvents.Length > 0)
                ProcessStatusList(ret, info, NotificationLogTypes.TextDeleted, update, removedTextEvents, parentLocationId, parentEmployeeId, parentGroupId, GUIStrings.TextMsg);

            // An update whose checkboxes and status lists match old returns an empty list.
            return ret;
        }

        /// <summary>
        /// Appends one entry per status in events to logs, in place, choosing the builder from
        /// type. Each entry's text is the status type's display name, a space, and eventType.
        /// </summary>
        private static void ProcessStatusList(List<WcfEventLog> logs, LogInfo info, NotificationLogTypes type, WcfNotificationUpdate update,
            ToolStatuses[] events, int parentLocationId, int? parentEmployeeId, int? parentGroupId, string eventType)
        {
            // Null is accepted so the new and delete paths can pass EmailEvents or TextEvents
            // directly; on null or empty input no status types are queried.
            if (events == null || events.Length == 0) return;

            var statusTypeGetter = new WcfStatusTypeGetter(info.DbConnection, null, null);
            // All status types are read once per call and then searched in memory for each status,
            // rather than queried once per status.
            var types = statusTypeGetter.GetAll();
            foreach (var evt in events)
            {
                // A status is matched by its integer value against the status type Id. First
                // throws InvalidOperationException when no type has that Id, which aborts the
                // whole LogChanges call.
                var evtName = types.First(st => st.Id == (int)evt).DisplayName;
                // type only decides which builder is called; all four cases pass the same
                // location, employee, group and text arguments.
                switch (type)
                {
                    case NotificationLogTypes.EmailAdded : logs.Add(NotificationLogBuilder.EmailAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, evtName + " " + eventType)); break;

                    case NotificationLogTypes.EmailDeleted : logs.Add(NotificationLogBuilder.EmailDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, evtName + " " + eventType)); break;

                    case NotificationLogTypes.TextAdded : logs.Add(NotificationLogBuilder.TextAdded(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, evtName + " " + eventType)); break;

                    case NotificationLogTypes.TextDeleted : logs.Add(NotificationLogBuilder.TextDeleted(info.LogTime, info.EmployeeId, parentLocationId, update.SourceLocationId,
                        parentEmployeeId, update.DestEmployeeId, update.DestGroupId, parentGroupId, evtName + " " + eventType)); break;
                }
            }
        }
    }
}
