using Common;
using Database.Validators;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Windows.Input;

namespace ToolControlGUI.Tools
{
	/// <summary>
	/// Overlay for keying in a colour tag one colour at a time; Finish is allowed only after the
	/// full tag has been entered and has passed validation.
	/// </summary>
	public class ColorTagEditOverlayVM : AbstractStandardDeviceOverlayVM
	{
		private bool mColorIdIsValid;
		private int? mExtractedColorId;
		private const int MAX_COLOR_SELECT_INDEX = 7;
		private const int MIN_COLOR_SELECT_INDEX = 1;
		private readonly Action<int?> mCallback;
		private readonly int mToolId;

		#region Commands

		public ICommand SelectNextColorCommand { get; }
		public ICommand EraseLastColorCommand { get; }

		#endregion

		public ObservableCollectionRange<ZoomIdColorSelectButton> SelectedColors { get; private set; }

		public bool ColorIdIsValid
		{
			get { return mColorIdIsValid; }
			private set
			{
				mColorIdIsValid = value;
				OnPropertyChanged("ColorIdIsValid");
			}
		}

		public List<ZoomIdColorSelectButton> ColorSelectList { get; }

		/// <summary>
		/// Index into SelectedColors of the next slot to fill. It runs from 1 to 7, and -1 means
		/// all seven middle slots are filled. Slots 0 and 8 are the fixed edge buttons.
		/// </summary>
		private int mCurrentColorSelectIndex = 1;
		public int CurrentColorSelectIndex
		{
			get { return mCurrentColorSelectIndex; }
			set
			{
				mCurrentColorSelectIndex = value;
				OnPropertyChanged("CurrentColorSelectIndex");
			}
		}

		public ColorTagEditOverlayVM(IDisplayManagerInfo info, int toolId, Action<int?> callback)
			: base(GUIStrings.New + ": " + GUIStrings.ColorIdTag, info, helpMenuKey: HelpMenuKey.ColorIdTag)
		{
			this.mCallback = callback;
			this.mToolId = toolId;

			// One button per TagColors value, in enum order, as the palette the user picks from.
			this.ColorSelectList = Enum.GetValues(typeof(TagColors))
				.Cast<TagColors>()
				.Select(z => new ZoomIdColorSelectButton(z))
				.ToList();//Initialize buttons

			// The first and last items in this list are fixed edge code buttons.
			// The buttons between them start blank and are filled in as colors are selected.
			var initializeSelectedColors = new List<ZoomIdColorSelectButton>
			{
				new ZoomIdColorSelectButton(ZoomIdConsts.ZOOM_ID_START_COLOR, true),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(default),
				new ZoomIdColorSelectButton(ZoomIdConsts.ZOOM_ID_STOP_COLOR, true)
			};

			// SelectedColors is built on the UI thread, presumably so the view can bind to the
			// collection.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				SelectedColors = new ObservableCollectionRange<ZoomIdColorSelectButton>(initializeSelectedColors);
			});

			EraseLastColorCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.ColorTagControlVM_EraseLastCommand)
			{
				CanExecuteDelegate = x => EraseLastColorCommandCanExecute(),
				ExecuteDelegate = x => EraseLastColorCommandExecute()
			};

			SelectNextColorCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.ColorTagControlVM_SelectNextColorCommand)
			{
				CanExecuteDelegate = x => SelectNextColorCommandCanExecute(),
				ExecuteDelegate = x => SelectNextColorCommandExecute((TagColors)x)
			};
		}

		protected override bool FinishCommandCanExecute()
		{
			return ColorIdIsValid;
		}
		private bool EraseLastColorCommandCanExecute()
		{
			// Can't remove when the first button is already blank
			return CurrentColorSelectIndex != 1;
		}

		private void EraseLastColorCommandExecute()
		{
			if (EraseLastColorCommandCanExecute())
			{
				if (CurrentColorSelectIndex == -1)
				{
					// After the tag was complete (index -1), erasing goes back to the last middle
					// slot. Validation runs again here so that ColorIdIsValid turns false.
					CurrentColorSelectIndex = 7;
					// Need to check for valid tag here because we are going back from the last color code button
					// Otherwise we would have to press a new button or an existing button to trigger the check for valid tag
					CheckForValidTagEntered();
				}
				else
				{
					CurrentColorSelectIndex--;
				}

				// The index has already been stepped back, so this blanks the slot that was filled
				// most recently.
				SelectedColors[CurrentColorSelectIndex].Change(default);
			}
		}

		private bool SelectNextColorCommandCanExecute()
		{
			// Can't still enter tag when index is already set to -1
			return CurrentColorSelectIndex != -1;
		}

		private void SelectNextColorCommandExecute(TagColors nextColor)
		{
			if (SelectNextColorCommandCanExecute())
			{
				// Fill the current slot first, then move on. When slot 7 is written the index
				// becomes -1, so a complete tag never overruns into the white edge button at index
				// 8.
				SelectedColors[CurrentColorSelectIndex].Change(nextColor);

				// Check the current index with max index
				if(CurrentColorSelectIndex == MAX_COLOR_SELECT_INDEX)
				{
					// If reaches last color there is no next color index. So it is set to -1. Then check for valid tag
					CurrentColorSelectIndex = -1;
					CheckForValidTagEntered();
				}
				// Just increment if index is still lesser than last color
				else
				{
					CurrentColorSelectIndex++;
				}
			}
		}

		/// <summary>
		/// Validates only when all seven slots are filled. Otherwise the flag and the extracted id
		/// are cleared. A failed validation shows an error overlay and leaves Finish disabled.
		/// </summary>
		private void CheckForValidTagEntered()
		{
			bool sendMessage = false;
			mExtractedColorId = null;
			int tagInput = -1;
			// if current index is -1. That means the last color is entered
			if(mCurrentColorSelectIndex == -1)
			{
				// Extract back the original int from the color buttons
				tagInput = ExtractIntFromCollection();
				if (WcfToolValidator.ValidateColorTagValueOnly(tagInput, mToolId, out ValidationError convertedColorIdTag))
				{
					sendMessage = true;
				}
				else
				{
					ToolControlValidationException exception = new ToolControlValidationException(ConditionLocations.ColorTagEditOverlayVM, new List<ValidationError>
							{
								convertedColorIdTag
							});

					new ErrorMessageOverlayVM(exception, Info).Launch();
				}
			}

			if (sendMessage)
			{
				ColorIdIsValid = true;
				// The index is always -1 when this runs with sendMessage set, so tagInput is what
				// gets stored.
				mExtractedColorId = mCurrentColorSelectIndex == -1 ? tagInput : new int?();
			}
			else
			{
				ColorIdIsValid = false;
				mExtractedColorId = null;
			}
		}

		// Helper function for returning int value reading the buttons
		private int ExtractIntFromCollection()
		{
			// The first and last buttons are only edge values.
			// Skipping them by index excludes them from being converted.
			byte[] bytes = new byte[4];
			int idx = 0; // Counter for holding the next position in bytes array. Also works as a counter for color select buttons.
			// Walks slots 7 down to 1, so slot 7 ends up in the lowest nibble. Seven nibbles fill
			// 28 bits, and the top nibble of byte 3 stays zero. Example: slot 7 = 2 and slot 6 = 3
			// give a low byte of 0x32.
			for (int i = MAX_COLOR_SELECT_INDEX; i >= MIN_COLOR_SELECT_INDEX; i--)
			{
				// 1. If there is i-th button color set: (int)(SelectedColors[i].ZoomIdColor)
				//   value is the corresponding value for that color
				// 2. If there is no i-th button color set: 0
				int nextZoomIdValue = (int)SelectedColors[i].ZoomIdColor;

				// Two colour values share each byte: idx 0 and 1 go to byte 0, idx 2 and 3 to byte
				// 1, and so on.
				int bytesIndex = idx / 2;
				bool isNonShiftedIndex = (idx % 2) == 0;

				// Every even index we zero out the lower 4 bits and or the raw zoomId value into the lower 4 bits
				// Every odd index we zero out the upper 4 bits and or the raw zoomId value, shifted up by 4 bits, into the upper 4 bits
				byte outputByte = bytes[bytesIndex];
				if (isNonShiftedIndex)
				{
					outputByte = (byte)(outputByte & 0xF0);
					// Only the low 4 bits of each colour value fit. The OR assumes the value is
					// below 16, because a larger value would spill into the neighbouring nibble.
					outputByte = (byte)(outputByte | (byte)(nextZoomIdValue));
				}
				else
				{
					outputByte = (byte)(outputByte & 0x0F);
					outputByte = (byte)(outputByte | (byte)(nextZoomIdValue << 4));
				}

				bytes[bytesIndex] = outputByte;
				idx++;
			}

			// BitConverter follows the machine's byte order, which is little-endian on .NET
			// Framework on x86/x64, so bytes[0] becomes the least significant byte.
			return BitConverter.ToInt32(bytes, 0);
		}

		// override OnFinished to call passed func to updated converted int
		protected override void OnFinished()
		{
			// Passes null when the tag was never validated. The callback is invoked before the
			// base finish handling.
			mCallback?.Invoke(mExtractedColorId);
			base.OnFinished();
		}
	}
}
