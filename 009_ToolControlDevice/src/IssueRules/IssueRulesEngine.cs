/*
 * Checks the tools an employee is about to issue against per-category issue rules, and lets the
 * user override, remove the affected tools or cancel. Rules, each with its category's master tool
 * ids, and the employee's local stats are read over one short-lived connection. System-wide stats
 * are fetched through the device service only when a rule needs them, and the captured variables
 * are reused by later rules. Each rule that fails shows a dialog and blocks on a ManualResetEvent
 * until a button releases it. After the loop, the first delegate calls exactly one of the cancel,
 * remove or continue callbacks.
 */
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using ToolControlDevice;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.IssueRules
{
    public class IssueRulesEngine
    {
        /// <summary>
        /// Caps the device lines in a prompt, counting the "this device" line. With a local stat
        /// and five other locations, this gives the local line, two locations, then "+ 3 other
        /// devices" (5 + 1 - 3).
        /// </summary>
        private const int MAX_DEVICELINES_TO_SHOW_IN_PROMPT = 3;

        /// <summary>
        /// The two optional stat lists are fetched at most once when null, because the delegates
        /// assign the captured parameters. A failed fetch leaves an empty list, so later rules
        /// neither retry nor count anything from it.
        /// </summary>
        public static void CheckIssueRules(IDeviceInfo deviceInfo, List<ToolDisplay> issueCandidates,
            Action continueCallback, Action<List<ToolDisplay>> removeLockOutToolsCallback, Action cancelCallback,
            List<WcfIssueRuleStat> systemIssuedStats = null, List<WcfIssueRuleStat> systemAssignedNotIssuedStats = null)
        {
            // The work runs inside ExceptionDisplayHandler; the second delegate passed to it also
            // ends in continueCallback.
            GuiShared.ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CheckIssueRules, deviceInfo, delegate
            {
                List<IssueRuleApplied> rules = new List<IssueRuleApplied>();
                List<WcfIssueRuleStat> localIssuedStats;
                List<WcfIssueRuleStat> localAssignedNotIssuedStats;
                // This connection only loads rules and local stats and is closed before any dialog
                // opens; later lookups open their own.
                using (DbConnection dbConnection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    var cmtDb = new CategoryMasterToolsDb(dbConnection);
                    var wcfIssueRuleGetter = new WcfIssueRuleGetter(dbConnection);
                    var wcfIssueRules = wcfIssueRuleGetter.GetAll();
                    foreach (var wirule in wcfIssueRules)
                    {
                        // Each IssueRuleApplied queries its category's master tool ids in its
                        // constructor, so it needs this connection to be open.
                        rules.Add(new IssueRuleApplied( wirule, cmtDb));
                    }

                    // Stats held on this device for the current employee
                    if (rules.Count > 0)
                    {
                        // Local stats are read only when a rule exists, because with no rules the
                        // loop below never uses them.
                        var issueRuleDb = new IssueRuleDb(dbConnection);
                        localIssuedStats = issueRuleDb.GetIssueRuleIssuedStats(deviceInfo.CurrentEmployee.Id, null);
                        localAssignedNotIssuedStats = issueRuleDb.GetIssueRuleAssignedNotIssuedStats(deviceInfo.CurrentEmployee.Id, null);
                    }
                    else
                    {
                        localIssuedStats = new List<WcfIssueRuleStat>();
                        localAssignedNotIssuedStats = new List<WcfIssueRuleStat>();
                    }
                }

                // Set by the cancel button; checked at the top of each pass so the remaining rules
                // are skipped.
                bool userCancelled = false;
                // Collects the candidates of every rule where the user chose Remove; they are
                // handed to removeLockOutToolsCallback after the loop.
                List<ToolDisplay> removedTools = new List<ToolDisplay>();

                foreach (var rule in rules)
                {
                    if (userCancelled)
                    {
                        break;
                    }

                    // Find candidates in the issue list for given rule
                    var applicableCandidates = issueCandidates.Where(ic => rule.MasterToolIds.Contains(ic.MasterTool.Id)).ToList();

                    // A rule with no matching candidates is skipped whole, so it causes no service
                    // call and no dialog.
                    if (applicableCandidates.Count > 0)
                    {
                        bool comFailure = false;
                        bool limitExceededFailure = false;
                        bool assignedAvailableFailure = false;
                        bool assignedThisDeviceFailure = false;

                        // Check to see how many already issued of specific tools associated with the rule
                        rule.ExistingIssued = 0;

                        // Only the first local stat for the rule's category counts toward the
                        // existing total.
                        var localIssuedStat = localIssuedStats.FirstOrDefault(lis => lis.CategoryId == rule.CategoryId);

                        // With NoAutoRetrieveExistingIssued, no service calls are made for this
                        // rule and only the local count is used. The assigned-available check then
                        // treats still-null system assignment stats as empty.
                        if (!rule.Options.HasFlag(IssueRuleOptions.NoAutoRetrieveExistingIssued))
                        {
                            // Retrieve system wide currently issued stats, if it hasn't already been passed in
                            if (systemIssuedStats == null && deviceInfo.ServiceWrapper.TryServiceOp(ConditionLocations.CheckIssueRules_GetSystemIssues,
                                    delegate
                                    {
                                        // Runs inside TryServiceOp; the loaded list is kept only
                                        // when the returned Condition is Success.
                                        systemIssuedStats = ((IDeviceService)deviceInfo.ServiceInterface).GetEmployeeIssuedInfo(deviceInfo.CurrentEmployee.Id);
                                    }, out _).Condition != ConditionCodes.Success)
                            {
                                // This is the offline case. The issue check goes on with local
                                // counts only, and the user is told only when the rule asks for
                                // NotifyOnCommFailure.
                                systemIssuedStats = new List<WcfIssueRuleStat>();
                                if (rule.Options.HasFlag(IssueRuleOptions.NotifyOnCommFailure))
                                {
                                    comFailure = true;
                                }
                            }

                            // Retrieve system wide assigned not issued stats, if it hasn't already been passed it
                            if (systemAssignedNotIssuedStats == null && rule.Options.HasFlag(IssueRuleOptions.IncludeAssignedToolsInCheck))
                            {
                                // Assignment stats are needed only by rules that include assigned
                                // tools, so other rules never trigger this call.
                                if (deviceInfo.ServiceWrapper.TryServiceOp(ConditionLocations.CheckIssueRules_GetSystemAssignments,
                                       delegate
                                       {
                                           systemAssignedNotIssuedStats = ((IDeviceService)deviceInfo.ServiceInterface).GetEmployeeAvailableAssignedToolInfo(deviceInfo.CurrentEmployee.Id);
                                       }, out _).Condition != ConditionCodes.Success)
                                {
                                    systemAssignedNotIssuedStats = new List<WcfIssueRuleStat>();
                                    if (rule.Options.HasFlag(IssueRuleOptions.NotifyOnCommFailure))
                                    {
                                        comFailure = true;
                                    }
                                }
                            }

                            // A category can have several system entries, one per device location
                            // as listed in the prompt, so they are summed.
                            foreach (var stat in systemIssuedStats.Where(sis => sis.CategoryId == rule.CategoryId))
                            {
                                rule.ExistingIssued += stat.Count;
                            }
                        }


                        if (localIssuedStat != null)
                        {
                            // The local count is added on top of the system-wide total.
                            rule.ExistingIssued += localIssuedStat.Count;
                        }

                        // Check for issue limit violations
                        decimal quantityToIssue = applicableCandidates.Sum(ac => ac.QuantityAvailable);

                        // The check is strictly greater than the limit. With limit 4, existing 3
                        // and candidates of quantity 1 it passes, but quantity 2 fails (2 + 3 >
                        // 4).
                        if (quantityToIssue + rule.ExistingIssued > rule.Limit)
                        {
                            Common.Log.Write($"Requested issue qty {quantityToIssue} plus existing issued {rule.ExistingIssued} exceeds limit {rule.Limit} for rule {rule.DisplayName}");
                            limitExceededFailure = true;
                        }


                        // Check for "conflicting" assigned available item violations
                        if (rule.Options.HasFlag(IssueRuleOptions.IncludeAssignedToolsInCheck))
                        {
                            // Any candidates that are assigned to another employee
                            if (applicableCandidates.Where(ac => ac.AssignedEmployeeId != deviceInfo.CurrentEmployee.Id).Count() > 0)
                            {
                                // Compare candidates that are assigned to current employee against
                                // existing assigned but not issued in the system, before and after trying to return assigned tools
                                int candidatesCurrentlyAssignedCount = applicableCandidates.Where(ac => ac.AssignedEmployeeId == deviceInfo.CurrentEmployee.Id).Count();

                                // This is reached only when some candidate's AssignedEmployeeId
                                // differs from the current employee's id.
                                var localAssignedNotIssuedStat = localAssignedNotIssuedStats.FirstOrDefault(las => las.CategoryId == rule.CategoryId);

                                // If this device holds no assignment stat for the category, the
                                // count is zero.
                                int thisDeviceAvailableMatchingCandidateCount = localAssignedNotIssuedStat?.Count ?? 0;

                                // If the counts are different, some will need to be returned this device, show device specific message
                                if (candidatesCurrentlyAssignedCount != thisDeviceAvailableMatchingCandidateCount)
                                {
                                    // Example: two candidates assigned to the employee but a local
                                    // stat of 3 gives a mismatch. Both flags are set, and the
                                    // prompt adds a "this device" line.
                                    assignedAvailableFailure = true;
                                    assignedThisDeviceFailure = true;
                                }
                                else if (!rule.Options.HasFlag(IssueRuleOptions.NoAutoReturnAssignedAvailableTools)
                                    && (systemAssignedNotIssuedStats ?? new List<WcfIssueRuleStat>()).Where(sa => sa.CategoryId == rule.CategoryId).Sum(sa => sa.Count) > 0)
                                {
                                    // When counts match, any assigned-but-not-issued items
                                    // elsewhere in the system still fail the rule, unless
                                    // NoAutoReturnAssignedAvailableTools is set.
                                    assignedAvailableFailure = true;
                                }
                            }
                        }

                        // A comms failure alone still raises the dialog, with only the offline
                        // line in its message.
                        if (comFailure || limitExceededFailure || assignedAvailableFailure)
                        {
                            string categoryName;
                            using (DbConnection dbConnection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                            {
                                dbConnection.Open();
                                // Fetched on demand for the message; a missing category yields an
                                // empty name.
                                categoryName = new WcfCategoryGetter(dbConnection).GetByPrimaryKey(rule.CategoryId)?.Name ?? "";
                            }

                            string message = "";

                            if (comFailure)
                            {
                                message += "Device is offline and cannot check for issued items from other devices.\n";
                            }

                            if (limitExceededFailure)
                            {
                                // When the limit is exceeded, the limit text replaces the
                                // assigned-available section, because the branch below is an else.
                                message += $"{GUIStrings.Category} {categoryName} ({GUIStrings.Limit}: {rule.Limit})\n\n";


                                // Prompt for returning issued
                                if (rule.ExistingIssued > 0)
                                {
                                    message += $"{GUIStrings.ReturnIssuedItemsAtPrompt}\n";
                                    int deviceLineCount = 0;

                                    // A lifted comparison: a null local stat counts as false, so
                                    // no "this device" line is shown.
                                    if (localIssuedStat?.Count > 0)
                                    {
                                        message += $"{GUIStrings.ThisDevice} ({GUIStrings.QuantityAbbrv}: {localIssuedStat.Count})\n";
                                        deviceLineCount++;
                                    }

                                    // Sorted by count, descending, so the locations holding the
                                    // most items are listed before the cap cuts the list off.
                                    var applicableOtherDeviceStats = (systemIssuedStats ?? new List<WcfIssueRuleStat>()).Where(sis => sis.CategoryId == rule.CategoryId)
                                                                              .OrderByDescending(sis => sis.Count).ToList();

                                    if (applicableOtherDeviceStats.Count > 0)
                                    {
                                        using (DbConnection dbConnection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                                        {
                                            dbConnection.Open();
                                            var wcfLocationGetter = new WcfLocationGetter(dbConnection);

                                            foreach (var stat in applicableOtherDeviceStats)
                                            {
                                                if (deviceLineCount < MAX_DEVICELINES_TO_SHOW_IN_PROMPT)
                                                {
                                                    // A location id not found locally is shown as "??".
                                                    string locationName = wcfLocationGetter.GetByPrimaryKey(stat.DeviceLocationId)?.Name ?? "??";
                                                    message += $"{locationName} ({GUIStrings.QuantityAbbrv}: {stat.Count})\n";
                                                }
                                                else
                                                {
                                                    // The remainder counts every location not yet
                                                    // listed, plus the local line if one was shown,
                                                    // minus the cap. The loop then stops.
                                                    message += $"+ {applicableOtherDeviceStats.Count + (localIssuedStat?.Count > 0 ? 1 : 0) - MAX_DEVICELINES_TO_SHOW_IN_PROMPT} other devices\n";
                                                    break;
                                                }

                                                deviceLineCount++;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (assignedAvailableFailure)
                            {
                                message += $"{GUIStrings.Category} {categoryName}\n\n";

                                // Prompt for returning assigned available
                                message += $"{GUIStrings.AssignedItemsAvailableAtPrompt}:\n";
                                int deviceLineCount = 0;
                                // The "this device" line carries no quantity, unlike the other
                                // location lines.
                                if (assignedThisDeviceFailure)
                                {
                                    message += $"{GUIStrings.ThisDevice}\n";
                                    deviceLineCount++;
                                }

                                var applicableOtherDeviceAssignedAvailableStats = (systemAssignedNotIssuedStats ?? new List<WcfIssueRuleStat>()).Where(sa => sa.CategoryId == rule.CategoryId)
                                    .OrderByDescending(sa => sa.Count).ToList();

                                if (applicableOtherDeviceAssignedAvailableStats.Count > 0)
                                {
                                    using (DbConnection dbConnection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                                    {
                                        dbConnection.Open();
                                        var wcfLocationGetter = new WcfLocationGetter(dbConnection);

                                        foreach (var stat in applicableOtherDeviceAssignedAvailableStats)
                                        {
                                            if (deviceLineCount < MAX_DEVICELINES_TO_SHOW_IN_PROMPT)
                                            {
                                                string locationName = wcfLocationGetter.GetByPrimaryKey(stat.DeviceLocationId)?.Name ?? "??";
                                                message += $"{locationName} ({GUIStrings.QuantityAbbrv}: {stat.Count})\n";
                                            }
                                            else
                                            {
                                                // Same remainder arithmetic as the issued prompt,
                                                // with the "this device" line counted when
                                                // assignedThisDeviceFailure is set.
                                                message += $"+ {applicableOtherDeviceAssignedAvailableStats.Count + (assignedThisDeviceFailure ? 1 : 0) - MAX_DEVICELINES_TO_SHOW_IN_PROMPT} {GUIStrings.OtherDevices}\n";
                                                break;
                                            }

                                            deviceLineCount++;
                                        }
                                    }
                                }
                            }

                            // Blocks this thread until Remove, Cancel or RecordRuleOverride calls
                            // Set, so rules are prompted one at a time.
                            ManualResetEvent resetEvent = null;

                            try
                            {
                                resetEvent = new ManualResetEvent(false);

                                // Override only logs the event and releases the wait. The
                                // candidates stay in the issue, and the loop moves on to the next
                                // rule.
                                Action overrideButtonAction = delegate
                                {
                                    RecordRuleOverride(deviceInfo.CurrentEmployee.Id);
                                };

                                Action removeButtonAction = delegate
                                {
                                    // Adds all candidates for this rule, not only the ones over
                                    // the limit.
                                    removedTools.AddRange(applicableCandidates);
                                    resetEvent.Set();
                                };

                                Action cancelButtonAction = delegate
                                {
                                    userCancelled = true;
                                    resetEvent.Set();
                                };

                                Permissions overridePermission = Permissions.OverrideIssueRules;

                                // The permission array is indexed by the enum's integer value.
                                bool hasPermission = deviceInfo.CurrentEmployeePermissionsAtDevice[(int)overridePermission];

                                var actionButtons = new List<GuiShared.ViewModels.ScreenObjectSelectorDisplay>();

                                if (hasPermission)
                                {
                                    // Only users with the override permission get a direct
                                    // Override button.
                                    actionButtons.Add(new  GuiShared.ViewModels.ScreenObjectSelectorDisplay(
                                        GUIStrings.OverrideRule,
                                        overrideButtonAction,
                                        deviceInfo));
                                }

                                // The label lists the affected tools, grouped and cut at 30
                                // characters.
                                actionButtons.Add(new  GuiShared.ViewModels.ScreenObjectSelectorDisplay(
                                    $"{GUIStrings.Remove}\n{GetGroupedToolSummary(applicableCandidates, 30)}",
                                    removeButtonAction,
                                    deviceInfo));

                                actionButtons.Add(new GuiShared.ViewModels.ScreenObjectSelectorDisplay(
                                    GUIStrings.Cancel,
                                    cancelButtonAction,
                                    deviceInfo));

                                if (hasPermission)
                                {
                                    new GuiShared.ViewModels.DialogMultiButtonVM(deviceInfo, message, actionButtons).Launch();
                                }
                                else
                                {
                                    // Without the permission, the badge-override dialog receives
                                    // RecordRuleOverride, so the override is logged under the id
                                    // that dialog passes in.
                                    new GuiShared.ViewModels.DialogMultiButtonBadgeOverrideVM(deviceInfo,
                                        message,
                                        actionButtons,
                                        overridePermission,
                                        deviceInfo.DeviceLocation.Id,
                                        RecordRuleOverride).Launch();
                                }

                                resetEvent.WaitOne();
                            }
                            finally
                            {
                                // The null check covers the event's constructor throwing before
                                // the assignment.
                                resetEvent?.Dispose();
                            }

                            // A local function that captures the current rule and its resetEvent;
                            // each prompt gets its own copy.
                            void RecordRuleOverride(int overriderId)
                            {
                                try
                                {
                                    deviceInfo.SaveEventLogToDatabase(IssueRuleLogBuilder.RuleOverride(
                                        DateTime.UtcNow, 
                                        overriderId, 
                                        deviceInfo.EventInfo, 
                                        rule.CategoryId,
                                        null));
                                }
                                finally
                                {
                                    // Set inside finally, so a failure while saving the log still
                                    // releases the WaitOne above.
                                    resetEvent.Set();
                                }
                            }
                        }
                    }
                }

                // Cancel takes precedence: tools collected for removal from earlier rules are
                // dropped, and only cancelCallback runs.
                if (userCancelled)
                {
                    cancelCallback?.Invoke();
                    return;
                }

                if (removedTools.Count > 0)
                {
                    removeLockOutToolsCallback(removedTools);
                    return;
                }

                // This is reached when no rule failed or every failure was overridden.
                continueCallback?.Invoke();
            }, delegate
            {
                continueCallback?.Invoke();
            });
        }

        /// <summary>
        /// Builds "name (xN)" entries per master tool, where N counts ToolDisplay entries rather
        /// than quantities. For example, two entries of A and one of B give "A (x2), B (x1)".
        /// Longer text is cut to characterLimit characters plus "...", so the result can reach
        /// characterLimit + 3 characters.
        /// </summary>
        internal static string GetGroupedToolSummary(List<ToolDisplay> tools, int characterLimit)
        {
            string grouped = string.Join(", ",
                 tools.GroupBy(ac => ac.MasterTool.Id)
                          .Select(g => $"{g.First().DisplayName} (x{g.Count()})"));

            if (grouped.Length <= characterLimit)
            {
                return grouped;
            }
            else
            {
                return grouped.Substring(0, characterLimit) + "...";
            }
        }
    }

    /// <summary>
    /// Working copy of one issue rule for a single check. It holds the rule's settings, its
    /// category's master tool ids and a running existing-issued total.
    /// </summary>
    class IssueRuleApplied
    {
        public int CategoryId { get; }
        public int Limit { get; }
        public IssueRuleOptions Options { get; }
        public string DisplayName { get; }
        /// <summary>
        /// Matched against each candidate's MasterTool.Id to decide whether the rule applies.
        /// </summary>
        public List<int> MasterToolIds { get; }

        /// <summary>
        /// The check sets this to zero before each rule's tally, then adds the system and local
        /// counts.
        /// </summary>
        public int ExistingIssued { get; set; }

        public IssueRuleApplied(WcfIssueRule wcfrule, CategoryMasterToolsDb cmtDb)
        {
            CategoryId = wcfrule.CategoryId;
            Limit = wcfrule.Rule.Limit;
            Options = wcfrule.Rule.Options;
            DisplayName = wcfrule.Name;
            ExistingIssued = 0;
            // One database query per rule, run while the loading connection is open.
            MasterToolIds = cmtDb.GetMasterToolsForCategory(CategoryId);
        }
    }
}
