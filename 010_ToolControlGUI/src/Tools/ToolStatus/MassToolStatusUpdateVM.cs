/*
 * View model that clears one tool status type from many tools at once, built on the shared
 * mass-change base class. The constructor looks up the status type named by the edit request to
 * build the action label, and it fails if that type does not exist. For each target, the base
 * class asks for an item that holds a single status update for that tool. Before each device's
 * batch is sent, items for the two specially handled status ids gain a remote-clear log entry, and
 * those ids also add a warning prompt.
 */
using System.Data.Common;
using System.Collections.Generic;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;
using ToolControlSystem.MassEdit;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.EventLog.Events.Device;
using Database.Getters;
using GuiShared;
using Database.Update;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class MassToolStatusUpdateVM : AbstractMassToolChangeUpdateVM<HotLinkEditInfo>
    {
        #region Constructor

        public MassToolStatusUpdateVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
            using (DbConnection conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // An unknown status id throws here, so the view model is never built without a
                // label.
                WcfStatusType statusType = new WcfStatusTypeGetter(conn).GetByPrimaryKey(mEditRequest.EditId);
                if (statusType != null)
                    UpdateTypeLabel = GUIStrings.Clear + " " + statusType.DisplayName;
                else
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ELEMENT_NOT_FOUND, ConditionLocations.MassToolStatusUpdateVM_1, $"status type {mEditRequest.EditId} not found"), null);
            }
        }

        #endregion

        #region State Properties

        protected override ConditionLocations SendUpdateConditionLocation { get; } = ConditionLocations.MassToolStatusUpdateVM_9;
        #endregion
        #region Private/Internal Fields and Methods

        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Each item carries one status update for the target tool with the edit request's
            // status id, the current employee and the Normal log reason; the other fields are left
            // empty or default.
            return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, new WcfToolChangeUpdate(target.Id, null, null, new WcfToolStatusUpdate[]
            {
                new WcfToolStatusUpdate(new WcfToolStatus(target.Id, mEditRequest.EditId, default(System.DateTime), (int?)null, null, null), mInfo.CurrentEmployee.Id, StatusLogReasons.Normal, true)
            }));
        }

        private void InsertAdditionalLogEvents(List<IMassEditItem> massUpdates, int deviceId)
        {
            //insert additional log events according to status
            if (mEditRequest.EditId == 16)
            {
                var deviceTypeParent = GetDeviceParentIdForLogging();

                //add log entry
                foreach (var update in massUpdates)
                {
                    // The cast holds because this class's ConstructMassEditItem builds that type.
                    var discreteUpdate = (MassEditItem<WcfToolChangeUpdate>)update;
                    discreteUpdate.Update.IncludedEventLogs = new[] { ToolConfirmationLogBuilder.RemoteClearNeedsConfirmStatus(null, update.HomeLocationId, deviceTypeParent, mInfo.CurrentEmployee.Id, discreteUpdate.Update.Id) };
                }
            }
            else if (mEditRequest.EditId == 29)
            {
                var deviceTypeParent = GetDeviceParentIdForLogging();

                //add log entry
                foreach (var update in massUpdates)
                {
                    var discreteUpdate = (MassEditItem<WcfToolChangeUpdate>)update;
                    discreteUpdate.Update.IncludedEventLogs = new[] { ToolConfirmationLogBuilder.RemoteClearNeedsVerificationStatus(null, update.HomeLocationId, deviceTypeParent, mInfo.CurrentEmployee.Id, discreteUpdate.Update.Id) };
                }
            }


            // Walks up from the device location to the nearest ancestor with a non-moveable
            // location type, and uses -1 when none is found.
            int GetDeviceParentIdForLogging()
            {
                //the tool's device location is potentially an expansion port/module/subway rack, so get the device
                return mLocationTree.GetAncestorForType(deviceId, LocationTreeDb.GetNonMoveableLocationTypes(), mLocations) ?? -1;
            }
        }

        protected override string UpdateTypeLabel { get; }
        #endregion

        #region AbstractMassEditVM handlers
        protected override string GetAdditionalPromptString(int itemCount)
        {
            // Adds a not-recommended warning that names the affected tool count for the same two
            // status ids; any other id gets no extra prompt.
            if (mEditRequest.EditId == 16)
            {
                return $"{GUIStrings.Warning}\n{GUIStrings.OverrideConfirmPrompt} {EnumStrings.ToolStatuses_NeedsConfirm} ({itemCount} {GUIStrings.Tools}).\n{GUIStrings.NotRecommended}";
            }
            else if (mEditRequest.EditId == 29)
            {
                return $"{GUIStrings.Warning}\n{GUIStrings.OverrideConfirmPrompt} {EnumStrings.ToolStatuses_NeedsVerification} ({itemCount} {GUIStrings.Tools}).\n{GUIStrings.NotRecommended}";
            }
            return null;
            }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // A device id of -1 skips the extra logs, and the base class sends the batch either
            // way.
            if(deviceLocationId != -1)
                InsertAdditionalLogEvents(updates, deviceLocationId);

            base.SendUpdateToDevice(deviceLocationId, updates);
        }
        #endregion
    }
}
