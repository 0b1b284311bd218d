using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using Common.Timers;
using Database.ChangeLogging;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;


namespace GuiShared.BadgeScanners
{
	public class RFIDeasBadgeScanner : IDisposable
	{
		#region Static, Const, and Readonly members

		private const int LOGIN_POLL_TIMER_INTERVAL_MILLISECONDS = 250;
		private const int LOGIN_POLL_TIMER_AFTER_DATA_INTERVAL_MILLISECONDS = 1500;

		private const int USB_BUFFER_MAX_SIZE_BYTES = 32;
		private const int LEGACY_USB_BUFFER_MAX_SIZE_BYTES = 16;

		private readonly object mApiLock = new object();
		private readonly object mBadgeFormatterLock = new object();
		private readonly IDisplayManagerBase mInfo;
		#endregion

		#region Members

		private BadgeFormatter mBadgeFormatter;
		private WcfBadgeScannerFormat mBadgeFormatInfo;

		private bool mDeviceDoesNotSupportGetID32;
		private IRFIdeasHw mHardwareInterface;
		private bool mHasShownConfigFailureError;
		private OneShotTimer mReaderPollingTimer;

		private readonly bool mReaderIsAlwaysOn;

		private bool mLastReadWasError;
		private int mDeviceCount;

		private short mActiveDeviceIndex;
		/// <summary>If non-zero, bypass the normal process and always interpret data
		/// from the scanner with this ID as the secondary/badge-ins scanner</summary>
		public int SecondaryScannerId
		{
			get => mSecondaryScannerId;
			set
			{
				mSecondaryScannerId = value;
				mSecondaryScannerIndex = mDeviceIdList?.IndexOf(mSecondaryScannerId) ?? -1;
			}
		}
		private int mSecondaryScannerId;

		private readonly List<int> mDeviceIdList = new List<int>();

		private int mSecondaryScannerIndex = -1;

		/// <summary>Number of scanners identified by the scanner library, including kiosk & badge-ins</summary>
		public int NumScannersAvailable => mDeviceCount;
		/// <summary>True if a scanner exist with an ID matching SecondaryScannerId</summary>
		public bool SecondaryScannerIdentified => mDeviceIdList?.Contains(SecondaryScannerId) ?? false;
		/// <summary>Get a list of all scanners (by ID) the scanner library identified</summary>
		public List<int> ConnectedDeviceIds => mDeviceIdList.ToList();

		private string mLastBadgeData;

		#endregion

		#region Construction/Destruction
		public RFIDeasBadgeScanner(IDisplayManagerBase info, bool readerAlwaysOn = true,
			WcfBadgeScannerFormat badgeFormatInfo = null, int expectedSecondaryDeviceId = -1)
		{
			mBadgeFormatInfo = badgeFormatInfo;
			mReaderIsAlwaysOn = readerAlwaysOn;
			mBadgeFormatter = null;
			SecondaryScannerId = expectedSecondaryDeviceId;
			mInfo = info;
			mInfo.EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<Events.UserScanRequestEvent>().Subscribe(OnUserScanRequestEvent, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<Events.BadgeFormatFileDownloaded>().Subscribe(OnBadgeFormatFileDownloaded, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);

			if (mReaderIsAlwaysOn)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					lock (mApiLock)
						Initialize();
				});
			}
		}

		private void Initialize()
		{
			bool attemptConnect()
			{
				Log.Write("PcProx library version: " + mHardwareInterface.GetLibraryVersion());

				int connectRetries = mReaderIsAlwaysOn ? 3 : 1;
				bool connected = false;

				while (!connected && (connectRetries-- > 0))
				{
					connected = ConnectToReader();
				}

				if (connected)
				{
					mReaderPollingTimer = new OneShotTimer(OnReaderPollingTimerElapsed, LOGIN_POLL_TIMER_INTERVAL_MILLISECONDS);
					RestartPollTimer(false);
				}

				return connected;
			}


			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				if (System.Diagnostics.Debugger.IsAttached)
				{
					Log.Write("Debugger running in linux ... we haven't figured this out yet so just do nothing");
					return;
				}

				mHardwareInterface = new RFIDeasPcProxLinux();
				if (attemptConnect())
				{
					Log.Write("RFIdeas badge reader connected with linux library");
				}
				else
				{
					Log.Write("Failed to initialize badge scanner");
				}

				return;
			}

			mHardwareInterface = new RFIdeasPcProxApi();
			if (attemptConnect())
				Log.Write("RFIdeas badge reader connected with modern DLL");
			else
			{
				Log.Write("RFIdeas badge reader NOT connected with modern DLL, retrying with legacy DLL");
				if (RFIDeasPcProxLegacy.IsLibraryPresent())
				{
					mHardwareInterface = new RFIDeasPcProxLegacy();

					if (attemptConnect())
						Log.Write("RFIdeas badge reader connected with legacy DLL");
					else
						Log.Write("Failed to initialize badge scanner");
				}
				else
				{
					Log.Write("Legacy DLL not found; Failed to initialize badge scanner");
				}
			}
		}
		#endregion

		#region Event Handlers

		private void OnUserScanRequestEvent(bool isStarting)
		{
			if (!mReaderIsAlwaysOn)
			{
				lock (mApiLock)
				{
					if (isStarting)
					{
						Initialize();
					}
					else
						StopReadingBadges();
				}
			}
		}

		private void OnServiceParametersUpdated(WcfServiceParameters update)
		{
			if (update?.BadgeScannerFormat == null)
				return;

			if (!update.BadgeScannerFormat.Active && !(mBadgeFormatInfo?.Active ?? false))
				return;

			if (!update.BadgeScannerFormat.Active)
			{
				mBadgeFormatInfo = update.BadgeScannerFormat;
				lock (mBadgeFormatterLock)
					mBadgeFormatter = null;
			}
			else
			{
				if (mBadgeFormatInfo == null || update.BadgeScannerFormat.ConfigFileTimeStamp != mBadgeFormatInfo.ConfigFileTimeStamp)
				{
					mBadgeFormatInfo = update.BadgeScannerFormat;
					if (CheckForConfigFilePath() != null)
						OnBadgeFormatFileDownloaded(null);
				}
				else if (mBadgeFormatInfo.UseStringFormatting != update.BadgeScannerFormat.UseStringFormatting)
				{
					mBadgeFormatInfo = update.BadgeScannerFormat;
					if (update.BadgeScannerFormat.UseStringFormatting)
					{
						if (CheckForConfigFilePath() != null)
							OnBadgeFormatFileDownloaded(null);
					}
					else
					{
						lock (mBadgeFormatterLock)
							mBadgeFormatter = null;
					}
				}
			}
		}
		#endregion

		#region Methods

		private void StopReadingBadges()
		{
			if (mReaderPollingTimer != null)
			{
				mReaderPollingTimer.Dispose();
				mReaderPollingTimer = null;
			}

			try
			{
				if (mHardwareInterface != null)
				{
					Log.Write("Disconnecting from card reader");
					mHardwareInterface.Disconnect();
					Log.Write("Disconnected from card reader");
				}
			}
			catch (Exception)
			{
				try
				{
					mHardwareInterface.Disconnect();
					Log.Write("Disconnected from card reader");
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}
		}

		public void Dispose()
		{
			mInfo.EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
			mInfo.EventManager.GetEvent<Events.UserScanRequestEvent>().Unsubscribe(OnUserScanRequestEvent);
			mInfo.EventManager.GetEvent<Events.BadgeFormatFileDownloaded>().Unsubscribe(OnBadgeFormatFileDownloaded);

			lock (mApiLock)
				StopReadingBadges();
		}

		private string CheckForConfigFilePath()
		{
			string configPath = null;

			if (mBadgeFormatInfo?.Active ?? false)
			{
				configPath = new FileTypesLocator(
					new WcfFileTransferRequest { Type = FileTypes.BadgeScannerConfig, StartTime = mBadgeFormatInfo.ConfigFileTimeStamp }
					).FullPath;
				if (!System.IO.File.Exists(configPath))
				{
					Log.Write(Log.Type.Error, "Badge config file not found at " + configPath);
					if (mInfo.GuiType == GuiTypes.Kiosk)
					{
						try
						{
							new BadgeScannerConfigFileGetter(mBadgeFormatInfo, mInfo).Execute();
						}
						catch (Exception ex)
						{
							Log.Write(ex);
							configPath = null;
							mBadgeFormatter = null; // happens on 2nd+ poll after new format is activated
						}
					}
					else
					{
						new FileTransferGuiRequester(new WcfFileTransferRequest
						{
							Type = FileTypes.BadgeScannerConfig,
							StartTime = mBadgeFormatInfo.ConfigFileTimeStamp,
							DownloadFromService = true
						}, -1).ManageUpdate(new LogInfo(mInfo.DbConnectionString), mInfo.EventManager);
						configPath = null;
						mBadgeFormatter = null; // happens on 2nd+ poll after new format is activated
					}
				}

				// Card Manager supports a path of up to 259 characters
				// But RFideasU2k.dll returns error 12 (BufferTooSmallReturnIdNum) if the path is longer than 255 characters
				if ((configPath?.Length ?? 0) > 255)
				{
					Log.Write(Log.Type.Error, $"Badge config file path length of {configPath.Length} exceeds maximum value of 255: {configPath} ");
					configPath = null;
					mBadgeFormatter = null; // happens on 2nd+ poll after new format is activated
				}
			}
			else
				mBadgeFormatter = null; // happens on 2nd+ poll after new format is activated
			return configPath;
		}

		private bool ConnectToReader()
		{
			try
			{
				mDeviceCount = 0;
				mSecondaryScannerIndex = -1;
				mActiveDeviceIndex = 0;

				if (mHardwareInterface.Connect())
				{
					var configPath = CheckForConfigFilePath();
					mDeviceCount = mHardwareInterface.GetDeviceCount();
					mLastReadWasError = false;

					mDeviceIdList.Clear();
					for (int i = 0; i < mDeviceCount; ++i)
					{
						mHardwareInterface.SetActiveDevice((short)i);
						if (configPath != null)
						{
							var loaded = mHardwareInterface.LoadConfigFromFile(configPath);
							Log.Write("load badge config from file: " + (loaded ? "success" : "failed"));
							if (!loaded)
							{
								if (!mHasShownConfigFailureError || !mReaderIsAlwaysOn)
								{
									mHasShownConfigFailureError = true;

									ConditionInfo error;
									if (!mHardwareInterface.SupportsLoadConfigFromFile)
										error = new ConditionInfo(ConditionCodes.BadSwitchLogic, ConditionLocations.Host, "Custom badge formatting not compatible with legacy driver.  Contact technical support.");
									else
										error = new ConditionInfo(ConditionCodes.AlertCondition, ConditionLocations.Host, "Badge reader failed to load custom config.  Contact technical support.");
									new ErrorMessageOverlayVM(error, mInfo).Launch();
								}
							}
						}
						LogCardConfigurationSettings();

						int deviceId = mHardwareInterface.GetDeviceUserID();
						if (mDeviceCount > 1) // multiple scanners connected - making sure all have a unique ID
						{
							if ((deviceId == 0) || mDeviceIdList.Contains(deviceId))
							{
								Random r = new Random();
								short newDeviceId = 0;
								do
								{
									newDeviceId = (short)r.Next(Int16.MaxValue);
								} while ((newDeviceId == 0) || mDeviceIdList.Contains(newDeviceId));
								
								Log.Write(string.Format("Writing LUID: prev {0}, new {1}", deviceId, newDeviceId));
								mHardwareInterface.SetDeviceUserID(newDeviceId);
								Log.Write("Writing LUID complete");
								
								deviceId = newDeviceId;
							}
						}
						mDeviceIdList.Add(deviceId);
						if (deviceId == SecondaryScannerId)
						{
							mSecondaryScannerIndex = i;
							Log.Write(string.Format("Connected to expected secondary scanner LUID: {0}", deviceId));
						}
						else
						{
							Log.Write(string.Format("Connected to card reader LUID: {0}", deviceId));
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				if (!mLastReadWasError)
				{
					mLastReadWasError = true;
					Log.Write(ex);
				}
			}
			return false;
		}

		private void LogCardConfigurationSettings()
		{
			var logString = new StringBuilder();
			try
			{
				logString.Append(mHardwareInterface.GetGeneralDeviceLogInfo());

				//Get the Part Number
				StringBuilder partNumberChars = new StringBuilder();
				try
				{
					for (ushort i = 0; i < 127; ++i)
					{
						var c = mHardwareInterface.GetPartNumberChar(i);
						if (c == (char)0)
						{
							break;
						}

						partNumberChars.Append(c);
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
				logString.Append($"PN: {partNumberChars}; ");
				if (partNumberChars.Length == 0)
				{
					mDeviceDoesNotSupportGetID32 = true;
				}
				else
					mDeviceDoesNotSupportGetID32 = false;

				var useFormat = mBadgeFormatInfo?.UseStringFormatting ?? false;
				mHardwareInterface.LogReaderConfigInfo(useFormat, logString);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			finally
			{
				Log.Write(logString.ToString());
			}
		}

		private void OnReaderPollingTimerElapsed()
		{
			try
			{
				lock (mApiLock)
				{
					PollBadgeReader();
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		private void RestartPollTimer(bool useExtendedTime)
		{
			if (mReaderPollingTimer != null)
			{
				var delayMS = useExtendedTime ? LOGIN_POLL_TIMER_AFTER_DATA_INTERVAL_MILLISECONDS : LOGIN_POLL_TIMER_INTERVAL_MILLISECONDS;
				mReaderPollingTimer.Start(delayMS);
			}
		}

		private void PollBadgeReader()
		{
			bool handledEvent = false;
			try
			{
				if (mDeviceCount > 1)
				{
					++mActiveDeviceIndex;
					if (mActiveDeviceIndex >= mDeviceCount)
						mActiveDeviceIndex = 0;
					mHardwareInterface.SetActiveDevice(mActiveDeviceIndex);
				}
				else
					mActiveDeviceIndex = 0;

				if (CheckForAndClearBadgeReaderError())
				{
					handledEvent = true;
				}
				else
				{
					var badgeData = CheckForBadgeData();
					if (badgeData != null)
					{
						var sourceInfo = (mActiveDeviceIndex == mSecondaryScannerIndex) ? UserScanSources.BadgeReaderSecondary : UserScanSources.RfIdeasBadgeReader;
						mInfo.EventManager.GetEvent<Events.UserScanReceivedEvent>().Publish(
							new UserScanData(badgeData, sourceInfo, mDeviceIdList[mActiveDeviceIndex], badgeData == mLastBadgeData));
						handledEvent = true;
					}

					mLastBadgeData = badgeData;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}

			RestartPollTimer(handledEvent);
		}

		private bool CheckForAndClearBadgeReaderError()
		{
			var val = mHardwareInterface.GetLastLibraryError();
			if ((val != 0) || mLastReadWasError)
			{
				if (!mLastReadWasError)
				{
					mLastReadWasError = true;
					Log.Write(Log.Type.Error, $"Badge scanner failure, code 0x{val:X8}");
				}

				// communication with the device has been lost.  Try to reconnect.
				lock (mApiLock)
					ConnectToReader();

				return true;
			}

			return false;
		}

		private string CheckForBadgeData()
		{
			int numBits;

			if (mBadgeFormatInfo == null || mDeviceDoesNotSupportGetID32)
			{
				numBits = mHardwareInterface.GetIdNumBitsLegacy(LEGACY_USB_BUFFER_MAX_SIZE_BYTES);
			}
			else
			{
				numBits = mHardwareInterface.GetIdNumBits(USB_BUFFER_MAX_SIZE_BYTES);
			}

			if (numBits > 0)
			{
				int numBytes = (numBits / 8);
				if ((numBits & 0x7) > 0)
				{
					++numBytes;
				}

				byte[] bytes = new byte[numBytes];
				for (short i = 0; i < numBytes; ++i)
				{
				    bytes[i] = mHardwareInterface.GetIdByte(i);
				}

				lock (mBadgeFormatterLock)
				{
					if (mBadgeFormatter == null)
					{
						return string.Join("", bytes.Reverse().Select(b => b.ToString("X2")));
					}

					return mBadgeFormatter.GetFormattedBadge(bytes, numBits);
				}
			}

			return null;
		}


		private void OnBadgeFormatFileDownloaded(object _)
		{
			if (mReaderIsAlwaysOn)
			{
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					Log.Write("Badge format file downloaded, re-initializing badge reader");
					StopReadingBadges();
					Initialize();
				});
			}
		}
		#endregion
	}
}
