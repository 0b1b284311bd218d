/*
 * Compares an edited status type with its previous state and turns each detected difference into
 * an event-log entry, all stamped with the time and employee carried in the log info. Each field
 * is compared in a fixed order, and each difference is handed to a matching StatusTypeLogBuilder
 * factory. Flag-valued fields are split with XOR so that each changed bit yields its own enabled
 * or disabled entry. Per-language text differences come from CustomTextChangeLogger and become one
 * entry per changed language. The caller gets back a list with one entry per logged difference, or
 * an empty list.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class StatusTypeChangeLogger
    {
        /// <summary>
        /// Extension method on the new state, so update must be non-null because it is read without
        /// a check; old may be null. The result is built up in the order of the checks below, so
        /// entries appear in a stable order regardless of which field was edited first.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfStatusType update, WcfStatusType old, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();

            // With no previous state there is nothing to compare against, so no entries are
            // produced at all, not even for text or flags.
            if (old == null)
            {
                return ret;
            }

            // A boolean can only flip, so the new value alone tells the direction: true means the
            // option was turned on, false means it was turned off.
            if (update.BlockSetPresent != old.BlockSetPresent)
            {
                ret.Add(
                    update.BlockSetPresent ? 
                    StatusTypeLogBuilder.BlockSetWhenPresentEnabled(info.LogTime, info.EmployeeId, update.Id) : 
                    StatusTypeLogBuilder.BlockSetWhenPresentDisabled(info.LogTime, info.EmployeeId, update.Id));
            }

            if (update.Background != old.Background)
            {
                // Both the old and the new colour are passed so the entry records the transition
                // and not just the result.
                ret.Add(StatusTypeLogBuilder.BackgroundColorChanged(info.LogTime, info.EmployeeId, update.Id, old.Background, update.Background));
            }

            if (update.Behavior != old.Behavior)
            {
                // The enum values are stored as their names via ToString, so the entry holds
                // readable text rather than numbers.
                ret.Add(StatusTypeLogBuilder.BehaviorChanged(info.LogTime, info.EmployeeId, update.Id, old.Behavior.ToString(), update.Behavior.ToString()));
            }

            if (update.ReturnClearPrompt != old.ReturnClearPrompt)
            {
                ret.Add(
                    update.ReturnClearPrompt ?
                    StatusTypeLogBuilder.ReturnClearPromptEnabled(info.LogTime, info.EmployeeId, update.Id) :
                    StatusTypeLogBuilder.ReturnClearPromptDisabled(info.LogTime, info.EmployeeId, update.Id));
            }

            // One change here can add up to two entries: a disabled entry for the old value, then
            // an enabled entry for the new one. Only Blink and Solid are logged on either side, so
            // Blink to Solid gives BlinkDisabled then SolidEnabled, while Blink to any other value
            // gives only BlinkDisabled.
            if (update.AndonLightBehavior != old.AndonLightBehavior)
            {
                if (old.AndonLightBehavior == StatusTypeAndonCustomBehaviors.Blink)
                {
                    ret.Add(StatusTypeLogBuilder.AndonCustomBlinkDisabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if(old.AndonLightBehavior == StatusTypeAndonCustomBehaviors.Solid)
                {
                    ret.Add(StatusTypeLogBuilder.AndonCustomSolidDisabled(info.LogTime, info.EmployeeId, update.Id));
                }

                if (update.AndonLightBehavior == StatusTypeAndonCustomBehaviors.Blink)
                {
                    ret.Add(StatusTypeLogBuilder.AndonCustomBlinkEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if (update.AndonLightBehavior == StatusTypeAndonCustomBehaviors.Solid)
                {
                    ret.Add(StatusTypeLogBuilder.AndonCustomSolidEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
            }

            // The values are known to differ, so an old value of true means the flag is now false
            // and the suppression was disabled; otherwise it was enabled.
            if (update.SuppressCustomBehavior != old.SuppressCustomBehavior)
            {
                if (old.SuppressCustomBehavior)
                {
                    ret.Add(StatusTypeLogBuilder.SuppressAndonCustomDisabled(info.LogTime, info.EmployeeId, update.Id));
                }
                else
                {
                    ret.Add(StatusTypeLogBuilder.SuppressAndonCustomEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
            }

            // Supported devices is a set of bit flags; several devices and tools can be added and
            // removed in a single update, and each one gets its own entry.
            if (update.SupportedDevices != old.SupportedDevices)
            {
                // XOR keeps exactly the bits that differ. For example, old Toolbox|Portal and new
                // Toolbox|RfidLocker give change = Portal|RfidLocker, so Toolbox is skipped,
                // RfidLocker is logged as enabled and Portal as disabled.
                StatusTypeSupportedDevices change = update.SupportedDevices ^ old.SupportedDevices;

                // Each known flag is tested on its own against the changed bits. A changed bit
                // that none of these checks names adds no entry, even though the outer comparison
                // saw a difference.
                if ((change & StatusTypeSupportedDevices.Toolbox) != 0)
                {
                    // The direction comes from the new value: a changed bit that is clear in
                    // update was removed, and one that is set was added.
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.Toolbox) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.ToolboxDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.ToolboxDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.RfidLocker) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.RfidLocker) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.LockerDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.LockerDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                // Same pattern as the flags above: a changed bit becomes one entry, with enabled
                // or disabled chosen by whether the bit is set in the new value.
                if ((change & StatusTypeSupportedDevices.ToolCrib) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.ToolCrib) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.ToolCribDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.ToolCribDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.LockerHub_RotaryTambour) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.LockerHub_RotaryTambour) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.Portal) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.Portal) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.PortalDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.PortalDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.KeylessEntry) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.KeylessEntry) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.KeylessEntryDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.KeylessEntryDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                // The tool flags are separate bits from the device flags above, so toggling a
                // device and its matching tool in one update produces two independent entries.
                if ((change & StatusTypeSupportedDevices.ToolboxTool) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.ToolboxTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.ToolboxToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.ToolboxToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.RfidLockerTool) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.RfidLockerTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.LockerToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.LockerToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.ToolCribTool) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.ToolCribTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.ToolCribToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.ToolCribToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.LockerHub_RotaryTambourTool) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.LockerHub_RotaryTambourTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                // The drop-off flag has its own bit and entry pair, separate from the locker hub
                // device and tool flags.
                if ((change & StatusTypeSupportedDevices.LockerHubToolDropOff) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.LockerHubToolDropOff) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubToolDropOffDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.LockerHubToolDropOffEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
                if ((change & StatusTypeSupportedDevices.PortalTool) != 0)
                {
                    if ((update.SupportedDevices & StatusTypeSupportedDevices.PortalTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.PortalToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.PortalToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
            }

            // Issue lockout reuses the supported-devices flag type, and the same XOR approach
            // finds which bits changed.
            if (update.IssueLockOut != old.IssueLockOut)
            {
                StatusTypeSupportedDevices changes = update.IssueLockOut ^ old.IssueLockOut;

                // Only the locker hub tool bit is logged here. Changes to any other bit of this
                // field pass the outer check but add no entry.
                if ((changes & StatusTypeSupportedDevices.LockerHub_RotaryTambourTool) != 0)
                {
                    if ((update.IssueLockOut & StatusTypeSupportedDevices.LockerHub_RotaryTambourTool) == 0)
                    {
                        ret.Add(StatusTypeLogBuilder.IssuedToolLockoutLockerHubToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                    else
                    {
                        ret.Add(StatusTypeLogBuilder.IssuedToolLockoutLockerHubToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                    }
                }
            }

            // Text is compared only when both sides have it. If either side is null, no text
            // entries are added, even when the other side holds text.
            if (update.AbbrevText != null && old.AbbrevText != null)
            {
                // Returns one change record per language whose text differs; each record carries
                // the language with its old and new text.
                IReadOnlyList<CustomTextChangeInfo> abbrevTextChanges = CustomTextChangeLogger.LogChanges(update.AbbrevText, old.AbbrevText);
                foreach (var change in abbrevTextChanges)
                {
                    // Each language change becomes its own abbreviation entry, so editing two
                    // languages produces two entries.
                    ret.Add(StatusTypeLogBuilder.AbbrevTextChanged(info.LogTime, info.EmployeeId, update.Id, change.Language, change.OldText, change.NewText));
                }
            }

            // Same per-language comparison as the abbreviation, but the changes are logged with
            // the custom text builder.
            if (update.NameText != null && old.NameText != null)
            {
                IReadOnlyList<CustomTextChangeInfo> nameChanges = CustomTextChangeLogger.LogChanges(update.NameText, old.NameText);
                foreach (var change in nameChanges)
                {
                    ret.Add(StatusTypeLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, change.Language, change.OldText, change.NewText));
                }
            }

            // The list is empty when nothing that is checked here differs; otherwise the entries
            // follow the order of the checks above.
            return ret;
        }
    }
}
