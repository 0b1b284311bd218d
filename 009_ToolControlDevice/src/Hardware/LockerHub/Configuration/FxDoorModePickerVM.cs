/*
 * Lets the user set each locker door to inventory or drop-off mode and hands the result to a
 * callback. The constructor takes the compartment layout from the override or the hardware, and
 * builds the locker view model with selection enabled. Clicking a door flips its mode, and two
 * commands set every eligible door at once. Finish reports each item's address and mode, Cancel
 * reports null, and the door handler is detached when the overlay finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;
using GuiShared;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    public class FxDoorModePickerVM : AbstractStandardDeviceOverlayVM, IStandardOverlay<FxLockerModeColoredVM>
    {
        #region Private
        /// <summary>
        /// Gets the address and mode list on finish, or null on cancel.
        /// </summary>
        private readonly Action<List<(int address, CompartmentTypes compartmentType)>> mFinishedCallback;
        private readonly FxLockerModeColoredVM mLockerVM;
        #endregion
        #region Constructor
        public FxDoorModePickerVM(IDeviceInfo info, Action<List<(int address, CompartmentTypes compartmentType)>> finishedCallback, string userInstructions, bool speakUserInstructions = false, List<CompartmentDisplay> lockerConfigurationOverride = null)
            : base(userInstructions, info, speakUserInstructions: speakUserInstructions)
        {
            TestInfo = info.IdAndTimeStamp();
            mFinishedCallback = finishedCallback;

            SetAllInventoryModeCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ModePickerSetAllInventory, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetAllInventoryModeCommandExecute()
            };
            
            SetAllDropOffModeCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ModePickerSetAllDropOff, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetAllDropOffModeCommandExecute()
            };

            // An override, when given, replaces the hardware layout. Without one, the hardware
            // interface must be an ILockerHubMainHw for a layout to exist.
            var lockerConfiguration = lockerConfigurationOverride ?? (info.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup.CompartmentDisplays;

            // Keeps only addresses above zero whose module type reports no mode-toggle support.
            // Modules at address 0 or with toggle support are left out.
            var validDoorAddresses = lockerConfiguration.Where(cd => cd.Module.Address > 0 && !cd.Module.ItemType.SupportsModeToggle()).Select(cd => cd.Module.Address).ToList();

            mLockerVM = new FxLockerModeColoredVM(info, lockerConfiguration, validDoorAddresses)
            {
                SelectionEnabled = true
            };
            mLockerVM.DoorSelectedEvent += OnDoorSelected;
        }
        #endregion
        #region Commands
        public ICommand SetAllInventoryModeCommand { get; }
        private void SetAllInventoryModeCommandExecute()
        {
            mLockerVM.SetAllEligibleItemsCompartmentTypeAndBackground(CompartmentTypes.FlexHub_Inventory);
        }

        public ICommand SetAllDropOffModeCommand { get; }
        private void SetAllDropOffModeCommandExecute()
        {
            mLockerVM.SetAllEligibleItemsCompartmentTypeAndBackground(CompartmentTypes.FlexHub_DropOff);
        }
        #endregion
        #region Public
        public FxLockerModeColoredVM ContentVM => mLockerVM;
        public bool IsHorizontallyMaximized => true;
        #endregion
        #region Command Methods
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        protected override void FinishCommandExecute()
        {
            // Reports every item, not just the changed ones, so the caller gets the full mapping.
            var result = mLockerVM.Items.Select(i => (address: i.Address, compartmentType: i.WrappedItem.CompartmentType)).ToList();
            mFinishedCallback?.Invoke(result);

            base.FinishCommandExecute();
        }

        protected override void CancelCommandExecute()
        {
            // Null tells the caller the user cancelled, unlike a list, which means finished.
            mFinishedCallback?.Invoke(null);

            base.CancelCommandExecute();
        }
        #endregion
        #region Event Handlers

        private void OnDoorSelected(int selectedDoorAddress)
        {
            var item = mLockerVM.Items.FirstOrDefault(i => i.Address == selectedDoorAddress);
            
            if (item != null)
            {
                // Inventory becomes drop-off, and any other type becomes inventory. So a door in
                // an unrelated type is first pulled into inventory.
                mLockerVM.SetItemCompartmentTypeAndBackground(item, item.WrappedItem.CompartmentType == CompartmentTypes.FlexHub_Inventory ? CompartmentTypes.FlexHub_DropOff : CompartmentTypes.FlexHub_Inventory);
                // Runs after the change, so the log shows the new type.
                Log.Write($"Set door {item.Address} to {item.WrappedItem.CompartmentType}");
            }
        }

        protected override void OnFinished()
        {
            // Detached before the base finish, so door clicks after the overlay closes no longer
            // change modes.
            mLockerVM.DoorSelectedEvent -= OnDoorSelected;

            base.OnFinished();
        }
        #endregion
        #region Testing
        //Test Info
        public string TestInfo { get; }
        public bool DisplayTestInfo => true;
        #endregion
    }
}
