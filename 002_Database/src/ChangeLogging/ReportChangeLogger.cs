/*
 * Turns a report update into event-log entries, but only for reports without an owner. A delete
 * yields only a Deleted entry. Otherwise, a report that is new, or whose old version had an owner,
 * gets an Added entry first. Name, description and data are then compared with the previous state,
 * ignoring case, so a case-only rename logs nothing; data is compared only when both sides have
 * it.
 */
using System;
using System.Collections.Generic;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ReportChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfReport update, WcfReport old, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();

            // do not log any changes to system reports (owner != null)
            if (update.Owner != null)
                return ret;

            // log if report is deleted
            if (update.Delete)
            {
                ret.Add(ReportLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.Name));
                return ret;
            }

            if (update.Owner == null)
            {
                // A report whose old version had an owner counts as added, yet its fields are
                // still compared against that old version below.
                if (old == null || old.Owner != null)
                {
                    ret.Add(ReportLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));

                    // A brand-new report is compared against a baseline with an empty name and
                    // description, so Added is normally followed by name and description change
                    // entries.
                    if (old == null) old = new WcfReport(update.Id, string.Empty, string.Empty, update.ReportType, update.Owner, string.Empty, false);
                } 
            }

            // log if name is changed
            if (!update.Name.Equals(old.Name, StringComparison.OrdinalIgnoreCase))
                ret.Add(ReportLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name));

            // log if description is changed
            if (!update.Description.Equals(old.Description, StringComparison.OrdinalIgnoreCase))
                ret.Add(ReportLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.Id, old.Description, update.Description));

            // log if data is changed
            if (update.Data != null && old.Data != null &&
                !update.Data.Equals(old.Data, StringComparison.OrdinalIgnoreCase))
                ret.Add(ReportLogBuilder.DataChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));

            return ret;
        }

    }
}
