#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using ToolControlDevice.IssueRules;
using ToolControlDevice.Tools;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

#endregion Using Directives

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    public class IssueToolRolledUpSelectVM : AbstractToolDisplayRollupSelectVM<ToolDisplayRollupIssueSelect>
    {
        private readonly Action<List<ToolDisplay>> mCallback;

        private readonly List<ToolDisplay> mToolDisplaysFullList;

        public IssueToolRolledUpSelectVM(string userInstructions, List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo, Action<List<ToolDisplay>> callback, int inactivityTimeoutSeconds = 0)
            : base(userInstructions, toolDisplays, deviceInfo, inactivityTimeoutSeconds)
        {
            mCallback = callback;
            mToolDisplaysFullList = toolDisplays;

            // The handler runs on a background thread, so it is serialized with mScannerLock. The
            // subscription must be removed in OnFinished, or this screen keeps reacting to scans
            // after it closes.
            Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
        }

        protected override List<ToolDisplayRollupIssueSelect> BuildOptions(List<ToolDisplay> toolDisplays)
        {
            var certChecker = new IssuedToolCertificationChecker(mDeviceInfo,mDeviceInfo.SessionEmployee.Id);
            // Only tools in a compartment that are unassigned or assigned to the session employee
            // are offered. Rows are grouped per master tool so each tool appears once.
            return toolDisplays
                            .Where(td => td.CompartmentInfo != null && (td.AssignedEmployeeId == null || td.AssignedEmployeeId == mDeviceInfo.SessionEmployee.Id))
                            .GroupBy(td => td.MasterTool.Id)
                            .Select(g => new ToolDisplayRollupIssueSelect(g.ToList(), mDeviceInfo, certChecker, () => mToolDisplaysFullList))
                            .OrderBy(rollup => rollup.IdCard.DisplayName)
                            .ToList();
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
                
            base.OnFinished();
        }

        private readonly object mScannerLock = new object();
        private void OnProcessedScanEvent(UserScanData processedScan)
        {
            ResetInactivityTimerCommand.Execute(null);

            // Scans can arrive back to back. The lock stops two from issuing against the same
            // Options at once.
            lock (mScannerLock)
            {
                // only process scanner when Active VM because there could be
                // other CHs or screens stacked on top of this screen
                if (this.IsTop == false)
                {
                    return;//exit as another overlay on the same window is active and consuming scanner
                }
                var p = processedScan as BarCodeScanData<WcfCompartment>;
                if (p != null)
                {
                    var compartment = p.Item;
                    if (compartment != null)
                    {
                        Log.Write($"Compartment number {compartment.CompartmentNumber} scanned");
                        if (compartment.Type.SupportsToolInventory())
                        {
                            if (compartment.ToolID != null)
                            {
                                // Matches the scanned compartment's tool against any display in a
                                // group. One scan therefore selects the whole rolled-up tool, not
                                // that particular compartment.
                                var rollup = Options.FirstOrDefault(o => o.ToolDisplays.Any(t => t.Id == compartment.ToolID.Value));

                                if (rollup != null)
                                {
                                    //should be the case that only compartments that we can issue from will be enabled.
                                    if (rollup.IssueCommand.CanExecute(null) == true)
                                    {
                                        rollup.IssueCommand.Execute(null);
                                        return;
                                    }
                                    else
                                    {
                                        Log.Write("Cannot issue tool from compartment scan");
                                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Empty, GUIStrings.NotAvailable));
                                        return;
                                    }
                                }
                                else
                                {
                                    Log.Write($"Cannot locate item for issue command based on scan value");
                                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Empty, GUIStrings.NotAvailable));
                                    return;
                                }
                            }
                        }

                        // Reached for non-tool compartments, and for tool compartments with no
                        // ToolID.
                        Log.Write($"Compartment {compartment.CompartmentNumber} {compartment.Type} has no tool assigned");
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Empty, GUIStrings.ToolNotAssignedToCompartment));
                    }
                }
                else
                {
                    // The scan is not a compartment barcode.
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Empty, GUIStrings.NoTagFound));
                }
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish stays disabled until at least one group has a pending quantity.
            return Options.Any(tdr => tdr.PendingIssueQuantity > 0);
        }


        protected override void FinishCommandExecute()
        {
            // Only the ToolDisplay of each pair is kept, and the computed quantities are dropped
            // here. The same compartment can appear once per take.
            var toolsToIssue = DetermineToolsToIssue(Options, Info.CurrentEmployee.Id).Select(ti => ti.Item2).ToList();

            IssueRulesEngine.CheckIssueRules(Info as IDeviceInfo, toolsToIssue,
                () =>
                {
                    CompleteFlow();
                },
                (lockedOutTools) =>
                {
                    // Locked-out tools are removed, and the remaining ones still go ahead.
                    foreach (var lockedOutTool in lockedOutTools)
                    {
                        toolsToIssue.Remove(lockedOutTool);
                    }
                    CompleteFlow();
                },
                () =>
                {
                    // A null list goes to the callback, the same value Cancel sends.
                    toolsToIssue = null;
                    CompleteFlow();
                },
                null,null);

            void CompleteFlow()
            {
                base.FinishCommandExecute();
                mCallback?.Invoke(toolsToIssue);
            }
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// New function to calculate the toolDisplays and quantity to issue.
        /// </summary>
        /// <param name="rolledUpList"></param>
        /// <param name="currentUserId"></param>
        internal static List<(decimal, ToolDisplay)> DetermineToolsToIssue(List<ToolDisplayRollupIssueSelect> rolledUpList, int currentUserId)
        {
            List<(decimal, ToolDisplay)> results = new List<(decimal, ToolDisplay)>();

            // Groups with nothing pending are skipped entirely.
            var deduplicateOptions = rolledUpList.Where(tdr => tdr.PendingIssueQuantity > 0).ToList();

            foreach (var rolledUp in deduplicateOptions)
            {
                if (rolledUp.ManualSelectedIssueTools != null)
                {
                    // Manually chosen compartments are issued at their full QuantityAvailable, not
                    // at PendingIssueQuantity.
                    results.AddRange(rolledUp.ManualSelectedIssueTools.Select(t => (t.QuantityAvailable, t)));
                    continue; //skip if from the empty compartments - cause those don't have a pending issue Qty
                }
                decimal remainingQty = rolledUp.PendingIssueQuantity;

                //first go thru tool in the users drawers - but not assigned as long as any toolDisplayRollUps that match the userid up to the total tool display count for this TDR
                var compartmentTools = rolledUp.ToolDisplays.Where(td => td.AssignedEmployeeId == currentUserId && td.QuantityAvailable > 0 && td.ToolStatusesCollection.Count == 0).OrderByDescending(td => td.QuantityAvailable).ToList();

                //first pass take from each drawer first
                for (int takeIndex = 0; remainingQty > 0 && takeIndex < compartmentTools.Count; takeIndex++)
                {
                    TakeFromSourceLocations(takeIndex, results, compartmentTools, ref remainingQty);
                }

                //don't do anything else if the pass above was able to fully take tools
                if (remainingQty == 0)
                {
                    continue;
                }

                //next any substitutes
                var substitutes = rolledUp.ToolDisplays.Where(td => td.AssignedEmployeeId == null && td.ToolStatusesCollection.Count == 0 && td.QuantityAvailable > 0).OrderByDescending(td => td.QuantityAvailable).ToList();

                // This method assumes the substitute total covers whatever the employee's own
                // compartments could not. A shortfall is expected to have gone through manual
                // selection, so reaching here with too little throws.
                if (substitutes.Sum(t => t.QuantityAvailable) < remainingQty)
                {
                    throw new Exception("expected user to have manually selected tools for this case");
                }

                //second case - we have substitutes but only one item and the pending issue quantity is the same as the quantity available
                if (substitutes.Count == 1)
                {
                    // With a single substitute the whole remainder comes from it. The check above
                    // guarantees it holds at least that much.
                    results.Add((remainingQty, substitutes[0]));
                }
                //third case - we have substitues but more than one (and we don't have enough in the users compartments)
                else
                {
                    var takeIndex = 0;
                    // Stops one short of the end so that substitutes[takeIndex + 1] is always
                    // valid. The list is sorted largest first, so a compartment is skipped
                    // whenever the next, smaller one still covers the remainder. For [5, 4, 2] and
                    // 3 wanted, 5 is skipped because 4 covers it, then 3 is taken from the 4.
                    for (; remainingQty > 0 && takeIndex < substitutes.Count - 1; takeIndex++)
                    {
                        //pick the item that is smaller quantity
                        //look ahead, if the next item is larger than the pending quantity, then choose the smallest drawer item first
                        //before that item, such that on next loop, we take the
                        if ( substitutes[takeIndex].QuantityAvailable <= remainingQty )
                        {
                            //if this item has less than or equal the quantity available to the remainingQty - just take all of them
                            TakeFromSourceLocations(takeIndex, results, substitutes, ref remainingQty);
                        }
                        else if ( substitutes[takeIndex+1].QuantityAvailable >= remainingQty )
                        {
                            //this is the case where we are at substitueScan[takeIndex] and the next item we take all available on is
                            // is the one we need between quantity available and scanned item - we don't know which one is the smallest that
                            // will work, because the remainder could still end up being larger than the next
                            continue;
                        }
                        else
                        {
                            //case where current item is not big enough and we need all of next to be fulfilled, so take the current item
                            //and proceed to next takeIndex
                            TakeFromSourceLocations(takeIndex, results, substitutes, ref remainingQty);
                        }
                    }

                    // we have a specific case where we are at the end of the list
                    if (remainingQty > 0)
                    {
                        // Runs when the loop stops at the last substitute with quantity still
                        // owed. Earlier steps that skipped larger compartments rely on this final
                        // take.
                        TakeFromSourceLocations(takeIndex, results, substitutes, ref remainingQty);
                    }
                }
            }

            return results;
        }

        private static void TakeFromSourceLocations(int takeIndex, List<(decimal, ToolDisplay)> results, List<ToolDisplay>targetList, ref decimal remainingQty)
        {
            // Takes no more than the compartment holds. With 7 wanted and 4 available, it takes 4
            // and leaves 3 owed.
            decimal takeQty = Math.Min(remainingQty, targetList[takeIndex].QuantityAvailable);
            remainingQty = remainingQty - takeQty;
            results.Add((takeQty, targetList[takeIndex]));
        }
    }
}
