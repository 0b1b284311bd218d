/*
 * Mass edit view model for plain text field changes on master tools, built from a ready list of
 * per-tool targets. It only wraps that list in a base request and labels the action as an update,
 * leaving item building and execution to the base class.
 */
using System.Collections.Generic;
using System.Data.Common;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// ViewModel for mass editing simple tool fields (e.g. part number)
    /// </summary>
    public class MassMasterToolFieldUpdaterVM : AbstractMassMasterToolEditVM<BaseMassEditRequest<MasterToolFieldMassEditTarget>>
    {
        protected override string UpdateTypeLabel { get; } = GUIStrings.Update;

        public MassMasterToolFieldUpdaterVM(List<MasterToolFieldMassEditTarget> updateTargets, IDisplayManagerInfo info)
            : base(new BaseMassEditRequest<MasterToolFieldMassEditTarget>(updateTargets), info)
        {
        }
    }
}
