/*
 * Raises a tool detection summary for each detection pass, and can be disposed.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IToolDetectionSummaryEventProvider : IDisposable
	{
		event Action<ToolDetectionSummaryData> ToolDetectionSummaryEvent;
	}
}
