/*
 * Shows a locked title above entry text that scrolls to its end on each update. OK runs a separate
 * finish command, while cancel and scrolling stay with the base controller.
 */
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Simple text controller for code/password entry that adds a "done" command to the close command passed to the constructor.</summary>
	public class EmbeddedDisplayControllerTextEntry : EmbeddedDisplayController
	{
		private readonly ICommand mFinishOverlayCommand;
		public EmbeddedDisplayControllerTextEntry (IDisplayManagerBase info, ICommand closeOverlayCommand, ICommand finishOverlayCommand,	string title, string startingText)
			: base(info, closeOverlayCommand, title, startingText, 1,  6)
		{
			mFinishOverlayCommand = finishOverlayCommand;
		}

		public void UpdateDisplayedText (string displayedText)
		{
			// Auto-scrolling keeps the newest text in view once the entry grows past the visible
			// lines.
			TextUpdated(displayedText, true);
		}

		public override bool OnButtonPressed (EmbeddedDisplayButtons button)
		{
			if (button == EmbeddedDisplayButtons.OkButton)
			{
				if ((mFinishOverlayCommand != null) && mFinishOverlayCommand.CanExecute(null))
				{
					mFinishOverlayCommand.Execute(null);
					return true;
				}

				// If the finish command is missing or disabled, OK is reported as unhandled
				// instead of being swallowed.
				return false;
			}

			return base.OnButtonPressed(button);
		}
	}
}
