using ToolControlHardware.Communication.Sockets;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
	public class HardwareInterface : HardwareSocketInterface
	{
		public HardwareInterface()
		{
			// Listens on all interfaces on port 50000. The 65536 is passed to the socket as its
			// fourth argument.
			AtSocketCreated(new HardwareSocket("PC", "0.0.0.0", 50000, 65536, true));
		}

		public override void StartConnecting()
		{
			if (!Connected)
			{
				mHardwareSocket.StartConnecting();
			}
		}
	}
}
