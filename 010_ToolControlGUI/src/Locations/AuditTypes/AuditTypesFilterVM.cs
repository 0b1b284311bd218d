using System.Collections.Generic;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Shared.SelectorLists;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// This class manages the change row button combo box for the Audit Types tab.
    /// The class displays all audit types along with some basic information about them.
    /// Only one audit type is selectable at a time in the drop down box.
    /// </summary>
    public class AuditTypesFilterVM : AbstractComboBoxFilterVM
    {
        /// <summary>
        /// Subscribes to AuditTypeUpdateEvent so the list refreshes whenever an audit type changes
        /// elsewhere.
        /// </summary>
        public AuditTypesFilterVM(IDisplayManagerInfo info, System.Action changed)
            : base(info, changed, info.EventManager.GetEvent<AuditTypeUpdateEvent>(), null, false)
        {
        }

        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            // Each call opens and disposes its own connection, so the getter's results are
            // produced before the connection is closed.
            using (var cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                cnn.Open();
                return new WcfAuditTypeGetter(cnn, null, null).GetAll();
            }
        }

        /// <summary>
        /// Reloads only the changed audit type by its primary key instead of the whole list.
        /// </summary>
        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (var cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                cnn.Open();
                return new WcfAuditTypeGetter(cnn, null, null).GetByPrimaryKey(itemId);
            }
        }
    }
}
