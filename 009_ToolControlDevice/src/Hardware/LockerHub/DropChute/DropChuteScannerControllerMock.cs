/*
 * Simulates the drop chute scanner. After Init, each ScanBarcode call reports BarcodeToScan to the
 * callback on a background task: soon when a barcode is set, and only after the full timeout when
 * it is blank.
 */
#region

using System;
using System.Threading;
using Common;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public class DropChuteScannerControllerMock : IDropChuteScanner
	{
		private bool mInitialized;

		public string BarcodeToScan { get; set; }

		public void Init()
		{
			mInitialized = true;
		}

		public void ActivatePlacementGuide()
		{
		}

		public bool ScanBarcode(Action<string> dataCallback, int timeout_ms)
		{
			if (mInitialized)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				                                                            {
					                                                            if (string.IsNullOrWhiteSpace(BarcodeToScan))
					                                                            {
						                                                            Thread.Sleep(timeout_ms);
					                                                            }
					                                                            else
					                                                            {
						                                                            // Example: with timeout_ms 3000 a set barcode
						                                                            // arrives after 300 ms; integer division gives 0 ms
						                                                            // for timeouts under 10.
						                                                            Thread.Sleep(timeout_ms / 10);
					                                                            }

					                                                            // A blank value is passed on as is, so the callback
					                                                            // may receive null, the same result the real
					                                                            // controller gives on a timeout.
					                                                            dataCallback(BarcodeToScan);
				                                                            });
			}
			// Before Init nothing is scheduled and false is returned.
			return mInitialized;
		}

		public void Dispose()
		{
		}
	}
}
