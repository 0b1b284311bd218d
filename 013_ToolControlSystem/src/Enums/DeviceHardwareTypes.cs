/*
 * Numbers each kind of device hardware with an explicit value, and converts values through
 * LocalizedEnumConverter; most real kinds have an Emulator counterpart.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum DeviceHardwareTypes
	{
		/// <summary>
		/// Zero, the default value, marks an unrecognized kind.
		/// </summary>
		Unrecognized = 0,
		Toolbox = 1,
		Locker = 2,
		RfidToolbox = 3,
		EmulatorToolbox = 4,
		ToolCrib = 5,
		EmulatorLocker = 6,
		LockerHub = 7,
		EmulatorLockerHub = 8,
		Portal = 9,
		EmulatorPortal = 10,
		KeylessEntry = 11,
		EmulatorKeylessEntry = 12,
		RotaryTambour = 13,
		EmulatorRotaryTambour = 14,
	}
}
