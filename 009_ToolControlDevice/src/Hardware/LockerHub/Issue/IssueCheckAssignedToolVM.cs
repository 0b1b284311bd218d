/*
 * Works out which selected tools are assigned to another employee and lets the user decide what to
 * do about them before issue goes on. When no tool is assigned elsewhere, continueCallback runs at
 * once. Otherwise the dialog depends on two things: the AllowedToBeReleasedTransactions permission
 * and whether a cancelCallback was supplied. Permitted users may issue anyway, drop the assigned
 * tools, or cancel. Other users can only drop them or cancel. The method returns nothing, and
 * every outcome reaches the caller only through the callbacks.
 */
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System;
using System.Linq;
using ToolControlGUI.Tools;
using GuiShared;
using Common;
using System.Collections.Generic;
using GuiShared.ViewModels;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    public static class IssueCheckAssignedToolVM
    {
        public static void HandleCheckForAssignedTool(List<ToolDisplay> issueCandidates, IDeviceInfo deviceInfo, Action continueCallback, Action<List<ToolDisplay>> removeLockOutToolsCallback, Action cancelCallback)
        {
            // A tool with no AssignedEmployeeId, or one assigned to the current employee (for
            // example assigned 7 while the current employee is 7), stays issuable. Because of the
            // short-circuit, CurrentEmployee is read only for tools that have an assignment.
            List<ToolDisplay> lockedOutTools = issueCandidates.Where(t => t.AssignedEmployeeId.HasValue && t.AssignedEmployeeId.Value != deviceInfo.CurrentEmployee.Id).ToList();

            if (lockedOutTools.Count > 0)
            {
                // Builds one text line per locked-out tool, and this text is reused in the log and
                // in every dialog below.
                string lockoutToolsString = string.Join("\n", lockedOutTools.Select(lot => lot.PrimaryGridData + ", " + lot.ToolDescriptionString + ")"));

                // The permission flags are indexed by the enum's integer value.
                if (deviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.AllowedToBeReleasedTransactions])
                {
                    Log.Write($"{lockedOutTools.Count} of the selected tools are assigned to another user, user has permissions, prompting for action:\n{lockoutToolsString}");

                    // A non-null cancelCallback selects the three-button dialog, so cancel can be
                    // offered; without one only two choices are shown.
                    if (cancelCallback != null)
                    {
                        //If input button mode, pass cancelCallback to display.
                        new DialogMultiButtonVM(deviceInfo, $"*{lockedOutTools.Count} selected tools are assigned to a different user:\n{lockoutToolsString}", new List<ScreenObjectSelectorDisplay>()
                            {
                                new ScreenObjectSelectorDisplay(ToolControlSystem.LocalizedText.GUIStrings.ToolIssue, () => continueCallback?.Invoke(), deviceInfo, null, true),
                                new ScreenObjectSelectorDisplay($"*Remove {lockedOutTools.Count} assigned tools and continue", () => removeLockOutToolsCallback?.Invoke(lockedOutTools),deviceInfo, null, true),
                                new ScreenObjectSelectorDisplay(ToolControlSystem.LocalizedText.GUIStrings.Cancel, () => cancelCallback?.Invoke(), deviceInfo, null, true)
                            }).Launch();
                    }
                    else
                    {
                        // True from the overlay means issue anyway through continueCallback, and
                        // false removes the locked-out tools. This mode offers no cancel.
                        new DialogOverlayVM($"*{lockedOutTools.Count} selected tools are assigned to a different user:\n{lockoutToolsString}", deviceInfo, (issue) => { if (issue) { continueCallback?.Invoke(); } else { removeLockOutToolsCallback?.Invoke(lockedOutTools); } }, ToolControlSystem.LocalizedText.GUIStrings.ToolIssue, ToolControlSystem.LocalizedText.GUIStrings.RemoveFromSelection).Launch();
                    }
                }
                else
                {
                    // Without the permission, issuing assigned tools is never offered.
                    Log.Write($"{lockedOutTools.Count}  of the selected tools cannot be issued because they are assigned to another user, notifying user:\n{lockoutToolsString}");

                    // Here true removes the locked-out tools and continues, while false cancels
                    // the whole issue.
                    if (cancelCallback != null)
                    {
                        //If input button mode, pass cancelCallback to display.
                        new DialogOverlayVM("*Tools cannot be issued because they are assigned to another user and will be removed from selection:\n" + lockoutToolsString, deviceInfo, (issue) => { if (issue) { removeLockOutToolsCallback?.Invoke(lockedOutTools); } else { cancelCallback?.Invoke(); } }, $"*Remove {lockedOutTools.Count} assigned tools and continue", ToolControlSystem.LocalizedText.GUIStrings.Cancel).Launch();
                    }
                    else
                    {
                        // Only an acknowledgement is shown; dismissing it always runs the removal
                        // callback, so the assigned tools are dropped.
                        new MessageOverlayVM("*Tool(s) cannot be issued because they are assigned to another user:\n" + lockoutToolsString, deviceInfo, () => removeLockOutToolsCallback?.Invoke(lockedOutTools)).Launch();
                    }
                }
            }
            else
            {
                // No tool is assigned elsewhere, so issue proceeds without any prompt.
                continueCallback?.Invoke();
            }
        }

    }
}
