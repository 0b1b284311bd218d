/*
 * Lets an employee remove personal tools from a locker hub device in four ordered steps run by the
 * AbstractToolReturnWorkFlow base. It downloads the employee's drop-off candidates from the
 * service, lets the employee pick tools on a selection screen, sends the picked tools to the
 * service for deletion, then shows a summary. Data passes between steps through two fields: the
 * download fills mDeleteCandidates, and the selection callback stores mSelectedTools, which the
 * delete and summary steps both read. Choosing nothing advances with a BackedOut condition instead
 * of a plain NextTask.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database.DisplayClasses;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlDevice.LockerHub;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DeletePersonalTools
{
	public class DeletePersonalToolsManager : AbstractToolReturnWorkFlow
	{
		/// <summary>
		/// Filled by GetInfoFromService with service results wrapped for display through
		/// mToolDisplayCache; AddRange appends, and nothing here clears it.
		/// </summary>
		private readonly List<DropOffPersonalTool> mDeleteCandidates = new List<DropOffPersonalTool>();
		private readonly ToolDisplayCache mToolDisplayCache;
		/// <summary>
		/// Set by the selection callback, which may store null or an empty list when the user backs
		/// out.
		/// </summary>
		private List<DropOffPersonalTool> mSelectedTools;

		public DeletePersonalToolsManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache) : base(info)
		{
			mToolDisplayCache = toolDisplayCache;
		}

		protected override List<Action> MakeTaskList()
		{
			return new List<Action>
			       {
				       GetInfoFromService,
				       SelectDeleteTools,
				       DeleteSelectedTools,
				       FinalUserFeedback
			       };
		}

		/// <summary>
		/// The download runs inside a please-wait screen, and NextTask is called from within the
		/// wait action after the service operation returns. If PleaseWaitVM invokes the last
		/// delegate, the workflow advances with NoServerResponse at
		/// DeletePersonalToolManagerService_878 instead.
		/// </summary>
		private void GetInfoFromService()
		{
			new PleaseWaitVM(() =>
			                 {
				                 // The operation is wrapped so failures are reported at
				                 // DeletePersonalToolManagerService_878, and candidates are
				                 // requested for the current employee's id only.
				                 LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo,
				                                                                         ConditionLocations
					                                                                         .DeletePersonalToolManagerService_878,
				                                                                         () =>
				                                                                         {
					                                                                         var service = mInfo.ServiceInterface;
					                                                                         mDeleteCandidates
						                                                                         .AddRange(service
							                                                                                   .GetPersonalToolDropOffCandidatesList(mInfo
								                                                                                                                         .CurrentEmployee
								                                                                                                                         .Id)
							                                                                                   .Select(pt =>
								                                                                                           new DropOffPersonalTool(pt,
								                                                                                                                   mToolDisplayCache)));
					                                                                         Log.Write($"Loaded {mDeleteCandidates.Count()} Delete Personal Tool Candidates");
				                                                                         }, true);
				                 NextTask();
			                 },
			                 GUIStrings.Downloading,
			                 mInfo,
			                 ConditionLocations.DeletePersonalToolManagerService_878,
			                 null,
			                 false,
			                 () => { NextTask(new ConditionInfo(ConditionCodes.NoServerResponse, ConditionLocations.DeletePersonalToolManagerService_878)); })
				.Launch();
		}

		private void SelectDeleteTools()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeletePeronalToolManagerUserSelect_882, mInfo,
			                                       delegate
			                                       {
				                                       // The screen offers mDeleteCandidates, speaks user
				                                       // instructions and uses an inactivity timeout of 15
				                                       // seconds, per the view model's parameters.
				                                       new DeletePersonalToolsSelectVM(mDeleteCandidates,
				                                                                       mInfo,
				                                                                       t =>
				                                                                       {
					                                                                       // A null result and an empty list both count as zero
					                                                                       // tools. Example: picking 3 tools gives
					                                                                       // NextTask(null) and the delete step runs;
					                                                                       // cancelling gives zero, so NextTask gets BackedOut
					                                                                       // at DeletePeronalToolManagerUserSelect_882.
					                                                                       var toolCount = t?.Count() ?? 0;
					                                                                       Log.Write($"User selected {toolCount} tools");
					                                                                       mSelectedTools = t;
					                                                                       NextTask(toolCount > 0
						                                                                                ? null
						                                                                                : new ConditionInfo(ConditionCodes
							                                                                                                    .BackedOut,
						                                                                                                    ConditionLocations
							                                                                                                    .DeletePeronalToolManagerUserSelect_882));
				                                                                       },
				                                                                       true,
				                                                                       15).Launch();
			                                       });
		}

		/// <summary>
		/// Precondition: mSelectedTools holds the list stored by the selection step. The
		/// PersonalTool record of each entry goes to the service in a single update.
		/// </summary>
		private void DeleteSelectedTools()
		{
			new PleaseWaitVM(() =>
			                 {
				                 // NextTask runs only if SendUpdateToService returns. The
				                 // condition delegate passed last hands any reported condition to
				                 // the base ServiceExceptionHandler at
				                 // DeletePersonalToolManagerDelete_880.
				                 new PersonalToolGuiUpdater(mSelectedTools.Select(x => x.PersonalTool).ToList(), true).SendUpdateToService(mInfo);
				                 NextTask();
			                 },
			                 GUIStrings.Deleting,
			                 mInfo,
			                 ConditionLocations.DeletePersonalToolManagerDelete_880,
			                 null,
			                 condition => ServiceExceptionHandler(condition, ConditionLocations.DeletePersonalToolManagerDelete_880)).Launch();
		}

		/// <summary>
		/// Shows the deleted-tools summary for mSelectedTools and waits on it.
		/// LaunchSummaryScreenAndWait supplies the two tuple values passed through to the factory.
		/// The finally advances the workflow even when building or showing the summary throws.
		/// </summary>
		private void FinalUserFeedback()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeletePersonalToolManagerSummary_881, mInfo,
			                                       delegate
			                                       {
				                                       try
				                                       {
					                                       LaunchSummaryScreenAndWait(x =>
					                                                                    SessionSummaryFactory
						                                                                    .CreatePersonalToolsDeletedSessionSummaryVM(mSelectedTools,
						                                                                                                                mInfo,
						                                                                                                                x.Item1,
						                                                                                                                15,
						                                                                                                                x.Item2));
				                                       }
				                                       finally
				                                       {
					                                       NextTask();
				                                       }
			                                       });
		}
	}
}
