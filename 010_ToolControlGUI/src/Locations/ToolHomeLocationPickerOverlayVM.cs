using Database.Update;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;
using System.Windows;

namespace ToolControlGUI.Locations
{
	/// <summary>
	/// This class is used to display the location picker overlay restricted only to valid tool home locations.
	/// </summary>
	public class ToolHomeLocationPickerOverlayVM : LocationTreePickerOverlayVM
	{
		/// <summary>
		/// The tree starts at baseLocationId, or at the root when none is given; a location is
		/// enabled where the user may move tool home locations.
		/// </summary>
		public ToolHomeLocationPickerOverlayVM(IDisplayManagerInfo info, int? initialSelectedId, Action<LocationTreeDisplay> callback, int? baseLocationId = null) : base(info, db
			=> db.GetLocationTreeDisplay(baseLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, false), Permissions.ToolCanChangeHomeLocation, GUIStrings.SelectHomeLocation, initialSelectedId, callback) { }

		/// <summary>
		/// Only locations whose type is a valid tool home can be picked.
		/// </summary>
		protected override bool IsNodeValid(LocationTreeNode node) => base.IsNodeValid(node) && node.Location.LocationType.IsValidToolHome();
	}
}
