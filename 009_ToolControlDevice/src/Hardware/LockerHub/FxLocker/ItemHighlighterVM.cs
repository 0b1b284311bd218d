/*
 * Shows the locker with a given set of doors marked as selected, for the user to look at rather
 * than pick from. An optional tool ID card in the header shows the associated tool, using the home
 * location path for drop-off tools and the tool's location otherwise. Cancel and Diagnostics are
 * enabled only while their callbacks are set, and setting CancelledCallback refreshes the commands
 * so the buttons follow it. CheckForAutoSelectedGroupUpdate switches the visible door group when
 * none of the doors of interest is in the current one, and callers can recolour doors or change
 * the instructions while the overlay is shown.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;
using System;
using Database;
using GuiShared;
using GuiShared.ViewModels;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlDevice.Hardware.LockerHub.UserControls;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>Displays the Locker doors to the user, selecting the requested doors. The user otherwise has a limited
    /// control - Cancel Request, Diagnostics. Is also usable for informational purposes about empty doors being associated
    /// with attachable cases, calibration tools, large/odd sized tools, etc.</summary>
    public class ItemHighlighterVM : AbstractStandardDeviceOverlayVM<ToolIdCardVM>,
        // GuiShared.IDisplayManagerInfo is already specified in AbstractStandardDeviceOverlayBaseVM<ToolIdCardVM>.
        IStandardOverlay<FxLockerVM>
    {
        #region private fields

        private readonly FxLockerVM mLockerVM;
        private readonly Action mDiagnosticsCallback;
        /// <summary>
        /// Settable after construction; a null value disables the cancel command.
        /// </summary>
        private Action mCancelledCallback;

        #endregion

        public ItemHighlighterVM(IDeviceInfo info, List<int> highlightedDoorAddresses, string userInstructions,
                AbstractToolDisplay associatedTool, bool speakUserInstructions = false,
                List<LegendItem> legendItems = null, Action diagnosticsCallback = null) :
            base(userInstructions, info, speakUserInstructions: speakUserInstructions)
        {
            this.TestInfo = info.IdAndTimeStamp();
            if (associatedTool != null)
            {
                var itcVM = new ToolIdCardVM(info);
                itcVM.ChangeSelection(associatedTool, (associatedTool is DropOffToolDisplay dot)
                    ? dot.HomeLocationPath : associatedTool.LocationInfo);
                HeaderContent = itcVM;
            }

            mDiagnosticsCallback = diagnosticsCallback;
            // Group selectors are turned off here, and the door layout is always taken from the
            // hardware setup.
            mLockerVM = new FxLockerVM(info, (info.HardwareLayer.HardwareInterface as ILockerHubMainHw).FxSetup.CompartmentDisplays,
                displayGroupSelectors: false, legendItems: legendItems);
            // Addresses with no matching item, and items with no wrapped compartment, are skipped
            // without error.
            var doors = mLockerVM.Items.Where(item => item.WrappedItem != null && highlightedDoorAddresses.Contains(item.Address));
            foreach (var door in doors)
            {
                door.WrappedItem.IsSelected = true;
            }

            // Selecting the appropriate item group
            CheckForAutoSelectedGroupUpdate(highlightedDoorAddresses);
        }

        #region public members

        public FxLockerVM ContentVM => mLockerVM;

        public bool IsHorizontallyMaximized => true;

        /// <summary>
        /// Passes straight through to the locker view and returns its result.
        /// </summary>
        public bool SetDoorBackgroundBrush(int address, System.Windows.Media.Brush brush)
        {
            return this.mLockerVM.SetDoorBackgroundBrush(address, brush);
        }
        
        #endregion

        /// <summary>
        /// Leaves the selection alone when group selectors are hidden, the list is null or empty,
        /// or any address of interest is already in the selected group.
        /// </summary>
        public void CheckForAutoSelectedGroupUpdate(List<int> addressesOfInterest)
        {
            if (!mLockerVM.DisplayGroupSelectors || addressesOfInterest == null || addressesOfInterest.Count == 0)
            { return; }

            // A new group doesn't need to be selected, any door a task is being performed on is in the current group.
            var selectedAddresses =
                mLockerVM.SelectedItemGroup.Items
                    .Where(i => i.Addressable)
                    .Select(i => i.Address).ToList();

            if (addressesOfInterest.Any(aoi => selectedAddresses.Contains(aoi)))
            {
                return;
            }

            // For example, with addresses {12, 7} and a current group showing doors 1 to 6, door 7
            // is the target and the first group holding an addressable door 7 becomes selected; if
            // no group holds it, the selection stays as it is.
            var targetAddress = addressesOfInterest.Min();
            var itemGroup = mLockerVM.ItemGroups.FirstOrDefault(ig => ig.Items.Any(i => i.Addressable && i.Address == targetAddress));
            if (itemGroup != null)
            {
                mLockerVM.SelectedItemGroup = itemGroup;
            }
        }

        public override ToolIdCardVM HeaderContent { get; }

        #region public properties

        public Action CancelledCallback
        {
            get { return mCancelledCallback; }
            set
            {
                mCancelledCallback = value;
                // Refreshes command availability so the Cancel button's enabled state follows
                // whether a callback is now set.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        #endregion
        #region protected methods

        protected override bool CancelCommandCanExecute()
        {
            return this.CancelledCallback != null;
        }

        protected override void CancelCommandExecute()
        {
            // The callback runs before the base cancel handling, so it sees the overlay still
            // open.
            this.CancelledCallback?.Invoke();
            
            base.CancelCommandExecute();
        }

        protected override bool DiagnosticsCommandCanExecute()
        {
            // Diagnostics is offered only when a callback was supplied to the constructor.
            return mDiagnosticsCallback != null;
        }

        protected override void DiagnosticsCommandExecute()
        {
            mDiagnosticsCallback?.Invoke();
        }
        
        #endregion

        // IDisplayManagerBase is already specified in AbstractStandardDeviceOverlayBaseVM<ToolIdCardVM>.
        public string TestInfo { get; }

        public bool DisplayTestInfo => true;

        /// <summary>
        /// Replaces the instruction text shown to the user while the overlay stays open.
        /// </summary>
        public void UpdateUserInstructions(string newInstructions)
        {
            this.UserInstructions = newInstructions;
        }
    }
}
