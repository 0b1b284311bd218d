/*
 * Manages the list of groups the current employee may view, with details, add and update handled
 * by the base display manager. The constructor subscribes to location updates, and the selected
 * group is refreshed when its home location changes. Dispose removes that subscription before base
 * cleanup.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;
using Common.EventAggregator.Events;
using System;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees.Groups
{
	public class GroupsManager : BaseDisplayManager
	{
		public GroupsManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
		{
			DetailsControl = new GroupMainEditorVM(info),
			FilterChoices = new List<string>() { LocalizedText.GUIStrings.Name },
			ObjectUpdateEvent = info.EventManager.GetEvent<GroupUpdateEvent>(),
			AddPermission = Permissions.GroupsFullAccess,
		}, ConditionLocations.GroupsManager_OnAddClick, ConditionLocations.GroupsManager_AddCommandExecute,
			ConditionLocations.GroupsManager_AddConfirmAsync, ConditionLocations.GroupsManager_OnItemSelected,
			ConditionLocations.GroupsManager_OnItemUpdated, ConditionLocations.GroupsManager_OnStopCommand,
			null, true)
		{
			// The handler runs on a background thread.
			info.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
		}

		private void OnLocationUpdated(int locationId)
		{
			// Only reacts when the selection is a group whose home location is the updated one.
			if (SelectedScreenObject is WcfGroup selected
				&& selected.HomeLocationId == locationId)
			{
				Log.Write("Group home location updated, triggering update");
				OnItemUpdated(selected.Id);
			}
		}

		public override void Dispose()
		{
			// Unsubscribing first stops location events from reaching this manager once it is
			// disposed.
			mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
			base.Dispose();
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			var list = new List<IScreenObject>();
			var locTree = new LocationTreeDb(dbConnection);

			// Grouping by home location means the permission check runs once per location, not
			// once per group. For example, ten groups spread over two locations need only two
			// checks.
			foreach (var group in new WcfGroupGetter(dbConnection)
				.FilterByHomeLocationAncestor(mInfo.CurrentLocation.Id)
				.GroupBy(x => x.HomeLocationId))
			{
				// A failed check drops every group homed at that location.
				if (locTree.PermissionCheck(mInfo.CurrentEmployee.Id, group.Key, Permissions.GroupsViewAccess))
				{
					foreach (var g in group)
					{
						list.Add(g);
					}
				}
			}
			return list;
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			var groupGetter = new WcfGroupGetter(dbConnection);
			var group = groupGetter.GetByPrimaryKey(itemId);

			var locTree = new LocationTreeDb(dbConnection);
			// All three must be present. Without an employee, a location or a found group, the
			// method returns null.
			if (mInfo.CurrentEmployee != null
				&& mInfo.CurrentLocation != null
				&& group != null
				&& locTree.PermissionCheck(mInfo.CurrentEmployee.Id, group.HomeLocationId, Permissions.GroupsViewAccess))
			{
				// Re-reads the group with the same current-location ancestor filter the list uses.
				// A permitted group outside the current location's subtree therefore still comes
				// back as null.
				return groupGetter.GetByIdAndHomeLocationAncestor(group.Id, mInfo.CurrentLocation.Id);
			}
			return null;
		}
	}
}
