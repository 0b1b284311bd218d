/*
 * Turns a mass-edit request over categories into category updates, sends them to the service, and
 * keeps any errors for the failure report. A target that is not a category target becomes an item
 * marked not editable instead of an update. SendUpdateGroupToService fills mErrorList, which
 * ReportFailureExplanation then reads, so the report depends on a send having run first.
 */
using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools.Categories
{
    public abstract class AbstractMassCategoryEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST> where T_REQUEST : IMassEditRequest
    {
        /// <summary>
        /// Errors from the most recent send; null until SendUpdateGroupToService has run.
        /// </summary>
        private List<(int, int, ConditionInfo)> mErrorList;

        protected AbstractMassCategoryEditVM(T_REQUEST editRequest, IDisplayManagerInfo info)
            : base(editRequest, LocalizedText.GUIStrings.Editing + ": " + LocalizedText.GUIStrings.Categories, info)
        {
        }
        protected abstract string UpdateTypeLabel { get; }

        protected override List<IMassEditItem> MassEditItemsGetter(System.Data.Common.DbConnection dbConnection)
            => mEditRequest.EditTargets.Select(lt => GetCategoryItem(lt)).ToList();

        private static IMassEditItem GetCategoryItem(BaseObjectTarget target)
        {
            if (!(target is AbstractCategoryMassEditTarget catTarget))
                return new MassEditItem<WcfCategoryUpdate>(ChangeProhibitedReasons.NotEditable);

            // Every category update is filed under the root location, matching the location the
            // target was built with.
            return new MassEditItem<WcfCategoryUpdate>(EventLog.ROOT_LOCATION_ID, catTarget.GetCategoryUpdate());
        }

        protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
        {
            mErrorList = SendMassUpdatesToService(massUpdates.ToList(), updates => SendToService(updates), null, 50);
            // True means at least one error came back, so a true result signals failure rather
            // than success.
            return mErrorList.Count() > 0;
        }

        private void SendToService(List<IMassEditItem> updates)
        {
            // Each item is cast back to MassEditItem<WcfCategoryUpdate>, the only item type
            // GetCategoryItem builds.
            var catUpdater = new CategoryGuiUpdates(updates.Select(u => ((MassEditItem<WcfCategoryUpdate>)u).Update).ToList());
            catUpdater.SendUpdateToService(Info);
        }

        protected override List<string> ReportFailureExplanation()
        {
            return FormatFailureExplanation(mErrorList, LocalizedText.GUIStrings.Categories).ToList();
        }
    }
}
