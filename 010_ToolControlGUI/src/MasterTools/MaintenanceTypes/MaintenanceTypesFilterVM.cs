/*
 * Supplies maintenance types to a combo-box filter whose base class is given the change callback
 * and the maintenance-type update event. GetAllItems loads the full list and GetUpdatedItem
 * reloads one record by id. Each call opens its own connection from the connection string in mInfo
 * and disposes it when the call returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Database;
using Database.Getters;
using static GuiShared.Events;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesFilterVM : AbstractComboBoxFilterVM
    {
        /// <summary>
        /// The event comes from the info's event manager. It is the same event type that
        /// MaintenanceTypesManager passes as ObjectUpdateEvent.
        /// </summary>
        public MaintenanceTypesFilterVM(IDisplayManagerInfo info, Action changed) : base(info, changed, info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>())
        {
        }

        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                return new WcfMaintenanceTypeGetter(dbConnection).GetAll();
            }
        }

        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Looks up a single record by primary key, so an itemId of 7 returns the
                // maintenance type whose key is 7.
                return new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(itemId);
            }
        }
    }
}
