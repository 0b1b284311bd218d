using Common;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.ViewModels;
using System;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Implements a menu item that can be modified to display times in a format like so: [U Time ←5000→].</summary>
	internal class TimeAdjustMenuItem : NotifyPropertyChangedBase, IMenuButtonProvider
	{
		/// <summary>String variable holding Display Name </summary>
		private string mDisplayName;

		/// <summary>String variable holding Short Display Name</summary>
		private string mShortDisplayName;

		/// <summary>String holding the base name for the menu item. Only used to format <c>DisplayName</c> and <c>ShortDisplayName</c>.</summary>
		private readonly string mBaseName;

		/// <summary><inheritdoc/></summary>
		public string DisplayName
		{
			get => mDisplayName;
			set
			{
				mDisplayName = value;
				OnPropertyChanged(nameof(DisplayName));
			}
		}

		/// <summary><inheritdoc/></summary>
		public string ShortDisplayName
		{
			get => mShortDisplayName;
			set
			{
				mShortDisplayName = value;
				OnPropertyChanged(nameof(ShortDisplayName));
			}
		}

		/// <summary><inheritdoc/></summary>
		public ICommand SelectCommand { get; }


		/// <summary>
		/// Both names start identical; the time is right-aligned in five columns, e.g. "U Time ←
		/// 500→".
		/// </summary>
		public TimeAdjustMenuItem(string displayName, int timeValue, IDisplayManagerBase info)
		{
			string formattedName = FormatDisplayName(displayName, timeValue);

			//Save base name
			mBaseName = displayName;

			//Set the display name and short display name to the newly formated name
			mDisplayName = formattedName;
			mShortDisplayName = formattedName;

			//Create SelectCommand
			SelectCommand = info.CommandFactory.Create(x => { /* No-op */ }, ToolControlSystem.Enums.ConditionLocations.EDC_LockBoardLockDiagnosticsVM_Placeholder);
		}

		/// <summary>Formats a display name like so: [<paramref name="baseName"/> ←<paramref name="time"/>→] </summary>
		private string FormatDisplayName(string baseName, int time)
		{
			// The field width pads short values but does not truncate; a value over five digits
			// lengthens the line.
			return string.Format("{0} ←{1,5}→", baseName, time);
		}


		/// <summary>Call when the time value changes. Will update <c>DisplayName</c> and <c>ShortDisplayName</c> to reflect the new time value.</summary>
		public void UpdateTimeDisplay(int time)
		{
			//Create new formatted name with time
			string formattedName = FormatDisplayName(mBaseName, time);

			//Update the names of this menu item
			ShortDisplayName = DisplayName = formattedName;
		}
	}
}
