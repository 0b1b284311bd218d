/*
 * Picker for the parent of a tool crib sub: the tree comes from the tool-crib-sub query for
 * locationId with isNewSubLoc negated, and besides the base checks a node's type must be a valid
 * tool crib sub parent.
 */
using Database.Update;
using GuiShared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Windows;

namespace ToolControlGUI.Locations
{
	public class ToolCribSubHomeLocationChangePickerOverlayVM : LocationTreePickerOverlayVM
	{
		public ToolCribSubHomeLocationChangePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, int locationId, bool isNewSubLoc, Action<LocationTreeDisplay> callback) : base(info, (LocationTreeDb db)
			=> db.GetOrgLocationTreeForToolCribSub(locationId, !isNewSubLoc), task, userPrompt, initialSelectedId, callback)
		{ }

		protected override bool IsNodeValid(LocationTreeNode node) => base.IsNodeValid(node) && LocationTypes.ToolCribSub.IsParentTypeValid(node.Location.LocationType);
	}
}
