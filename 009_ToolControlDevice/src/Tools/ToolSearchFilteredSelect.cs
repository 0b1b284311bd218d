/*
 * Search overlay that hands the caller every tool left in the grid's filtered view. Editing is
 * disabled and Finish is always enabled. FinishCommandExecute snapshots the view before the base
 * finish runs, and OnFinished then passes that snapshot to the callback.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools
{
	public class ToolSearchFilteredSelect : ToolSearchVM
	{
		private readonly Action<List<ToolDisplay>> mSelectedToolsCallback;
		private List<ToolDisplay> mSelectedTools;

		/// <summary>
		/// Starts unfiltered and without an employee restriction.
		/// </summary>
		public ToolSearchFilteredSelect(ICollection<ToolDisplay> tools, IDeviceInfo info, Action<List<ToolDisplay>> selectedToolsCallback, string userInstructions) : base(tools, info, FilterInventoryPreActivateModes.NoFilter,null, info.CurrentEmployee, true, userInstructions)
		{
			mSelectedToolsCallback = selectedToolsCallback;
		}

		protected override void LaunchEditInstanceOverlay()
		{
		}

		protected override void EditInstanceStatusCommandExecute(object selectedItem) { }

		protected override bool EditInstanceStatusCommandCanExecute { get { return false; } }

		protected override void FinishCommandExecute()
		{
			mSelectedTools = new List<ToolDisplay>();
			// The snapshot is taken before the base finish, from whatever filter is active at that
			// moment.
			foreach (ToolDisplay display in ToolGrid.FilteredView)
			{
				mSelectedTools.Add(display);
			}
			base.FinishCommandExecute();
		}

		protected override bool FinishCommandCanExecute()
		{
			return true;
		}

		protected override void OnFinished()
		{
			base.OnFinished();

			// The callback runs after the base finish; if FinishCommandExecute never ran, it
			// receives null.
			mSelectedToolsCallback?.Invoke(mSelectedTools);
		}
	}
}
