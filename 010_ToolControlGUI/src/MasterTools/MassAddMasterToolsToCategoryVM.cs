/*
 * Builds the single mass edit item that adds the selected master tools to one category, plus the
 * confirmation text shown before it runs. The category is loaded by the request's edit id. The new
 * member list merges the selected tool ids with the tools already in the category, so existing
 * members are kept rather than replaced. If the category cannot be loaded or the merged update
 * fails validation, the only item returned is a prohibited one carrying the reason.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.MasterTools.Categories;
using Database.Getters;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using Database.Validators;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// ViewModel for the master tool category editing overlay where tools are being assigned to the category via mass edit action
    /// </summary>
    public class MassAddMasterToolsToCategoryVM : AbstractMassCategoryEditVM<HotLinkEditInfo>
    {
        protected override string UpdateTypeLabel { get; } = GUIStrings.AddToCategory;

        public MassAddMasterToolsToCategoryVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info)
            : base(editRequest, info)
        { }

        /// <summary>
        /// Generates a mass edit items list from selected tools, if possible.
        /// </summary>
        protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            List<IMassEditItem> items = new List<IMassEditItem>();
            List<ValidationError> validationErrors = new List<ValidationError>();

            WcfCategory category = new WcfCategoryGetter(dbConnection).GetByPrimaryKey(mEditRequest.EditId);
            // A missing category is reported as a location permission problem, not as not found.
            if (category == null)
            {
                items.Add(new MassEditItem<WcfCategoryUpdate>(ChangeProhibitedReasons.ProhibitedByPermissionToLocation));
                return items;
            }

            WcfMasterToolGetter masterToolGetter = new WcfMasterToolGetter(dbConnection, Info.UserDefinedFieldCache);
            IEnumerable<int> alreadyInCategoryIds = masterToolGetter.FilterByCategoryId(category.Id).Select(mt => mt.Id);
            // Selected ids come first, then existing ones, with duplicates dropped: selecting 5
            // and 7 for a category holding 7 and 9 gives [5, 7, 9].
            WcfCategoryUpdate update = new WcfCategoryUpdate(category.Id, category.Name,
                 mEditRequest.EditTargets.Select(et => et.Id).Concat(alreadyInCategoryIds).Distinct().ToList());

            // See if the mass edit option is valid
            if (WcfCategoryUpdateValidator.Validate(update).Any())
            {
                items.Add(new MassEditItem<WcfCategoryUpdate>(ChangeProhibitedReasons.Invalid));
                return items;
            }

            items.Add(new MassEditItem<WcfCategoryUpdate>(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, update));
            return items;
        }

        protected override string GetUserPromptToConfirm(int itemCount)
        {
            // Counts only the selected tools, not the merged list, so the example above prompts
            // for 2.
            return string.Format("{0}: {1} {2}?", UpdateTypeLabel, mEditRequest.EditTargets.Count(), GUIStrings.MasterTools);
        }
    }
}
