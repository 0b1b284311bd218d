/*
 * Compares an updated master tool with its previous state and returns the event-log entries for
 * each difference, in the order of the checks. A null previous state is treated as creation: Added
 * and the initial issue behaviour are logged, then the remaining fields are compared against a
 * blank record carrying only the Id. Unit and verification fields hold keys, so both old and new
 * keys are resolved through getters on the caller's connection to log readable text, with
 * EMPTY_SYMBOL standing in for an unset key. User-defined field changes are handed to
 * UserDefinedFieldChangeLogger and appended last.
 */
using System.Collections.Generic;
using Database.Getters;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;


namespace Database.ChangeLogging
{
    public static class MasterToolChangeLogger
    {
        /// <summary>
        /// userDefinedFieldInfo is passed through unchanged to the user-defined field logger.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfMasterTool update, WcfMasterTool old, LogInfo info, List<WcfUserDefinedField> userDefinedFieldInfo)
        {
            List<WcfEventLog> events = new List<WcfEventLog>();

            if (old == null)
            {
                events.Add(MasterToolLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id));
                old = new WcfMasterTool { Id = update.Id };
                // Issue behaviour is logged only on creation; this method never compares it
                // afterwards.
                events.Add(MasterToolLogBuilder.IssueBehaviorSet(info.LogTime, info.EmployeeId, update.Id, update.IssueBehavior.ToString()));
            }
            // Only a transition between true and false logs deactivation or reactivation; if the
            // flags are nullable, a change to or from null logs neither.
            if (update.Deactivated == true && old.Deactivated == false)
            {
                events.Add(MasterToolLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id));
            }
            if (update.Deactivated == false && old.Deactivated == true)
            {
                events.Add(MasterToolLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id));
            }
            if (update.Description != old.Description)
            {
                events.Add(MasterToolLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.Id, old.Description, update.Description));
            }
            if (update.PartNumber != old.PartNumber)
            {
                events.Add(MasterToolLogBuilder.PartNumberChanged(info.LogTime, info.EmployeeId, update.Id, old.PartNumber, update.PartNumber));
            }
            // Logged without old or new values, as a bare marker that the image flag changed.
            if (update.ImageUpdated != old.ImageUpdated)
            {
                events.Add(MasterToolLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id));
            }
            if (update.IssueUnit != old.IssueUnit)
            {
                // Getters are created only when their field differs, so an unchanged record causes
                // no lookups.
                WcfUnitGetter unitGetter = new WcfUnitGetter(info.DbConnection, null, null);
                // A null key skips the lookup and is logged as EMPTY_SYMBOL; e.g. unit key 3
                // cleared to null logs unit 3's text to EMPTY_SYMBOL.
                WcfUnit oldUnit = old.IssueUnit == null ? null : unitGetter.GetByPrimaryKey(old.IssueUnit.Value);
                WcfUnit newUnit = update.IssueUnit == null ? null : unitGetter.GetByPrimaryKey(update.IssueUnit.Value);
                events.Add(MasterToolLogBuilder.IssueUnitChanged(info.LogTime, info.EmployeeId, update.Id, oldUnit == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldUnit.CustomText.ToString(), newUnit == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newUnit.CustomText.ToString()));
            }
            if (update.IssueVerify != old.IssueVerify)
            {
                // Verifications are logged by Name, while units are logged by CustomText.
                WcfVerificationGetter verificationGetter = new WcfVerificationGetter(info.DbConnection, null, null);
                WcfVerification oldVer = old.IssueVerify == null ? null : verificationGetter.GetByPrimaryKey(old.IssueVerify.Value);
                WcfVerification newVer = update.IssueVerify == null ? null : verificationGetter.GetByPrimaryKey(update.IssueVerify.Value);
                events.Add(MasterToolLogBuilder.IssueVerifyChanged(info.LogTime, info.EmployeeId, update.Id, oldVer == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldVer.Name, newVer == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newVer.Name));
            }
            if (update.ReturnVerify != old.ReturnVerify)
            {
                WcfVerificationGetter verificationGetter = new WcfVerificationGetter(info.DbConnection, null, null);
                WcfVerification oldVer = old.ReturnVerify == null ? null : verificationGetter.GetByPrimaryKey(old.ReturnVerify.Value);
                WcfVerification newVer = update.ReturnVerify == null ? null : verificationGetter.GetByPrimaryKey(update.ReturnVerify.Value);
                events.Add(MasterToolLogBuilder.ReturnVerifyChanged(info.LogTime, info.EmployeeId, update.Id, oldVer == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldVer.Name, newVer == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newVer.Name));
            }
            if (update.DefaultTolerance != old.DefaultTolerance)
            {
                events.Add(MasterToolLogBuilder.DefaultToleranceChanged(info.LogTime, info.EmployeeId, update.Id, old.DefaultTolerance == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : old.DefaultTolerance.Value.ToString(), update.DefaultTolerance == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : update.DefaultTolerance.Value.ToString()));
            }
            if (update.Tag != old.Tag)
            {
                // A tag change is logged as removal of the old tag and addition of the new one.
                // Changing "A" to "B" gives both entries, and a change between null and an empty
                // string gives neither.
                if (string.IsNullOrEmpty(old.Tag) == false)
                {
                    events.Add(TagLogBuilder.MasterToolDeleted(info.LogTime, info.EmployeeId, update.Id, old.Tag));
                }
                if (string.IsNullOrEmpty(update.Tag) == false)
                {
                    events.Add(TagLogBuilder.MasterToolAdded(info.LogTime, info.EmployeeId, update.Id, update.Tag));
                }
            }
            if (update.RecordChildEvents != old.RecordChildEvents)
            {
                // Only the new flag value is logged, since the old one is simply its opposite.
                events.Add(MasterToolLogBuilder.RecordChildEventsChanged(info.LogTime, info.EmployeeId, update.Id, update.RecordChildEvents));
            }
            if (update.StatusOnTemplateMismatch != old.StatusOnTemplateMismatch)
            {
                events.Add(MasterToolLogBuilder.StatusOnKitMismatchChanged(info.LogTime, info.EmployeeId, update.Id, update.StatusOnTemplateMismatch));
            }
            
            // Tool-level user-defined fields have no location, so ROOT_LOCATION_ID fills both
            // location arguments; for a new tool the old fields come from the blank record.
            events.AddRange(UserDefinedFieldChangeLogger.LogChanges(update.UserDefinedFields, old?.UserDefinedFields, info, ToolControlSystem.Enums.UserDefinedFieldTargets.MasterTool, update.Id, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, userDefinedFieldInfo));
            return events;
        }
    }
}
