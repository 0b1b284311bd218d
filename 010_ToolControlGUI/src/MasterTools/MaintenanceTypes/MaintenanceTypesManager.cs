/*
 * Drives the maintenance type list screen. It gives the base display manager a config and six
 * condition locations. The config holds a new MaintenanceTypesMainEditorVM as the details control,
 * a single Name filter choice, deactivation turned off, the maintenance-type update event and the
 * add permission. The two overrides load the whole list and a single record through
 * WcfMaintenanceTypeGetter. Unlike the filter and editor view models, they use a connection
 * supplied by the caller and do not open one themselves.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesManager : BaseDisplayManager
    {
        /// <summary>
        /// The editor is created here with the same info object. The manager and its details
        /// control therefore share the same event manager and connection string.
        /// </summary>
        public MaintenanceTypesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
                                                                                {
                                                                                    DetailsControl = new MaintenanceTypesMainEditorVM(info),
                                                                                    FilterChoices = new List<string> { ToolControlSystem.LocalizedText.GUIStrings.Name },
                                                                                    SupportsDeactivate = false,
                                                                                    ObjectUpdateEvent = info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>(),
                                                                                    AddPermission = Permissions.MaintenanceTypeAddDelete
                                                                                },
                                                                                ConditionLocations.MaintenanceTypeMain,
                                                                                ConditionLocations.MaintenanceTypeIdEntered,
                                                                                ConditionLocations.MaintenanceTypeEdited,
                                                                                ConditionLocations.MaintenanceTypeNameEntered,
                                                                                ConditionLocations.MaintenanceTypeDescriptionEntered,
                                                                                ConditionLocations.MaintenanceTypeCustomTextUpdated)
        {
        }

        /// <summary>
        /// Calls GetAll with no narrowing by employee. The items are cast to IScreenObject and
        /// copied into a List, because the override must return a List.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new WcfMaintenanceTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        /// <summary>
        /// Uses the same getter as the list load. Here it fetches one item by its primary key.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
