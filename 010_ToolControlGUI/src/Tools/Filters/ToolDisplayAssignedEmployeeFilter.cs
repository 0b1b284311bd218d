/*
 * Filter on which employee a tool is assigned to, with three modes: any assigned, not assigned, or
 * assigned to one of a chosen set of employee ids. Modify opens a three-option dialog. The first
 * two options set the mode flags directly. The third loads employees with assigned tools from the
 * database and opens a multi-select, whose result arrives in OnEmployeesSelectedCallback. Each
 * path ends in UpdateBoss, which registers or removes the predicate. The constructor can preselect
 * one employee by id through the same callback.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using System.Windows;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayAssignedEmployeeFilter : AbstractFilterCandidate
    {
        /// <summary>
        /// These ids are matched only when both mode flags are false. Each non-empty selection
        /// replaces the list wholesale.
        /// </summary>
        private List<int> mEmployeeIds = new List<int>();
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Mode flags: at most one of the two is ever true, and when both are false the filter
        /// matches by mEmployeeIds.
        /// </summary>
        private bool mShowAnyAssigned;
        private bool mShowNotAssigned;

        public ToolDisplayAssignedEmployeeFilter
            (IFilterManager boss, IDisplayManagerInfo info, int? initialEmployeeId)
            : base(boss, info, FilterKeys.AssignedEmployee, GUIStrings.AssignedTools, System.Windows.Media.Brushes.White, "Employee_Image", false)
        {
            mInfo = info;

            // The employee is loaded so the preselection takes the same IScreenObject path as a
            // dialog choice. A null lookup result leaves the filter inactive.
            if (initialEmployeeId != null)
            {
                //Get the applied employee from the passed in id.
                WcfEmployee empToApply;

                using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    et.Open();

                    EmployeeDb eg = new EmployeeDb(et, false);

                    //Get the employee to apply.
                    empToApply = eg.GetById((int) initialEmployeeId);
                }

                if (empToApply != null)
                {
                    //Just call the callback function with all selected items.
                    var selectableItems = new List<IScreenObject>() { empToApply };

                    OnEmployeesSelectedCallback(selectableItems);
                }
            }
        }

        protected override void ModifyCommandExecute()
        {
            new DialogMultiButtonVM(mInfo, GUIStrings.SelectOptionPrompt, new List<ScreenObjectSelectorDisplay>
            {
                new ScreenObjectSelectorDisplay(GUIStrings.AssignedTools, () =>
                {
                    mShowAnyAssigned = true;
                    mShowNotAssigned = false;

                    UpdateBoss(true);
                }, mInfo),

                new ScreenObjectSelectorDisplay(GUIStrings.NotAssignedTools, () =>
                {
                    mShowAnyAssigned = false;
                    mShowNotAssigned = true;

                    UpdateBoss(true);
                }, mInfo),

                new ScreenObjectSelectorDisplay(string.Format("{0}: {1}", GUIStrings.Select, GUIStrings.Employee), () =>
                {
                    //Pop-up an employee selector w/List.
                    List<WcfEmployee> emps;

                    using (var et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        et.Open();

                        WcfEmployeeGetter eg = new WcfEmployeeGetter(et);

                        emps = eg.FilterByHasAssignedTool();
                    }

                    // Employees already in mEmployeeIds come pre-ticked, and the list is ordered
                    // by display name.
                    new MultiItemSelectVM(mInfo,
                        GUIStrings.FilterBy + " " + GUIStrings.AssignedEmployee,
                        emps.Select(e => new SelectableScreenObject(e, mEmployeeIds.Contains(e.Id))).OrderBy(e => e.DisplayName).ToList(),
                        OnEmployeesSelectedCallback,
                        false, true, false, 3, 2).Launch();
                },mInfo)
            }).Launch();
        }

        /// <summary>
        /// The ids and both flags are reset before the base switches the filter off, so a later
        /// activation starts with nothing carried over.
        /// </summary>
        protected override void ClearCommandExecute()
        {
            mEmployeeIds.Clear();

            mShowNotAssigned = false;
            mShowAnyAssigned = false;

            base.ClearCommandExecute();
        }

        private void OnEmployeesSelectedCallback(List<IScreenObject> selectedItems)
        {
            mShowNotAssigned = false;
            mShowAnyAssigned = false;

            bool doOwnerFiltering;

            // Both flags were just cleared, so the filter falls back to id mode. For example,
            // selecting employees 4 and 9 sets mEmployeeIds to [4, 9] and activates; a null or
            // empty selection clears the ids and deactivates.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mEmployeeIds.Clear();

                doOwnerFiltering = false;
            }
            else
            {
                doOwnerFiltering = true;

                mEmployeeIds = selectedItems.Select(t => t.Id).ToList();
            }

            UpdateBoss(doOwnerFiltering);
        }

        /// <summary>
        /// Unlike the base Modify, this sets the state instead of toggling it. It calls AddFilter
        /// again on every activating choice, even if the filter is already on.
        /// </summary>
        private void UpdateBoss(bool isActive)
        {
            IsActive = isActive;

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        /// <summary>
        /// The flags take precedence over the ids. For example, with mShowNotAssigned true, a tool
        /// whose AssignedEmployeeId is null matches whatever mEmployeeIds holds.
        /// </summary>
        protected override bool FilterDelegate(object item)
        {
            var toolDisplay = item as DisplayClasses.ToolDisplay;

            if (toolDisplay != null)
            {
                if (mShowAnyAssigned)
                    return toolDisplay.AssignedEmployeeId != null;
                if (mShowNotAssigned)
                    return toolDisplay.AssignedEmployeeId == null;

                // In id mode, unassigned tools never match, and non-ToolDisplay items never match
                // in any mode.
                if (toolDisplay.AssignedEmployeeId != null)
                    return mEmployeeIds.Contains((int) toolDisplay.AssignedEmployeeId);
            }

            return false;
        }
    }
}
