using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using Database.UserDefinedFields;
using Database.Validators;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// ViewModel for the Master Tool editing overlay when deactivating tools via mass edit action.
    /// </summary>
    public class MassMasterToolScrapVM : AbstractMassMasterToolEditVM<HotLinkEditInfo>
    {
        protected override string UpdateTypeLabel { get; } = GUIStrings.Deactivate;

        public MassMasterToolScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info)
            : base(editRequest, info)
        { }

        /// <summary>
        /// Generates a mass edit items list from selected tools if possible.
        /// </summary>
        protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            // One item is produced per selected tool, in selection order, so a prohibited tool
            // blocks only its own entry.
            return mEditRequest.EditTargets.Select<BaseObjectTarget, IMassEditItem>(target => 
            {
                WcfMasterTool tool = new WcfMasterToolGetter(dbConnection, Info.UserDefinedFieldCache).GetByPrimaryKey(target.Id);
                List<ValidationError> validationErrors = new List<ValidationError>();
                // Checks run in this order: already deactivated, consumable behaviour, then
                // deactivation validation.
                if (!tool.Deactivated)
                {
                    if (tool.IssueBehavior == IssueBehavior.Consumable)
                        return new MassEditItem<WcfMasterToolUpdate>(ChangeProhibitedReasons.ConsumableToolBehavior);
                    else if ((validationErrors = WcfMasterToolValidator.ValidateDeactivatingTool(tool, dbConnection)).Any())
                    {
                        // A master tool still in use gets its own reason so the user sees the tool is
                        // in use; any other validation failure is reported as generic invalid.
                        if (validationErrors.Any(v => v.Type == ValidationErrorTypes.InUse))
                            return new MassEditItem<WcfMasterToolUpdate>(ChangeProhibitedReasons.ToolInUse);
                        else
                            return new MassEditItem<WcfMasterToolUpdate>(ChangeProhibitedReasons.Invalid);
                    }

                    // The flag is set on the fetched copy, which then becomes the update payload.
                    tool.Deactivated = true;
                    // All user defined field ids are passed so the update covers every field of
                    // the tool.
                    return new MassEditItem<WcfMasterToolUpdate>(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, new WcfMasterToolUpdate(tool, Info
                            .UserDefinedFieldCache.GetAllUserDefinedFields(dbConnection).Select(u => u.ID).ToArray()));
                }
                else
                    return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.AlreadyDeactivated);
            }).ToList();
        }

    }
}
