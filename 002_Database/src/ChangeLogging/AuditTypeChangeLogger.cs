/*
 * Compares an incoming audit type with its stored version and returns one event-log entry per
 * detected change, each stamped with the time and employee from the LogInfo. For a new audit type,
 * an Added entry is logged and a synthetic baseline stands in for the missing old record, so the
 * ordinary comparisons below also log the initial values. The baseline's empty name, None tool
 * type, zero confirmation type and inverted DualUser and AssumeConfirm flags make those fields
 * register as changed. Nothing is stored here; the list is returned to the caller.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;

namespace Database.ChangeLogging
{
    public static class AuditTypeChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfAuditType update, WcfAuditType old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            bool added = false;
            if (old == null)
            {
                added = true;
                logs.Add(AuditTypeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                // Inverting DualUser and AssumeConfirm makes both differ from the update, so their
                // initial values are always logged, and the zero confirmation type also forces the
                // locker hub entries below.
                old = new WcfAuditType(update.Id, string.Empty, default(AuditConfirmationTypes), AuditToolTypes.None, !update.DualUser, !update.AssumeConfirm, new WcfCustomText(), new AuditOptions(false));
            }
            if (update.Name != old.Name)
                logs.Add(AuditTypeLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Name, update.Name));
            if (update.ToolType != old.ToolType)
            {
                // A previous type of None is logged as null, so a first assignment reads as having
                // no prior value rather than None.
                if (old.ToolType == AuditToolTypes.None)
                    logs.Add(AuditTypeLogBuilder.ToolTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, null, update.ToolType));
                else
                    logs.Add(AuditTypeLogBuilder.ToolTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.ToolType, update.ToolType));
            }
            #region Confirmation Type
            // Only the toolbox bits are compared here; the locker hub bits are logged separately
            // below.
            if ((update.ConfirmationType & AuditConfirmationTypes.ToolboxOptionsMask) != // Toolbox bits From New ConfirmationType
                (old.ConfirmationType & AuditConfirmationTypes.ToolboxOptionsMask)) // Toolbox bits From Old ConfirmationType
            {
                // When the old confirmation type is zero, which includes every new record, the old
                // value is passed as null; for example, an old value of 0 and new toolbox bits
                // give a change from null to those bits.
                logs.Add(AuditTypeLogBuilder.ConfirmationTypeChanged(info.LogTime, info.EmployeeId, update.Id,
                    update.Name,
                    old.ConfirmationType != default(AuditConfirmationTypes) ? (old.ConfirmationType & AuditConfirmationTypes.ToolboxOptionsMask) : (AuditConfirmationTypes?)null,
                    update.ConfirmationType & AuditConfirmationTypes.ToolboxOptionsMask));
            }
            // Text is only compared when both sides have it; the per-language differences come
            // from CustomTextChangeLogger, and only the new text is logged.
            if (update.CustomText != null && old.CustomText != null)
                foreach (var textChanged in CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText))
                    logs.Add(AuditTypeLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, textChanged.Language, textChanged.NewText));
            if (update.DualUser != old.DualUser)
                logs.Add(AuditTypeLogBuilder.DualAuditChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.DualUser));
            // A zero old confirmation type forces this entry and the three locker hub entries, so
            // a new record, or a stored one whose confirmation type is zero, logs their current
            // values even when they are unchanged.
            if (update.AssumeConfirm != old.AssumeConfirm || old.ConfirmationType == default(AuditConfirmationTypes))
                logs.Add(AuditTypeLogBuilder.AssumeConfirmChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.AssumeConfirm));
            if (update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubVerifyWhenOpened) != old.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubVerifyWhenOpened) ||
                old.ConfirmationType == default(AuditConfirmationTypes))
                logs.Add(AuditTypeLogBuilder.LockerHubVerifyPromptChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubVerifyWhenOpened)));
            if (update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubTagConfirmWhenOpened) != old.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubTagConfirmWhenOpened) ||
                old.ConfirmationType == default(AuditConfirmationTypes))
                logs.Add(AuditTypeLogBuilder.LockerHubTagConfirmWhenOpenedChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubTagConfirmWhenOpened)));
            // The logged value is the inverse of the grouped-confirm flag.
            if (update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubGroupedConfirm) != old.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubGroupedConfirm) ||
                old.ConfirmationType == default(AuditConfirmationTypes))
                logs.Add(AuditTypeLogBuilder.LockerHubConfirmTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, !update.ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubGroupedConfirm)));
            #endregion
            // The added flag makes the option be logged on creation, whatever the baseline's
            // options hold.
            if (added || update.Options.OnlyIfAccessed != old.Options.OnlyIfAccessed)
                logs.Add(AuditTypeLogBuilder.AuditTypeOnlyIfAccessedOptionChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.Options.OnlyIfAccessed));
            return logs;
        }
    }
}
