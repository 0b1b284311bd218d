/*
 * Lets the user pick one new home location and applies it to many tools at once, working through
 * the mass-update flow inherited from AbstractMassToolChangeUpdateVM. Execute opens the picker,
 * and the chosen location is stored before the base flow is started. ConstructMassEditItem then
 * sorts each tool into a rejection reason, a direct tool-change update, or an issued-tool id for a
 * responsibility transfer. SendUpdateToDevice sends the direct updates through the base class. It
 * runs the transfers through ToolResponsibilityTransferVM and blocks until each transfer reports
 * back.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using Common;
using Database;
using Database.Getters;
using static GuiShared.Events;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;
using Database.DisplayClasses;
using System.Data.Common;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public partial class MassMoveHomeLocationVM : AbstractMassToolChangeUpdateVM<HotLinkEditInfo>
    {
        /// <summary>
        /// Set by OnHomeLocationPicked before base.Execute runs, so ConstructMassEditItem and
        /// SendUpdateToDevice can always read its Id.
        /// </summary>
        private LocationTreeDisplay mNewHomeLocation;
        private ToolResponsibilityTransferVM mToolTransferer;

        protected override string UpdateTypeLabel { get; } = GUIStrings.ChangeHomeLocation;

        protected override ConditionLocations SendUpdateConditionLocation { get; } = ConditionLocations.MassMoveHomeLocationVM_UnknownErrorOccurredDuringMassUpdate;

        public MassMoveHomeLocationVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        protected override int? MaxMassItems => 4000;
        protected override string WarningStringAddendum => GUIStrings.MassToolHomeLocationWarning;

        public override void Execute()
        {
            // No work starts here; the mass update begins only from the picker's callback.
            new ToolHomeLocationPickerOverlayVM(mInfo, null, OnHomeLocationPicked).Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay location)
        {
            // Cancelling the picker ends the operation without changing anything.
            if (location == null)
            {
                OnFinished();
                return;
            }

            mNewHomeLocation = location;
            base.Execute();
        }
        /// <summary>
        /// Checks are made in order and the first one that fails decides the result. A
        /// MassEditItem&lt;int&gt; holding a reason marks a refused tool. A
        /// MassEditItem&lt;WcfToolChangeUpdate&gt; is a direct update. A MassEditItem&lt;int&gt;
        /// holding the tool id with flag true marks an issued tool that needs a responsibility
        /// transfer.
        /// </summary>
        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            // A mLocalDeviceId of -1, the constructor default, means tools from any device are
            // accepted.
            if (mLocalDeviceId != -1 && mLocalDeviceId != tool.DeviceLocationID)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolChangeMustBeFromSelectedAsset);
            }

            if (tool.ParentToolID != null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolIsAttachedToParent);
            }

            if (tool.PocketID != null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolIsInAPocketChangeHomeLocation);
            }
            var issuedTool = new WcfIssuedToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            if (issuedTool != null && issuedTool.IssueBehavior == IssueBehavior.Kit)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.KitIssued);
            }
            // When the tool sits at a device location and IsDescendant holds for that location and
            // the new home, only the tool's HomeLocationID is changed in place.
            if (mLocations.FirstOrDefault(l => l.Id == tool.DeviceLocationID).LocationType.IsDevice() && mLocationTree.IsDescendant(tool.DeviceLocationID, mNewHomeLocation.Id))
            {
                tool.HomeLocationID = mNewHomeLocation.Id;
                return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, new WcfToolChangeUpdate(target.Id, tool), false);
            }
            // Outside that tree case, a tool with no issued record has no responsibility to
            // transfer and is refused.
            if (issuedTool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolIsNotInventory);
            }
            return new MassEditItem<int>(homeLocationId, tool.DeviceLocationID, target.Id, true);
        }

        /// <summary>
        /// Only the first item is checked, so lists of transfer items are not batched.
        /// </summary>
        protected override bool SupportBatching(List<IMassEditItem> updates)
        {
            return !(updates[0] is MassEditItem<int>);
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            IMassEditItem mei = updates[0];
            ToolControlException tex = null;
            if (mei is MassEditItem<int>)
            {
                // The transfer reports completion through a callback, and the reset event turns
                // that into a blocking call so devices are processed one after another.
                using (var resetEvent = new ManualResetEvent(false))
                {
                    var items = updates.Cast<MassEditItem<int>>();
                    mToolTransferer = new ToolResponsibilityTransferVM(mInfo, items.Select(x => x.Update).ToList(), deviceLocationId, mNewHomeLocation.Id, mInfo.CurrentEmployee.Id, mInfo.UserDefinedFieldCache, progress =>
                    {
                        RefreshProgressBar($"{GUIStrings.Device}: ({mCurrentDevice})/({mTotalDeviceCount}) {progress}");
                    }, result =>
                    {
                        // A null result means success; a failure is kept and rethrown after the
                        // wait, so it surfaces on the caller's thread.
                        tex = result;
                        resetEvent.Set();
                    }, false);
                    mToolTransferer.Execute();
                    resetEvent.WaitOne();
                    if (tex != null)
                    {
                        throw tex;
                    }
                }
                
            }
            else if (mei is MassEditItem<WcfToolChangeUpdate>)
            {
                base.SendUpdateToDevice(deviceLocationId, updates);
            }
        }
    }
}
