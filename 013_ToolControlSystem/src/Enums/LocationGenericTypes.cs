/*
 * Bit flags for location generic types, where All (3) is LocationTemplate | ToolParentChild.
 */
using System;

namespace ToolControlSystem.Enums
{
	[Flags]
	public enum LocationGenericTypes
	{
		Deactivated = 0,
		LocationTemplate = 1,
		ToolParentChild = 2,
		All = 3,
	}
}
