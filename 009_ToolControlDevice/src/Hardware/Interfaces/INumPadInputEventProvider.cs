/*
 * Raises each entry from the number pad as a string.
 */
using System;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface INumPadInputEventProvider
	{
		event Action<string> NumPadInputEvent;
	}
}
