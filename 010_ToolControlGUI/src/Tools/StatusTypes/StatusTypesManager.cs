/*
 * Sets up the admin display for status types. It uses StatusTypeMainEditorVM as the details pane,
 * offers filtering by name only, listens to StatusTypeUpdateEvent, and turns off adding and
 * deactivating. It passes six condition locations to the base manager. Its two database hooks read
 * through WcfStatusTypeGetter on a connection that the base supplies.
 */
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypesManager : BaseDisplayManager
	{
		public StatusTypesManager(IDisplayManagerInfo info)
			: base(info, new AdminDisplayManagerConfig {
				DetailsControl = new StatusTypeMainEditorVM(info),
				FilterChoices = new List<string>{ GUIStrings.Name },
				ObjectUpdateEvent = info.EventManager.GetEvent<StatusTypeUpdateEvent>(),
				SupportsAddNew = false,
				SupportsDeactivate = false
			}, ToolControlSystem.Enums.ConditionLocations.MyTools,
			ToolControlSystem.Enums.ConditionLocations.Lockbox,
			ToolControlSystem.Enums.ConditionLocations.Vehicle,
			ToolControlSystem.Enums.ConditionLocations.EmployeeTools,
			ToolControlSystem.Enums.ConditionLocations.AllTools,
			ToolControlSystem.Enums.ConditionLocations.Trace) { }

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			// No filter by employee is applied here: every status type the getter returns is
			// listed. Cast gives the List<IScreenObject> the override must return.
			return new WcfStatusTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			return new WcfStatusTypeGetter(dbConnection).GetByPrimaryKey(itemId);
		}
	}
}
