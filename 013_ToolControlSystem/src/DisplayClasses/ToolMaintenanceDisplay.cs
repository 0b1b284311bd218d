/*
 * Presents one tool's maintenance record against its master maintenance rules, deriving overdue
 * and pending flags for cycles, due date, issues and uses. The ToolMaintenance setter attaches a
 * change handler to the record. Each record change marks IsChanged, may recompute the due date,
 * re-raises notifications for every derived flag, refreshes the condition view and calls
 * MaintenanceChange. Restore swaps in another record and clears IsChanged. Dispose detaches the
 * handler.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    public class ToolMaintenanceDisplay : NotifyPropertyChangedBase, IHotLinkListProvider, IDisposable
    {
        // For alerts
        public bool IsMaintenanceAlerted
        {
            // A record with neither a last maintenance date nor a due date counts as alerted
            // whenever the master defines overdue days; otherwise any overdue flag raises an
            // alert.
            get
            {
                if (ToolMaintenance.DateLastMaintenance == null && ToolMaintenance.DueDate == null && MasterMaintenance.OverdueDays != null)
                {
                    return true;
                }
                return IsOverdueCycles || IsOverdueDueDate || IsOverdueIssues || IsOverdueUses;
            }
        }

        /// <summary>
        /// An alert takes precedence: a warning is reported only when there is no alert.
        /// </summary>
        public bool IsMaintenanceWarned => !IsMaintenanceAlerted && (IsPendingCycles || IsPendingDueDate || IsPendingIssues || IsPendingUses);

        private bool mIsManagedOutOfBox;
        /// <summary>
        /// A change recomputes the condition view, since the out-of-box state is one of its inputs;
        /// setting the same value does nothing.
        /// </summary>
        public bool IsManagedOutOfBox { get => mIsManagedOutOfBox;
            set
            {
                if (mIsManagedOutOfBox != value)
                {
                    mIsManagedOutOfBox = value;
                    OnPropertyChanged(nameof(IsManagedOutOfBox));
                    MaintenanceConditionViewCondition = ConditionViewHelper.UpdateConditionView(false, IsManagedOutOfBox, 
                        false, false, IsMaintenanceAlerted, IsMaintenanceWarned, false, false, false);
                }
            }
        }

        private ConditionViewTypes mMaintenanceConditionViewCondition;
        public ConditionViewTypes MaintenanceConditionViewCondition
        {
            get => mMaintenanceConditionViewCondition;
            private set
            {
                // Raises PropertyChanged only when the value actually changes.
                if (mMaintenanceConditionViewCondition != value)
                {
                    mMaintenanceConditionViewCondition = value;
                    OnPropertyChanged(nameof(MaintenanceConditionViewCondition));
                }
            }
        }

        [ExcludeFromMatchTest]
        public Action MaintenanceChange { get; set; }

        private WcfToolMaintenance mToolMaintenance;
        public WcfToolMaintenance ToolMaintenance
        {
            get
            {
                return mToolMaintenance;
            }
            set
            {
                // Reassigning the same record does nothing, so the handler is never attached
                // twice.
                if (mToolMaintenance != value)
                {
                    if (mToolMaintenance != null)
                    {
                        // Detaching from the old record stops its later changes from updating this
                        // display.
                        RemovePropertyChangeHandler(mToolMaintenance);
                    }
                    mToolMaintenance = value;
                    if (mToolMaintenance != null)
                    {
                        AddPropertyChangeHandler(mToolMaintenance, (obj, args) =>
                        {
                            if (!IsChanged)
                            {
                                IsChanged = true;
                            }
                            if (args.PropertyName == nameof(mToolMaintenance.DateLastMaintenance))
                            {
                                if (ToolMaintenance.DateLastMaintenance.HasValue)
                                {
                                    if (MasterMaintenance.OverdueDays.HasValue)
                                    {
                                        // E.g. last maintenance on the 1st with 30 overdue days
                                        // sets the due date to the 31st; without overdue days the
                                        // due date is left unchanged.
                                        ToolMaintenance.DueDate = ToolMaintenance.DateLastMaintenance.Value.AddDays(MasterMaintenance.OverdueDays.Value);
                                    }
                                }
                            }
                            OnPropertyChanged(nameof(ToolMaintenance));
                            AlertsNotify();
                            MaintenanceChange?.Invoke();
                        });
                    }
                    OnPropertyChanged(nameof(ToolMaintenance));
                }
            }
        }
        /// <summary>
        /// Set on the first change to the attached record; only Restore resets it.
        /// </summary>
        public bool IsChanged { get; private set; }


        public WcfMasterMaintenance MasterMaintenance { get; }

        public string MaintenanceType { get; }

        public WcfMasterTool MasterTool { get; }

        public string ToDisplayString()
        {
            // A null due date leaves nothing after "*Due: ".
            return MaintenanceType + " *Due: " + ToolMaintenance.DueDate?.ToShortDateString();
        }



        public bool IsPendingCycles
        {
            get
            {
                if (!IsOverdueCycles)
                {
                    var cycles = ToolMaintenance.Cycles;
                    // Pending starts WarningMaintCycles before the overdue limit; e.g. overdue 100
                    // and warning 10 make 90 to 99 pending and 100 overdue.
                    var warning = MasterMaintenance.OverdueMaintCycles - MasterMaintenance.WarningMaintCycles;

                    if (cycles >= warning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPendingDueDate
        {
            get
            {
                if (!IsOverdueDueDate)
                {
                    if (MasterMaintenance.WarningDays.HasValue)
                    {
                        if (ToolMaintenance.DueDate.HasValue)
                        {
                            // Needs both warning days and a due date; e.g. a due date on the 10th
                            // with 3 warning days is pending from the 7th until it turns overdue
                            // on the 10th.
                            var date = ToolMaintenance.DueDate.Value.AddDays(-MasterMaintenance.WarningDays.Value);
                            if (date <= DateTime.Now.Date)
                            { return true; }
                        }
                    }
                }
                return false;
            }

        }

        public bool IsPendingIssues
        {
            get
            {
                if (!IsOverdueIssues)
                {
                    var issues = ToolMaintenance.Issues;
                    // Same threshold rule as cycles: the overdue limit minus the warning count.
                    var warning = MasterMaintenance.OverdueIssues - MasterMaintenance.WarningIssues;
                    if (issues >= warning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPendingUses
        {
            get
            {
                if (!IsOverdueUses)
                {
                    var uses = ToolMaintenance.Uses;
                    var warning = MasterMaintenance.OverdueUses - MasterMaintenance.WarningUses;
                    if (uses >= warning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsOverdueCycles => ToolMaintenance.Cycles >= MasterMaintenance.OverdueMaintCycles;
        /// <summary>
        /// A null due date compares false under lifted comparison, so having no due date never
        /// counts as overdue here.
        /// </summary>
        public bool IsOverdueDueDate => ToolMaintenance.DueDate <= DateTime.Now.Date;
        public bool IsOverdueIssues => ToolMaintenance.Issues >= MasterMaintenance.OverdueIssues;
        public bool IsOverdueUses => ToolMaintenance.Uses >= MasterMaintenance.OverdueUses;

        public ToolMaintenanceDisplay(WcfToolMaintenance toolMaintenance, WcfMasterMaintenance masterMaintenance, 
            WcfMaintenanceType maintenanceType, WcfMasterTool masterTool)
        {
            // The record is assigned before MasterMaintenance; the handler attached here reads
            // MasterMaintenance only when the record changes later.
            ToolMaintenance = toolMaintenance;
            MasterMaintenance = masterMaintenance;
            // A null maintenance type leaves MaintenanceType null.
            MaintenanceType = maintenanceType?.CustomText.ToString();
            MasterTool = masterTool;
            // Computed after both records are set, since the alert flags read ToolMaintenance and
            // MasterMaintenance.
            MaintenanceConditionViewCondition = ConditionViewHelper.UpdateConditionView(false, IsManagedOutOfBox,
                        false, false, IsMaintenanceAlerted, IsMaintenanceWarned, false, false, false);
        }

        public void Dispose()
        {
            if (mToolMaintenance != null)
            {
                RemovePropertyChangeHandler(mToolMaintenance);
            }
        }

        public ToolMaintenanceDisplay(WcfToolMaintenanceDisplay toolMaintenanceDisplay, WcfMasterTool masterTool) : 
            this(toolMaintenanceDisplay.ToolMaintenance, toolMaintenanceDisplay.MasterMaintenance, toolMaintenanceDisplay.Type, masterTool)
        {
        }
        public void MaintenanceNow()
        {
            // Any property changes this raises on the record reach the handler attached by the
            // ToolMaintenance setter.
            ToolMaintenance.MaintenanceNow(MasterMaintenance);
        }

        public void Restore(WcfToolMaintenance toolMaintenance)
        {
            // If the same record is passed, the setter does nothing, but the flag reset,
            // notifications and callback below still run.
            ToolMaintenance = toolMaintenance;
            IsChanged = false;
            AlertsNotify();
            MaintenanceChange?.Invoke();
        }

        private void AlertsNotify()
        {
            // The flags are computed on every read and have no backing fields, so each needs its
            // own notification after the record changes.
            OnPropertyChanged(nameof(IsMaintenanceAlerted));
            OnPropertyChanged(nameof(IsOverdueCycles));
            OnPropertyChanged(nameof(IsOverdueDueDate));
            OnPropertyChanged(nameof(IsOverdueIssues));
            OnPropertyChanged(nameof(IsOverdueUses));
            OnPropertyChanged(nameof(IsMaintenanceWarned));
            OnPropertyChanged(nameof(IsPendingCycles));
            OnPropertyChanged(nameof(IsPendingDueDate));
            OnPropertyChanged(nameof(IsPendingIssues));
            OnPropertyChanged(nameof(IsPendingUses));

            MaintenanceConditionViewCondition = ConditionViewHelper.UpdateConditionView(false, IsManagedOutOfBox,
                        false, false, IsMaintenanceAlerted, IsMaintenanceWarned, false, false, false);
        }


        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {


            var options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                // Multiple selection gets no options; the jump link uses the master tool id as its
                // id.
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.ToolMaintenance, MasterMaintenance.MasterToolId, 1));
            }
            return options;
        }
    }
}
