using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using Database.Update;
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
    /// Abstract class containing the logic for editing multiple Groups at once.
    /// The basic premise of this class is to make all the changes on the client machine, you have a chance to cancel,
    /// then it sends the updates to the service in batches instead of one call per item.
    /// </summary>
    public abstract class AbstractMassGroupEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST>
                                                         where T_REQUEST : IMassEditRequest
    {
        /// <summary>
        /// Filled only by the last send. Each entry holds the target, its home location and the
        /// reason its update failed; the failure report reads from this list.
        /// </summary>
        private List<(int targetId, int targetHomeLocationId, ConditionInfo failureCondition)> mErrorList;

        /// <summary>
        /// Label describing the kind of update, shown when asking the user to confirm
        /// </summary>
        protected abstract string UpdateTypeLabel { get; }
        protected AbstractMassGroupEditVM(
            T_REQUEST editRequest, IDisplayManagerInfo info) 
            : base(editRequest,
                GUIStrings.Editing + ": " + GUIStrings.Groups,
                info)
        {
        }

        protected override string GetUserPromptToConfirm(int itemCount)
        {
            return $"{UpdateTypeLabel}: {itemCount} {GUIStrings.Groups}?";
        }

        /// <summary>
        /// Every group update is placed at the root location, not the group's home location.
        /// Targets that are not group targets become prohibited items, so they are reported instead
        /// of sent.
        /// </summary>
        protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            return mEditRequest.EditTargets.Select(lt =>
            {
                if (lt is AbstractGroupMassEditTarget target)
                {
                    return (IMassEditItem)new MassEditItem<WcfGroupUpdate>(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, target.GetGroupUpdate());
                }
                else
                {
                    return new MassEditItem<WcfGroupUpdate>(ChangeProhibitedReasons.TargetIsIncorrectType);
                }
            }).ToList();
        }

        protected override List<string> ReportFailureExplanation()
        {
            return FormatFailureExplanation(mErrorList, GUIStrings.Groups).ToList();
        }

        /// <summary>
        /// The return value means some updates failed, not that the send succeeded; an empty error
        /// list returns false.
        /// </summary>
        protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
        {
            mErrorList =
                SendMassUpdatesToService(massUpdates.ToList(),
                    updates => SendUpdateToService(updates));
            return mErrorList.Count() > 0;
        }

        private void SendUpdateToService(List<IMassEditItem> updates)
        {
            // The cast assumes every item reaching the sender was built by the items getter as a
            // group update item.
            var wcfUpdates = new GroupGuiUpdates(updates.Select(u => ((MassEditItem<WcfGroupUpdate>)u).Update).ToList());
            wcfUpdates.SendUpdateToService(Info);
        }
    }

    public abstract class AbstractGroupMassEditTarget : BaseObjectTarget
    {
        public abstract WcfGroupUpdate GetGroupUpdate();
        /// <summary>
        /// The target is identified by the group's id and home location, which the base target
        /// keeps for permission and error reporting.
        /// </summary>
        public AbstractGroupMassEditTarget(WcfGroup group) : base(group.Id, group.HomeLocationId)
        {
        }
    }
}
