/*
 * Raises tool detection and tag detection region data, each paired with an int.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IToolDetectEventProvider
	{
		event Action<int, ToolDetectionRoiData> ToolDetectionReceivedEvent;
		event Action<int, TagDetectionRoiData> TagDetectionReceivedEvent;
	}
}
