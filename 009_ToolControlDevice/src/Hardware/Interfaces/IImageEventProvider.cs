/*
 * Raises an event for each received image piece, keyed by an int, and one when an image set
 * completes.
 */
using System;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IImageEventProvider
	{
		event Action<int, byte[]> ImagePieceReceivedEvent;
		event Action<int> ImageSetCompleteEvent;
	}
}
