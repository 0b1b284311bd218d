/*
 * Answers a boot-status request with a status built once in the constructor. Incoming data is
 * ignored, and Respond packs the status, version and both checksums into seven bytes sent as
 * ReportBootStatus.
 */
using Common;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
	public class GetBootStatusHandler : ICommandHandler
	{

		private readonly BootStatusResponse mResponse;

		public bool BootModeSupport
		{
			get { return true; }
		}

		public GetBootStatusHandler(BootStatusResponse.BootModeStatusValues status, ushort versionId)
		{
			// Passing versionId three times makes the version, calculated checksum and stored
			// checksum all the same value.
			mResponse = new BootStatusResponse(status, versionId, versionId, versionId);
		}

		public void ProcessData(byte[] data)
		{
		}

		public string LogData()
		{
			return string.Empty;
		}

		public void Respond(System.Action<HardwareCommands, byte[], string> sendMessage)
		{
			// Layout is the status byte, then version, calculated checksum and stored checksum,
			// each as GetByte(0) followed by GetByte(1).
			var data = new byte[]
			{
				(byte)mResponse.BootModeStatus,
				mResponse.Version.GetByte(0),
				mResponse.Version.GetByte(1),
				mResponse.CalculatedChecksum.GetByte(0),
				mResponse.CalculatedChecksum.GetByte(1),
				mResponse.StoredChecksum.GetByte(0),
				mResponse.StoredChecksum.GetByte(1),
			};
			sendMessage(HardwareCommands.ReportBootStatus, data, mResponse.LogInfo());
		}
	}
}
