using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Embedded display controller that extends <c>EmbeddedDisplayController</c> by adding the ability to trigger a command on pressing the OK button.</summary>
	internal class EDC_ClosePlusExecuteCommand : EmbeddedDisplayController
	{
		/// <summary>Command to be triggered when the OK button is pressed</summary>
		private readonly ICommand mExecuteCommand = null;

		/// <summary>Constructor for EDC_ClosePlusExecuteCommand</summary>
		/// <param name="info">Embedded interface <c>IDisplayManagerBase</c></param>
		/// <param name="closeOverlayCommand">Cancel button command to be passed to base class</param>
		/// <param name="executeCommand">Command to be executed when the OK button is pressed</param>
		/// <param name="displayText">String to display on top line of display</param>
		public EDC_ClosePlusExecuteCommand(IDisplayManagerBase info, ICommand closeOverlayCommand, ICommand executeCommand, string displayText) : base(info, closeOverlayCommand, displayText, 2)
		{
			// A null command is allowed; OK then does nothing but is still consumed.
			mExecuteCommand = executeCommand;
		}

		/// <summary>Overriden method for base class, triggers <c>mExecuteCommand</c></summary>
		public override bool OnButtonPressed(EmbeddedDisplayButtons button)
		{
			//Will attempt to execute a command if the OK button is pressed
			if (button == EmbeddedDisplayButtons.OkButton)
			{
				// The null-conditional makes a missing command count as not executable, so OK is
				// swallowed without effect.
				if (mExecuteCommand?.CanExecute(null) ?? false)
				{
					mExecuteCommand.Execute(null);
				}

				//Block other buttons
				return true;
			}
			else
			{
				//Ok button is not used, use the default scrolling behavior from the base class
				return base.OnButtonPressed(button);
			}
		}
	}
}
