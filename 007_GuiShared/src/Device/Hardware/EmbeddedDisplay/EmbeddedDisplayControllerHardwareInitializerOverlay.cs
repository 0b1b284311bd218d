namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Simple text controller for hardware initializer.</summary>
	public class EmbeddedDisplayControllerHardwareInitializerOverlay : EmbeddedDisplayController
	{
		/// <summary>The heading and serial number lines are locked; the status text goes below them.</summary>
		public EmbeddedDisplayControllerHardwareInitializerOverlay (IDisplayManagerBase info, System.Windows.Input.ICommand closeOverlayCommand, string serialNumber, string initialStatus)
			: base(info, closeOverlayCommand, initialStatus, 0, FormatInitialDisplayText(serialNumber), true)
		{
		}

		/// <summary>
		/// Two lines: a localized "Initializing" heading and the serial number with a fixed suffix.
		/// </summary>
		private static string[] FormatInitialDisplayText(string serialNumber)
		{
			return new string[] { ToolControlSystem.LocalizedText.GUIStrings.Initializing, serialNumber + " 9.18.1.0403" };
		}

		public void StatusUpdated (string newStatus)
		{
			// Status text replaces the lines below the locked lines.
			TextUpdated(newStatus);
		}
	}
}
