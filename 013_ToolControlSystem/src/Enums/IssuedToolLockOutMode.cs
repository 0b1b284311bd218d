/*
 * Lock-out levels for issued tools: Off is 0, Normal 1 and High 2.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(IssuedToolLockOutModeLocalizedEnumConverter))]
	public enum IssuedToolLockOutMode
	{
		Off = 0,
		Normal,
		High,
	}
}
