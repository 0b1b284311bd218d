/*
 * Echoes a command back: ProcessData keeps the received bytes and Respond returns them unchanged
 * as the data of a success response.
 */
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
	public class CameraEchoHandler : ICommandHandler
	{

		private byte[] mData;

		public bool BootModeSupport
		{
			get { return true; }
		}

		public void ProcessData(byte[] data)
		{
			// Assignment keeps a reference to the caller's array rather than a copy.
			mData = data;
		}

		public string LogData()
		{
			return string.Empty;
		}

		public void Respond(System.Action<HardwareCommands, byte[], string> sendCommand)
		{
			new ResponseHandler(HardwareResponseCodes.Success, mData).Respond(sendCommand);
		}
	}
}
