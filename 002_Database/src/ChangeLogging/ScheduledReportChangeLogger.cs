/*
 * Compares an updated scheduled report with its stored version and turns the differences into
 * event-log entries, which it returns as a list for the caller to store. A null old record gives a
 * single added entry, and a set Delete flag gives a single deleted entry. Otherwise each changed
 * field adds its own entry, so one update can produce several. Run-time and format text comes from
 * DayTimeFormatting for both versions. Location and custom report names are looked up through
 * getters on the database connection in LogInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ScheduledReportChangeLogger
    {
        /// <summary>
        /// Returns an empty list when an existing report has none of the compared fields changed.
        /// Every entry gets parentLocationid unchanged, and info supplies the log time, the acting
        /// employee and the connection used for name lookups.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfScheduledReport update, WcfScheduledReport old, int parentLocationid, LogInfo info)
        {
            var enents = new List<WcfEventLog>();
            // The new version's time and format text is computed up front because both the added
            // entry and the later time comparison use it.
            DayTimeFormatting.InitScheduledReportTimeDisplay(update, out var timeString, out var formatString);
            if (old == null)
            {
                // The details read as a description line, then a run-time line, then a format
                // line, each separated by a newline.
                var timeAndFormat = new StringBuilder();

                timeAndFormat.Append(GUIStrings.RunTime + " = " + timeString + "\n");
                timeAndFormat.Append(GUIStrings.Format + " = " + formatString);

                var description = new StringBuilder(255 - timeAndFormat.Length);

                description.Append(GUIStrings.Description + " = " + update.Description + "\n");
                description.Append(timeAndFormat);

                enents.Add(ScheduledReportLogBuilder.Added(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, description.ToString()));
                return enents;
            }

            // Delete is tested against true, so a null or false flag falls through to the field
            // comparisons. The deleted entry takes its destinations and id from old, because they
            // describe the report that was removed.
            if (update.Delete == true)
            {
                var details = GUIStrings.Description + " = " + old.Description;
                enents.Add(ScheduledReportLogBuilder.Deleted(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, old.DestEmployeeId, old.DestGroupId, old.Id, details));
                return enents;
            }

            if (update.AttachmentType != old.AttachmentType)
            {
                enents.Add(ScheduledReportLogBuilder.AttachmentTypeChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old.AttachmentType.ToString(), update.AttachmentType.ToString()));
            }

            if (update.DateTimeFormat != old.DateTimeFormat)
            {
                enents.Add(ScheduledReportLogBuilder.DateTimeFormatChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old.DateTimeFormat, update.DateTimeFormat));
            }

            // The old version is rendered the same way, so the test compares displayed text: two
            // schedules that render to the same string count as unchanged.
            DayTimeFormatting.InitScheduledReportTimeDisplay(old, out var oldTimeString, out var oldFormatString);
            if (!timeString.Equals(oldTimeString))
            {
                enents.Add(ScheduledReportLogBuilder.TimeChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, oldTimeString, timeString));
            }

            // Unlike the other entries, which carry the current description, this one logs the old
            // and new descriptions.
            if (update.Description != old.Description)
            {
                enents.Add(ScheduledReportLogBuilder.DescriptionChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, old.Description, update.Description));
            }

            if (update.LocationId != old.LocationId)
            {
                // An old location id that no longer resolves is logged with an empty name.
                var locGetter = new Getters.WcfLocationGetter(info.DbConnection);
                var oldLoc = locGetter.GetByPrimaryKey(old.LocationId);
                var oldName = oldLoc == null ? String.Empty : oldLoc.DisplayName;
                var newName = locGetter.GetByPrimaryKey(update.LocationId).DisplayName;
                enents.Add(ScheduledReportLogBuilder.LocationIdChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, oldName, newName));
            }

            // A changed destination employee is logged as a removal of the old one plus an
            // addition of the new one. For example, going from employee 5 to employee 7 logs
            // DestRemoved for 5 and then DestAdded for 7, while going from null to 7 logs only the
            // addition. The employee id goes in the second destination argument and the group slot
            // is null.
            if (update.DestEmployeeId != old.DestEmployeeId)
            {
                if (old.DestEmployeeId != null)
                {
                    enents.Add(ScheduledReportLogBuilder.DestRemoved(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, null, old.DestEmployeeId, update.Id, update.Description));
                }
                if (update.DestEmployeeId != null)
                {
                    enents.Add(ScheduledReportLogBuilder.DestAdded(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, null, update.DestEmployeeId, update.Id, update.Description));
                }
            }

            // Groups follow the same removal-then-addition rule, with the id in the first
            // destination argument and the employee slot null.
            if (update.DestGroupId != old.DestGroupId)
            {
                if (old.DestGroupId != null)
                {
                    enents.Add(ScheduledReportLogBuilder.DestRemoved(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, old.DestGroupId, null, update.Id, update.Description));
                }
                if (update.DestGroupId != null)
                {
                    enents.Add(ScheduledReportLogBuilder.DestAdded(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestGroupId, null, update.Id, update.Description));
                }
            }

            if (update.Language != old.Language)
            {
                enents.Add(ScheduledReportLogBuilder.LanguageChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old.Language.ToString(), update.Language.ToString()));
            }

            // Each name is resolved the same way. A custom report id takes precedence and is
            // looked up for its Name; otherwise the standard id's ToString is used; if neither is
            // set, EMPTY_SYMBOL is used. For example, switching from a standard report to custom
            // report 12 logs the standard id's text as the old name and report 12's name as the
            // new one.
            if (update.ReportCustomId != old.ReportCustomId || update.ReportStandardId != old.ReportStandardId)
            {
                var newReportName = update.ReportCustomId == null ? update.ReportStandardId == null ? EventLog.EMPTY_SYMBOL : update.ReportStandardId.ToString() : new Getters.WcfReportGetter(info.DbConnection).GetByPrimaryKey((int)update.ReportCustomId).Name;
                var oldReportName = old.ReportCustomId == null ? old.ReportStandardId == null ? EventLog.EMPTY_SYMBOL : old.ReportStandardId.ToString() : new Getters.WcfReportGetter(info.DbConnection).GetByPrimaryKey((int)old.ReportCustomId).Name;
                enents.Add(ScheduledReportLogBuilder.ReportChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, oldReportName, newReportName));
            }

            return enents;
        }
    }
}
