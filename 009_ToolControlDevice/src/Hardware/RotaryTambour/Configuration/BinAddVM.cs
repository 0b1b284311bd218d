/*
 * Runs a step-by-step workflow that adds new bins to one rotary tambour tower. The user picks an
 * address, defines the new bins, gives each bin a tool or leaves it empty, and installs the
 * shelving. The changes are then saved, the door is checked, the LEDs are switched off and a
 * summary is shown. Each task in MakeTaskList moves on by calling NextTask from its UI callback,
 * so the tasks run in list order and share state through the selection fields. A cancel sets
 * mUserCancelled, which makes the remaining tasks pass straight through, and invokes
 * mUserCancelAction, which each finished step re-arms to roll back earlier choices.
 * FinalUserFeedback then restarts the task list, unless the cancel ended the workflow at the first
 * selection.
 */
using Database;
using GuiShared;
using ToolControlGUI.Shared.Devices;
using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Data.Common;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlHardware.Communication.Commands;
using ToolControlGUI;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared.ViewModels;
using Common;
using static GuiShared.Events;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    /// <summary>
    /// The constructor puts the device into configuration mode and OnWorkFlowCompleted returns it
    /// to normal mode, so every step runs in configuration mode.
    /// </summary>
    public class BinAddVM : AbstractToolReturnWorkFlow
    {
        #region Objects
        readonly Action<object> mCallback;
        /// <summary>
        /// True only when both a bin and a column were passed in. Then SelectAddress skips the
        /// navigation screen, backing out of DefineSpace ends the workflow, and the summary offers
        /// no restart.
        /// </summary>
        readonly bool mPreselectedAddressMode;
        readonly RotaryTambourHardware mHardware;
        IRotaryTambourTower mTargetTower;
        /// <summary>
        /// Position of the tower in the hardware layer's tower list. It is also used to build the
        /// column displays and to place the shelf install screen.
        /// </summary>
        int mTargetTowerIndex;
        readonly IDeviceInfo mDeviceInfo;
        #endregion

        #region User Defined Parameters
        List<ColumnDisplay> mColumnDisplays;
        BinDisplay mSelectedBinForAdd;
        ColumnDisplay mSelectedColumnForAdd;
        /// <summary>
        /// Not cleared by ResetUserSelections, so the navigation screen can reopen at the last
        /// choice after a restart.
        /// </summary>
        BinDisplay mLastSelectedBin;
        /// <summary>
        /// Rollback for the steps already finished. It is replaced each time a step completes and
        /// is invoked by the step that gets cancelled.
        /// </summary>
        Action mUserCancelAction;
        /// <summary>
        /// Set by any cancel. The remaining tasks skip their work until FinalUserFeedback clears
        /// it.
        /// </summary>
        bool mUserCancelled;
        /// <summary>
        /// Marks a cancel that leaves the workflow rather than stepping back. In that case the door
        /// check still runs and the summary reports zero counts.
        /// </summary>
        bool mUserCancelledFirstSelect;
        /// <summary>
        /// When true, DefineSpace reuses mNewBins without showing its screen. CancelDefineSpace
        /// clears it.
        /// </summary>
        bool mNewBinsDefined;
        /// <summary>
        /// Bins produced by DefineSpace, each later given an optional AssignedTool. The list is
        /// handed back to the define screen when it is shown again.
        /// </summary>
        List<BinDisplay> mNewBins;
        
        #endregion

        #region Construction
        public BinAddVM(IDeviceInfo deviceInfo, IRotaryTambourTower selectedTower, Action<object> callback)
            : this(deviceInfo, null, null, selectedTower, callback)
        { }

        /// <summary>
        /// selectedTower must not be null, and the hardware interface must be a
        /// RotaryTambourHardware, because both are dereferenced here.
        /// </summary>
        public BinAddVM(IDeviceInfo deviceInfo, BinDisplay selectedBinToAdd, ColumnDisplay selectedColumnForAdd, IRotaryTambourTower selectedTower, Action<object> callback)
            : base(deviceInfo)
        {
            mSelectedBinForAdd = selectedBinToAdd;
            mSelectedColumnForAdd = selectedColumnForAdd;
            if (mSelectedBinForAdd != null && mSelectedColumnForAdd != null)
            {
                mPreselectedAddressMode = true;
            }
            else
            {
                mPreselectedAddressMode = false;
            }
            mDeviceInfo = deviceInfo;
            mCallback = callback;
            mHardware = mDeviceInfo?.HardwareLayer?.HardwareInterface as RotaryTambourHardware;
            mTargetTowerIndex = selectedTower.DeviceIndex;
            // The tower object is looked up in the hardware layer by the index of selectedTower.
            mTargetTower = mHardware.HardwareLayer.RotaryTambourTowers[mTargetTowerIndex];

            // Builds the column displays before any task runs, because SelectAddress hands them to
            // the navigation screen.
            RefreshColumnDisplays();

            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Configuration);

        }
        #endregion

        protected override void OnWorkFlowCompleted()
        {
            base.OnWorkFlowCompleted();
            // Once the task list has run out, the device returns to normal mode and the caller is
            // signalled with a null argument.
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            mCallback?.Invoke(null);

        }

        /// <summary>
        /// Switches off the base workflow's start-time open-door check. The door is handled in
        /// EnsureDoorIsClosed instead.
        /// </summary>
        protected override bool CheckForUnexpectedOpenDoorsAtStart => false;

        /// <summary>
        /// The order matters: each task reads fields set by the tasks before it. FinalUserFeedback
        /// passes a fresh copy of this list to AlterTaskList to start again from the top.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectAddress,
                DefineSpace,
                AssignTool,
                InstallShelving,
                CommitChanges,
                EnsureDoorIsClosed,
                CleanUp,
                FinalUserFeedback
            };
        }


        /// <summary>
        /// Rebuilds the tower's columns from the current tool inventory. This discards any
        /// replacement columns added during the define or install steps. The tool list manager must
        /// be a LockerHubToolListVM.
        /// </summary>
        private void RefreshColumnDisplays()
        {
            var lm = mDeviceInfo.HardwareLayer?.ToolListManager as LockerHubToolListVM;
            mColumnDisplays = ColumnDisplay.RotaryTambourDisplayBuilder(mDeviceInfo, mTargetTowerIndex, lm.ToolInventory.ToList());
            BinNavigationVM.PaintColumnDisplayBackgrounds(mColumnDisplays);
        }

        /// <summary>
        /// Clears every choice except mLastSelectedBin, so the next pass starts empty while
        /// navigation can still open at the previous bin.
        /// </summary>
        private void ResetUserSelections()
        {
            mSelectedBinForAdd = null;
            mUserCancelledFirstSelect = false;
            mSelectedColumnForAdd = null;
            mUserCancelAction = null;
            mUserCancelled = false;
            mNewBins = null;
            mNewBinsDefined = false;
            RefreshColumnDisplays();
        }

        #region Tasks

        private void SelectAddress()
        {
            // After a cancel, this task passes straight through. FinalUserFeedback decides whether
            // the workflow restarts.
            if (mUserCancelled)
            {
                NextTask(null, true);
                return;
            }
            // A bin that is already chosen (preselected, or kept after a later step was rolled
            // back) skips the screen. The cancel action is re-armed so that a cancel in
            // DefineSpace returns here.
            if (mSelectedBinForAdd != null)
            {
                UpdateSelectAddressUserCancelAction();
                NextTask(null, true);
                return;
            }
            var vm = new AddBinNavigationVM(mDeviceInfo, mTargetTower, mColumnDisplays, (bd, cd) =>
            {
                // A null bin means the user left navigation, which ends the workflow rather than
                // stepping back.
                if (bd == null)
                {
                    mUserCancelAction?.Invoke();
                    mUserCancelled = true;
                    mUserCancelledFirstSelect = true;
                }
                else
                {
                    UpdateSelectAddressUserCancelAction();
                    if ( mLastSelectedBin != null)
                    {
                        // Example: the same stack, column and shelf height with a different bin
                        // size counts as a new address, so the earlier bin definitions are
                        // dropped.
                        if (mLastSelectedBin.StackAddress != bd.StackAddress
                            || mLastSelectedBin.ColumnAddress != bd.ColumnAddress
                            || mLastSelectedBin.ShelfHeight != bd.ShelfHeight
                            || mLastSelectedBin.BinSize != bd.BinSize
                            || mLastSelectedBin.DeviceIndex != bd.DeviceIndex)
                        {
                            mNewBins = null;
                        }
                    }
                    mSelectedBinForAdd = bd;
                    mSelectedColumnForAdd = cd;
                    mLastSelectedBin = bd;
                    
                }
                NextTask(null, true);
                return;
            }, mLastSelectedBin);
            vm.Launch();
        }

        private void DefineSpace()
        {
            if (mUserCancelled)
            {
                NextTask(null, true);
                return;
            }

            if (mNewBinsDefined)
            {
                // The existing definition is kept, and the cancel action is re-armed for the next
                // step.
                UpdateNewBinsDefinedUserCancelAction();
                NextTask(null, true);
                return;
            }
            var vm = new NewBinDefineVM(mDeviceInfo, mSelectedColumnForAdd, mSelectedBinForAdd, true, (newBins, newColumnDisplay) =>
            {
                // A null result is a cancel. The select-address cancel action clears the chosen
                // bin, so the restart reopens navigation.
                if (newBins == null)
                {
                    mUserCancelAction?.Invoke();
                    mUserCancelled = true;
                    mNewBinsDefined = false;

                }
                else
                {
                    UpdateNewBinsDefinedUserCancelAction();
                    mNewBinsDefined = true;
                    mNewBins = newBins;
                    // The returned column replaces the one at the same stack and column, so later
                    // screens show the new layout.
                    var removeColumn = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == newColumnDisplay.StackAddress && cd.ColumnAddress == newColumnDisplay.ColumnAddress);
                    mColumnDisplays.Remove(removeColumn);
                    mColumnDisplays.Add(newColumnDisplay);

                }
                NextTask(null, true);
                return;
            }, mNewBins);
            vm.Launch();
        }

        /// <summary>
        /// Rolls back DefineSpace. It restores the columns from inventory and then finds the
        /// selected column and bin again among the rebuilt objects, because the old references
        /// point to discarded displays. The lambdas read mSelectedBinForAdd before it is
        /// reassigned, so they match on the previous bin's values.
        /// </summary>
        private void CancelDefineSpace()
        {
            mNewBinsDefined = false;
            RefreshColumnDisplays();
            // For an extra-large bin, the selected column is rebuilt from columns 1 and 5 of the
            // same stack.
            if (mSelectedBinForAdd?.BinSize == RotaryTambourBinSizes.ExtraLarge)
            {
                var binOne = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedBinForAdd.StackAddress && cd.ColumnAddress == 1);
                var binFive = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedBinForAdd.StackAddress && cd.ColumnAddress == 5);
                mSelectedColumnForAdd = ColumnDisplay.ConstructAvailableXlSpaceColumnDisplay(binOne, binFive);
                mSelectedBinForAdd = mSelectedColumnForAdd.Bins.FirstOrDefault(b => b.ShelfHeight == mSelectedBinForAdd.ShelfHeight);
            }
            else
            {
                mSelectedColumnForAdd = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedBinForAdd.StackAddress && cd.ColumnAddress == mSelectedBinForAdd.ColumnAddress);
                mSelectedBinForAdd = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedBinForAdd.StackAddress && cd.ColumnAddress == mSelectedBinForAdd.ColumnAddress)?.Bins.FirstOrDefault(b => b.ShelfHeight == mSelectedBinForAdd.ShelfHeight); ;
            }
        }

        private void AssignTool()
        {
            if (mUserCancelled)
            {
                NextTask(null, true);
                return;
            }

            List<ToolDisplay> toolsNotInCompartments;
            // The candidates are loaded on each pass: active tools not assigned to a compartment,
            // valid for a rotary tambour bin and not in a kit. The list is then edited in memory
            // as tools are assigned or given back.
            using (DbConnection con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                toolsNotInCompartments = new ToolDisplayGetter(con, mInfo.UserDefinedFieldCache).FilterByActiveNotAssignedToCompartment()
                    .Where(tc => tc.MasterTool.IssueBehavior.ValidInRotaryTambourBin() && !tc.IsInKit).ToList();
            }
            IterateToolList();

            // Steps through mNewBins one bin per screen using callbacks instead of a loop, and
            // reaching Count ends the step. Example with 3 bins: indices 0, 1 and 2 are prompted
            // as 1/3, 2/3 and 3/3, then index 3 moves the workflow on.
            void IterateToolList(int binIndex = 0)
            {
                if (binIndex == mNewBins.Count)
                {
                    UpdateAssignToolUserCancelAction();
                    NextTask(null, true);
                    return;
                }
                var binToAdd = mNewBins[binIndex];
                // Lights the LEDs for this bin's shelf height and bin height on the bin's own
                // tower.
                mHardware.HardwareLayer.RotaryTambourTowers[binToAdd.DeviceIndex].RotaryControlInterface
                    .SendCommandToDevice(new LedsOnCommand(null, binToAdd.ShelfHeight, binToAdd.BinHeight));
                var vm = new ToolInventoryRolledUpSelectVM(string.Format(GUIStrings.SelectCompartmentInventoryPrompt,
                                                               $"{binIndex + 1}/{mNewBins.Count}") + ". " + GUIStrings.LeaveBinEmptyOrGoBackInstructions,
                    toolsNotInCompartments, mDeviceInfo,
                    t =>
                    {
                        // When no tool is chosen, a dialog offers to leave the bin empty or to go
                        // back.
                        if (t == null)
                        {
                            var dialogVm = new DialogOverlayVM(GUIStrings.LeaveEmptyCompartment, mInfo, (leaveEmpty) =>
                            {

                                Log.Write($"User selected to {(leaveEmpty ? "leave compartment empty" : "go back")}");
                                if (leaveEmpty)
                                {
                                    IterateToolList(++binIndex);
                                }
                                else
                                {
                                    // Going back returns this bin's tool to the candidate list so
                                    // that it can be chosen again.
                                    if (mNewBins[binIndex].AssignedTool != null)
                                    {
                                        toolsNotInCompartments.Add(mNewBins[binIndex].AssignedTool);
                                    }
                                    mNewBins[binIndex].AssignedTool = null;
                                    // Going back from the first bin cancels the step, and the
                                    // cancel action then rolls back DefineSpace.
                                    if (binIndex == 0)
                                    {
                                        mUserCancelled = true;
                                        mUserCancelAction?.Invoke();
                                        NextTask(null, true);
                                    }
                                    else
                                    {
                                        // Otherwise the previous bin's tool is also returned and
                                        // that bin is prompted again.
                                        --binIndex;
                                        if (mNewBins[binIndex].AssignedTool != null)
                                        {
                                            toolsNotInCompartments.Add(mNewBins[binIndex].AssignedTool);
                                        }
                                        mNewBins[binIndex].AssignedTool = null;
                                        IterateToolList(binIndex);
                                    }
                                }
                            }, GUIStrings.LeaveEmpty, GUIStrings.GoBack);
                            dialogVm.Launch();
                            return;
                        }
                        // A chosen tool leaves the candidate list, so it cannot be placed in two
                        // new bins.
                        toolsNotInCompartments.Remove(t);
                        mNewBins[binIndex].AssignedTool = t;
                        IterateToolList(++binIndex);
                    });
                vm.Launch();
            }
        }

        private void InstallShelving()
        {
            if (mUserCancelled)
            {
                NextTask(null, true);
                return;
            }

            // If any new bin is extra-large, column 5 of the first new bin's stack is replaced by
            // a copy with back-side shelves typed XlBackHalf.
            if (mNewBins.Any(nb => nb.BinSize == RotaryTambourBinSizes.ExtraLarge))
            {
                var binOneColumn = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mNewBins[0].StackAddress && cd.ColumnAddress == 5);
                var xlColumn = ColumnDisplay.InsertBackSideShelvesForXlBins(mNewBins, binOneColumn,
                    AbstractLegendManager.NewOrSelectedBrush, RotaryTambourBinTypes.XlBackHalf);
                mColumnDisplays.Remove(binOneColumn);
                mColumnDisplays.Add(xlColumn);
            }
            // The selected column is swapped for a filled-in copy, which is the layout the install
            // screen receives.
            var binToRemove = mColumnDisplays.FirstOrDefault(cd =>
                cd.StackAddress == mSelectedColumnForAdd.StackAddress &&
                cd.ColumnAddress == mSelectedColumnForAdd.ColumnAddress);
            var newColumn = ColumnDisplay.CreateFilledInColumnDisplay(binToRemove);

            mColumnDisplays.Remove(binToRemove);
            mColumnDisplays.Add(newColumn);

            var vm = new ShelfInstallVM(mSelectedBinForAdd.StackAddress, mSelectedBinForAdd.ColumnAddress, mTargetTowerIndex,
                GUIStrings.InstallShelves + "\n" + mSelectedColumnForAdd.DisplayName, mDeviceInfo, mColumnDisplays, finishType =>
                {
                    // This invokes the assign-tool cancel action, which strips every assigned tool
                    // and rolls back DefineSpace, so the restart goes back to defining the bins.
                    if (finishType.IsCancelled())
                    {
                        mUserCancelAction?.Invoke();
                        mUserCancelled = true;
                    }
                    NextTask(null, true);
                    return;
                });
            vm.Launch();
        }

        private void CommitChanges()
        {
            if (mUserCancelled)
            {
                NextTask(null, true);
                return;
            }

            // Each new bin becomes a compartment update with Id -1, the device location, its
            // compartment number and its tool Id, or null when the bin is left empty. All updates
            // go through one updater call.
            new CompartmentGuiUpdater(
                 mNewBins.Select(nb => new WcfCompartmentUpdate(new WcfCompartment(-1, mDeviceInfo.DeviceLocation.Id, CompartmentTypes.RotaryTambour_Inventory, nb.GetCompartmentNumber(), nb.AssignedTool?.Id))).ToList(),
                    mDeviceInfo.EventInfo)
                .Execute(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString, true);


            // Tools placed in bins and not yet issued are issued to the current employee. They are
            // then recorded together with one shared UTC time, and the updater is skipped when no
            // tool qualifies.
            var issueTools = mNewBins.Where(nb => nb.AssignedTool != null && !nb.AssignedTool.IsIssued)
                .Select(nb => nb.AssignedTool).ToList();
            foreach (var tool in issueTools)
            {
                tool.IssueOne(mDeviceInfo.CurrentEmployee, mDeviceInfo.EventInfo, true);
            }

            if(issueTools.Count>0)
            {
                var issueTime = DateTime.UtcNow;
                new ToolChangeLocalUpdater(issueTools.Select(t => t.WcfUpdate(issueTime, mDeviceInfo.CurrentEmployee)).ToList(),
                       mInfo.EventInfo, mInfo.UserDefinedFieldCache)
                       .Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString, true);
            }


            NextTask(null, true);
        }

        private void EnsureDoorIsClosed()
        {
            // After a mid-workflow cancel the workflow will restart, so this check is skipped. It
            // runs when the work completed or when the user left at the first selection.
            if (mUserCancelled && !mUserCancelledFirstSelect)
            {
                NextTask(null, true);
                return;
            }

            // A null door state counts as closed. When the door is open, the next task waits until
            // the door transaction reports back.
            if (mTargetTower.DoorController.DoorIsOpen.GetValueOrDefault())
            {
                var doorTransaction = new DoorTransaction(mDeviceInfo, mTargetTower,
                    _ =>
                    {
                        NextTask(null, true);
                        return;
                    }, GUIStrings.CloseDoorToContinue);
                doorTransaction.Start();

            }
            else
            {
                NextTask(null, true);
            }
        }

        private void CleanUp()
        {
            // Turns off the LEDs lit during tool assignment. The workflow moves on only in the
            // command's callback.
            mTargetTower.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand((r, d) =>
            {
                NextTask(null, true);
            }));
        }

        private void FinalUserFeedback()
        {
            // A cancel after the first selection restarts the task list with mUserCancelled
            // cleared. The choices left by the cancel action stay in place, so the rolled-back
            // step is shown again.
            if (mUserCancelled && !mUserCancelledFirstSelect)
            {
                AlterTaskList(MakeTaskList());
                mUserCancelled = false;
                NextTask(null, true);
                return;
            }
            // The counts are taken before ResetUserSelections nulls mNewBins. Example: three new
            // bins, one holding a tool whose IsIssued is false here, give 3 new and 1 issued.
            var changedCount = mNewBins?.Count ?? 0;
            var issuedToolsCount = 0;
            if (mNewBins != null)
            {
                issuedToolsCount = 
                    mNewBins.Count(nb => nb.AssignedTool != null && !nb.AssignedTool.IsIssued);
            }
            // Leaving at the first selection reports no changes, whatever mNewBins still holds.
            if (mUserCancelledFirstSelect)
            {
                changedCount = 0;
                issuedToolsCount = 0;

            }
            ResetUserSelections();

            LaunchSummaryScreenAndWait(x =>
            {
                var summaryBlockInfo = new List<SessionSummaryOverlayVM.SummaryBlockInfo>
                {
                    new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.New, SoundFiles.DeviceBeepsBlueA, SoundFiles.DeviceBeeps5Pitch11,
                        changedCount)
                };


                if (issuedToolsCount > 0)
                {
                    summaryBlockInfo.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Issued, SoundFiles.DeviceBeepsYellowB, SoundFiles.IssuedX, issuedToolsCount));
                }

                // When restart is allowed, the retry rebuilds the task list for another add.
                // Otherwise the retry supplied in x is used.
                var retryMethod = AllowProcessRestartAtSummary
                    ? (Func<bool>) (() =>
                    {
                        AlterTaskList(MakeTaskList());
                        return true;

                    })
                    : x.Item1;
                // In preselected mode the menu label is left out and the button reads OK.
                // Otherwise a menu label is shown and the button reads FINISHED.
                return new SessionSummaryOverlayVM(summaryBlockInfo, mInfo, 0, 0, 10, x.Item2, null,
                    mPreselectedAddressMode ? null : (GUIStrings.BinAddMenuText.ToUpper() + " \u21a9"), retryMethod,
                    mPreselectedAddressMode? GUIStrings.OK : GUIStrings.Finished.ToUpper());
            });
            NextTask(null, true);

        }

        /// <summary>
        /// Subclasses may override this. By default a restart is offered only when no address was
        /// preselected.
        /// </summary>
        public virtual bool AllowProcessRestartAtSummary => !mPreselectedAddressMode;

        #endregion

        #region UserCancelAction Methods

        /// <summary>
        /// Cancel action armed for DefineSpace: it clears the chosen bin and column so navigation
        /// shows again. In preselected mode it also marks the cancel as leaving the workflow.
        /// </summary>
        void UpdateSelectAddressUserCancelAction()
        {
            mUserCancelAction = () =>
            {
                mSelectedBinForAdd = null;
                mSelectedColumnForAdd = null;
                if (mPreselectedAddressMode)
                {
                    mUserCancelledFirstSelect = true;
                }
            };
        }

        /// <summary>
        /// Cancel action armed for AssignTool: it rolls back the bin definition.
        /// </summary>
        void UpdateNewBinsDefinedUserCancelAction()
        {
            mUserCancelAction = CancelDefineSpace;
        }

        /// <summary>
        /// Cancel action armed for InstallShelving: it removes the tools from the new bins and then
        /// rolls back the bin definition, so DefineSpace runs again.
        /// </summary>
        void UpdateAssignToolUserCancelAction()
        {
            mUserCancelAction = () =>
            {
                if (mNewBins != null)
                {
                    foreach (var b in mNewBins)
                    {
                        b.AssignedTool = null;
                    }
                }

                CancelDefineSpace();
            };
        }

        #endregion






    }
}
