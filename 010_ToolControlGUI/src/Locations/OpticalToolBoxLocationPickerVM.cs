using Database.Update;
using GuiShared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ToolControlGUI.Locations
{
	/// <summary>
	/// This class is used to display the Optical Tool Box location picker overlay. <br/>
	/// It modifies GetOrgLocationTreeForLocationTypeCondition to only show Optical Tool Boxes.
	/// </summary>
	public class OpticalToolBoxLocationPickerVM : LocationTreePickerOverlayVM
	{
		/// <summary>
		/// The tree query keeps only optical tool box nodes.
		/// </summary>
		public OpticalToolBoxLocationPickerVM(IDisplayManagerInfo info, string userPrompt, int? initialSelectedId, List<Permissions> permissions, Action<LocationTreeDisplay> callback) : base(info, (LocationTreeDb db)
			=> db.GetOrgLocationTreeForLocationTypeCondition(type => type == LocationTypes.OpticalToolBox), permissions, userPrompt, initialSelectedId, callback)
		{ }

		/// <summary>
		/// Only optical tool boxes can be picked, even if the tree shows other nodes.
		/// </summary>
		protected override bool IsNodeValid(LocationTreeNode node) => base.IsNodeValid(node) && node.Location.LocationType == LocationTypes.OpticalToolBox;
	}
}
