/*
 * Lists and loads units for the admin display. The constructor fixes the configuration: units are
 * shown in UnitsMainEditorVM, filtered by name only, cannot be deactivated, raise UnitUpdateEvent
 * on change and need Add_Units to be added. Both data methods use a WcfUnitGetter on the
 * connection the caller supplies, leaving opening and disposing of that connection to the caller.
 */
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Units
{
    public class UnitsManager : BaseDisplayManager
    {
        public UnitsManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig()
        {
            DetailsControl = new UnitsMainEditorVM(info),
            FilterChoices = new List<string> { GUIStrings.Name },
            SupportsDeactivate = false,
            ObjectUpdateEvent = info.EventManager.GetEvent<UnitUpdateEvent>(),
            AddPermission = Permissions.Add_Units,
        }, ConditionLocations.ThisDevice, ConditionLocations.Client, ConditionLocations.Server, ConditionLocations.ThisCart, ConditionLocations.ThisTrans, ConditionLocations.LinkedTrans, null, true)
        { }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Returns every unit from the getter; no per-employee filtering happens in this
            // method.
            return new WcfUnitGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // Yields whatever GetByPrimaryKey returns for the id, with no further check.
            return new WcfUnitGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
