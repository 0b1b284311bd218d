/*
 * Drop chute barcode scanner. ScanBarcode passes read data to the callback and times out after
 * 3000 ms by default.
 */
using System;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public interface IDropChuteScanner : IDisposable
	{
		void Init();
		bool ScanBarcode(Action<string> dataCallback, int timeout_ms=3000);
		void ActivatePlacementGuide();
	}
}
