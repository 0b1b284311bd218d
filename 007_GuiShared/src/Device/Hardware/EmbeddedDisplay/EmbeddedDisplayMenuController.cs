using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Shows a locked title and a scrolling menu; the up and down arrows move the selection and OK runs the selected item.</summary>
	public class EmbeddedDisplayMenuController : EmbeddedDisplayController
	{
		/// <summary>The menu items; the list is read live, so items added by the owner later are shown.</summary>
		protected readonly IReadOnlyList<IMenuButtonProvider> mMenuItems;

		/// <summary>Index of the selected item in <c>mMenuItems</c>.</summary>
		protected int mCurrentMenuIndex = 0;

		/// <summary>Index of the menu item shown on the first menu line.</summary>
		private int mFirstVisibleMenuIndex = 0;

		public EmbeddedDisplayMenuController (IDisplayManagerBase info, string title, IReadOnlyList<IMenuButtonProvider> menuItems, ICommand closeOverlayCommand = null)
			: base(info, closeOverlayCommand, title ?? string.Empty, string.Empty)
		{
			mMenuItems = menuItems ?? new List<IMenuButtonProvider>();
			UpdateDisplay();
		}

		/// <summary>Redraws the menu lines below the locked title lines and pushes them to the display.</summary>
		protected void UpdateDisplay ()
		{
			int menuLines = mDisplayTextLines - mLockedDisplayLines;
			if (menuLines <= 0 || mMenuItems == null)
			{
				return;
			}

			// Keeps the selected item inside the visible window.
			if (mCurrentMenuIndex < mFirstVisibleMenuIndex)
			{
				mFirstVisibleMenuIndex = mCurrentMenuIndex;
			}
			else if (mCurrentMenuIndex >= mFirstVisibleMenuIndex + menuLines)
			{
				mFirstVisibleMenuIndex = mCurrentMenuIndex - menuLines + 1;
			}

			for (int line = 0; line < menuLines; line++)
			{
				int itemIndex = mFirstVisibleMenuIndex + line;
				string text = string.Empty;
				if (itemIndex < mMenuItems.Count)
				{
					char marker = itemIndex == mCurrentMenuIndex ? mInfo.EmbeddedDisplay.SelectIcon : ' ';
					text = marker + (mMenuItems[itemIndex].ShortDisplayName ?? mMenuItems[itemIndex].DisplayName ?? string.Empty);
				}
				mTextLines[mLockedDisplayLines + line] = text;
			}

			mTextIndex = 0;
			UpdateDisplayedText();
		}

		public override bool OnButtonPressed (EmbeddedDisplayButtons button)
		{
			switch (button)
			{
				case EmbeddedDisplayButtons.TopArrow:
					if (mCurrentMenuIndex > 0)
					{
						mCurrentMenuIndex--;
						UpdateDisplay();
					}
					return true;

				case EmbeddedDisplayButtons.BottomArrow:
					if (mCurrentMenuIndex < mMenuItems.Count - 1)
					{
						mCurrentMenuIndex++;
						UpdateDisplay();
					}
					return true;

				case EmbeddedDisplayButtons.OkButton:
					if (mCurrentMenuIndex < mMenuItems.Count)
					{
						var item = mMenuItems[mCurrentMenuIndex];
						// The item itself is the parameter, as when it is pressed on screen.
						if (item.SelectCommand?.CanExecute(item) ?? false)
						{
							item.SelectCommand.Execute(item);
						}
					}
					return true;
			}

			return base.OnButtonPressed(button);
		}
	}
}
