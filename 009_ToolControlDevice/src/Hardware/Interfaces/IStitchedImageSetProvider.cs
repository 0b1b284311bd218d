/*
 * Raises an event with the drawer images when a stitched set is complete, and can be disposed.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Interfaces
{
	public interface IStitchedImageSetProvider : IDisposable
	{
		event Action<IEnumerable<DrawerImageData>> ImageSetCompleted;
	}
}
