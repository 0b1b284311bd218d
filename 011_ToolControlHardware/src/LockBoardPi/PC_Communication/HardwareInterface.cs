using ToolControlHardware.Communication.Sockets;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
	public class HardwareInterface : HardwareSocketInterface
	{
		public HardwareInterface(string ipAddress = "0.0.0.0", int port = 50000)
		{
			// Listens on all interfaces on port 50000 unless told otherwise. The 65536 is passed
			// to the socket as its fourth argument.
			AtSocketCreated(new HardwareSocket("PC", ipAddress, port, 65536, true));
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
