/*
 * Wraps the drop chute barcode scanner and serves one scan request at a time. ScanBarcode stores
 * the callback, starts a timeout timer and pulls the trigger. OnBarcodeScanned is called by the
 * scanner with data or by the timer with null; it stops the timer and hands the result to the
 * stored callback. All request state is guarded by mScannerLockObject, and Init must run before
 * the other methods.
 */
#region

using System;
using Common;
using Common.Timers;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlSystem;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public class DropChuteScannerController : IDropChuteScanner
	{
		private readonly object mScannerLockObject = new object();
		private Zebra mBarcodeScanner;
		private Action<string> mRequestedScanFeedback;
		private OneShotTimer mScanTimer;

		public void Init()
		{
			try
			{
				mBarcodeScanner = ScannerFactory.DropChuteScanner(OnBarcodeScanned);
			}
			catch (Exception)
			{
				Log.Write(Log.Type.Warning, "Barcode scanner failed");
				throw;
			}
		}

		public void ActivatePlacementGuide()
		{
			lock (mScannerLockObject)
			{
				mBarcodeScanner.AimOn();
			}
		}

		/// <summary>
		/// Returns false without scanning when a request is already pending.
		/// </summary>
		public bool ScanBarcode(Action<string> dataCallback, int timeout_ms)
		{
			// This method does an asynchronous operation.
			lock (mScannerLockObject)
			{
				if (mRequestedScanFeedback == null)
				{
					mRequestedScanFeedback = dataCallback;
					mScanTimer = new OneShotTimer(OnScanTimerElapsed, timeout_ms);
					mScanTimer.Start();
					mBarcodeScanner.DevicePullTrigger();
					return true; // expect timeout or call back on OnBarcodeScanner
				}
			}

			return false;
		}

		private void OnScanTimerElapsed()
		{
			Log.Write("Barcode Scanner Timeout");
			mBarcodeScanner.DeviceReleaseTrigger();
			OnBarcodeScanned(null);
		}

		private void OnBarcodeScanned(string data)
		{
			lock (mScannerLockObject)
			{
				mScanTimer?.Dispose();
				mScanTimer = null;
				Log.Write("Barcode Scanned: " + data);
				// The stored callback is cleared only after it returns, so a ScanBarcode call made
				// from inside it returns false. A scan that arrives with no pending request is
				// only logged.
				mRequestedScanFeedback?.Invoke(data);
				mRequestedScanFeedback = null;
			}
		}

		public void Dispose()
		{
			lock (mScannerLockObject)
			{
				if (mScanTimer != null)
				{
					mScanTimer.Dispose();
					mScanTimer = null;
				}

				mRequestedScanFeedback = null;
			}

			mBarcodeScanner?.Dispose();
		}
	}
}
