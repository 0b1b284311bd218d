/*
 * Rotary tambour command executer. It raises door-close and override-button events and exposes the
 * current bin position.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;

namespace ToolControlDevice.Hardware.RotaryTambour
{
	public interface IRotaryTambourController : IHardwareCommandExecuter
	{
		event Action DoorCloseDetected;
		event Action<bool> OverrideButtonStateChanged;
		RotaryTambourBin CurrentPosition {get;set;}
	}
}
