using GuiShared.Device.Hardware.LockDiagnostics;
using GuiShared.ViewModels;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Defines an <c>EmbeddedDisplayMenuController</c> for the <c>LockBoardLockDiagnosticsVM</c> view model.</summary>
	public class EDC_LockBoardLockDiagnosticsVM : EmbeddedDisplayMenuController
	{
		/// <summary>Corresponds to the [Move lock] menu</summary>
		private const int MOVE_LOCK_MENU_INDEX = 0;

		/// <summary>Corresponds to the [UNLOCK TIME] menu</summary>
		private const int UNLOCK_TIME_MENU_INDEX = 1;

		/// <summary>Corresponds to the [LOCK TIME] menu</summary>
		private const int LOCK_TIME_MENU_INDEX = 2;


		/// <summary>Reference to the <c>LockBoardLockDiagnosticsVM</c> object</summary>
		private readonly LockBoardLockDiagnosticsVM mLockBoardDiagnosticsVM = null;


		/// <summary>
		/// The title pads "Lock Test" to the full column count, so "Status" starts on the second
		/// display line when wrapped.
		/// </summary>
		public EDC_LockBoardLockDiagnosticsVM (IDisplayManagerBase info,
			LockBoardLockDiagnosticsVM lockDiagnosticsVM) :
			base(
				info,
				"Lock Test".PadRight(info.EmbeddedDisplay.DisplayColumns) + "Status",
				new List<IMenuButtonProvider>()
				{
					//MOVE LOCK menu item
					new MainMenuItem(
						"Move lock",
						info.CommandFactory.Create(x => { /* No-op */ }, ToolControlSystem.Enums.ConditionLocations.EDC_LockBoardLockDiagnosticsVM_Placeholder),
						false),

					//UNLOCK TIME menu item
					new TimeAdjustMenuItem("U Time", lockDiagnosticsVM.UnlockDelayTime, info),

					//LOCK TIME menu item
					new TimeAdjustMenuItem("L Time", lockDiagnosticsVM.LockDelayTime, info)
				},
				lockDiagnosticsVM.CancelCommand)
		{
			// Stored before subscribing so the handler never sees a null view model reference.
			mLockBoardDiagnosticsVM = lockDiagnosticsVM;

			//Subscribe to property changed events in the viewmodel
			mLockBoardDiagnosticsVM.PropertyChanged += OnVmPropertyChanged;
		}

		/// <summary><inheritdoc/></summary>
		public override void Dispose()
		{
			//Unsubscribe from view model
			mLockBoardDiagnosticsVM.PropertyChanged -= OnVmPropertyChanged;

			//Call base class to dispose of other resources
			base.Dispose();
		}

		/// <summary>Updates textual information when there is a change in the <c>LockBoardLockDiagnosticsVM</c> viewmodel.</summary>
		private void OnVmPropertyChanged (object sender,PropertyChangedEventArgs e)
		{
			// Status and time changes arrive on the view model's own thread; this handler runs
			// wherever PropertyChanged is raised.
			switch(e.PropertyName)
			{
				case nameof(LockBoardLockDiagnosticsVM.Status):
				case nameof(LockBoardLockDiagnosticsVM.StatusDevInfo):

					// Line index 1 is the status line; the controller's own title occupies index
					// 0.
					string newStatus; //Temp variable

					//Replace text in the second line of the display with the Status or StatusDevInfo property
					//If there are display codes, show the exception from the controller, otherwise show the status
					if (mLockBoardDiagnosticsVM.StatusInfo != null && mLockBoardDiagnosticsVM.StatusInfo.Condition != ToolControlSystem.Enums.ConditionCodes.Success)
					{
						// A non-Success condition code takes priority over the plain status text.
						newStatus = mInfo.EmbeddedDisplay.TrimLineToFit(mLockBoardDiagnosticsVM.StatusInfo.ShortDisplay);
					}
					else
					{
						newStatus = mInfo.EmbeddedDisplay.TrimLineToFit("Status: " + mLockBoardDiagnosticsVM.Status);
					}

					//Make sure the new status isn't the same as the one already on the display, in which case no update occurs
					if (!string.Equals(mDisplayStrings[1], newStatus))
					{
						// Skipping identical text avoids pushing a redundant frame to the display
						// service.
						mDisplayStrings[1] = newStatus;
						UpdateDisplay();
					}

					break;

				//UnlockTime property has been updated
				case nameof(LockBoardLockDiagnosticsVM.UnlockDelayTime):

					//Get current menu item as TimeAdjustMenuItem and update its time display
					if (mMenuItems[UNLOCK_TIME_MENU_INDEX] is TimeAdjustMenuItem menuItem) { menuItem.UpdateTimeDisplay(mLockBoardDiagnosticsVM.UnlockDelayTime); }

					// The menu item text changed, so the menu must be redrawn even though no
					// status line changed.
					UpdateDisplay();
					break;

				//LockTime property has been updated
				case nameof(LockBoardLockDiagnosticsVM.LockDelayTime):

					//Get current menu item as TimeAdjustMenuItem and update its time display
					if (mMenuItems[LOCK_TIME_MENU_INDEX] is TimeAdjustMenuItem menuItem2) { menuItem2.UpdateTimeDisplay(mLockBoardDiagnosticsVM.LockDelayTime); }

					UpdateDisplay();
					break;
			}
		}

		/// <summary>Overridden base class method, handles button presses for this controller on its various menu items. Defaults to
		/// <c>base.OnButtonPressed()</c> if the button press was not meant for any menu items.</summary>
		public override bool OnButtonPressed (EmbeddedDisplayButtons button)
		{
			// Indices must match the order of the menu list built in the constructor; reordering
			// that list breaks these cases.
			switch(mCurrentMenuIndex)
			{
				case MOVE_LOCK_MENU_INDEX:

					//Toggle lock/unlock states when OK button is pressed
					if (button == EmbeddedDisplayButtons.OkButton)
					{
						//If currently in a locked state, send an unlock request...
						if (mLockBoardDiagnosticsVM.LockStateIsLocked)
						{
							// Returning false when the command cannot run lets the caller treat OK
							// as unhandled.
							if (mLockBoardDiagnosticsVM.SendUnlockRequestCommand.CanExecute(null))
							{
								mLockBoardDiagnosticsVM.SendUnlockRequestCommand.Execute(null);
							}
							else { return false; }
						}
						else //...otherwise send a lock request
						{
							if (mLockBoardDiagnosticsVM.SendLockRequestCommand.CanExecute(null))
							{
								mLockBoardDiagnosticsVM.SendLockRequestCommand.Execute(null);
							}
							else { return false; }
						}

						//return true, button press was handled
						return true;
					}

					// Non-OK buttons on this item fall through to base handling, such as menu
					// navigation.
					break;

				case UNLOCK_TIME_MENU_INDEX:

					//Decrease time when the left arrow is pressed
					if (button == EmbeddedDisplayButtons.LeftArrow)
					{
						// Arrow presses are consumed even when the delay is at its limit, so they
						// never reach base navigation.
						if (mLockBoardDiagnosticsVM.UnlockDelayDecreaseCommand.CanExecute(null))
						{
							mLockBoardDiagnosticsVM.UnlockDelayDecreaseCommand.Execute(null);
						}

						return true;
					}
					else if (button == EmbeddedDisplayButtons.RightArrow)
					{
						if (mLockBoardDiagnosticsVM.UnlockDelayIncreaseCommand.CanExecute(null))
						{
							mLockBoardDiagnosticsVM.UnlockDelayIncreaseCommand.Execute(null);
						}

						return true;
					}

					break;

				case LOCK_TIME_MENU_INDEX:

					//Decrease time when the left arrow is pressed
					if (button == EmbeddedDisplayButtons.LeftArrow)
					{
						// Same rule as the unlock item: arrows are always consumed on this menu
						// entry.
						if (mLockBoardDiagnosticsVM.LockDelayDecreaseCommand.CanExecute(null))
						{
							mLockBoardDiagnosticsVM.LockDelayDecreaseCommand.Execute(null);
						}

						return true;
					}
					else if (button == EmbeddedDisplayButtons.RightArrow)
					{
						if (mLockBoardDiagnosticsVM.LockDelayIncreaseCommand.CanExecute(null))
						{
							mLockBoardDiagnosticsVM.LockDelayIncreaseCommand.Execute(null);
						}

						return true;
					}

					break;
			}

			//Button press is not for any of the known menu items - use default handling by the base class
			return base.OnButtonPressed(button);
		}
	}
}
