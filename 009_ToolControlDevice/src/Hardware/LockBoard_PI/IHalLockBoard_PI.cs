using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.LockBoard;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
	/// <summary>
	/// The Pi lock board serves both the lock board's interfaces and the battery board's power and
	/// battery interfaces.
	/// </summary>
	public interface IHalLockBoard_PI : IHalLockBoard, IToolboxHalBatteryControlBoard
	{
	}
}
