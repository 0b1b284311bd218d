/*
 * Records a user adding or deleting a tracking bag as a single event carrying the bag's id and
 * tag. The isDeleting flag chooses which of the two events is built.
 */
using System.Collections.Generic;
using Database.Update;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class TrackingBagChangeLogger
    {
        public static List<WcfEventLog> LogChanges(
            this WcfTrackingBag update,
            bool isDeleting,
            LogInfo info)
        {
            var events = new List<WcfEventLog>();
            // Exactly one event is returned either way, and no earlier state of the bag is
            // compared.
            if (isDeleting)
            {
                events.Add(TrackingBagLogBuilder.DeletedByUser(info.LogTime, info.EmployeeId, update.Id, update.Tag));
            }
            else
            {
                events.Add(TrackingBagLogBuilder.AddedByUser(info.LogTime, info.EmployeeId, update.Id, update.Tag));
            }
            return events;
        }
    }
}
