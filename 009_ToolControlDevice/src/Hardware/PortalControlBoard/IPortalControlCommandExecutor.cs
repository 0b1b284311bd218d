/*
 * Sends portal control commands to the device, and can be disposed.
 */
using System;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
	public interface IPortalControlCommandExecutor : IDisposable
	{
		void SendCommandToDevice(AbstractPortalControlCommand portalCommand);
	}
}
