/*
 * Logs free space on fixed drives and warns the user when any of them runs low. Drive info is
 * logged at construction, after each log rollover and on each date change. Start subscribes to
 * date changes and runs a first space check in the background. Each check cancels the previous
 * warning overlay, then shows one new overlay listing every low drive, and also saves an event-log
 * entry for each low drive. Both drive actions are skipped for KeylessEntry and for GUI types
 * whose software does not control the OS. Dispose removes the date and rollover subscriptions.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.EventAggregator.Events;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.EventLog.Events.Device;
using static ToolControlSystem.Events;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device
{
	internal class DriveDiagnosticsMonitor : IDisposable
	{
		private readonly IDeviceInfoBase mInfo;
		/// <summary>
		/// 2,500,000,000 bytes, i.e. 2.5 GB in the decimal units used by the GB figures below,
		/// which divide by 1,000,000,000.
		/// </summary>
		private const long MIN_FREE_SPACE = 2500000000;//warn when free space is at or below this
		/// <summary>
		/// The overlay currently shown. It is set to null by its own finish callback, and is
		/// cancelled and replaced by each check.
		/// </summary>
		private ErrorMessageOverlayVM mLastOverlay;

		/// <summary>
		/// Checks can overlap, since Start and each date change run them as background tasks; the
		/// lock lets only one build and swap the overlay at a time.
		/// </summary>
		private readonly object mLock = new object();

		public DriveDiagnosticsMonitor(IDeviceInfoBase info)
		{
			mInfo = info;
			Log.LogRolloverEvent += OnLogRollover;
			LogDriveInfo();
		}

		public void Start()
		{
			mInfo.EventManager.GetEvent<DateChangedEvent>().Subscribe(OnDateChanged);
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(CheckDriveSpace);
		}

		public void Dispose()
		{
			mInfo.EventManager.GetEvent<DateChangedEvent>().Unsubscribe(OnDateChanged);
			Log.LogRolloverEvent -= OnLogRollover;
		}

		private void OnLogRollover()
		{
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(LogDriveInfo);
		}

		private void LogDriveInfo()
		{
			try
			{
				if (mInfo.GuiType == GuiTypes.KeylessEntry)
				{
					//Linux drive mount is automated and different, cannot get accurate reading here
					Log.Write($"Drive Info not available from Linux OS (GuiType {mInfo.GuiType})");
					return;
				}
				else if(!mInfo.GuiType.DoesGuiTypeSoftwareControlOS())
				{
					Log.Write($"Drive Info not available for GuiType {mInfo.GuiType}");
					return;//can't access drives
				}
				// One line per fixed drive, e.g. 50,000,000,000 free of 200,000,000,000 prints
				// 25.0%.
				Log.Write(string.Join("\n", DriveInfo.GetDrives().Where(di => di.DriveType == DriveType.Fixed).Select(di =>
					string.Format("{0} ({1}) space available {2}/{3} {4:0.0}%", di.Name, di.VolumeLabel, di.AvailableFreeSpace, di.TotalSize,
						((double) di.AvailableFreeSpace/di.TotalSize)*100))));
			}
			catch (Exception e) { Log.Write(Log.Type.Error, string.Format("Failed to get DriveInfo: {0}", e)); }
		}

		private void OnDateChanged(object obj)
		{
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			{
				LogDriveInfo();
				CheckDriveSpace();
			});
		}

		private void CheckDriveSpace()
		{
			if (mInfo.GuiType.DoesGuiTypeSoftwareControlOS() && mInfo.GuiType != GuiTypes.KeylessEntry)
			{
				lock (mLock)
				{
					var drivesToCheck = DriveInfo.GetDrives().Where(di => di.DriveType == DriveType.Fixed);

					var lowSpaceDrives = new List<string>();
					foreach (var drive in drivesToCheck)
					{
						if (drive.AvailableFreeSpace <= MIN_FREE_SPACE)
						{
							// E.g. 1,234,000,000 free bytes show as 1.23 GB; a drive exactly at
							// the limit counts as low.
							lowSpaceDrives.Add($"{drive.Name} ({drive.VolumeLabel}) space available {drive.AvailableFreeSpace / 1000000000.0:0.00} GB");
							try
							{
								// A failed event-log save is only logged, so the other drives and
								// the overlay are still handled.
								mInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceLowDriveSpaceDetected(
									mInfo.EventInfo, $"{drive.Name} {drive.AvailableFreeSpace / 1000000000.0:0.00} GB ({drive.VolumeLabel})"));
							}
							catch (Exception e)
							{
								Log.Write(e);
							}
						}
					}

					//cancel old
					try
					{
						// The old overlay is cancelled on every check, even when no drive is low
						// now, so the warning goes away once space recovers.
						mLastOverlay?.HardCancel(OverlayFinishTypes.HardCancel);
						mLastOverlay = null;
					}
					catch (Exception e)
					{
						Log.Write(e);
					}

					if (lowSpaceDrives.Count > 0)
					{
						mLastOverlay = new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.DEVICE_LOW_DRIVE_SPACE, ConditionLocations.STRING_RESOURCE, string.Join(Environment.NewLine, lowSpaceDrives) + Environment.NewLine + GUIStrings.ContactTechSupport),
							mInfo, () => { mLastOverlay = null; });
						mLastOverlay.Launch();
					}
				}
			}
		}
	}
}
