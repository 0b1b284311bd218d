/*
 * Runs a mass tool delivery. Each selected target is checked and turned into an edit item. The
 * user then picks a delivery location, then a recipient and a courier, and only after that does
 * the inherited confirmation run and the items go to the service in one DeliveringTools call.
 * PromptUserToConfirmOperation stores the items and opens the first overlay; OnLocationPicked and
 * OnEmployeesPicked are the overlay callbacks, and cancelling either one calls OnFinished.
 * SendUpdateToDevice reads the stored selections, so both picks must have completed first.
 */
using System.Collections.Generic;
using ToolControlSystem.MassEdit;
using System;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Locations;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.MassEdit
{
    public class MassToolDeliveryVM : AbstractMassToolEditVM<HotLinkEditInfo>, IStandardDeviceOverlay
    {
        protected override string UpdateTypeLabel { get; } = LocalizedText.GUIStrings.Deliver;

        /// <summary>
        /// Holds the items between the first prompt and the employee callback, which passes them on
        /// to the base confirmation.
        /// </summary>
        private List<IMassEditItem> mUpdates;
        protected LocationTreeDisplay mSelectedLocation;
        protected WcfEmployee mSelectedRecipient;
        protected WcfEmployee mSelectedCourier;

        public MassToolDeliveryVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Personal tools are looked up through the service rather than the database and skip
            // the issued, deactivated and master-tool checks below.
            if (target is HotLinkOption option && option.ObjectType == HotLinkObjectTypes.PersonalTool)
            {
                WcfPersonalTool personalTool = null;

                try
                {
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.MASS_TOOL_DELIVERY_CONSTRUCT_MASS_EDIT_ITEM__BEFORE_PERSONAL_TOOL_GET, () =>
                    {
                        personalTool = mInfo.ServiceInterface.GetPersonalTool(target.Id);
                    }, false, true);
                }
                catch (Exception)
                {
                    // Any exception from the lookup turns this target into a prohibited item with
                    // UNKNOWN_TOOL_ID rather than stopping the batch.
                    return new MassEditItem<int>(ChangeProhibitedReasons.UNKNOWN_TOOL_ID);
                }

                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, personalTool);
            }

            // The issued check runs before the tool lookup, so an unknown tool id that is not
            // issued reports TOOL_IS_NOT_ISSUED.
            var issuedGetter = new WcfIssuedToolGetter(dbConnection);
            var issuedTool = issuedGetter.GetByPrimaryKey(target.Id);

            if (issuedTool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.TOOL_IS_NOT_ISSUED);
            }

            var toolGetter = new WcfToolGetter(dbConnection);
            var tool = toolGetter.GetByPrimaryKey(target.Id);

            // Order of outcomes: missing tool gives UNKNOWN_TOOL_ID, deactivated gives
            // TOOL_IS_DEACTIVATED, device master tool gives TOOL_IS_PQS.
            if (tool != null && !tool.Deactivated)
            {
                var masterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);
                var masterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);

                if (masterTool.IssueBehavior == IssueBehavior.Device)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.TOOL_IS_PQS);
                }

                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, issuedTool, tool);
            }
            else if (tool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.UNKNOWN_TOOL_ID);
            }
            else
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.TOOL_IS_DEACTIVATED);
            }
        }

        protected override void PromptUserToConfirmOperation(List<IMassEditItem> updates)
        {
            mUpdates = updates;
            // Location picking starts at the root location; OnLocationPicked receives null when
            // the user picks nothing.
            var overlay = new ToolDeliveryLocationPickerOverlayVM(mInfo, LocalizedText.GUIStrings.SelectToolDeliveryLocation, EventLog.ROOT_LOCATION_ID, OnLocationPicked);
            overlay.Launch();
        }

        private void OnLocationPicked(LocationTreeDisplay location)
        {
            if (location == null)
            {
                OnFinished();
                return;
            }

            mSelectedLocation = location;

            var eligibleRecipients = new List<WcfEmployee>();
            var eligibleCouriers = new List<WcfEmployee>();

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var tree = new Database.Update.LocationTreeDb(dbConnection);

                var locationId = location.Id;

                // Recipients need RECEIVE_DELIVERED_TOOLS and couriers need DELIVER_TOOLS at the
                // chosen location.
                var recipients = new WcfEmployeeGetter(dbConnection).FilterByPermissionAtAllLocations(Permissions.RECEIVE_DELIVERED_TOOLS, new List<int>() { locationId });
                var couriers = new WcfEmployeeGetter(dbConnection).FilterByPermissionAtAllLocations(Permissions.DELIVER_TOOLS, new List<int>() { locationId });

                // Home location ids are de-duplicated, so each home location is checked once and
                // its employees are added once per list.
                var homeLocationIds = recipients.Union(couriers).Select(e => e.HomeLocationId).Distinct().ToList();

                var recipientLookup = recipients.ToLookup(e => e.HomeLocationId);
                var courierLookup = couriers.ToLookup(e => e.HomeLocationId);

                foreach(var homeLocationId in homeLocationIds)
                {
                    // Employees are kept only if the current user passes PermissionCheck with
                    // Permissions.None for their home location. Recipients homed at 5 and 7, with
                    // a pass only for 5, leave only those homed at 5.
                    if (tree.PermissionCheck(mInfo.CurrentEmployee.Id, homeLocationId, Permissions.None))
                    {
                        // A lookup with no entries for this id gives an empty sequence, so an id
                        // found in only one list adds nothing to the other.
                        eligibleRecipients.AddRange(recipientLookup[homeLocationId]);
                        eligibleCouriers.AddRange(courierLookup[homeLocationId]);
                    }
                }

                // Lists are built grouped by home location, so they are re-sorted by display name
                // for the picker.
                eligibleRecipients = eligibleRecipients.OrderBy(x => x.DisplayName).ToList();
                eligibleCouriers = eligibleCouriers.OrderBy(x => x.DisplayName).ToList();
            }

            var overlay = new ToolDeliveryEmployeeSelectOverlayVM(mInfo, eligibleRecipients, eligibleCouriers, OnEmployeesPicked);
            overlay.Launch();
        }

        private void OnEmployeesPicked(WcfEmployee recipient, WcfEmployee courier)
        {
            // Both a recipient and a courier are required; missing either ends the operation
            // without sending.
            if (recipient == null || courier == null)
            {
                OnFinished();
                return;
            }

            mSelectedRecipient = recipient;
            mSelectedCourier = courier;

            // Calls the base prompt directly, because the override here would restart the location
            // picker.
            base.PromptUserToConfirmOperation(mUpdates);
        }

        /// <summary>
        /// Every item is cast to ToolDeliveryMassEditItem. Tool ids from issued items and personal
        /// tool ids go in separate lists, with nulls removed, along with the stored courier,
        /// recipient and location ids.
        /// </summary>
        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.MASS_TOOL_DELIVERY_SEND_UPDATE_TO_DEVICE__BEFORE_DELIVERY, () =>
            {
                mInfo.ServiceInterface.DeliveringTools(updates.Select(u => ((ToolDeliveryMassEditItem) u).Tool?.ID).Where(x => x.HasValue).Select(x => x.Value).ToList(),
                                                       updates.Select(u => ((ToolDeliveryMassEditItem) u).PersonalTool?.Id).Where(x => x.HasValue).Select(x => x.Value).ToList(),
                                                       mSelectedCourier.Id,
                                                       mSelectedRecipient.Id,
                                                       mSelectedLocation.Id,
                                                       mInfo.GuiType.IsDevice());
            }, false, true);
        }
    }

    /// <summary>
    /// The int update value is the target's tool id. The issued-tool constructor sets IssuedTool
    /// and Tool, while the personal-tool constructor sets only PersonalTool.
    /// </summary>
    public class ToolDeliveryMassEditItem : MassEditItem<int>
    {
        public WcfIssuedTool IssuedTool { get; }
        public WcfTool Tool { get; }
        public WcfPersonalTool PersonalTool { get; }

        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfIssuedTool issuedTool, WcfTool tool) : base(homeLocationId, update)
        {
            IssuedTool = issuedTool;
            Tool = tool;
        }

        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfPersonalTool personalTool) : base(homeLocationId, update)
        {
            PersonalTool = personalTool;
        }
    }
}
