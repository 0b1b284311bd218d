/*
 * One tambour tower: its rotary controller, board version, door monitor, webcam and device index,
 * all disposable together.
 */
using System;
using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour
{
	public interface IRotaryTambourTower : IDisposable
	{
		IRotaryTambourController RotaryControlInterface { get; set; }
		string BoardVersion { get; set; }
		Operations.OpenAndCloseDoorMonitor DoorController { get; set; }
		IWebCameraProvider WebCameraInterface { get; set;}
		int DeviceIndex { get; set; }
	}
}
