/*
 * Builds a single update that adds the selected employees to the group given by EditId while
 * keeping its current members. The new member list is the union of the selected IDs and the
 * existing ones, and it is validated against the database before being offered. A result that
 * fails validation becomes a prohibited item with CannotSave; otherwise the item is tied to the
 * group's home location.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using Database.Validators;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Adds the selected employees to a single group as one mass edit
    /// </summary>
    internal class MassAddEmployeesToGroupVM : AbstractMassGroupEditVM<HotLinkEditInfo>
    {
        protected override string UpdateTypeLabel { get; } = GUIStrings.AddToGroup;

        public MassAddEmployeesToGroupVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info) : base(editRequest, info)
        {
        }

        protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            var considerations = new List<IMassEditItem>();

            var getter = new WcfGroupUpdateGetter(dbConnection);
            var groupToAddTo = getter.GetByPrimaryKey(mEditRequest.EditId) ;

            var updateForGroup = new WcfGroupUpdate();
            updateForGroup.Group = groupToAddTo.Group;
            // Selected IDs come first, then existing members, with duplicates removed. For
            // example, existing [1, 2] plus selected [2, 3] gives [2, 3, 1].
            updateForGroup.Employees = mEditRequest.EditTargets.Select(et => et.Id)
                .Concat(groupToAddTo.Employees).Distinct().ToList();

            //make sure our results can pass validation anyway
            if (WcfGroupUpdateValidator.Validate(updateForGroup, dbConnection, false).Any())
            {
                considerations.Add(new MassEditItem<WcfGroupUpdate>(ChangeProhibitedReasons.CannotSave));
            }
            else
            {
                considerations.Add(new MassEditItem<WcfGroupUpdate>(updateForGroup.Group.HomeLocationId, updateForGroup));
            }
            
            return considerations;
        }

        protected override string GetUserPromptToConfirm(int itemCount)
        {
            // Counts the selected employees rather than the items, because this editor always
            // produces exactly one item for the group.
            return $"{UpdateTypeLabel}: {mEditRequest.EditTargets.Count()} {GUIStrings.Employees}?";
        }
    }
}
