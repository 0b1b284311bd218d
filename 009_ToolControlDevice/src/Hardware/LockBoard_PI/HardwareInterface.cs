namespace ToolControlDevice.Hardware.LockBoard_PI
{
	using Common;
	using GuiShared.Device.Hardware.Interfaces;
	using ToolControlHardware.Communication.Commands;
	using ToolControlHardware.Communication.Sockets;
	using System.Threading;

	public class HardwareInterface : HardwareSocketInterface, IHardwareInterface, IHwCommInterface<HardwareCommands>
	{
		public const string IP_ADDRESS = "172.17.2.1";

		/// <summary>
		/// Port 50000 with a 65536-byte buffer.
		/// </summary>
		public HardwareInterface ()
		{
			base.AtSocketCreated(new HardwareSocket("Lock board PI", HardwareInterface.IP_ADDRESS, 50000, 65536, false));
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
