/*
 * Lets a technician lay out a locker hub's front panel one component at a time, then commits that
 * layout. Each chosen component goes at InsertCoordInches. That cursor walks across a 24-inch-wide
 * frame, row by row until the 72-inch frame height is used, then on into the next frame.
 * RemoveComponentCommand walks the same cursor back. The CanExecute checks keep each placement
 * inside the current frame and enforce the drop chute, retrieve slot and frame-count rules.
 * Finishing runs a chain of background steps and dialogs: validation, operating mode, bag tag
 * compartment and per-door modes, then SaveResults, which handles displaced tools, writes
 * preferences, rewrites compartment rows and opens latch assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Database;
using Database.ChangeLogging;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
	public class FxConfigurationSelectVM : AbstractStandardDeviceOverlayVM
	{
		/// <summary>
		/// Row height preselected for the slot that must follow a drop chute. It is also one of the
		/// heights offered to the user.
		/// </summary>
		private const float DEFAULT_DROP_CHUTE_ACCESS_SLOT_HEIGHT_INCHES = 36f;

		private readonly IDeviceInfo mDeviceInfo;
		private readonly Action<object> mCallback;
		private readonly ILockerHubMainHw mLockerHubHardware;
		/// <summary>
		/// Ordered list of the offered row heights. Each index is both the id of the matching
		/// SelectableRowHeightsInches entry and the integer parameter of SelectRowHeightCommand, so
		/// the order must stay fixed.
		/// </summary>
		private readonly List<float> mRowHeightsInches;
		/// <summary>
		/// X of the left edge of the frame being filled. It only moves in whole frame widths:
		/// forward when a frame's height is used up, back when a removal steps into the previous
		/// frame.
		/// </summary>
		private float mCurrentFrameColumnOffsetInches;
		/// <summary>
		/// Frames in the layout, counting the one previewed at start. NewComponentObeysSpecialRules
		/// refuses a new frame once this reaches 16.
		/// </summary>
		private int mCurrentFrameCount;
		/// <summary>
		/// Horizontal display shift handed to each new item VM. It grows by 48 for every new group
		/// of four frames and shrinks by 48 when a group empties.
		/// </summary>
		private int mCurrentItemGroupXOffset;
		/// <summary>
		/// Set once a drop chute is placed, which blocks a second one until it is removed.
		/// </summary>
		private bool mHasDropChuteDoor;
		private bool mPlacingDropChuteRetrieve;
		private readonly float mCurrentFrameWidthInches;
		private readonly float mCurrentFrameHeightInches;
		/// <summary>
		/// Layout position in inches where the next component is placed. X runs across all frames;
		/// Y is measured within the current frame.
		/// </summary>
		public (float X_Inches, float Y_Inches) InsertCoordInches;
		private float mCurrentRowHeightInches;
		/// <summary>
		/// Next latch address to hand out, so after n addressable items are placed it holds n + 1.
		/// </summary>
		private int mCurrentLatchAddress = 1;
		private bool mIsMixedOperatingMode = true;
		private bool mIsDropOffOnlyMode = true;

		public FxLockerVM LockerVM { get; }

		public List<SelectableScreenObject> SelectableRowHeightsInches { get; }

		public bool PlacingDropChuteRetrieve
		{
			get { return mPlacingDropChuteRetrieve; }
			set
			{
				mPlacingDropChuteRetrieve = value;
				OnPropertyChanged(nameof(PlacingDropChuteRetrieve));
			}
		}

		public ICommand SelectRowHeightCommand { get; }

		/// <summary>
		/// A row height can only be chosen at the start of a row, with the cursor on the frame's
		/// left edge, and only if that row still fits. With Y at 48, 24 is allowed (48 + 24 = 72)
		/// but 36 is not.
		/// </summary>
		private bool SelectRowHeightCommandCanExecute(int rowHeightInchesIndex)
		{
			if (rowHeightInchesIndex < 0 || rowHeightInchesIndex >= mRowHeightsInches.Count)
			{
				return false;
			}

			return InsertCoordInches.X_Inches == mCurrentFrameColumnOffsetInches
			       && SelectedRowHeightFits(mRowHeightsInches[rowHeightInchesIndex]);
		}

		private bool SelectedRowHeightFits(float selectedRowHeightInches)
		{
			return selectedRowHeightInches + InsertCoordInches.Y_Inches <= mCurrentFrameHeightInches;
		}

		/// <summary>
		/// Callers pass -1 to clear the choice.
		/// </summary>
		private void SelectRowHeightCommandExecute(int rowHeightInchesIndex)
		{
			if (rowHeightInchesIndex >= 0 && rowHeightInchesIndex < mRowHeightsInches.Count)
			{
				mCurrentRowHeightInches = mRowHeightsInches[rowHeightInchesIndex];
			}
			else
			{
				// Any out-of-range index stores 10000. No row-dependent component can fit under a
				// 72-inch frame at that height, so doors and spaces stay disabled until a valid
				// height is picked.
				mCurrentRowHeightInches = 10000f;
			}

			UpdateUiSelectedRowHeight(rowHeightInchesIndex);
		}

		/// <summary>
		/// Looks the height up by value. An unmatched height leaves index at Count, which the
		/// execute method treats as out of range. A height that no longer fits above the cursor
		/// also clears the selection, so a previous row's height only carries over while there is
		/// room for it.
		/// </summary>
		private void SelectRowHeightInInches(float rowHeightInches)
		{
			int index = 0;
			while (index < mRowHeightsInches.Count
			       && mRowHeightsInches[index] != rowHeightInches)
			{
				index++;
			}

			if (SelectedRowHeightFits(rowHeightInches))
			{
				SelectRowHeightCommandExecute(index);
			}
			else
			{
				SelectRowHeightCommandExecute(-1);
			}
		}

		/// <summary>
		/// Highlights the row height row VM at the given index.
		/// </summary>
		private void UpdateUiSelectedRowHeight(int selectedRowHeightInchesIndex)
		{
			// Clears every highlight first, so at most one entry is selected and an index of -1
			// leaves none.
			SelectableRowHeightsInches.ForEach(r => r.IsSelected = false);

			var selection = SelectableRowHeightsInches.FirstOrDefault(r => r.Id == selectedRowHeightInchesIndex);
			if (selection != null)
			{
				selection.IsSelected = true;
			}
		}

		public ICommand SelectComponentCommand { get; }


		private bool SelectComponentCommandCanExecute(SelectableComponents component)
		{
			return ComponentFitsInAvailableHeight(component)
			       && ComponentFitsInAvailableWidth(component)
			       && NewComponentObeysSpecialRules(component);
		}

		/// <summary>
		/// Each nested test rejects one case. The XOR allows DropChuteRetrieve exactly when a
		/// retrieve slot is pending, and then allows nothing else. A second DropChute is refused. A
		/// Frame needs every existing frame full and fewer than 16 frames; any other component
		/// needs a frame with room left. For example, with one frame filled (X 24, Y 0, count 1),
		/// only Frame passes.
		/// </summary>
		private bool NewComponentObeysSpecialRules(SelectableComponents component)
		{
			bool allFramesAreFull = AllFramesAreFull();
			if (!(mPlacingDropChuteRetrieve ^ component == SelectableComponents.DropChuteRetrieve))
			{
				if (component != SelectableComponents.DropChute || !mHasDropChuteDoor)
				{
					if (component != SelectableComponents.Frame || (allFramesAreFull && mCurrentFrameCount < 16))
					{
						return component == SelectableComponents.Frame || !allFramesAreFull;
					}
				}
			}

			return false;
		}

		private bool AllFramesAreFull()
		{
			// Full means the cursor has wrapped past the last frame: Y is back at 0 and X equals
			// count × 24. At start (count 1, X 0) this is false; once the single frame is filled,
			// X is 24 and it is true.
			return InsertCoordInches.Y_Inches == 0
			       && InsertCoordInches.X_Inches == mCurrentFrameCount * mCurrentFrameWidthInches;
		}

		private bool ComponentFitsInAvailableWidth(SelectableComponents component)
		{
			// Measures the space left in the current row of this frame. With the frame at offset
			// 24 and X at 30, a 12-inch item fits (6 + 12 ≤ 24) but an 18-inch one does not.
			return InsertCoordInches.X_Inches - mCurrentFrameColumnOffsetInches
			       + GetComponentWidthInches(component)
			       <= mCurrentFrameWidthInches;
		}

		private bool ComponentFitsInAvailableHeight(SelectableComponents component)
		{
			// A drop chute needs 6 inches beyond its 18-inch body, so it fits only while Y ≤ 48.
			// Row-dependent items use the current row height, so they fail while that height is
			// 1000 or 10000.
			float heightInches = GetComponentHeightInches(component, mCurrentRowHeightInches)
			                     + (component == SelectableComponents.DropChute
				                     ? 6f
				                     : 0);

			return heightInches + InsertCoordInches.Y_Inches <= mCurrentFrameHeightInches;
		}

		/// <summary>
		/// Chute, retrieve and frame parts span the whole 24-inch frame width. A Frame therefore
		/// fits only when X sits on the frame offset. Unknown values throw.
		/// </summary>
		internal static float GetComponentWidthInches(SelectableComponents component)
		{
			switch (component)
			{
				case SelectableComponents.Door6:
				case SelectableComponents.Other6:
					return 6f;
				case SelectableComponents.Door8:
					return 8f;
				case SelectableComponents.Door12:
				case SelectableComponents.Other12:
					return 12f;
				case SelectableComponents.Door18:
				case SelectableComponents.Other18:
					return 18f;
				case SelectableComponents.Door24:
				case SelectableComponents.Other24:
				case SelectableComponents.DropChute:
				case SelectableComponents.DropChuteRetrieve:
				case SelectableComponents.Frame:
					return 24f;
				default:
					throw new NotImplementedException(component.ToString());
			}
		}

		/// <summary>
		/// Doors, empty spaces and retrieve slots take the chosen row height; the drop chute and
		/// frame have fixed heights.
		/// </summary>
		internal static float GetComponentHeightInches(SelectableComponents component, float currentRowHeight)
		{
			switch (component)
			{
				case SelectableComponents.Door6:
				case SelectableComponents.Door8:
				case SelectableComponents.Door12:
				case SelectableComponents.Door18:
				case SelectableComponents.Door24:
				case SelectableComponents.Other6:
				case SelectableComponents.Other12:
				case SelectableComponents.Other18:
				case SelectableComponents.Other24:
				case SelectableComponents.DropChuteRetrieve:
					return currentRowHeight;
				case SelectableComponents.DropChute:
					return 18f;
				case SelectableComponents.Frame:
					return 72f;
				default:
					throw new NotImplementedException(component.ToString());
			}
		}

		/// <summary>
		/// Runs after every placement and removal, given the type of the newest item. A drop chute
		/// switches on retrieve mode, so the next component must be its retrieve slot, and 36
		/// inches is preselected if it fits. A frame clears the row height so one is picked for the
		/// empty frame. Any other type ends retrieve mode.
		/// </summary>
		private void SpecialHandlingForLastPlacedComponent(FxModuleItemTypes itemType)
		{
			PlacingDropChuteRetrieve = itemType == FxModuleItemTypes.ChuteDropOffDoor;

			if (PlacingDropChuteRetrieve)
			{
				mHasDropChuteDoor = true;

				if (SelectedRowHeightFits(DEFAULT_DROP_CHUTE_ACCESS_SLOT_HEIGHT_INCHES))
				{
					SelectRowHeightInInches(DEFAULT_DROP_CHUTE_ACCESS_SLOT_HEIGHT_INCHES);
				}
			}
			else if (itemType == FxModuleItemTypes.Frame)
			{
				SelectRowHeightCommandExecute(-1);
			}
		}

		/// <summary>
		/// Records the component at the cursor, then advances the cursor, frame count, latch
		/// counter and grouping.
		/// </summary>
		private void SelectComponentCommandExecute(SelectableComponents component)
		{
			float widthInches = GetComponentWidthInches(component);
			float heightInches = GetComponentHeightInches(component, mCurrentRowHeightInches);

			Log.Write($"User input: {component} ({widthInches} x {heightInches}) current address {mCurrentLatchAddress} @ <{InsertCoordInches.X_Inches}, {InsertCoordInches.Y_Inches}>");

			FxModuleItemTypes itemType;
			// The size variants of Door and Other differ only in width, so each family maps to a
			// single item type.
			switch (component)
			{
				case SelectableComponents.Door6:
				case SelectableComponents.Door8:
				case SelectableComponents.Door12:
				case SelectableComponents.Door18:
				case SelectableComponents.Door24:
					itemType = FxModuleItemTypes.Door;
					break;
				case SelectableComponents.Other6:
				case SelectableComponents.Other12:
				case SelectableComponents.Other18:
				case SelectableComponents.Other24:
					itemType = FxModuleItemTypes.EmptySpace;
					break;
				case SelectableComponents.DropChute:
					itemType = FxModuleItemTypes.ChuteDropOffDoor;
					break;
				case SelectableComponents.DropChuteRetrieve:
					itemType = FxModuleItemTypes.ChutePickupDoor;
					break;
				case SelectableComponents.Frame:
					itemType = FxModuleItemTypes.Frame;
					break;
				default:
					throw new NotImplementedException();
			}

			int latchAddress;
			IFxLockerVmItem fxLockerVmItem;
			// Only types with addressable latches use an address. Each takes the counter value and
			// bumps it, so addresses run 1, 2, 3… in placement order. All other types get -1.
			if (itemType.HasAddressableLatch())
			{
				latchAddress = mCurrentLatchAddress;
				mCurrentLatchAddress++;
				// Doors start as FlexHub_DropOff; the operating mode chosen when finishing may
				// change that.
				fxLockerVmItem = new FxLockerDoor(latchAddress, CompartmentTypes.FlexHub_DropOff, itemType.Description());
			}
			else
			{
				latchAddress = -1;
				if (itemType == FxModuleItemTypes.Frame)
				{
					fxLockerVmItem = new FxLockerBorderItem();
				}
				else
				{
					fxLockerVmItem = new FxLockerPlaceHolder(itemType.Description());
				}
			}

			// split after every 4 frames
			if (itemType == FxModuleItemTypes.Frame && mCurrentFrameCount % 4 == 0)
			{
				// Frames are shown in groups of four. The test runs before the count is
				// incremented, and the count includes the initial frame, so the 5th, 9th and later
				// frames each open a group shifted another 48.
				mCurrentItemGroupXOffset += 48;
			}

			var newModuleLocation = new FxModuleItem(itemType,
			                                         InsertCoordInches.X_Inches, InsertCoordInches.Y_Inches,
			                                         widthInches, heightInches,
			                                         latchAddress);

			var newItem = new FxLockerItemVM(newModuleLocation, fxLockerVmItem, mCurrentItemGroupXOffset);
			// Items keeps strict placement order, which RemoveComponentCommandExecute relies on to
			// undo the newest item.
			LockerVM.Items.Add(newItem);

			if (itemType != FxModuleItemTypes.Frame)
			{
				// Non-frame items join the current last group and leave the frame count unchanged.
				LockerVM.ItemGroups.Last().Items.Add(newItem);

				// go to next place at same height
				InsertCoordInches.X_Inches += widthInches;

				// go to beginning of next row/frame if end of width is reached in existing row/frame
				if (InsertCoordInches.X_Inches - mCurrentFrameColumnOffsetInches == mCurrentFrameWidthInches)
				{
					// Row full: go back to the frame's left edge and move up by this item's
					// height, so a row's height comes from its last item. Example: two Door12 at
					// row height 12 from (0,0) leave the cursor at (0,12).
					InsertCoordInches.X_Inches = mCurrentFrameColumnOffsetInches;
					InsertCoordInches.Y_Inches += heightInches;
				}

				// check if end of frame is reached
				if (InsertCoordInches.Y_Inches == mCurrentFrameHeightInches)
				{
					// go to next frame
					InsertCoordInches.X_Inches += mCurrentFrameWidthInches;
					// Frame height used up. X was just reset to the left edge, so it lands one
					// frame width further right, and that becomes the new offset. If no frame
					// exists there yet, AllFramesAreFull turns true and only a Frame can be added.
					mCurrentFrameColumnOffsetInches += mCurrentFrameWidthInches;
					InsertCoordInches.Y_Inches = 0;
				}
			}
			else
			{
				// split 4 frame groups into rows
				if (mCurrentFrameCount % 4 == 0)
				{
					// A new group begins. The finished group's title is finalized from its
					// addresses, and the new group is titled with the next latch address followed
					// by a plus.
					LockerVM.ItemGroups.Last().UpdateTitleByAddresses(true);
					LockerVM.ItemGroups.Add(new FxLockerItemGroup(new List<FxLockerItemVM>(){ newItem }, $"{mCurrentLatchAddress} + "));
					LockerVM.DisplayGroupSelectors = true;
				}
				else
				{
					// Adding a frame does not move the cursor. Raising the count below is what
					// makes AllFramesAreFull false again, and the cursor already sits on the new
					// frame's offset.
					LockerVM.ItemGroups.Last().Items.Add(newItem);
				}

				// next frame
				mCurrentFrameCount++;
			}

			SpecialHandlingForLastPlacedComponent(itemType);

			// Keeps the view on the group holding the newest item.
			LockerVM.SelectedItemGroup = LockerVM.ItemGroups.Last();

			// At a row start, keep the current row height if it still fits, otherwise clear it.
			if (InsertCoordInches.X_Inches == mCurrentFrameColumnOffsetInches)
			{
				SelectRowHeightInInches(mCurrentRowHeightInches);
			}
		}

		public ICommand RemoveComponentCommand { get; }

		/// <summary>
		/// Nothing can be undone while the cursor is at the origin.
		/// </summary>
		private bool RemoveComponentCommandCanExecute()
		{
			return InsertCoordInches.X_Inches > 0 || InsertCoordInches.Y_Inches > 0;
		}

		private void RemoveComponentCommandExecute()
		{
			// Get the newest item, and also the item before it to look for hints about next row height
			var itemsInOrder = LockerVM.Items.ToList();
			// Uses the two newest items by placement order.
			var previousItem = itemsInOrder[itemsInOrder.Count - 1];
			var secondToLastItem = itemsInOrder.Count > 1 ? itemsInOrder[itemsInOrder.Count - 2] : null;

			LockerVM.Items.RemoveAt(itemsInOrder.Count - 1);

			// Update the last item group to remove newest last item.
			var lastItemGroup = LockerVM.ItemGroups.Last();
			int lastItemGroupIndex = lastItemGroup.Items.Count - 1;
			// The index equals the old count minus one, so 0 means this removal emptied the group.
			lastItemGroup.Items.RemoveAt(lastItemGroupIndex);

			// If the last group is empty, remove it and update grouping state.
			// Everything shifts back over to the left.
			if (lastItemGroupIndex == 0)
			{
				LockerVM.ItemGroups.RemoveAt(LockerVM.ItemGroups.Count - 1);
				// Mirrors the 48-inch shift added when the group was created.
				mCurrentItemGroupXOffset -= 48;
				LockerVM.DisplayGroupSelectors = LockerVM.ItemGroups.Count > 1;

				// update titles of the new last item group
				LockerVM.ItemGroups.Last().UpdateTitleByAddresses(false);
			}

			// In case the last item was selected, re-select the last item group.
			LockerVM.SelectedItemGroup = LockerVM.ItemGroups.Last();

			// Update the next placement cursor location.
			if (previousItem.ItemType != FxModuleItemTypes.Frame)
			{
				// Each item stored its own insert position, so restoring it also undoes any row or
				// frame wrap that followed the item.
				InsertCoordInches.X_Inches = previousItem.ModuleItem.X_Inches;
				InsertCoordInches.Y_Inches = previousItem.ModuleItem.Y_Inches;

				// Go back to the previous frame if backing up past the start of the current frame
				if (InsertCoordInches.X_Inches < mCurrentFrameColumnOffsetInches)
				{
					// One frame back is enough, because a single item never spans two frames.
					mCurrentFrameColumnOffsetInches -= mCurrentFrameWidthInches;
				}
			}
			else
			{
				// Removing a frame leaves the cursor alone. Lowering the count makes
				// AllFramesAreFull hold again when the previous frame is full.
				mCurrentFrameCount--;
			}

			// Update the latch address back a number if last item is addressable
			// Update drop chute counter if last item is drop chute
			if (previousItem.ItemType.HasAddressableLatch())
			{
				mCurrentLatchAddress--;
			}

			if (previousItem.ItemType == FxModuleItemTypes.ChuteDropOffDoor)
			{
				mHasDropChuteDoor = false;
			}

			// If removing an item from another row or another frame, apply hints about next row height
			if (secondToLastItem != null)
			{
				// The height of the item that is now newest is used as the height of the row being
				// resumed. SelectRowHeightInInches clears it if it no longer fits.
				SelectRowHeightInInches(secondToLastItem.ModuleItem.Height_Inches);
			}
			else
			{
				SelectRowHeightCommandExecute(-1);
			}

			// If the now-newest item is a drop chute, retrieve mode resumes. With no items left,
			// EmptySpace simply ends retrieve mode.
			SpecialHandlingForLastPlacedComponent(secondToLastItem?.ItemType ?? FxModuleItemTypes.EmptySpace);
		}

		public float CurrentRowHeightInches
		{
			get { return mCurrentRowHeightInches; }
			set
			{
				mCurrentRowHeightInches = value;
				OnPropertyChanged(nameof(CurrentRowHeightInches));
			}
		}

		/// <summary>
		/// Finishing is allowed only when every frame is completely filled.
		/// </summary>
		protected override bool FinishCommandCanExecute()
		{
			return AllFramesAreFull();
		}

		protected override void FinishCommandExecute()
		{
			// Validation runs in the background; any exception it throws is passed to the display
			// handler for this condition location.
			ThreadHelper.BackgroundTaskWithDisplayHandler(Enums.ConditionLocations.FlexHub_CompleteConfigurationSelectCurrentLatch, Info, ValidateRules);
		}

		protected override void CancelCommandExecute()
		{
			// The cancellation is logged before the base class closes the screen.
			mDeviceInfo.SaveEventLogToDatabase(ConfigurationLogBuilder.Canceled(Info.EventInfo, GUIStrings.ToolReturnDoorConfiguration));
			base.CancelCommandExecute();
		}


		/// <summary>
		/// Throws an exception if an configuration restriction is detected
		/// </summary>
		private void ValidateRules()
		{
			// The counter holds the next address, so exceeding 127 means more than 126 addressable
			// latches were placed.
			if (mCurrentLatchAddress > 127)
			{
				throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.FlexHub_ConfigurationSelectMaxCompartmentsWarn,
				                                                 Enums.ConditionLocations.FlexHub_ConfigurationSelectValidateRules,
				                                                 $"Addressable latches {mCurrentLatchAddress} exceeds max number ({126})"));
			}

			List<WcfCompartment> existingCompartments;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				var flexHubCompartmentsGetter = new WcfCompartmentGetter(conn);
				existingCompartments = flexHubCompartmentsGetter.GetAll();
			}

			// These are stored flex hub compartments whose number matches no addressable item in
			// the new layout. Example: stored 1 to 10 with a new layout ending at 8 lists 9 and
			// 10.
			var removedCompartments = existingCompartments.Where(rc => rc.Type.IsFlexHubCompartment() &&
			                                                           !LockerVM.Items.Any(i => i.Addressable && i.Address == rc.CompartmentNumber)).ToList();
			if (removedCompartments.Count > 0)
			{
				string removedMessage = GUIStrings.FrameConfigAddressesRemovedWarning + ":\n"
				                        + string.Join(",", removedCompartments.Select(rc => rc.CompartmentNumber))
				                        + "\n" + GUIStrings.ContinueAnywayPrompt;
				// Choosing Cancel leaves the layout screen open with nothing saved.
				new DialogOverlayVM(removedMessage,
				                    Info,
				                    result =>
				                    {
					                    if (result)
					                    {
						                    PromptUserToSelectOperatingMode();
					                    }
				                    },
				                    GUIStrings.Continue,
				                    GUIStrings.Cancel).Launch();
			}
			else
			{
				PromptUserToSelectOperatingMode();
			}
		}

		private void PromptUserToSelectOperatingMode()
		{
			bool canInventory = true;
			// The all-inventory option is offered only if every addressable item supports
			// inventory mode.
			if (LockerVM.Items.Any(i => i.Addressable && !i.ItemType.SupportsInventoryMode()))
			{
				canInventory = false;
			}

			var selectables = new List<ScreenObjectSelectorDisplay>
				{
					new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.LockerHubConfigMixedUse), x =>
						{
							mIsMixedOperatingMode = true;
							mIsDropOffOnlyMode = false;
							OnUserModeSelection();
						}, Info),
					new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.LockerHubConfigAllDropOff), x =>
					{
						mIsMixedOperatingMode = false;
						mIsDropOffOnlyMode = true;
						OnUserModeSelection();
					}, Info),
				};

			if (canInventory)
			{
				selectables.Add(new ScreenObjectSelectorDisplay(new NameId(3, GUIStrings.LockerHubConfigAllInventory), x =>
				{
					mIsMixedOperatingMode = false;
					mIsDropOffOnlyMode = false;
					OnUserModeSelection();
				}, Info));
			}

			new DialogMultiButtonVM(Info, GUIStrings.SelectDeviceOperatingMode, selectables).Launch();
		}

		/// <summary>
		/// Processes supplied operating mode
		/// </summary>
		private void OnUserModeSelection()
		{
			// process special handlers
			if (!mIsMixedOperatingMode)
			{
				// Non-mixed modes set every addressable item to one compartment type. Mixed mode
				// keeps the drop-off type until the per-door picker changes it.
				foreach (var i in LockerVM.Items)
				{
					if (i.Addressable)
					{
						i.WrappedItem.CompartmentType = mIsDropOffOnlyMode
							                                ? CompartmentTypes.FlexHub_DropOff
							                                : CompartmentTypes.FlexHub_Inventory;
					}
				}
			}

			// All-inventory mode skips the bag tag choice and saves at once.
			if (mIsMixedOperatingMode || mIsDropOffOnlyMode)
			{
				SelectBagTagCompartment();
			}
			else
			{
				SaveResults();
			}
		}

		private void SelectBagTagCompartment()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(Enums.ConditionLocations.LockerHub_Configuration_SelectRetrieveDrop, Info, () =>
			{
				Log.Write("Prompting user to select bag tag compartment");
				// Items that cannot be a bag tag compartment have their addresses excluded from
				// the picker.
				var numbersBlacklistedFromSelection = LockerVM.Items.Where(item => item.ItemType.IsBagTagCandidate() == false)
				                                             .Select(item => item.Address)
				                                             .ToList();

				var compartmentDisplays = GetCompartmentDisplaysFromLockerVM();

				new FxDoorPickerVM(mDeviceInfo,
				                   selectedDoorAddress => AssignSelectedBagTagCompartment(selectedDoorAddress),
				                   $"{GUIStrings.Select}: {GUIStrings.TrackingBags}", true,
				                   numbersBlacklistedFromSelection,
				                   compartmentDisplays).Launch();
			});
		}

		/// <summary>
		/// A null address, or one matching no item, ends the flow without saving.
		/// </summary>
		private void AssignSelectedBagTagCompartment(int? selectedDoorAddress)
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(Enums.ConditionLocations.LockerHub_Configuration_SelectedDoorShadePicker, Info, () =>
			{
				Log.Write($"selected door address: {selectedDoorAddress}");
				if (selectedDoorAddress != null)
				{
					// Revert any previous overrides
					foreach (var i in LockerVM.Items.Where(i => i.ItemType == FxModuleItemTypes.BagTagDrawer).ToList())
					{
						// Only one bag tag drawer may exist. Any earlier one is turned back into a
						// Door by replacing its ModuleItem with a retyped clone.
						i.ModuleItem = Clone(i.ModuleItem, FxModuleItemTypes.Door);
					}

					var correspondingItemVM = LockerVM.Items.FirstOrDefault(i => i.Address == selectedDoorAddress.Value);
					if (correspondingItemVM != null)
					{
						correspondingItemVM.ModuleItem = Clone(correspondingItemVM.ModuleItem, FxModuleItemTypes.BagTagDrawer);

						if (mIsMixedOperatingMode)
						{
							// Mixed mode asks for each door's mode; saving continues in
							// OnDoorModePickerResults.
							new FxDoorModePickerVM(mDeviceInfo,
							                       OnDoorModePickerResults,
							                       GUIStrings.LockerHubModeSelectToggle, false,
							                       GetCompartmentDisplaysFromLockerVM()).Launch();
						}
						else
						{
							SaveResults();
						}
					}
				}
			});
		}

		private List<CompartmentDisplay> GetCompartmentDisplaysFromLockerVM()
		{
			return LockerVM.Items.Select(i => new CompartmentDisplay(i.ModuleItem,
			                                                         new WcfCompartment(-1,
			                                                                            mDeviceInfo.DeviceLocation.Id,
			                                                                            i.WrappedItem.CompartmentType,
			                                                                            i.Address))).ToList();
		}

		/// <summary>
		/// Null results end the flow without saving. Addresses that match no item are skipped.
		/// </summary>
		private void OnDoorModePickerResults(List<(int DoorAddress, CompartmentTypes NewMode)> results)
		{
			if (results != null)
			{
				foreach (var result in results)
				{
					var correspondingItemVM = LockerVM.Items.FirstOrDefault(i => i.Address == result.DoorAddress);
					if (correspondingItemVM != null)
					{
						correspondingItemVM.WrappedItem.CompartmentType = result.NewMode;
					}
				}

				SaveResults();
			}
		}

		/// <summary>
		/// The order matters. HandleAbandonedTools compares the new layout with the stored
		/// compartment rows, so it must run before UpdateDatabaseCompartments rewrites them; it may
		/// also block waiting for the user. The latch assignment screen opens last.
		/// </summary>
		private void SaveResults()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(Enums.ConditionLocations.FlexHub_CompleteConfigurationSelectSave, Info, () =>
			{
				HandleAbandonedTools();
				WriteSetupToFile();
				UpdateDatabaseCompartments();

				mDeviceInfo.SaveEventLogToDatabase(ConfigurationLogBuilder.Completed(Info.EventInfo, GUIStrings.ToolReturnDoorConfiguration));

				StartHardwareLatchAssignment();
			});
		}

		/// <summary>
		/// Finds tools stranded by the new layout, warns the user, and issues stranded inventory
		/// tools to the current employee.
		/// </summary>
		private void HandleAbandonedTools()
		{
			List<WcfCompartment> existingCompartments;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				var flexHubCompartmentsGetter = new WcfCompartmentGetter(conn);
				existingCompartments = flexHubCompartmentsGetter.GetAll().Where(edc => edc.Type.IsFlexHubCompartment()).ToList();
			}

			var abandonedToolIds = new List<int>();
			bool workFlowsWillBeAbandoned = false;
			bool processesWillBreak = false;

			// Stored compartments that the new layout removes.
			var compartmentsCausingTools = existingCompartments.Where(ec =>
			{
				return LockerVM.Items.Any(i =>
				{
					return i.Addressable && i.Address == ec.CompartmentNumber;
				}) == false;
			}).ToList();
			
			// Adds compartments that stay but change type. The two sets do not overlap, because
			// the first has no matching item and the second requires one.
			var compartmentsChangingModeWithPopulatedTool = new List<WcfCompartment>(compartmentsCausingTools);
			compartmentsChangingModeWithPopulatedTool.AddRange(existingCompartments.Where(ec =>
				{
					return LockerVM.Items.Any(i =>
					{
						return i.Addressable && i.Address == ec.CompartmentNumber && i.WrappedItem.CompartmentType != ec.Type;
					});
				})
			);

			var stateManager = mDeviceInfo.HardwareLayer as LockerHubStateManager;
			if (stateManager?.ToolListManager != null)
			{
				foreach (var altered in compartmentsChangingModeWithPopulatedTool)
				{
					// A tool still sitting in an inventory compartment, not issued, would be
					// stranded by the change.
					if (altered.Type == CompartmentTypes.FlexHub_Inventory)
					{
						if (altered.ToolID.HasValue)
						{
							var tool = stateManager.ToolListManager.ToolInventory.FirstOrDefault(ti => ti.Id == altered.ToolID.Value);
							if (tool != null && tool.IsIssued == false)
							{
								abandonedToolIds.Add(tool.Id);
							}
						}
					}
					else if (altered.Type == CompartmentTypes.FlexHub_DropOff)
					{
						// A null in-process list sets processesWillBreak, which adds its own
						// message. A non-empty list means workflows in this compartment will be
						// dropped.
						var aToolsInProcessInThisCompartment = stateManager.ToolListManager.ToolsInProcess?.Where(x => x.Item1
							                                                                                            .Compartment == altered.CompartmentNumber)
						                                                   .ToList();
						if (aToolsInProcessInThisCompartment == null)
						{
							processesWillBreak = true;
						}
						else
						{
							if (aToolsInProcessInThisCompartment.Count > 0)
							{
								workFlowsWillBeAbandoned = true;
							}

						}
					}
				}
			}
			if (abandonedToolIds.Count > 0 | processesWillBreak | workFlowsWillBeAbandoned)
			{
				string message = $"{GUIStrings.FrameConfigAbandonCompartmentsWarning}\n";
				if (abandonedToolIds.Count > 0)
				{
					message += $"{string.Format(GUIStrings.FrameConfigIssueAbandonToolsWarning, abandonedToolIds.Count)}\n";
				}
				
				if (processesWillBreak)
				{
					message += $"{GUIStrings.FrameConfigNoServiceForTipCheck}\n";
				}

				if (workFlowsWillBeAbandoned)
				{
					message += $"{GUIStrings.FrameConfigAbandonToolsInProcessWarning}\n";
				}

				// Blocks this background thread until the message is dismissed. An exception from
				// Set is swallowed so the dismiss callback cannot fail.
				using (var resetEvent = new System.Threading.ManualResetEvent(false))
				{
					new MessageOverlayVM(message, Info, () =>
					{
						try
						{
							resetEvent.Set();
						}
						catch
						{
							// ignored
						}
					}).Launch();

					resetEvent.WaitOne();
				}
			}

			// Every stranded tool is issued with one shared timestamp, and all changes go through
			// one updater.
			if (abandonedToolIds.Count > 0)
			{
				var updates = new List<WcfToolChangeUpdate>();
				var timeNow = DateTime.UtcNow;

				using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					conn.Open();
					var toolDisplayGetter = new ToolDisplayGetter(conn, Info.UserDefinedFieldCache);
					foreach (int toolId in abandonedToolIds)
					{
						var tByPrimaryKey = toolDisplayGetter.GetByPrimaryKey(toolId);
						// Tools no longer found by primary key are skipped.
						if (tByPrimaryKey != null)
						{
							tByPrimaryKey.IssueOne(Info.CurrentEmployee, Info.EventInfo, true);
							updates.Add(tByPrimaryKey.WcfUpdate(timeNow, Info.CurrentEmployee));
						}
					}
				}

				new ToolChangeLocalUpdater(updates, Info.EventInfo, Info.UserDefinedFieldCache)
					.Execute(Info.CurrentEmployee.Id, Info.EventManager, Info.DbConnectionString);
			}
		}

		/// <summary>
		/// Builds a compartment row for every item type that has one, reusing stored rows that
		/// share a number, and sends all rows in one update.
		/// </summary>
		private void UpdateDatabaseCompartments()
		{
			Log.Write("Updating database compartments");
			var newCompartments = LockerVM.Items.Where(i => i.ItemType.HasDatabaseCompartmentEntry())
			                                    .Select(i => new WcfCompartment(-1, mDeviceInfo.DeviceLocation.Id, i.WrappedItem.CompartmentType, i.Address))
			                                    .ToList();

			List<WcfCompartment> existingCompartments;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				var flexHubCompartmentsGetter = new WcfCompartmentGetter(conn);
				existingCompartments = flexHubCompartmentsGetter.GetAll().Where(edc => edc.Type.IsFlexHubCompartment()).ToList();
			}

			foreach (var newCompartment in newCompartments)
			{
				var oldCompartment = existingCompartments.FirstOrDefault(e => e.CompartmentNumber == newCompartment.CompartmentNumber);
				if (oldCompartment != null)
				{
					// Reusing the stored ID keeps the row's identity across the change.
					newCompartment.ID = oldCompartment.ID;

					// keep any tool assignments that currently exist
					if (newCompartment.Type == CompartmentTypes.FlexHub_Inventory)
					{
						// A tool assignment survives only if the compartment stays an inventory
						// compartment.
						newCompartment.ToolID = oldCompartment.ToolID;
					}
					// Removing matched rows leaves only stored compartments that are gone from the
					// new layout.
					existingCompartments.Remove(oldCompartment);
				}
			}

			var updates = newCompartments.Select(n => new WcfCompartmentUpdate(n, false)).ToList();
			// Leftover rows are sent with the flag true, and new or matched rows with false.
			// Example: stored 1 to 3 and new 1 to 2 sends 3 with true.
			updates.AddRange(existingCompartments.Select(e => new WcfCompartmentUpdate(e, true)));

			new CompartmentGuiUpdater(updates, Info.EventInfo)
				.Execute(Info.CurrentEmployee.Id, Info.EventManager, Info.DbConnectionString);
		}

		private void WriteSetupToFile()
		{
			Log.Write("Writing setup info to file");

			LockerHubPreferences preferences;
			try
			{
				// Only FxConfig is replaced; other loaded preferences are kept. The CBI address
				// comes from the current hardware setup when available.
				preferences = LockerHubPreferences.LoadFromFile(mDeviceInfo.Device.SerialNumber);
				preferences.FxConfig = new FxSetupInfo
				{
					ModuleItems = LockerVM.Items.Select(vm => vm.ModuleItem).ToList(),
					CbiIpAddress = mLockerHubHardware?.FxSetup?.SetupInfo?.CbiIpAddress ?? "172.17.2.50"
				};
			}
			catch (Exception e)
			{
				// If loading or updating fails, the error is logged and fresh preferences are
				// built from the new layout.
				Log.Write(e);
				preferences = new LockerHubPreferences(mDeviceInfo.Device.SerialNumber,
				                                       new FxSetupInfo
				                                       {
					                                       ModuleItems = LockerVM.Items.Select(vm => vm.ModuleItem).ToList(),
					                                       CbiIpAddress = mLockerHubHardware?.FxSetup?.SetupInfo?.CbiIpAddress ?? "172.17.2.50"
				                                       },
				                                       null);
			}

			preferences.WriteToFile();

			// Requests a transfer of the preferences file with DownloadFromService off.
			new FileTransferGuiRequester(new WcfFileTransferRequest
			{
				Type = Enums.FileTypes.LockerHubPreferences,
				SerialNumber = mDeviceInfo.Device.SerialNumber,
				DownloadFromService = false
			}, mDeviceInfo.DeviceLocation.Id).ManageUpdate(new LogInfo(Info.DbConnectionString), Info.EventManager);
		}


		/// <summary>
		/// Go to latch assignment mode
		/// </summary>
		private void StartHardwareLatchAssignment()
		{
			// exit this screen
			OnFinished();

			// configure the next screen
			var compartmentDisplaysFromLockerVM = GetCompartmentDisplaysFromLockerVM();
			// OnFinished runs first, publishing Normal mode and invoking the callback. The latch
			// assigner then opens with displays built from the final layout.
			new FxLatchAssignerVM(mDeviceInfo,
			                      compartmentDisplaysFromLockerVM, mLockerHubHardware, null, false).Launch();
		}

		/// <summary>
		/// Keeps position, size and address, changing only the type, since that is how an item's
		/// type is altered here.
		/// </summary>
		internal static FxModuleItem Clone(FxModuleItem oldItem, FxModuleItemTypes newType)
		{
			return new FxModuleItem(newType,
			                        oldItem.X_Inches, oldItem.Y_Inches,
			                        oldItem.Width_Inches, oldItem.Height_Inches,
			                        oldItem.Address);
		}

		/// <summary>
		/// Reports failure when the hardware or its door control interface is missing, otherwise
		/// Success.
		/// </summary>
		public static ConditionInfo PreConditionCheck(ILockerHubMainHw lockerHubHardware)
		{
			if (lockerHubHardware?.HardwareLayer?.DoorControlInterface == null)
			{
				return new ConditionInfo(Enums.ConditionCodes.FlexHub_ConfigurationSelectInitFailed,
											Enums.ConditionLocations.FlexHub_ConfigurationSelectPreconditionCheck);
			}
			else
			{
				return new ConditionInfo(Enums.ConditionCodes.Success,
										  Enums.ConditionLocations.FlexHub_ConfigurationSelectPreconditionCheck);
			}
		}

		public FxConfigurationSelectVM(IDeviceInfo deviceInfo, ILockerHubMainHw lockerHubHardware, Action<object> callback)
			: base(GUIStrings.ToolReturnDoorConfiguration, deviceInfo)
		{
			mDeviceInfo = deviceInfo;
			mCallback = callback;
			mLockerHubHardware = lockerHubHardware;

			var _ = Newtonsoft.Json.JsonConvert.DefaultSettings;

			// Order defines the index ids used by SelectRowHeightCommand and the selectable list.
			mRowHeightsInches = new List<float>
				{
					3f,
					4.5f,
					6f,
					12f,
					18f,
					24f,
					DEFAULT_DROP_CHUTE_ACCESS_SLOT_HEIGHT_INCHES,
					72f
				};

			// Each entry's id is its list index, which UpdateUiSelectedRowHeight matches against.
			SelectableRowHeightsInches = mRowHeightsInches.Select((height, index) =>
				{
					return new SelectableScreenObject(new NameId(index, $"{height}\""));
				})
				.ToList();

			// At 1000, no row-dependent component fits until the user picks a row height.
			mCurrentRowHeightInches = 1000f;
			InsertCoordInches = (0f, 0f);

			// The layout starts with one frame at the origin, so the count starts at 1.
			mCurrentFrameCount = 1;
			var previewItems = new List<CompartmentDisplay>
				{
					new CompartmentDisplay(new FxModuleItem(FxModuleItemTypes.Frame,
					                                        0, 0, 24f, 72f, -1),
					                       null)
				};
			// These must match the Frame values in GetComponentWidthInches and
			// GetComponentHeightInches, or the fit and fullness checks would disagree with placed
			// frames.
			mCurrentFrameHeightInches = 72f;
			mCurrentFrameWidthInches = 24f;
			LockerVM = new FxLockerVM(mDeviceInfo, previewItems, false);

			// Command parameters arrive as object and are cast to the index or component type.
			SelectRowHeightCommand = new AdvancedCommand(Info.ErrorHandlerFactory, Enums.ConditionLocations.FlexHub_ConfigurationSelect_SelectRowHeight, HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => SelectRowHeightCommandCanExecute((int)x),
				ExecuteDelegate = x => SelectRowHeightCommandExecute((int)x)
			};

			SelectComponentCommand = new AdvancedCommand(Info.ErrorHandlerFactory, Enums.ConditionLocations.FlexHub_ConfigurationSelect_SelectComponent, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => SelectComponentCommandCanExecute((SelectableComponents)x),
				ExecuteDelegate = x => SelectComponentCommandExecute((SelectableComponents)x)
			};

			RemoveComponentCommand = new AdvancedCommand(Info.ErrorHandlerFactory, Enums.ConditionLocations.FlexHub_ConfigurationSelect_RemoveComponent, HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => RemoveComponentCommandCanExecute(),
				ExecuteDelegate = x => RemoveComponentCommandExecute()
			};
		}

		/// <summary>
		/// Publishes Configuration mode on entry. Two confirmation dialogs follow, and declining
		/// either one leaves the screen through OnFinished.
		/// </summary>
		public override void Activate()
		{
			// Entering device operating mode
			Info.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Configuration);

			base.Activate();
			string overlayMessage = GUIStrings.ToolReturnDoorConfiguration + "\n"
			                        + GUIStrings.Warning + "\n"
			                        + GUIStrings.OnlyProceedWithTechSupport + "\n"
			                        + GUIStrings.ImproperUseWillAffectSystemOperation;
			new DialogOverlayVM(
			                    overlayMessage,
			                    mDeviceInfo,
			                    WarnUserThatAccessKeyIsRequired,
			                    GUIStrings.Continue,
			                    GUIStrings.Cancel).Launch();
		}

		private void WarnUserThatAccessKeyIsRequired(bool confirmed)
		{
			Log.Write($"User response to confirm process start: {confirmed}");
			if (confirmed)
			{
				string messageToUser = GUIStrings.KeyRequiredWarning;
				new DialogOverlayVM(
				                    messageToUser,
				                    mDeviceInfo,
				                    OnPromptUserToConfirmProcessStartResponse,
				                    GUIStrings.Continue,
				                    GUIStrings.Cancel).Launch();
			}
			else
			{
				OnFinished();
			}
		}

		private void OnPromptUserToConfirmProcessStartResponse(bool confirmed)
		{
			Log.Write($"User response to confirm access key is required: {confirmed}");
			if (confirmed)
			{
				// Both confirmations given: the start is logged and the user goes on editing the
				// layout.
				mDeviceInfo.SaveEventLogToDatabase(ConfigurationLogBuilder.Started(Info.EventInfo, GUIStrings.ToolReturnDoorConfiguration));
				// continue with normal process.
			}
			else
			{
				OnFinished();
			}
		}

		/// <summary>
		/// Every exit path, including cancel, decline and finish, restores Normal mode and invokes
		/// the callback with null.
		/// </summary>
		protected override void OnFinished()
		{
			// Leaving device operation mode
			Info.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);

			base.OnFinished();
			mCallback?.Invoke(null);
		}
	}
}
