/*
 * Filter on the employees that tools are issued to. Modify loads the employees with issued tools
 * from the database and opens a multi-select sorted by display name, with the current choices
 * ticked. The selected ids replace mEmployeeIds. A non-empty selection activates the filter and
 * registers the predicate; an empty one clears the ids and removes it. The constructor can
 * preselect one employee by id and stays inactive if the lookup returns null.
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
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayIssuedEmployeeFilter : AbstractFilterCandidate
    {
        /// <summary>
        /// Each non-empty selection replaces this list rather than merging into it.
        /// </summary>
        private List<int> mEmployeeIds = new List<int>();
        private readonly IDisplayManagerInfo mInfo;

        public ToolDisplayIssuedEmployeeFilter
            (IFilterManager boss, IDisplayManagerInfo info, int? initialEmployeeId)
            : base(boss, info, FilterKeys.IssuedEmployee, GUIStrings.Employee, System.Windows.Media.Brushes.White, "Employee_Image", false)
        {
            mInfo = info;

            // The employee is loaded so the preselection passes through the same IScreenObject
            // callback as a dialog choice.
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
            List<WcfEmployee> emps;

            using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                et.Open();

                EmployeeDb ed = new EmployeeDb(et, false);

                emps = ed.GetEmployeesWithIssuedTools();
            }

            //Pop-up an employee selector w/List.
            new MultiItemSelectVM(mInfo,
                GUIStrings.FilterBy + " " + GUIStrings.IssuedUsers,
                emps.Select(e => new SelectableScreenObject( e, mEmployeeIds.Contains(e.Id))).OrderBy(e => e.DisplayName).ToList(),
                OnEmployeesSelectedCallback,
                false, true, false, 3, 2).Launch();
        }

        /// <summary>
        /// The ids are emptied before the base deactivates the filter, so the next dialog shows
        /// nothing ticked.
        /// </summary>
        protected override void ClearCommandExecute()
        {
            mEmployeeIds.Clear();

            base.ClearCommandExecute();
        }

        private void OnEmployeesSelectedCallback(List<IScreenObject> selectedItems)
        {
            // For example, selecting employees 2 and 7 sets mEmployeeIds to [2, 7] and activates
            // the filter; an empty or null selection clears the ids and deactivates.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mEmployeeIds.Clear();

                IsActive = false;
            }
            else
            {
                IsActive = true;

                mEmployeeIds = selectedItems.Select(t => t.Id).ToList();
            }

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            var toolDisplay = item as DisplayClasses.ToolDisplay;
            // The tool is asked whether it is issued to each chosen id, and the first yes ends the
            // check; non-ToolDisplay items never match.
            return toolDisplay != null && mEmployeeIds.Any(e => toolDisplay.IsIssuedForEmployee(e));
        }
    }
}
