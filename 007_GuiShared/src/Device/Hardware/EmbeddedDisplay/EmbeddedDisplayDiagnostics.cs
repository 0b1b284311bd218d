/*
 * Runs a diagnostic test from the embedded display. OK calls the start callback, and the caller
 * reports progress through TestStarted and TestFinished, which rewrite the three text lines below
 * the locked title.
 */
using System;
using System.Windows.Input;
using ToolControlSystem;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Starts a diagnostic test from the display and shows its result.</summary>
	public class EmbeddedDisplayDiagnostics : EmbeddedDisplayController
	{
		private readonly Action mStartTestCallback = null;

		public EmbeddedDisplayDiagnostics (IDisplayManagerBase info, ICommand closeOverlayCommand, Action startTestCallback, string title)
			: base(info, closeOverlayCommand, title, "Press to start", 1, 3)
		{
			mStartTestCallback = startTestCallback;
		}

		//Used to display testing prompt
		public void TestStarted ()
		{
			// Indices 1 to 3 follow a one-line title. At least three free-text lines are reserved,
			// so mTextLines has at least four entries.
			mTextLines[1] = string.Empty;
			mTextLines[2] = "Test running...";
			mTextLines[3] = string.Empty;
			UpdateDisplayedText();
		}

		//Used to display pass/fail of a test
		public void TestFinished (ConditionInfo result)
		{
			// Shows numeric codes; for example, condition 5 at location 12 becomes "5-12".
			mTextLines[1] = string.Format("{0}-{1}", (int)result.Condition, (int)result.Location);
			mTextLines[2] = result.Condition.ToString();
			mTextLines[3] = "Press to retry";
			UpdateDisplayedText();
		}

		public override bool OnButtonPressed (EmbeddedDisplayButtons button)
		{
			if (button == EmbeddedDisplayButtons.OkButton)
			{
				// OK is consumed even when no callback is set, so it never reaches the base
				// handler.
				mStartTestCallback?.Invoke();
				return true;
			}

			return base.OnButtonPressed(button);
		}
	}
}
