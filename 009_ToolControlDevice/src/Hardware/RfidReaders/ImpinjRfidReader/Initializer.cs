/*
 * Connects to an Impinj reader at a configurable IP address, then configures it and installs it on
 * the portal HAL. Start runs the whole sequence on the calling thread. It retries the connection
 * every 5 seconds while an 80-second timer runs. The timer both sends progress text through
 * StatusUpdated and, when it expires, ends the retry loop. After a connection, the reader is set
 * up and assigned, together with an ImpinjAndonController that wraps it. The outcome is reported
 * through the callback given to Start.
 */
using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Portal;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader
{
    public class Initializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private Action<ConditionInfo> mCallback;

        private ITagReader mReader;

        private readonly int mTagScanTimeMilliSecs;

        /// <summary>
        /// OnConnectingTimeoutExpired clears this flag while the connect loop reads it. Volatile
        /// makes sure the loop sees the change.
        /// </summary>
        private volatile bool mContinueConnecting = true;

        private readonly IPortalHAL mPortalHAL;
        private TimerWithStatusUpdate mTimeoutTimer;

        private readonly string mReaderIpAddress;
        private readonly string mSerializedReaderConfig;

        public Initializer(IPortalHAL hal, 
                            int tagScanTimeMilliSecs, 
                            String serializedReaderConfig,
                            string ipAddress = "172.17.2.40")
        {
            this.mReaderIpAddress = ipAddress;
            this.mPortalHAL = hal;
            this.mTagScanTimeMilliSecs = tagScanTimeMilliSecs;
            this.mSerializedReaderConfig = serializedReaderConfig;
        }


        /// <summary>
        /// Stores the callback before connecting, because TryConnectTagReader and
        /// ConfigureTagReader report their results through it.
        /// </summary>
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            TryConnectTagReader();
        }

        private void TryConnectTagReader()
        {
            // If each Connect fails quickly, 80 s with 5 s sleeps gives about 16 attempts. The
            // flag is only checked between attempts, so a slow Connect can run past the timeout.
            var overallTimeoutSecs = 80;
            var secBetweenConnectTries = 5;
            var connected = false;
            // Keepalives are requested only on the first attempt. After any failure, later
            // attempts pass false.
            var trySetEnableKeepalives = true;

            mTimeoutTimer = new TimerWithStatusUpdate();
            mTimeoutTimer.StartTimer(overallTimeoutSecs, 
                        LocalizedText.GUIStrings.Connecting
                            + ": " + LocalizedText.GUIStrings.RfidReader, 
                        s => StatusUpdated?.Invoke(s), 
                        OnConnectingTimeoutExpired);

            while (!connected && mContinueConnecting)
            {
                var reader = new ImpinjTagReader(mReaderIpAddress);
                if (reader.Connect(trySetEnableKeepalives) == ConditionCodes.Success)
                {
                    connected = true;
                    mReader = reader;
                }
                else
                {
                    // From here on, retries connect without asking for keepalives.
                    trySetEnableKeepalives = false;

                    // A delay is needed before disposing and trying to connect anew
                    reader.Dispose();
                    System.Threading.Thread.Sleep(secBetweenConnectTries * 1000);
                }
            }

            // The timer is stopped and disposed on both success and timeout. It is then set to
            // null so that a late timeout callback, which uses ?., does not touch a disposed
            // timer.
            if (mTimeoutTimer != null)
            {
                mTimeoutTimer?.StopTimer();
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }

            if (connected)
            {
                Common.Log.Write(mReader.GetReaderInfo());
                ConfigureTagReader();
            }
            else
            {
                // A timeout is reported as ReaderStatusError, with the reader's IP address as the
                // detail.
                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.ReaderStatusError,
                                            ConditionLocations.RfidRemoteCommandInterface,
                                            mReaderIpAddress));
            }
        }

        /// <summary>
        /// Runs when the timer expires. Clearing the flag makes the loop stop after its current
        /// attempt or sleep, and the status text names the address that could not be reached.
        /// </summary>
        void OnConnectingTimeoutExpired()
        {
            mTimeoutTimer?.StopTimer();
            mContinueConnecting = false;
            StatusUpdated?.Invoke(LocalizedText.GUIStrings.Timeout
                    + ": " + LocalizedText.GUIStrings.RfidReader + "\n" + mReaderIpAddress);
        }


        /// <summary>
        /// The region is set before the serialized configuration. The HAL gets the reader and andon
        /// controller only after both steps succeed. Any exception leaves the HAL unchanged and
        /// reports InconsistentState.
        /// </summary>
        private void ConfigureTagReader()
        {
            try
            {
                StatusUpdated?.Invoke(LocalizedText.GUIStrings.Initializing + ": " + LocalizedText.GUIStrings.RfidReader + " " + LocalizedText.GUIStrings.Settings);
                mReader.ConfigureRegion();
                mReader.SetConfiguration(mSerializedReaderConfig);

                mPortalHAL.TagReaderInterface = mReader;
                mPortalHAL.AndonInterface = new ImpinjAndonController(mReader);

                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.Success,
                                            ConditionLocations.ImpinjConfigSettings,
                                            null));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);

                mCallback?.Invoke(new ConditionInfo(
                                            ConditionCodes.InconsistentState,
                                            ConditionLocations.ImpinjConfigSettings,
                                            null));
            }
        }
    }
}
