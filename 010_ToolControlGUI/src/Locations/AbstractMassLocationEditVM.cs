/*
 * Runs a location mass edit: each target in the request becomes one update item, the items go to
 * the service in groups, and the failures returned are kept for the report. A target that is not a
 * location target becomes an item blocked by entity type. The error list is only filled by the
 * send step, so the failure report reads what the last send left.
 */
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.Locations
{
	public abstract class AbstractMassLocationEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST> where T_REQUEST : IMassEditRequest
	{
		protected abstract string UpdateTypeLabel { get; }
		List<(int, int, ConditionInfo)>? mErrorList;

		protected AbstractMassLocationEditVM(T_REQUEST editRequest, IDisplayManagerInfo info) : base(editRequest, $"{GUIStrings.Editing}: {GUIStrings.Locations}", info) { }

		protected override string GetUserPromptToConfirm(int itemCount) => $"{UpdateTypeLabel}: {itemCount} {GUIStrings.Locations}?";

		protected override List<IMassEditItem> MassEditItemsGetter(System.Data.Common.DbConnection dbConnection)
		{
			return mEditRequest.EditTargets.Select(lt => MassEditItemsGetter(lt)).ToList();
		}

		protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
		{
			// Each group handed back is forwarded to the private overload, which sends it as one
			// location update batch.
			mErrorList = SendMassUpdatesToService(massUpdates.ToList(), updates =>
			{
				SendUpdateGroupToService(updates);
			}, null, 50);

			// True when any error was recorded for the groups sent.
			return mErrorList.Count() > 0;
		}

		protected override List<string> ReportFailureExplanation() => FormatFailureExplanation(mErrorList, GUIStrings.Locations, null).ToList();

		static internal IMassEditItem MassEditItemsGetter(BaseObjectTarget target)
		{
			var lt = target as AbstractLocationMassEditTarget;
			if (lt == null)
			{
				return new MassEditItem<WcfLocationUpdate>(ChangeProhibitedReasons.EntityTypeBlocks);
			}

			// Every valid item is filed under the root location id, whichever location its update
			// targets.
			return new MassEditItem<WcfLocationUpdate>(EventLog.ROOT_LOCATION_ID, lt.GetLocationUpdate());
		}

		private void SendUpdateGroupToService(List<IMassEditItem> updates)
		{
			// The cast holds for items from MassEditItemsGetter, since both of its branches build
			// a MassEditItem<WcfLocationUpdate>.
			var guiUps = new LocationGuiUpdates(updates.Select(u => ((MassEditItem<WcfLocationUpdate>)u).Update).ToList());
			guiUps.SendUpdateToService(Info);
		}
	}
}
