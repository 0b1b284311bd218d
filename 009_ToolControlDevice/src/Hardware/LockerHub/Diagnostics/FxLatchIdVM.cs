/*
 * Runs a diagnostics overlay that steps through locker latch addresses one at a time. It lights
 * the current latch's LEDs with an active state and gives the others a default, unassigned or off
 * state. The constructor switches the device into diagnostics mode, records the range of assigned
 * addresses and puts the locker view into single selection. OnFinished undoes these steps and then
 * calls the callback. Next, previous, timer ticks and door taps all go through
 * UpdateActiveLedTarget. It chains the LED calls and only then sets CurrentLatchId, which selects
 * the matching door on screen.
 */
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared;
using static GuiShared.Events;
using System;
using System.Linq;
using System.Windows.Media;
using ToolControlGUI.Shared;
using System.Windows.Input;
using Common.Timers;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics {
	public class FxLatchIdVM : AbstractStandardDeviceOverlayVM {
		/// <summary>
		/// Active marks the current latch, default marks other assigned latches when they are
		/// shown, and unassigned is sent to the shared unassigned address.
		/// </summary>
		private const LedStatesDralaNix ACTIVE_LED_STATE = LedStatesDralaNix.GreenFastBlink;
		private const LedStatesDralaNix DEFAULT_LED_STATE = LedStatesDralaNix.AmberSolid;
		private const LedStatesDralaNix UNASSIGNED_LED_STATE = LedStatesDralaNix.RedSlowBlink;
		private bool mAutoIncrementMode;

		private bool mAutoRunActive;
		private PeriodicTimer mAutoRunTimer;
		private readonly IDeviceInfo mDeviceInfo;
		/// <summary>
		/// The locker view's selection state before this overlay forced it on, so that OnFinished
		/// can put it back.
		/// </summary>
		private readonly bool mLockerVmInitialSelectionEnabledState;
		private readonly Action<object> mCallback;

		/// <summary>
		/// Bounds for stepping and wrapping, taken from assigned addressable items; both are 0 when
		/// there are none.
		/// </summary>
		private readonly int mMaxAddress;
		private readonly int mMinAddress;

		public Brush ActiveBackground { get; } = new SolidColorBrush(Colors.Green);
		public Brush DefaultBackground { get; } = new SolidColorBrush(Colors.Orange);
		public Brush UnassignedBackground { get; } = new SolidColorBrush(Colors.Red);

		private int mCurrentLatchId = 1;

		private bool mShowUnassignedLatches = true;
		private bool mShowUnselectedAssignedLatches = true;

		public FxLatchIdVM(string title, IDeviceInfo info, Action<object> callback) : base(title, info) {
			mDeviceInfo = info;
			mCallback = callback;

			// Frozen brushes can no longer change and can be read from threads other than the one
			// that created them.
			ActiveBackground.Freeze();
			DefaultBackground.Freeze();
			UnassignedBackground.Freeze();

			// Paired with the Normal mode that OnFinished publishes.
			mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);

			LockerVM = new FxLockerVM(info, (info.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup?.CompartmentDisplays);

			// For example, assigned addresses 3, 5 and 9 give a minimum of 3 and a maximum of 9;
			// DefaultIfEmpty keeps Max and Min from throwing on an empty sequence.
			var addresses = LockerVM.Items.Where(i => i.Addressable && i.Address != FxLockerItem.UnassignedAddress).Select(i => i.Address).DefaultIfEmpty(0).ToList();
			mMaxAddress = addresses.Max();
			mMinAddress = addresses.Min();

			TestInfo = mDeviceInfo.IdAndTimeStamp();

			if (LockerVM != null) {
				mLockerVmInitialSelectionEnabledState = LockerVM.SelectionEnabled;
				if (!LockerVM.SelectionEnabled) {
					LockerVM.ToggleEnableSelectCommand.Execute(null);
				}

				LockerVM.IsSingleSelectionMode = true;
				LockerVM.ClearSelectedCommand.Execute(null);
				LockerVM.DoorSelectedEvent += OnLockerVMDoorSelectedEvent;
			}

			NextLatchCommand = mDeviceInfo.CommandFactory.Create(_ => NextLatchCommandExecute(), ConditionLocations.LatchIdNextLatchCommand, HandlerType.DisplayOverlay_Background, true, true);
			PrevLatchCommand = mDeviceInfo.CommandFactory.Create(_ => PrevLatchCommandExecute(), ConditionLocations.LatchIdPrevLatchCommand, HandlerType.DisplayOverlay_Background, true, true);

			// Each tick advances like NextLatchCommand; AutoIncrementMode starts and stops the
			// timer.
			mAutoRunTimer = new PeriodicTimer(OnAutoRunTimerTick, 1500);
		}

		/// <summary>
		/// Returns success only when the hardware is a locker hub with a door control interface and
		/// at least one compartment display; otherwise the code names the check that failed.
		/// </summary>
		public static ConditionInfo PreConditionCheck(IDeviceInfo deviceInfo) {
			if (deviceInfo.HardwareLayer.HardwareInterface is ILockerHubMainHw hw) {
				if (hw.HardwareLayer?.DoorControlInterface == null) {
					return new ConditionInfo(ConditionCodes.HardwareDisabledOrConfiguredIncorrect, ConditionLocations.LatchIdWindow);
				}
				var displays = (deviceInfo.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.FxSetup?.CompartmentDisplays;
				if (displays == null || displays.Count == 0) {
					return new ConditionInfo(ConditionCodes.ConfigurationCorruptOrMissing, ConditionLocations.LatchIdWindow);
				}
				return new ConditionInfo(ConditionCodes.Success, ConditionLocations.LatchIdWindow);
			}
			return new ConditionInfo(ConditionCodes.HardwareDisabledOrConfiguredIncorrect, ConditionLocations.LatchIdWindow);
		}

		protected override void OnFinished() {
			if (LockerVM != null) {
				LockerVM.DoorSelectedEvent -= OnLockerVMDoorSelectedEvent;

				LockerVM.ClearSelectedCommand.Execute(null);
				// Toggles only when the current state differs, so the view ends in the state it
				// had at construction.
				if (LockerVM.SelectionEnabled != mLockerVmInitialSelectionEnabledState) {
					LockerVM.ToggleEnableSelectCommand.Execute(null);
				}
			}
			if (mAutoRunTimer != null) {
				mAutoRunTimer.Stop();
				mAutoRunTimer.Dispose();
				mAutoRunTimer = null;
			}
			mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
			base.OnFinished();
			mCallback?.Invoke(null);
		}

		public override void Activate() {
			ResetAllLedStates();
		}

		/// <summary>
		/// The chained callbacks fix the order: all LEDs first, then the unassigned address, then
		/// the current latch. This writes the active state last, so the broad reset does not
		/// overwrite it.
		/// </summary>
		private void ResetAllLedStates() {
			DoorOperations.SetAllLeds(mDeviceInfo, ShowUnselectedAssignedLatches ? DEFAULT_LED_STATE : LedStatesDralaNix.Off, ShowUnselectedAssignedLatches ? DEFAULT_LED_STATE : LedStatesDralaNix.Off, () => {
				DoorOperations.SetLeds(mDeviceInfo, FxLockerItem.UnassignedAddress, ShowUnassignedLatches ? UNASSIGNED_LED_STATE : LedStatesDralaNix.Off, ShowUnassignedLatches ? UNASSIGNED_LED_STATE : LedStatesDralaNix.Off, () => {
					UpdateActiveLedTarget(CurrentLatchId);
				});
			});
		}

		public FxLockerVM LockerVM { get; }

		public int CurrentLatchId {
			get => mCurrentLatchId;
			// Only the completion of UpdateActiveLedTarget sets this, after both LED calls have
			// finished.
			private set {
				mCurrentLatchId = value;
				OnPropertyChanged(nameof(CurrentLatchId));
				UpdateSelectedLatchUI();
			}
		}

		public ICommand NextLatchCommand { get; }
		/// <summary>
		/// Steps by one rather than to the next assigned address, so gaps are visited too; past the
		/// maximum it wraps, e.g. with range 3 to 9, 9 goes to 3.
		/// </summary>
		private void NextLatchCommandExecute() {
			var newAddress = CurrentLatchId + 1;
			if (newAddress > mMaxAddress) {
				newAddress = mMinAddress;
			}
			UpdateActiveLedTarget(newAddress);
		}

		public ICommand PrevLatchCommand { get; }

		private void PrevLatchCommandExecute() {
			var newAddresss = CurrentLatchId - 1;
			// Mirror of next: with range 3 to 9, 3 wraps to 9.
			if (newAddresss < mMinAddress) {
				newAddresss = mMaxAddress;
			}
			UpdateActiveLedTarget(newAddresss);
		}

		public bool AutoIncrementMode {
			get => mAutoIncrementMode;
			set {
				if (mAutoIncrementMode != value) {
					mAutoIncrementMode = value;
					if (value) {
						mAutoRunTimer?.Start();
					} else {
						mAutoRunTimer?.Stop();
					}
					OnPropertyChanged(nameof(AutoIncrementMode));
				}
			}
		}

		public bool ShowUnassignedLatches {
			get => mShowUnassignedLatches;
			set {
				if (mShowUnassignedLatches != value) {
					mShowUnassignedLatches = value;
					// Repaints every LED so the new visibility takes effect at once.
					ResetAllLedStates();
					OnPropertyChanged(nameof(ShowUnassignedLatches));
				}
			}
		}

		public bool ShowUnselectedAssignedLatches {
			get => mShowUnselectedAssignedLatches;
			set {
				if (mShowUnselectedAssignedLatches != value) {
					mShowUnselectedAssignedLatches = value;
					ResetAllLedStates();
					OnPropertyChanged(nameof(ShowUnselectedAssignedLatches));
				}
			}
		}

		public bool AutoRunActive {
			get => mAutoRunActive;
			set {
				mAutoRunActive = value;
				OnPropertyChanged(nameof(AutoRunActive));
			}
		}

		private void OnAutoRunTimerTick() {
			NextLatchCommandExecute();
		}

		public string TestInfo { get; }

		public bool DisplayTestInfo => true;

		private void OnLockerVMDoorSelectedEvent(int selectedLatchNumber) {
			// Ignores a tap on the latch that is already active, which also covers a selection
			// made by UpdateSelectedLatchUI if that raises this event.
			if (selectedLatchNumber != CurrentLatchId) {
				UpdateActiveLedTarget(selectedLatchNumber);
			}
		}

		/// <summary>
		/// Puts the old latch back to its default or off state, then lights the new one, and
		/// updates CurrentLatchId only when both calls complete; until then mCurrentLatchId still
		/// names the old latch.
		/// </summary>
		private void UpdateActiveLedTarget(int newTargetAddress) {
			DoorOperations.SetLeds(mDeviceInfo, mCurrentLatchId, ShowUnselectedAssignedLatches ? DEFAULT_LED_STATE : LedStatesDralaNix.Off, ShowUnselectedAssignedLatches ? DEFAULT_LED_STATE : LedStatesDralaNix.Off, () => {
				DoorOperations.SetLeds(mDeviceInfo, newTargetAddress, ACTIVE_LED_STATE, ACTIVE_LED_STATE, () => {
					CurrentLatchId = newTargetAddress;
				});
			});
		}

		/// <summary>
		/// Selects the door whose address matches CurrentLatchId unless it is already selected; an
		/// address with no item or no door wrapper leaves the selection unchanged.
		/// </summary>
		private void UpdateSelectedLatchUI() {
			var item = LockerVM.Items.FirstOrDefault(i => i.Address == CurrentLatchId);
			if (item != null) {
				var fxLockerDoor = item.WrappedItem as FxLockerDoor;
				if (fxLockerDoor != null) {
					if (!fxLockerDoor.IsSelected) {
						LockerVM.SelectDoorCommand.Execute(fxLockerDoor);
					}
				}
			}
		}
	}
}
