using System.Collections.Generic;
using Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;
using Database.Getters;
using Database;
using Common;

namespace ToolControlGUI.Tools
{
	public static class ToolDisplayExtensions
	{
		/// <summary>
		/// Opens the status editor on a commit overlay built for this tool's id. A null display
		/// opens nothing.
		/// </summary>
		public static void LaunchQuickStatusEditor(this ToolDisplay toolDisplay, IDisplayManagerInfo info)
		{
			if (toolDisplay == null) return;

			var toolCommit = new CommitToolOverlayVM(info, info.CurrentEmployee, toolDisplay.Id);
			toolCommit.ToolChangeVM.StatusChange.AddStatusLaunch(true, finishType =>
			{
				// Saving only runs on a non-cancelled finish. The overlay is torn down with a hard
				// cancel either way, so it never outlives the status editor.
				if (!finishType.IsCancelled())
				 toolCommit.SaveChangesCommand.Execute(null);

				toolCommit.HardCancel(OverlayFinishTypes.HardCancel);
			});
		}

		/// <summary>
		/// Opens the status editor on a session ToolChangeVM that is disposed when the editor
		/// finishes.
		/// </summary>
		public static void LaunchQuickStatusSessionEditor(this ToolDisplay toolDisplay, IDisplayManagerInfo info)
		{
			if (toolDisplay == null) return;

			var toolChangeVM = new ToolChangeVM(info, info.CurrentEmployee, searchInstance: false);
			//Have to select the tool prior to status editor so that arrow keys keep one tool selected
			toolChangeVM.SelectedToolChanged(toolDisplay);

			//Have the overlay reflect edits.
			toolDisplay.ChangedCallbacks.Add(nameof(LaunchQuickStatusSessionEditor), x => toolChangeVM.Refresh());

            //Clean up the toolChange on StatusChange finish (including cancel).
            toolChangeVM.StatusChange.AddStatusLaunch(false, x =>
            {
                // The callback is keyed by this method's name, so a second launch on the same
                // display uses the same key and removal clears that single entry.
                toolDisplay.ChangedCallbacks.Remove(nameof(LaunchQuickStatusSessionEditor));
                toolChangeVM.Dispose();
            });
        }
	    /// <summary>
	    /// True only for a Kit master whose instance has no parent tool id.
	    /// </summary>
	    public static bool IsTopParent(this ToolDisplay toolDisplay)
	    {
	        return toolDisplay.MasterTool.IssueBehavior == IssueBehavior.Kit && !toolDisplay.ToolInfo.ParentToolID.HasValue;
	    }

        /// <summary>
        /// Top parents get certifications filtered by their tool info. Every other tool is filtered
        /// by its master tool id.
        /// </summary>
        public static List<WcfIdRelation> RequiredCertifications(this ToolDisplay toolDisplay, MasterTools_CertificationsGetter getter)
	    {
	        return toolDisplay.IsTopParent()
	            ? getter.FilterByTopParentTool(toolDisplay.ToolInfo)
	            : getter.FilterByMasterToolId(toolDisplay.ToolInfo.MasterToolID);
	    }
	}
}
