using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Class handles audit types update operations
    /// </summary>
    public class AuditTypesManager : BaseDisplayManager
    {
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="info">Object containing display manager information</param>
        public AuditTypesManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig()
            {
                DetailsControl = new AuditTypesMainEditorVM(info),
                FilterChoices = new List<string> { GUIStrings.Name },
                ObjectUpdateEvent = info.EventManager.GetEvent<AuditTypeUpdateEvent>(),
                SupportsDeactivate = false,
                AddPermission = Permissions.PERM_ADD_AUDIT_TYPE,
            }, ConditionLocations.LOC_NEW_TYPES_LAUNCH,      // RefreshButtonCommand
            ConditionLocations.LOC_NEW_TYPES_REFRESH,        // RefreshCommand
            ConditionLocations.LOC_NEW_TYPES_APPLY_FILTER,
            ConditionLocations.LOC_NEW_TYPES_SHOW_INACTIVE,  // DeactivatedOnlyChanged
            ConditionLocations.LOC_ITEM_APPLY_CHANGES_BTN,
            ConditionLocations.LOC_SELECTED_TYPE_CHANGED,    // SelectedItemChanged
            null,
            true)
        {
        }

        /// <summary>
        /// Gets all the audit types visible to the current employee
        /// </summary>
        /// <param name="dbConnection">The database connection used for the operation</param>
        /// <returns>Returns a list of audit types visible to the current employee</returns>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Every audit type is returned; no per-employee filter is applied here.
            return new WcfAuditTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        /// <summary>
        /// Gets an audit tyep from the database against the passed id
        /// </summary>
        /// <param name="dbConnection">The database connection used for the operation</param>
        /// <param name="itemId">The audit type id for which the details are required</param>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // Looks up one audit type by its primary key for the editor.
            return new WcfAuditTypeGetter(dbConnection).GetByPrimaryKey(itemId);
        }


    }
}
