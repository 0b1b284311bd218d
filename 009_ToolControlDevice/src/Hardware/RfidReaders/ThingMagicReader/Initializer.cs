/*
 * Connects to a ThingMagic reader at a fixed address and retries for a limited time. It then
 * applies the region, the serialized settings and the scan time, and installs the reader on the
 * locker HAL. Start runs all of this on the calling thread. Progress goes out through
 * StatusUpdated, and the final condition is passed to the callback given to Start.
 */
using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RfidReaders.ThingMagicReader
{
    public class Initializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private Action<ConditionInfo> mCallback;

        private const string TAG_READER_IP_ADDRESS = "172.17.2.30";

        private ITagReader mReader;

        private readonly int mTagScanTimeMilliSecs;

        private string mSerializedReaderConfig;

        private readonly ILockerHAL mLockerHAL;

        public Initializer(ILockerHAL hal, int tagScanTimeMilliSecs, String serializedReaderConfig)
        {
            this.mLockerHAL = hal;
            this.mTagScanTimeMilliSecs = tagScanTimeMilliSecs;
            this.mSerializedReaderConfig = serializedReaderConfig;
        }


        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            TryConnectTagReader();
        }

        private void TryConnectTagReader()
        {
            StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.RfidReader);

            // Only sleep time is added to the counter, not the time spent inside TryConnect. Each
            // failure adds 10000, so after 8 failures the total reaches 80000 and the loop ends.
            // That means at most 8 attempts, taking 80 s plus however long the connect calls took.
            var maxMillisecondsToTry = 80000;
            var msBetweenTries = 10000;
            var totalMillisecondsLapsed = 0;
            bool connected = false;
            while (!connected && totalMillisecondsLapsed < maxMillisecondsToTry)
            {
                var reader = new TagReader();
                if (reader.TryConnect(TAG_READER_IP_ADDRESS) == ConditionCodes.Success)
                {
                    connected = true;
                    mReader = reader;
                }
                else
                {
                    // A failed reader is disposed before the next attempt, and every attempt
                    // creates a new TagReader.
                    reader.Dispose();
                    System.Threading.Thread.Sleep(msBetweenTries);
                    totalMillisecondsLapsed += msBetweenTries;
                }
            }

            if (connected)
            {
                Common.Log.Write(mReader.GetReaderInfo());
                ConfigureTagReader();
            }
            else
            {
                // On timeout the result is ReaderStatusError with no detail, unlike the Impinj
                // initializer, which passes the address.
                StatusUpdated?.Invoke(LocalizedText.GUIStrings.Timeout + ": " + LocalizedText.GUIStrings.RfidReader);
                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.ReaderStatusError,
                                            ConditionLocations.RenciRemoteCommandInterface,
                                            null));
            }
        }


        /// <summary>
        /// The order matters. MilliSecsToScan writes into the settings object that SetConfiguration
        /// stores only at its end, so it has to come after SetConfiguration. The HAL is assigned
        /// last, so a failure in any earlier step leaves it untouched.
        /// </summary>
        private void ConfigureTagReader()
        {
            try
            {
                StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.RfidReader + " " + LocalizedText.GUIStrings.Settings);
                mReader.ConfigureRegion();
                mReader.SetConfiguration(mSerializedReaderConfig);
                // This replaces the DefaultScanTimeMsecs that came from the serialized config or
                // from the defaults.
                mReader.MilliSecsToScan = mTagScanTimeMilliSecs;

                mLockerHAL.TagReaderInterface = mReader;
                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.Success,
                                            ConditionLocations.RFIDConfigSettings,
                                            null));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);

                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.InconsistentState,
                                            ConditionLocations.RFIDConfigSettings,
                                            null));
            }
        }
    }
}
