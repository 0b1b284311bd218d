using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
	public interface IDeviceInfo : IDisplayManagerInfo, IStreamingInfo, IDeviceInfoBase
	{
		/// <summary>
		/// The hardware state manager; the factories cast its interface to the concrete hardware
		/// type.
		/// </summary>
		IStateManager HardwareLayer {get;}

		/// <summary>
		/// True while the logged-in employee holds the admin mode permission at this device.
		/// </summary>
		bool IsDeviceAdmin { get; }

		/// <summary>
		/// The device's work area and whether a system mode job may go on there.
		/// </summary>
		WorkAreas WorkAreas { get; }

		/// <summary>
		/// Leaves a system mode job for the home screen.
		/// </summary>
		SystemMode SystemMode { get; }
	}
}
