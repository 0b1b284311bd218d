/*
 * Rotary tambour system. It is a locker hub hardware layer plus webcam parent and holds a count
 * and array of towers. GetTowerInterfaceForBinAddress returns the tower that serves a bin address.
 */
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI.HardwareInterfaces.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour
{
	public interface IRotaryTambourSystem : ILockerHubHAL,IWebCamParent
	{
		int NumRotaryTambourTowers { get; set; }
		IRotaryTambourTower[] RotaryTambourTowers { get; set; }
		IRotaryTambourTower GetTowerInterfaceForBinAddress(int binAddress);
		bool LockerHubAttached {get;set;}
	}
}
