/*
 * Brings one camera slot to its first result. It runs the camera bootloader, then waits for health
 * and calibration messages until they arrive or a timeout fires. In multi-camera mode the master
 * slot skips the bootloader and ends with CameraConfiguration once it connects or sends a
 * spontaneous message. Every path ends in FinishProcess, which hands at most one result per Start,
 * together with this instance, to the callback and then detaches the hardware handlers.
 * mBootLoaderWorking keeps hardware messages from being handled while the bootloader is running.
 */
using System;
using GuiShared.Device.Hardware.Boot;
using GuiShared.ViewModels;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class Initializer : IHardwareInitializer
    {
        public HardwareInterface HardwareInterface { get; private set; }
        public CameraHardwareSlots AssignedCameraSlot { get; private set; }
        public CameraHealthInfo HealthInfo { get; private set; }
        public CameraCalibrationData CalibrationInfo { get; private set; }

        public event Action<string, CameraHardwareSlots> StatusUpdatedAlt;
        public event Action<string> StatusUpdated;

        private readonly object mResultsLock = new object();
        /// <summary>
        /// Stored so that the timer, message and connection handlers, which all run later, can
        /// report through FinishProcess.
        /// </summary>
        private Action<ConditionInfo, Initializer> mCallback;
        private readonly FirmwareVersions mFirmwareVersions;

        private CameraBootloader mBootloader;
        private TimerWithStatusUpdate mTimeoutTimer;
        /// <summary>
        /// Set when a result is delivered. It is checked and set under mResultsLock, so when the
        /// timer, message and bootloader paths race, only the first result is reported.
        /// </summary>
        private volatile bool mResultsSent;

        /// <summary>
        /// The timeout is counted from the point the bootloader reports Success, not from power-up.
        /// </summary>
        public const int INITIAL_STATUS_AFTER_BOOT_TIMEOUT_MASTER_SECS = 20;  // Real-world experience has shown that the master may take up to ~18 seconds for its first status response
        public const int INITIAL_STATUS_AFTER_BOOT_TIMEOUT_OTHERS_SECS = 10;  // Real-world experience has shown that the others may take up to ~7 seconds for their first status response
        private readonly int mInitialTimeoutSeconds;
        /// <summary>
        /// While true, OnHardwareMessageReceived ignores every message. It is set before the
        /// bootloader starts and cleared when the bootloader reports.
        /// </summary>
        private bool mBootLoaderWorking;
        private readonly bool mMultipleCamsActive;

        public Initializer(FirmwareVersions versionInfo, HardwareInterface hw, bool multipleCamsActive, int? initialConnectionTimeoutSeconds = null)
        {
            mFirmwareVersions = versionInfo;
            HardwareInterface = hw;
            AssignedCameraSlot = hw.CameraSlot;
            mMultipleCamsActive = multipleCamsActive;

            // An explicit timeout wins; otherwise the master waits 20 s and the other slots 10 s.
            if (initialConnectionTimeoutSeconds.HasValue)
            {
                mInitialTimeoutSeconds = initialConnectionTimeoutSeconds.Value;
            }
            else
            {
                if (AssignedCameraSlot == CameraHardwareSlots.Master) mInitialTimeoutSeconds = INITIAL_STATUS_AFTER_BOOT_TIMEOUT_MASTER_SECS;
                else mInitialTimeoutSeconds = INITIAL_STATUS_AFTER_BOOT_TIMEOUT_OTHERS_SECS;
            }
        }

        /// <summary>
        /// Reports Fail only if no result was delivered yet, because FinishProcess ignores later
        /// calls; disposing during a run therefore hands the callback a Fail.
        /// </summary>
        public void Dispose()
        {
            FinishProcess(new ConditionInfo(ConditionCodes.Fail, ConditionLocations.Cameras));
            HardwareInterface = null;
        }

        /// <summary>
        /// Wraps a single-argument callback so the Initializer argument is dropped; a null callback
        /// is allowed.
        /// </summary>
        public void Start(Action<ConditionInfo> callback) => Start((x, y) => { callback?.Invoke(x); });

        public void Start(Action<ConditionInfo, Initializer> callback)
        {
            // Clearing the flag lets a later Start deliver a new result after an earlier run has
            // finished.
            mResultsSent = false;
            mCallback = callback; // Keep track for timer callback

            try
            {
                if (mMultipleCamsActive && AssignedCameraSlot == CameraHardwareSlots.Master)
                {
                    // If the socket is already connected, CameraConfiguration is reported at once
                    // without waiting for a connection event.
                    if (HardwareInterface.Connected)
                    {
                        mTimeoutTimer?.StopTimer();
                        FinishProcess(new ConditionInfo(ConditionCodes.CameraConfiguration, ConditionLocations.Cameras));
                    }
                    else
                    {
                        HardwareInterface.MessageReceived += OnHardwareMessageReceived;
                        // This handler is attached before StartConnecting, so a connection made
                        // as soon as it starts still raises it.
                        HardwareInterface.ConnectionChangedEvent += OnUnconfiguredCameraConnected;
                        HardwareInterface.StartConnecting();
                    }
                }
                else
                {
                    // The message handler is attached before the bootloader starts, but it ignores
                    // messages until OnBootloaderFinished clears mBootLoaderWorking.
                    HardwareInterface.MessageReceived += OnHardwareMessageReceived;
                    mBootLoaderWorking = true;
                    mBootloader = new CameraBootloader(HardwareInterface, mFirmwareVersions);
                    mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
                    mBootloader.Start(OnBootloaderFinished);
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                FinishProcess(new ConditionInfo(ConditionCodes.Fail, ConditionLocations.Cameras));
            }
        }

        /// <summary>
        /// A connection reports the slot as an unconfigured camera needing configuration, while a
        /// disconnect is only logged.
        /// </summary>
        private void OnUnconfiguredCameraConnected(ICommandExchanger exchanger, bool isConnected)
        {
            if (isConnected)
            {
                FinishProcess(new ConditionInfo(ConditionCodes.CameraConfiguration, ConditionLocations.UnconfiguredCamera));
            }
            else
            {
                Common.Log.Write("got unexpected connection status of FALSE from unconfigured");
            }
        }

        private void OnBootloaderStatusUpdated(string status)
        {
            StatusUpdatedAlt?.Invoke(status, AssignedCameraSlot);
            StatusUpdated?.Invoke(status);
        }

        /// <summary>
        /// A failed boot ends the process. A Success starts the wait for the first status report.
        /// </summary>
        private void OnBootloaderFinished(ConditionInfo result)
        {
            Common.Log.Write($"{AssignedCameraSlot}: {result.DevInfo()}");
            mBootLoaderWorking = false;
            // A failed boot result is passed on unchanged as the final result.
            if (result.Condition != ConditionCodes.Success)
            {
                FinishProcess(result);
            }
            else
                // Start timer for status report
            {
                // The timer runs for mInitialTimeoutSeconds, for example 20 s for the master, and
                // forwards its status text through StatusUpdatedAlt. OnStatusTimeoutExpired fires
                // if calibration data has not ended the run by then.
                mTimeoutTimer = new TimerWithStatusUpdate();
                mTimeoutTimer.StartTimer(mInitialTimeoutSeconds, "Waiting for status report", s => { StatusUpdatedAlt?.Invoke(s, AssignedCameraSlot); }, OnStatusTimeoutExpired);
            }
        }

        private void OnHardwareMessageReceived(HardwareCommands command, byte[] payload)
        {
            if (!mBootLoaderWorking)
            {
                // In multi-camera mode, a spontaneous message from the master ends the run with
                // CameraConfiguration.
                if (command == HardwareCommands.RESPONSE_SPONTANEOUS_MSG && mMultipleCamsActive && AssignedCameraSlot == CameraHardwareSlots.Master)
                {
                    mTimeoutTimer?.StopTimer();
                    FinishProcess(new ConditionInfo(ConditionCodes.CameraConfiguration, ConditionLocations.Cameras));
                }
                else if (command == HardwareCommands.CameraHealth)
                {
                    // One CameraHealthInfo is created on the first health message and reused, so
                    // later health messages update its fields instead of replacing it.
                    if (HealthInfo == null) HealthInfo = new CameraHealthInfo();
                    HealthInfo.ExtractFromHealthPayload(payload);
                }
                else if (command == HardwareCommands.ReportCalibrationData)
                {
                    // Calibration data ends a normal run. Only health received before it is
                    // checked, and with no health at all the run still reports Success.
                    CalibrationInfo = new CameraCalibrationData(payload, (int)AssignedCameraSlot);
                    mTimeoutTimer?.StopTimer();

                    if (HealthInfo != null)
                    {
                        var result = HealthInfo.CheckForHardInitFailure();
                        if (result.Condition == ConditionCodes.Success)
                        {
                            FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Cameras));
                        }
                        else
                        {
                            FinishProcess(result);
                        }
                    }
                    else
                    {
                        FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Cameras));
                    }
                }
            }
        }

        /// <summary>
        /// Runs its body once per Start under mResultsLock. The bootloader and timer are released
        /// before the callback so neither can report again, and the hardware handlers are removed
        /// after it. The callback runs while the lock is held, so a callback that finishes again on
        /// the same thread re-enters the lock and is ignored.
        /// </summary>
        private void FinishProcess(ConditionInfo result)
        {
            lock (mResultsLock)
            {
                if (!mResultsSent)
                {
                    mResultsSent = true;

                    if (mBootloader != null)
                    {
                        mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
                        mBootloader.Dispose();
                        mBootloader = null;
                    }

                    if (mTimeoutTimer != null)
                    {
                        mTimeoutTimer.Dispose();
                        mTimeoutTimer = null;
                    }

                    mCallback?.Invoke(result, this);

                    if (HardwareInterface != null)
                    {
                        HardwareInterface.MessageReceived -= OnHardwareMessageReceived;
                        HardwareInterface.ConnectionChangedEvent -= OnUnconfiguredCameraConnected;
                    }
                }
            }
        }

        /// <summary>
        /// Logs the dataset debug info, then reports the master as a CameraConfiguration condition
        /// and every other slot as MissingHardware.
        /// </summary>
        private void OnStatusTimeoutExpired()
        {
            mTimeoutTimer?.StopTimer();
            Common.Log.Write(HardwareInterface.GetDataSetDebugInfo());
            if (HardwareInterface.CameraSlot == CameraHardwareSlots.Master) FinishProcess(new ConditionInfo(ConditionCodes.CameraConfiguration, ConditionLocations.CameraModule));
            else FinishProcess(new ConditionInfo(ConditionCodes.MissingHardware, ConditionLocations.CameraModule));
        }
    }
}
