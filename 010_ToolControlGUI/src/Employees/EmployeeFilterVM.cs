/*
 * Supplies the employee entries for a combo-box filter. It loads every employee from the database,
 * or a single one by id when an employee update is handled. Deactivated employees are dropped
 * unless the constructor was told to include them.
 */
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ToolControlGUI.Employees
{
    public class EmployeeFilterVM : AbstractComboBoxFilterVM
    {
        public EmployeeFilterVM(IDisplayManagerInfo info, Action changed, bool includeDeactivated = false)
            : base(info, changed, info.EventManager.GetEvent<EmployeeUpdateEvent>(), null, includeDeactivated) { }

        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            List<WcfEmployee> employees;
            // A new connection is opened and disposed on each call, and the deactivated filter
            // runs afterwards on the list already loaded.
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                employees = new WcfEmployeeGetter(conn).GetAll();
            }
            if (mIncludeDeactivated)
                return employees;
            else
                return employees.Where(mt => !mt.Deactivated);
        }

        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var item = new WcfEmployeeGetter(conn).GetByPrimaryKey(itemId);
                // Returns null when no employee has that id, and when the employee is deactivated
                // and deactivated ones are excluded. For a missing row, item?.Deactivated == false
                // is false, so the row only comes back, as null, when mIncludeDeactivated is set.
                return mIncludeDeactivated || item?.Deactivated == false ? item : null;
            }
        }
    }
}
