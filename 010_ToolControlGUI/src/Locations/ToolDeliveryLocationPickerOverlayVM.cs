using Database.Update;
using GuiShared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Windows;

namespace ToolControlGUI.Locations
{
	/// <summary>
	/// This class is used to display the Tool Delivery location picker overlay. <br/>
	/// It uses GetOrgLocationTreeForLockerHub to only show Locker Hubs.
	/// </summary>
	public class ToolDeliveryLocationPickerOverlayVM : LocationTreePickerOverlayVM
	{
		/// <summary>
		/// Access needs the locker hub view permission.
		/// </summary>
		public ToolDeliveryLocationPickerOverlayVM(IDisplayManagerInfo info, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : base(info, (LocationTreeDb db)
			=> db.GetOrgLocationTreeForLockerHub(), Permissions.LocationViewSub_LockerHubsTask, userPrompt, initialSelectedId, callback)
		{ }

		/// <summary>
		/// Only locker hubs can be picked.
		/// </summary>
		protected override bool IsNodeValid(LocationTreeNode node) => base.IsNodeValid(node) && node.Location.LocationType == LocationTypes.LockerHub;
	}
}
