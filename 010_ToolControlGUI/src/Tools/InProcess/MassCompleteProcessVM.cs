/*
 * Builds and sends a mass "complete process" edit for a set of selected tools and personal tools.
 * ConstructMassEditItem turns each target into a ToolCompleteProcessMassEditItem carrying the
 * looked-up tool or personal tool. When the target can't be completed, it returns a prohibited
 * MassEditItem with a reason instead. SendUpdateToDevice splits the collected items into tool IDs
 * and personal tool IDs and sends both lists in one CompleteToolProcesses service call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class MassCompleteProcessVM : AbstractMassToolEditVM<HotLinkEditInfo>, IStandardDeviceOverlay, IStandardDeviceOverlay<object>
    {
        protected override string UpdateTypeLabel { get; } =
            GUIStrings.Complete + ": " + GUIStrings.Process;

        public MassCompleteProcessVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Personal tools are fetched through the service, not the database. Any exception
            // during that fetch marks only this target as prohibited with a Custom reason.
            if (target is HotLinkOption hlo && hlo.ObjectType == HotLinkObjectTypes.PersonalTool)
            {
                WcfPersonalTool personalTool = null;
                try
                {
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.MassCompleteProcessVM_GetPT, () => personalTool = mInfo.ServiceInterface.GetPersonalTool(target.Id));
                }
                catch (Exception)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.Custom);
                }

                var update = new ToolCompleteProcessMassEditItem(homeLocationId, target.Id, personalTool);
                return update;
            }

            // A regular tool qualifies only if at least one of its status rows is a process
            // status. A tool with no such row, or with no status rows at all, gets NoToolProcess.
            var procs = new Database.Getters.WcfToolStatusGetter(dbConnection).FilterByToolId(target.Id);
            var t = procs.FirstOrDefault(ts => ((ToolStatuses)ts.StatusID).IsToolProcessStatus());
            if (t == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NoToolProcess);
            }

            var toolGetter = new WcfToolGetter(dbConnection);
            var tool = toolGetter.GetByPrimaryKey(target.Id);
            // This constructor sets Tool and leaves PersonalTool null, which is how
            // SendUpdateToDevice sorts the item into the tool ID list.
            var toolUpdate = new ToolCompleteProcessMassEditItem(homeLocationId, target.Id, tool);
            return toolUpdate;
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // Each item fills exactly one of Tool or PersonalTool. The two null-filtered
            // projections therefore yield disjoint lists: tool IDs first, then personal tool IDs.
            // The third argument passes whether the GUI type is in the devices table.
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.MassCompleteProcessVM_SendUpdate, () => mInfo.ServiceInterface.CompleteToolProcesses(updates.Select(u => (u as ToolCompleteProcessMassEditItem).Tool?.ID).Where(x => x.HasValue).Select(x => x.Value).ToList(), updates.Select(u => (u as ToolCompleteProcessMassEditItem).PersonalTool?.Id).Where(x => x.HasValue).Select(x => x.Value).ToList(), mInfo.GuiType.IsInDevicesTable()));
        }

        #region IStandardDeviceOverlay

        /// <summary>
        /// These explicit interface members forward the generic overlay's commands to the inherited
        /// command properties.
        /// </summary>
        ICommand IStandardDeviceOverlay<object>.FinishCommand => FinishCommand;
        ICommand IStandardDeviceOverlay<object>.CancelCommand => CancelCommand;
        ICommand IStandardDeviceOverlay<object>.HelpCommand => HelpCommand;
        ICommand IStandardDeviceOverlay<object>.QrCommand => QrCommand;
        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand => DiagnosticsCommand;
        ICommand IStandardDeviceOverlay<object>.SettingsCommand => SettingsCommand;
        ICommand IStandardDeviceOverlay<object>.AdvanceCommand => AdvanceCommand;
        ICommand IStandardDeviceOverlay<object>.KeyboardCommand => KeyboardCommand;

        #endregion
    }
}
