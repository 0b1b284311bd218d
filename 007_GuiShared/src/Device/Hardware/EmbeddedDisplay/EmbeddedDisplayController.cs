using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Controls a simple textual controller type to handle standard boilerplate of various common use cases</summary>
	public class EmbeddedDisplayController : IEmbeddedDisplayController, IDisposable
	{
		/// <summary>Array of strings for text currently on the display to the user.</summary>
		protected string[] mTextLines = null;
		/// <summary>When there are more lines of text than can be displayed, this is the top line being displayed in the view.</summary>
		protected int mTextIndex = 0;
		/// <summary>The number of lines available for display free-text.</summary>
		protected int mDisplayTextLines = 0;

		/// <summary>The full list of strings that represents each output line on the display.</summary>
		protected string[] mDisplayStrings;


		/// <summary>Indicates that text on the last few output lines can be scrolled up and down.</summary>
		protected bool mSupportsScrolling = false;

		/// <summary>Strings to override free-text with.  Usually arrow indicators.</summary>
		/// <remarks>Use protected instead of full propery to make it easier for child classes to control the arrows.</remarks>
		protected string[] mEndCapStrings;

		/// <summary>The top few lines which cannot be scrolled, usually to display fixed values.</summary>
		protected int mLockedDisplayLines;

		/// <summary>The number of TextLines which represent empty strings outside the ones that reflect the formatted source text.</summary>
		/// <remarks>This allows us to continue to scroll down when we are showing the end of the user-provided text.</remarks>
		protected int mEmptyTextLines;

		/// <summary>Helper interface to display and input manager.</summary>
		protected IDisplayManagerBase mInfo = null;

		/// <summary>Closure to call back in order update parent for specified quit action.</summary>
		private ICommand mCloseOverlayCommand = null;

		/// <summary>Display registration supplied by the manager.</summary>
		private EmbeddedDisplayManager.Registration mDisplayRegistration = null;

		/// <summary>Constructor for base controller, which immediately sets up the display text and sets the controller up to receive events.</summary>
		/// <param name="info">Passed to base constructor, which will store it.</param>
		/// <param name="closeOverlayCommand">Passed to base constructor, which will store it.</param>
		/// <param name="displayText">The text which will be wrapped and displayed between the <c>closeOverlayCommand</c> and any escape arrows.</param>
		/// <param name="lockedDisplayLines">Copied into <c>mLockedDisplayLines</c>.  These lines are not controlled by TextUpdated.</param>
		/// <param name="preFormattedText">Lines of text which have already been formatted and will not be wrapped.  Filled into the open lines at the start of the display.</param>
		/// <param name="lockPreFormattedTextLines">Fixes the locked display lines to be the size of the <c>preFormattedText</c> array.
		/// <see cref="EmbeddedDisplayControllerHardwareInitializerOverlay.FormatInitialDisplayText"/> as an example usage.</param>
		/// <param name="minimumDisplayTextReservedLines">Used along with <c>SpaceSplit</c> to set the lower bound of lines reserved for display text.</param>
		/// <param name="forceScrollingEnabled">If <c>true</c>, allow scrolling whether or not all text fits.</param>
		public EmbeddedDisplayController (IDisplayManagerBase info,
			ICommand closeOverlayCommand,
			string displayText,
			int lockedDisplayLines = 0,
			string[] preFormattedText = null, bool lockPreFormattedTextLines = false, int minimumDisplayTextReservedLines = 0, bool forceScrollingEnabled = false)
		{
			// Setup registers with the display and pushes the first frame before any derived
			// constructor body runs.
			Setup (info, closeOverlayCommand, lockedDisplayLines, displayText, preFormattedText, lockPreFormattedTextLines, minimumDisplayTextReservedLines, forceScrollingEnabled);
		}

		/// <summary>Formats a DateTime variable into the following format: [yy/MM/dd HH:mm]</summary>
		public static string FormatDateTimeLocal (DateTime dt)
		{
			return dt.ToLocalTime().ToString("yy/MM/dd HH:mm");
		}

		/// <summary><inheritdoc/></summary>
		public void ChildClosing ()
		{
			//Nothing in this child background service needs special handling, just update display
			UpdateDisplayedText();
		}

		/// <summary><inheritdoc/></summary>
		public bool OverridesButtonPress => false;

		/// <summary>Common setup, common between public constructors.</summary>
		/// <param name="info">See <c>EmbeddedDisplayController</c> constructor.  Stored in <c>mInfo</c>.</param>
		/// <param name="closeOverlayCommand">See <c>EmbeddedDisplayController</c> constructor.  Stored in <c>mCloseOverlayCommand</c>.</param>
		/// <param name="displayText">The text which is wrapped and displayed between the <c>closeOverlayCommand</c> and any escape arrows.</param>
		/// <param name="preFormattedText">Lines of text which have already been formatted and will not be wrapped.  Filled into the open lines at the start of the display.</param>
		/// <param name="lockPreFormattedTextLines">See <c>EmbeddedDisplayController</c> constructor.  Sets <c>mLockedDisplayLines</c> to the length of the <c>preFormattedText</c> array.</param>
		/// <param name="minimumDisplayTextReservedLines">Used along with <c>SpaceSplit</c> and to determine the width of <c>mTextLines</c>.</param>
		/// <param name="lockedDisplayLines">Copied into <c>mLockedDisplayLines</c>.</param>
		/// <param name="forceScrollingEnabled">If <c>true</c>, allow scrolling whether or not all text fits.</param>
		private void Setup (IDisplayManagerBase info,
			ICommand closeOverlayCommand,
			int lockedDisplayLines,
			string displayText, string[] preFormattedText, bool lockPreFormattedTextLines, int minimumDisplayTextReservedLines, bool forceScrollingEnabled = false)
		{
			// Locked lines are capped at DisplayLines - 1 so at least one line stays free for
			// text.
			int i;

			//Set fixed display lines
			if (lockPreFormattedTextLines)
			{
				//If specified to base the number of locked lines off of the number of lines in the preFormattedText array, then do so here
				mLockedDisplayLines = (preFormattedText != null) ? preFormattedText.Length : 0;
			}
			else { mLockedDisplayLines = lockedDisplayLines; }

			//Make sure there is room left on the display
			if (mLockedDisplayLines >= info.EmbeddedDisplay.DisplayLines)
			{
				// E.g. a four-line display with five requested locked lines keeps three.
				mLockedDisplayLines = info.EmbeddedDisplay.DisplayLines - 1;
			}

			//Store info interface object
			mInfo = info;

			//Save command
			mCloseOverlayCommand = closeOverlayCommand;

			//Set up initial display
			mDisplayTextLines = mInfo.EmbeddedDisplay.DisplayLines;
			// Each line is pre-filled with spaces so the display starts blank at full width.
			mDisplayStrings = new string[mInfo.EmbeddedDisplay.DisplayLines];
			for (i = 0; i < mDisplayStrings.Length; i++)
			{
				//Initialize each line with as many space characters as DisplayColumns
				mDisplayStrings[i] = new string(' ', mInfo.EmbeddedDisplay.DisplayColumns);
			}

			//Fill the text lines and end caps, and decide whether scrolling is needed
			SetupDisplayedText(displayText, preFormattedText, minimumDisplayTextReservedLines, forceScrollingEnabled);

			//Register for control of the display
			mDisplayRegistration = mInfo.EmbeddedDisplay.RegisterForControl(this);

			//Update display
			UpdateDisplayedText();
		}

		/// <summary>Provides a simple "locked title, scrolling text" setup when space if fully dynamic, given the default escape arrows.</summary>
		/// <param name="info">Passed to common constructor logic, which will store it.</param>
		/// <param name="closeOverlayCommand">Passed to common constructor logic, which will store it.</param>
		/// <param name="lockedTitle">Formats this into <c>preFormattedText</c> (minus 2 columns - allow 1 each side), which will be then locked.</param>
		/// <param name="updateableText">Passed to common constructor logic, which will handles it.</param>
		/// <param name="minimumTitleReservedLines">Sets the minimum preFormattedText lines to this value.  Used in SpaceSplit to alter lineSize.</param>
		/// <param name="minimumDisplayTextReservedLines"> Used in SpaceSplit to set the lower bound of lines reserved for display text.</param>
		public EmbeddedDisplayController (IDisplayManagerBase info,
			ICommand closeOverlayCommand,
			string lockedTitle, string updateableText,
			int minimumTitleReservedLines = 1, int minimumDisplayTextReservedLines = 1)
		{
			// Two columns are removed from the title so it fits beside the close or arrow end
			// caps.
			var preFormattedText = SpaceSplit(lockedTitle, info.EmbeddedDisplay.DisplayColumns - 2, minimumTitleReservedLines).ToArray();
			// lockPreFormattedTextLines is true, so every title line becomes a fixed line.
			Setup(info, closeOverlayCommand, 0, updateableText, preFormattedText, true, minimumDisplayTextReservedLines, false);
		}

		/// <summary>Called as often as desired to update text shown on the display.</summary>
		/// <param name="updatedText">Text which will be set on the display immediately, wrapped around header lines and, if needed, scrollable.</param>
		/// <param name="autoScrollDown">If <c>true</c>, automatically scroll to the end of the display.</param>
		/// <param name="preserveSpacing">If true, uses ChunkSplit rather than SpaceSplit in order to not remove consecutive spaces.</param>
		public void TextUpdated (string updatedText, bool autoScrollDown = false, bool preserveSpacing = false)
		{
			// Writing starts below the locked lines, leaving the title untouched; mTextLines keeps
			// its length, so extra text is dropped.
			int textIndex = mLockedDisplayLines;
			int splitIndex = 0;

			//Use SpaceSplit to wrap by words, or LazyChunkSplit to preserve consecutive spaces.
			var updatedTextLines = preserveSpacing ? LazyChunkSplit(updatedText, mInfo.EmbeddedDisplay.DisplayColumns - (mSupportsScrolling ? 2 : 0)).ToArray() : SpaceSplit(updatedText, mInfo.EmbeddedDisplay.DisplayColumns - (mSupportsScrolling ? 2 : 0)).ToArray();
			mEmptyTextLines = 0;

#pragma warning disable IDE0045, IDE0047 // This is more readable
			// Unused slots are blanked and counted so scrolling stops at the last real line.
			while (textIndex < mTextLines.Length)
			{
				if (splitIndex < updatedTextLines.Length)
				{
					mTextLines[textIndex] = updatedTextLines[splitIndex];
					splitIndex++;
				}
				else
				{
					mTextLines[textIndex] = string.Empty;
					mEmptyTextLines++;
				}

				textIndex++;
			}
#pragma warning restore IDE0045, IDE0047

			//If enabled, scroll to the end of the displayed text
			if (autoScrollDown)
			{
				// Stops when the last real line is the bottom visible line.
				while (CanScrollDown())
				{
					mTextIndex++;
				}
			}

			//Scroll back up while the view extends past the end of the text
			while (CanScrollUp() && (mTextIndex + mDisplayTextLines) > (mTextLines.Length - mEmptyTextLines))
			{
				// After shorter text, this pulls the view back so it does not show only blank
				// lines.
				mTextIndex--;
			}

			UpdateDisplayedText();
		}

		/// <summary>Called immediately after basic constructing has completed.</summary>
		/// <param name="freeText">Text to wrap and display after <c>preFormattedText</c> and <c>mEndCapStrings</c>, if needed.</param>
		/// <param name="preFormattedText">Lines of text which have already been formatted and will not be wrapped.  Filled into the open lines at the start of the display, as needed.</param>
		/// <param name="minimumReservedFreeTextLines">See <c>EmbeddedDisplayController</c> constructor.  Used to determine the width of <c>mTextLines</c>.</param>
		private void SetupDisplayedText (string freeText, string[] preFormattedText, int minimumReservedFreeTextLines, bool forceScrollingEnabled)
		{
			int displayIndex = 0;

			//Check if we can fill the entire required space unscrolled and with the close button
			int displayColumnCount = mInfo.EmbeddedDisplay.DisplayColumns;
			// Null preformatted text counts as zero lines.
			int displayPreFormattedTextLength = preFormattedText?.Length ?? 0;
			string[] displayFreeTextLines = null;

			//Space for the end caps is reserved if the close command is set while there is no preFormattedText,
			//or if more preformatted lines exist than can be displayed, or if scrolling was forced to be enabled
			bool displayHasScrollableLines = forceScrollingEnabled || ((mCloseOverlayCommand != null && displayPreFormattedTextLength == 0) || displayPreFormattedTextLength > mInfo.EmbeddedDisplay.DisplayLines);

			// First try the full width; narrower lines are only used if the text would not fit.
			if (!displayHasScrollableLines)
			{
				//Try to split the free text over the full width first
				displayFreeTextLines = SpaceSplit(freeText, displayColumnCount, minimumReservedFreeTextLines).ToArray();

				//If the free text needs too many lines to fit, recalculate to include the size for the scroll/cancel end caps.
				if ((displayFreeTextLines.Length + displayPreFormattedTextLength) > mInfo.EmbeddedDisplay.DisplayLines)
				{
					// Overflow forces end caps, which shrink the width and may add lines.
					displayHasScrollableLines = true;
				}
			}

			//Account for the end cap width during a recalculation, or if the desired width was too long to fit on the display.
			if (displayHasScrollableLines)
			{
				//Reserve 2 columns for the end caps (a space plus the X or arrow).
				displayColumnCount -= 2;
				// Reached whenever end caps are needed, so displayFreeTextLines is never null past
				// this point.
				displayFreeTextLines = SpaceSplit(freeText, displayColumnCount, minimumReservedFreeTextLines).ToArray();
			}

			//Create full list of lines for display
			int displayAllLinesLines = (displayFreeTextLines != null ? displayFreeTextLines.Length : 0) + (preFormattedText != null ? preFormattedText.Length : 0);
			// At least DisplayLines entries so rendering never indexes past the end, even for
			// empty text.
			mTextLines = new string[Math.Max(displayAllLinesLines, mInfo.EmbeddedDisplay.DisplayLines)];

			//Commit lines into display
			if (preFormattedText != null)
			{
				//If there is preFormattedText..
				for (int i = 0; i < preFormattedText.Length; i++)
				{
					//Truncate or just add the preFormatted lines, depending on the length, "in the event of a mis-format"
					mTextLines[displayIndex++] = preFormattedText[i].Length > displayColumnCount ? preFormattedText[i].Substring(0, displayColumnCount) : preFormattedText[i];
				}

				// displayFreeTextLines was always assigned above, so this loop is safe without a
				// null check.
				for (int i = 0; i < displayFreeTextLines.Length; i++)
				{
					mTextLines[displayIndex++] = displayFreeTextLines[i];
				}
			}
			else
			{
				//If there is no preFormattedText..
				for (int i = 0; i < displayFreeTextLines.Length; i++)
				{
					mTextLines[displayIndex++] = displayFreeTextLines[i];
				}
			}

			// Counted before padding so scrolling ignores trailing blank lines.
			mEmptyTextLines = mTextLines.Length - displayIndex;

			//Pad out the rest of the lines on the display
			while (displayIndex < mTextLines.Length)
			{
				mTextLines[displayIndex++] = string.Empty;
			}

			//Scrolling is supported if there are more lines than the display holds, or if it is forced
			mSupportsScrolling = (mTextLines.Length > mInfo.EmbeddedDisplay.DisplayLines) || forceScrollingEnabled;

			//Build end caps as needed
			mEndCapStrings = new string[mInfo.EmbeddedDisplay.DisplayLines];
			displayIndex = 0;
			// Line 0 gets the close marker; lines 1 and 2 get the arrows when scrolling.
			mEndCapStrings[displayIndex++] = (mCloseOverlayCommand != null) ? (' ' + "X") : string.Empty;
			if (mSupportsScrolling)
			{
				// The close marker and two arrows need three lines.
				if (mInfo.EmbeddedDisplay.DisplayLines < 3) { throw new NotSupportedException("Assuming at least 3 lines available"); }
				mEndCapStrings[displayIndex++] = " " + mInfo.EmbeddedDisplay.UpArrow;
				mEndCapStrings[displayIndex++] = " " + mInfo.EmbeddedDisplay.DownArrow;
			}

			//Clear the rear display lines
			for (int i = displayIndex; i < mInfo.EmbeddedDisplay.DisplayLines; i++)
			{
				mEndCapStrings[i] = string.Empty;
			}

			//Run the fixed locked lines
			for (int i = 0; i < mLockedDisplayLines; i++)
			{
				// Locked lines are rendered once here; UpdateDisplayedText never rewrites them.
				mDisplayStrings[i] = mInfo.EmbeddedDisplay.TrimLineToFit(mTextLines[i], mEndCapStrings[i]);
			}
		}

		/// <summary>Any time the display data is updated, pushes the new data to the service.</summary>
		protected void UpdateDisplayedText ()
		{
			// The text row offset keeps locked rows and scroll position aligned; e.g. scroll 2
			// with 1 locked line shows row 3 on display line 1.
			if (mTextLines.Length > 0)
			{
				//Fill the display strings below the locked lines, starting at the current scroll position
				int textIndex = mTextIndex + mLockedDisplayLines;
				for (int i = mLockedDisplayLines; i < mDisplayTextLines; i++)
				{
					mDisplayStrings[i] = mInfo.EmbeddedDisplay.TrimLineToFit(mTextLines[textIndex++], mEndCapStrings[i]);
				}
			}

			//Send the text to the service layer
			//Note that the controller may already be detached, but Dispose will be called subsequently
			mDisplayRegistration?.SetTextRequest(mDisplayStrings);
		}

		/// <summary>Detaches from the display.</summary>
		public virtual void Dispose ()
		{
			//Release the display registration only once
			if (mDisplayRegistration != null)
			{
				// Nulling the registration makes a second Dispose a no-op and stops later updates.
				mDisplayRegistration.Dispose();
				mDisplayRegistration = null;
			}
		}



		//CODE HERE IS USED TO LAZILY WRAP TEXT ONTO THE DISPLAY, BY WORD, CHARACTER OR BOTH.
		/// <summary>Lazily splits a string into chunks (of characters).</summary>
		/// <param name="str">The string to split into chunks.</param>
		/// <param name="chunkSize">The maximum size of a chunk split from <c>str</c>.</param>
		/// <param name="minLines">The minimum number of chunks to split <c>str</c> into.</param>
		/// <returns>Enumerator of chunks (strings).</returns>
		protected static IEnumerable<string> LazyChunkSplit (string str, int chunkSize, int minLines = 0)
		{
			// Each chunk is at most chunkSize; e.g. "abcdefg" at size 3 gives "abc", "def", "g".
			int lineNum = 0;
			int splitBeginIndex = 0;

			// A null string throws here; an empty string yields only the minLines padding.
			while (splitBeginIndex < str.Length)
			{
				yield return str.Substring(splitBeginIndex, Math.Min(chunkSize, str.Length - splitBeginIndex));
				splitBeginIndex += chunkSize;
				lineNum++;
			}

			while (lineNum < minLines)
			{
				lineNum++;
				yield return string.Empty;
			}
		}

		/// <summary>Splits a string into words sized to the display's columns, reserving space for the end caps if cancel is enabled.</summary>
		public static IEnumerable<string> SpaceSplit (string str, IEmbeddedDisplayManager displayMgr, bool cancelEnabled, int minLines = 0)
		{
			// Two columns reserved for the end cap when cancel is shown.
			return SpaceSplit(str, displayMgr.DisplayColumns - (cancelEnabled ? 2 : 0), minLines);
		}

		/// <summary>Lazily splits a string into lines by words.</summary>
		/// <param name="str">The string to split into chunks.</param>
		/// <param name="lineSize">The maximum length of each line.</param>
		/// <param name="minLines">The minimum number of lines to split <c>str</c> into.</param>
		/// <returns>Enumerator of lines (strings).</returns>
		public static IEnumerable<string> SpaceSplit (string str, int lineSize, int minLines = 0)
		{
			var lineNum = 0;
			StringBuilder sb;
			int lineRemaining;

			void nextWord (string word)
			{
				sb.Append(word);
				lineRemaining -= word.Length;
				// A trailing space is added only if room remains, so a full line never exceeds
				// lineSize.
				if (lineRemaining > 0)
				{
					sb.Append(' ');
					--lineRemaining;
				}
			}

			void nextLine ()
			{
				sb.Clear();
				++lineNum;
				lineRemaining = lineSize;
			}

			lineRemaining = lineSize;
			sb = new StringBuilder();

			// Runs of spaces collapse because empty and whitespace words are skipped.
			foreach (string word in str.Split(' ').Where(w => !string.IsNullOrWhiteSpace(w)))
			{
				if (word.Length <= lineRemaining)
				{
					//Word fits in space remaining, just add it, then continue
					nextWord(word);
					continue;
				}

				//Word must go on a line with other words or not

				if (word.Length <= lineSize)
				{
					//Word fits in a single available line, but needs to go on another line
					//Discard the rest of the current line and add a whole word to the next line

					yield return sb.ToString().TrimEnd();

					// The rest of the current line is abandoned, then the word starts the new
					// line.
					nextLine();
					nextWord(word);

					continue;
				}

				//Word is longer than a single line

				if (word.Length <= (lineSize + lineRemaining))
				{
					//Word fits in the space remaining on the current line, and the entire next line

					//The word can't all fit, since it didn't fit in the shorter case above...
					int firstPartLength = lineRemaining;
					// The word is split across lines: e.g. lineSize 10, 3 left, a 12-letter word
					// gives 3 then 9.
					sb.Append(word.Substring(0, firstPartLength));
					yield return sb.ToString();

					//Continue the rest of the word on the next line
					nextLine();
					nextWord(word.Substring(firstPartLength, word.Length - firstPartLength));
					continue;
				}

				//Word is too long to fit it any possibly space, so break it apart into the remaining space

				int splitBeginIndex = 0;
				int wordLen = word.Length;

				// Pending words are flushed first so the long word starts on a fresh line.
				if (sb.Length > 0)
				{
					//Commit what we've been building since it won't fit with the next word

					yield return sb.ToString().TrimEnd();

					nextLine();
				}

				//Commit chunks
				while ((wordLen - splitBeginIndex) > lineSize)
				{
					//Enough words remain to fill at least another full line
					yield return word.Substring(splitBeginIndex, lineSize);
					splitBeginIndex += lineSize;
					// Chunks emitted here bypass nextLine, so lineNum is advanced manually for
					// minLines.
					++lineNum;
				}

				// The tail stays in the builder so following words can share its line.
				if (wordLen > splitBeginIndex)
				{
					//Drop the last partial line on the max-size line
					nextWord(word.Substring(splitBeginIndex, wordLen - splitBeginIndex));
				}

				continue;
			}

			// The final partial line is emitted only if non-empty.
			if (sb.Length > 0)
			{
				yield return sb.ToString().TrimEnd();
				++lineNum;
			}

			//Always guarantee that the end will get minimum lines
			while (lineNum < minLines)
			{
				// Padding makes short text still fill the requested line count.
				yield return string.Empty;
				++lineNum;
			}
		}



		/// <summary>Received event from service that a button was pressed.</summary>
		/// <param name="button">The button that was pressed.</param>
		/// <returns><c>true</c> if the button press was handled.</returns>
		public virtual bool OnButtonPressed (EmbeddedDisplayButtons button)
		{
			//Try to make scroll bar actions
			switch (button)
			{
				// Scroll presses are consumed even at the limits, so they never reach other
				// handlers.
				case EmbeddedDisplayButtons.BottomArrow:
					if (CanScrollDown())
					{
						mTextIndex++;
						UpdateDisplayedText();
					}
					return true;

				case EmbeddedDisplayButtons.TopArrow:
					if (CanScrollUp())
					{
						mTextIndex--;
						UpdateDisplayedText();
					}
					return true;

				case EmbeddedDisplayButtons.CancelButton:
					// Cancel is consumed even with no close command.
					mCloseOverlayCommand?.Execute(null);
					return true;
			}

			return false;
		}

		/// <summary>Returns true if there is more text than can be displayed in the available space, and we are not at the end of the text.</summary>
		/// <returns><c>true</c> if more lines are available below the currently shown set.  <seealso cref="mSupportsScrolling"/>.</returns>
		private bool CanScrollDown ()
		{
			// E.g. 10 lines, 4 visible, 2 blank: the top index may go up to 4.
			return mSupportsScrolling && (mTextIndex < (mTextLines.Length - (mDisplayTextLines + mEmptyTextLines)));
		}

		/// <summary>Returns true if there more text prior to the currently visible lines' indices within the text.</summary>
		/// <returns><c>true</c> if previous lines exist.  <seealso cref="mSupportsScrolling"/>.</returns>
		private bool CanScrollUp ()
		{
			return mSupportsScrolling && mTextIndex > 0;
		}
	}
}
