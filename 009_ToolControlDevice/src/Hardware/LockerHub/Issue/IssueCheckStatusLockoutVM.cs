/*
 * Checks a set of tools about to be issued for status lockouts, both on the tools themselves and
 * on unissued tools nested at any depth inside selected kits, and then hands control to one of the
 * caller's callbacks. If nothing is locked out, continueCallback runs at once. Otherwise a text
 * listing is built and shown in a dialog. The employee permission at index 900 decides whether
 * issuing anyway is offered or forbidden. Whether cancelCallback is null decides whether a cancel
 * choice appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.DisplayClasses;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    /// <summary>
    /// Centralized in the issue checks for AC2, GVM, and AC3 to avoid duplication
    /// </summary>
    public static class IssueCheckStatusLockoutVM
    {
        public static void HandleCheckForIssuedLockOutStatus(List<ToolDisplay> issueCandidates, List<ToolDisplay> fullToolList, IDeviceInfo deviceInfo, Action continueCallback, Action<List<ToolDisplay>> removeLockOutToolsCallback, Action cancelCallback)
        {
            // Selected tools that are locked out
            List<ToolDisplay> lockedOutTools = issueCandidates.Where(it => it.IsStatusIssueLockout).ToList();
            // Kits that are not locked out themselves but hold locked out children
            List<ToolDisplay> kitsWithLockoutChildren = new List<ToolDisplay>();
            // Gathers one block per kit that has locked-out children, with a newline between
            // blocks, so it stays empty when no kit qualifies.
            string kitDescriptions = string.Empty;

            // Kits that are locked out themselves are skipped here because they are already in
            // lockedOutTools, so their children are not listed separately.
            foreach (ToolDisplay kit in issueCandidates.Where(it => !it.IsStatusIssueLockout && it.IsKit).ToList())
            {
                List<ToolDisplay> statusLockOutChildren = new List<ToolDisplay>();
                // Searches fullToolList rather than the candidates, so children that were never
                // selected are still found; results accumulate into the list passed in.
                FindStatusLockoutChildren(kit.Id, statusLockOutChildren);

                if (statusLockOutChildren.Count > 0)
                {
                    kitsWithLockoutChildren.Add(kit);

                    if (!string.IsNullOrEmpty(kitDescriptions))
                    {
                        kitDescriptions += "\n";
                    }
                    // For a kit with two locked children, this gives a kit header line, then two
                    // indented entries each followed by its status on the next line, then a
                    // closing line of ten asterisks.
                    kitDescriptions += $"*** {GUIStrings.Kit} *** {kit.PrimaryGridData}, {kit.ToolDescriptionString} \n"
                        + string.Join("\n", statusLockOutChildren.Select(loc => $"  {loc.PrimaryGridData}, {loc.ToolDescriptionString}\n  ({loc.StatusDescriptionString})"))
                        + "\n" + new string('*', 10);
                }
            }

            if (lockedOutTools.Count > 0 || kitsWithLockoutChildren.Count > 0)
            {
                string lockedOutDescriptions = string.Join("\n", lockedOutTools.Select(lot => $"{lot.PrimaryGridData}, {lot.ToolDescriptionString}\n({lot.StatusDescriptionString})"));

                if (kitDescriptions.Length > 0)
                {
                    if (lockedOutDescriptions.Length > 0)
                    {
                        lockedOutDescriptions += "\n";
                    }
                    lockedOutDescriptions += kitDescriptions;
                }
                // Kits are appended only after the text is built. The counts shown and the list
                // passed to removeLockOutToolsCallback therefore include those kits, not their
                // locked-out children.
                lockedOutTools.AddRange(kitsWithLockoutChildren);

                // With this permission the lockout is only a warning, and issuing the locked tools
                // anyway is offered.
                if (deviceInfo.CurrentEmployeePermissionsAtDevice[900])
                {
                    Log.Write($"{lockedOutTools.Count} of the selected tools have a status lockout, user has permissions, prompting for action:\n{lockedOutDescriptions}");

                    if (cancelCallback != null)
                    {
                        // Three choices: issue everything, remove the locked tools and continue,
                        // or cancel.
                        new DialogMultiButtonVM(deviceInfo, $"{GUIStrings.IssuedToolStatusLockoutIssueWarning}\n{lockedOutDescriptions}", new List<ScreenObjectSelectorDisplay>()
                        {
                            new ScreenObjectSelectorDisplay(GUIStrings.ToolIssue, () => continueCallback?.Invoke(), deviceInfo),
                            new ScreenObjectSelectorDisplay($"*Remove {lockedOutTools.Count} locked out tools and continue", () => removeLockOutToolsCallback?.Invoke(lockedOutTools), deviceInfo),
                            new ScreenObjectSelectorDisplay(GUIStrings.Cancel, () => cancelCallback?.Invoke(), deviceInfo),
                        }).Launch();
                    }
                    else
                    {
                        // Without a cancel callback, a two-button overlay is used. A true result
                        // issues anyway, and a false result removes the locked tools.
                        new DialogOverlayVM($"{GUIStrings.IssuedToolStatusLockoutIssueWarning}\n{lockedOutDescriptions}", deviceInfo, (issue) =>
                        {
                            if (issue)
                            {
                                continueCallback?.Invoke();
                            }
                            else
                            {
                                removeLockOutToolsCallback?.Invoke(lockedOutTools);
                            }
                        }, $"{GUIStrings.ToolIssue}", $"{GUIStrings.RemoveFromSelection}", timeoutSeconds: 28).Launch();
                    }
                }
                else
                {
                    Log.Write($"{lockedOutTools.Count} of the selected tools cannot be issued due to a status lockout, notifying user:\n{lockedOutDescriptions}");

                    if (cancelCallback != null)
                    {
                        // Without the permission, issuing anyway is never offered; the user can
                        // only remove the locked tools or cancel.
                        new DialogOverlayVM($"{GUIStrings.IssuedToolStatusLockoutForbiddenWarning}" + ":\n" + lockedOutDescriptions, deviceInfo, (remove) =>
                        {
                            if (remove)
                            {
                                removeLockOutToolsCallback?.Invoke(lockedOutTools);
                            }
                            else
                            {
                                cancelCallback?.Invoke();
                            }
                        }, $"*Remove {lockedOutTools.Count} locked out tools and continue", $"{GUIStrings.Cancel}", timeoutSeconds: 28).Launch();
                    }
                    else
                    {
                        // With no cancel path, the user can only acknowledge the message, after
                        // which the locked tools are removed.
                        new MessageOverlayVM($"{GUIStrings.IssuedToolStatusLockoutForbiddenWarning}" + ":\n" + lockedOutDescriptions, deviceInfo, () =>
                        {
                            removeLockOutToolsCallback?.Invoke(lockedOutTools);
                        }, 0, false, true).Launch();
                    }
                }
            }
            else
            {
                // No lockouts were found directly or inside kits, so the issue proceeds without
                // any dialog.
                continueCallback?.Invoke();
            }


            // Local
            void FindStatusLockoutChildren(int parentId, List<ToolDisplay> statusLockOutChildren)
            {
                // Direct children are matched by ParentToolID; ToList snapshots the matches before
                // recursing.
                foreach (ToolDisplay toolDisplay in fullToolList.Where(t => t.ToolInfo.ParentToolID == parentId).ToList())
                {
                    // Issued children are not part of this issue, so their lockout is ignored.
                    if (toolDisplay.IsStatusIssueLockout && !toolDisplay.IsIssued)
                    {
                        statusLockOutChildren.Add(toolDisplay);
                    }
                    // Descend into sub-kits that are not issued
                    if (toolDisplay.IsKit && !toolDisplay.IsIssued)
                    {
                        // Recursion shares the same result list, so grandchildren of the top kit
                        // are reported under that top kit.
                        FindStatusLockoutChildren(toolDisplay.Id, statusLockOutChildren);
                    }
                }
            }
        }
    }
}
