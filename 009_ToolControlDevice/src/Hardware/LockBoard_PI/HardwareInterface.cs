namespace ToolControlDevice.Hardware.LockBoard_PI
{
	using Common;
	using GuiShared.Device.Hardware.Interfaces;
	using ToolControlHardware.Communication.Commands;
	using ToolControlHardware.Communication.Sockets;
	using System.Configuration;
	using System.Threading;

	public class HardwareInterface : HardwareSocketInterface, IHardwareInterface, IHwCommInterface<HardwareCommands>
	{
		/// <summary>
		/// The board's address and port, from the appSettings LockBoardPiAddress and LockBoardPiPort
		/// of the program's configuration; the board's own network address by default.
		/// </summary>
		public static readonly string IP_ADDRESS = ConfigurationManager.AppSettings["LockBoardPiAddress"] ?? "172.17.2.1";
		public static readonly int PORT = int.Parse(ConfigurationManager.AppSettings["LockBoardPiPort"] ?? "50000");

		/// <summary>
		/// A 65536-byte buffer.
		/// </summary>
		public HardwareInterface ()
		{
			base.AtSocketCreated(new HardwareSocket("Lock board PI", HardwareInterface.IP_ADDRESS, PORT, 65536, false));
		}

		public override void StartConnecting ()
		{
			// Connecting is skipped when a connection is already up.
			if (!base.Connected)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					// This is a guess at what is needed to properly initialize the Raspberry PI OS on first run so that responding to pings will work on first login in a reasonable amount of time
					Thread.Sleep(4000);

					Log.Write("Connecting to lock board PI");
					this.mHardwareSocket.StartConnecting();
				});
			}
		}

		public void ResetConnection()
        {
			// Acts on the socket created in the constructor.
			this.mHardwareSocket.ResetConnection();
        }
	}
}
