/*
 * Acknowledges a battery-control status request with a success response carrying no data, then
 * starts the supplied update action on a thread-pool task. Request data is ignored, and boot mode
 * is not supported.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
	public class RequestBatteryControlStatusHandler : ICommandHandler
	{
		private readonly Action mUpdateStatusRequest;

		public bool BootModeSupport
		{
			get { return false; }
		}

		public RequestBatteryControlStatusHandler(Action updateStatusRequest)
		{
			mUpdateStatusRequest = updateStatusRequest;
		}

		public string LogData()
		{
			return null;
		}

		public void ProcessData(byte[] b)
		{
		}

		public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
		{
			new ResponseHandler(HardwareResponseCodes.Success, null).Respond(sendMessage);
			// The task is not awaited, so Respond returns at once and exceptions from the action
			// are not seen here.
			System.Threading.Tasks.Task.Run(() => mUpdateStatusRequest?.Invoke());
		}
	}
}
