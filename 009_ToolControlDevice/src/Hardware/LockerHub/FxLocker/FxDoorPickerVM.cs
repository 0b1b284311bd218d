/*
 * Lets the user pick one locker door by touching it, scanning a compartment barcode or typing its
 * number on an on-screen keyboard, and reports the result once through the callback. All three
 * paths end in OnDoorSelected, which accepts only the first valid pick under a lock and then calls
 * OnFinished. OnFinished detaches the door event and the scan subscription, hands the picked
 * address (or null) to the callback, then clears the callback so it is not called a second time.
 * Scans are handled on a background thread, so they can race with touch and keypad picks, and the
 * lock settles which one counts.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System.Linq;

using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    public class FxDoorPickerVM : AbstractStandardDeviceOverlayVM,
        // IDisplayManagerInterface is already being provided via AbstractStandardDeviceOverlayVM
        IStandardOverlay<FxLockerVM>
    {
        #region private fields

        /// <summary>Receives the address of the door the user selected, or null if nothing was selected.</summary>
        private Action<int?> mDoorSelectedCallback;

        /// <summary>
        /// Addresses the user may not pick; null means every addressable door shown is pickable.
        /// </summary>
        private readonly List<int> mNotSelectableAddresses;
        /// <summary>
        /// Kept so the on-screen keyboard gets the same inactivity timeout as the picker itself.
        /// </summary>
        private readonly int mInactivityTimeoutSeconds;
        private readonly FxLockerVM mLockerVM;
        /// <summary>
        /// Guards the check-and-set of mSelectedDoorAddress, because scan picks and touch or keypad
        /// picks can arrive on different threads.
        /// </summary>
        private readonly object mDoorSelectedLock = new object();
        /// <summary>
        /// Stays null until a valid door is accepted; once set, every later pick is ignored.
        /// </summary>
        private int? mSelectedDoorAddress;
        
        #endregion

        #region constructor

        /// <summary>
        /// Shows the locker and calls back once with the address of the door the user picked by
        /// touch, scan or keypad, or null when the picker is left without a pick. Doors in
        /// notAvailableAddresses are shown grey and cannot be picked; without compartment
        /// displays the device's own setup is shown.
        /// </summary>
        public FxDoorPickerVM(IDeviceInfo info, Action<int?> doorSelectedCallback, string userInstructions, bool speakUserInstructions,
            List<int> notAvailableAddresses = null, List<CompartmentDisplay> compartmentDisplays = null, bool supportsQr = false,
            int inactivityTimeoutSeconds = 0)
            : base(userInstructions, info, supportsQr: supportsQr, inactivityTimeoutSecs: inactivityTimeoutSeconds, speakUserInstructions: speakUserInstructions)
        {
            this.TestInfo = info.IdAndTimeStamp();
            mDoorSelectedCallback = doorSelectedCallback;
            mNotSelectableAddresses = notAvailableAddresses;
            mInactivityTimeoutSeconds = inactivityTimeoutSeconds;
            // An explicit compartmentDisplays list wins; otherwise the hardware interface's setup
            // is used, and if the interface is not an ILockerHubMainHw null is passed on.
            mLockerVM = new FxLockerVM(info, compartmentDisplays ?? (info.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup?.CompartmentDisplays,
                notSelectableAddresses: notAvailableAddresses)
            {
                SelectionEnabled = true
            };
            // Touch picks on the locker view are routed through the same acceptance check as scans
            // and keypad entries.
            mLockerVM.DoorSelectedEvent += this.OnDoorSelected;
            // Scan results are delivered on a background thread rather than the UI thread.
            this.Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(this.OnProcessedScanEvent, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
        }

        #endregion

        #region private methods

        /// <summary>
        /// A scan that is not a compartment barcode, or has no compartment, is announced as an
        /// invalid tag and selects nothing.
        /// </summary>
        private void OnProcessedScanEvent(UserScanData processedScan)
        {
            if (processedScan is BarCodeScanData<WcfCompartment> barCodeScanData && barCodeScanData.Item != null)
            {
                var compartment = barCodeScanData.Item;
                OnDoorSelected(compartment.CompartmentNumber);
                // Null here means the scanned compartment was rejected (not pickable, or not an
                // addressable door), so it is announced as not valid; otherwise its number is read
                // back.
                if (mSelectedDoorAddress == null)
                {
                    this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Silence,
                        $"{GUIStrings.Compartment} {compartment.CompartmentNumber} {GUIStrings.NotValid}")); // The specified compartment is not a door. Please try again.
                }
                else
                {
                    this.Info.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.Silence, $"{GUIStrings.Compartment} {compartment.CompartmentNumber}"));
                }
            }
            else
            {
                this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Silence,
                    $"{GUIStrings.Tag} {GUIStrings.NotValid} {GUIStrings.Compartment}"));
            }
        }

        #endregion
        #region public properties
        
        public FxLockerVM ContentVM => mLockerVM;

        public bool IsHorizontallyMaximized => true;

        #endregion
        #region protected methods

        /// <summary>
        /// The keypad entry is always offered, whatever the picker's state.
        /// </summary>
        protected override bool KeyboardCommandCanExecute()
        {
            return true;
        }

        protected override void KeyboardCommandExecute()
        {
            this.PauseInactivityTimer(); // prevent timeout callback execution behind virtual keyboard

            // The maximum input length is the length of "126", which is 3 characters, so at most
            // three digits can be typed.
            new TouchScreenKeyboardOverlayVM(this.Info, TouchScreenKeyboardKeySets.FullKeyboard,
                    GUIStrings.EnterCompartmentNumber,
                    string.Empty,
                    OnTouchScreenKeyboardResult, 126.ToString().Length,
                    (string x) => TouchScreenByCharValidator(false, x),
                    (string x) => TouchScreenByCharValidator(true, x),
                    inactivityTimeoutSeconds: mInactivityTimeoutSeconds)
                .Launch();
        }

        /// <summary>
        /// Accepts only text that parses as a positive integer; "12" passes, "0", "-3" and "ab"
        /// fail, and "" passes only when allowEmpty is true. The two validators handed to the
        /// keyboard differ only in that flag.
        /// </summary>
        private bool TouchScreenByCharValidator(bool allowEmpty, string input)
        {
            if (allowEmpty && input.Length == 0)
            {
                return true;
            }

            return Int32.TryParse(input, out var integerResult) && integerResult > 0;
        }

        /// <summary>
        /// Called with the text the keyboard returns; it either selects a door through
        /// OnDoorSelected or announces the entry as invalid.
        /// </summary>
        private void OnTouchScreenKeyboardResult(string input)
        {
            // The inactivity timer was paused before the keyboard opened, so it is reset here once
            // input comes back.
            this.ResetInactivityTimerCommand.Execute(null);
            // Empty input does nothing, so the picker simply stays open.
            if (!string.IsNullOrEmpty(input))
            {
                if (Int32.TryParse(input, out var integerResult))
                {
                    OnDoorSelected(integerResult);
                }

                // Reached for non-numeric text and for numbers that OnDoorSelected rejected; both
                // are announced as an invalid compartment.
                if (mSelectedDoorAddress == null)
                {
                    this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Silence,
                        $"{GUIStrings.Invalid} {GUIStrings.Compartment}"));
                }
            }
        }

        /// <summary>
        /// Single entry point for all three pick paths; it accepts an address only if no door was
        /// picked yet, the address is not excluded, and the locker shows an addressable item with
        /// that address.
        /// </summary>
        private void OnDoorSelected(int selectedDoorAddress)
        {
            lock (mDoorSelectedLock)
            {
                // For example, with notAvailableAddresses {3}, a pick of 3 is rejected, and so is
                // 99 if no addressable item has address 99.
                if (mSelectedDoorAddress != null || (mNotSelectableAddresses != null && mNotSelectableAddresses.Contains(selectedDoorAddress)) ||
                    !this.mLockerVM.Items.Any(d => d.Address == selectedDoorAddress && d.Addressable))
                {
                    return;
                }

                // Set inside the lock so a second pick arriving at the same time sees the first
                // one and returns.
                mSelectedDoorAddress = selectedDoorAddress;
            }

            // Called outside the lock, so the callback and base finishing do not run while the
            // lock is held.
            this.OnFinished();
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Also reached when the picker finishes without a pick, in which case the callback
        /// receives null.
        /// </summary>
        protected override void OnFinished()
        {
            this.mLockerVM.DoorSelectedEvent -= this.OnDoorSelected;
            this.Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(this.OnProcessedScanEvent);

            // Clearing the callback after the call means a repeated OnFinished cannot report a
            // second time.
            this.mDoorSelectedCallback?.Invoke(mSelectedDoorAddress);
            this.mDoorSelectedCallback = null;
            base.OnFinished();
        }

        #endregion

        // IDisplayManagerBase is already being specified via AbstractStandardDeviceOverlayVM
        public string TestInfo { get; }

        /// <summary>
        /// The identifier and timestamp captured in the constructor are always shown.
        /// </summary>
        public bool DisplayTestInfo => true;
    }
}
