/*
 * Builds a toolbox's hardware interfaces one subsystem at a time and reports a single result
 * through the callback given to Start. The PI lock board initializer runs first. If it reports
 * board incompatibility, the legacy battery board (optional), the legacy lock board and the
 * cameras are queued; on PI success only the cameras are queued. OnInitializerFinished runs queued
 * steps one by one on background tasks and remembers the first failed step. When the last step was
 * the camera initializer, the camera interfaces are installed into the HAL and their settings are
 * checked against configuration. A mismatch is corrected by MaintenanceLocked, per-camera setting
 * commands, then Suspend, before the result is reported.
 */
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class Initializer : IHardwareInitializerExpanded
    {
        public event Action<string> StatusUpdated;
        
        /// <summary>
        /// Filled only from the PI lock board initializer's conditions, so callers see them as this
        /// initializer's own.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        private readonly IToolboxHAL mHardwareResult;
        private Action<ConditionInfo> mCallback;
        private FirmwareVersions mVersionInfo;
        private readonly WcfDeviceParameters mDeviceParameters;
        private readonly WcfConfig mDeviceConfig;
        /// <summary>
        /// Holds factories rather than instances, so each initializer is constructed only when its
        /// turn comes.
        /// </summary>
        private Queue<Func<IHardwareInitializer>> mInitializerQueue;
        /// <summary>
        /// The first non-success result among the queued steps; it replaces the last step's result
        /// when the queue finishes.
        /// </summary>
        private ConditionInfo mFirstStepFailure;

        public Initializer(IToolboxHAL buildTarget, WcfDeviceParameters deviceParameters, WcfConfig deviceConfig)
        {
            mHardwareResult = buildTarget;
            mDeviceParameters = deviceParameters;
            mDeviceConfig = deviceConfig;
        }

        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }

        /// <summary>
        /// Returns once the PI step has been launched; the outcome arrives later through the
        /// callback.
        /// </summary>
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mVersionInfo = new FirmwareVersions();
            Log.Write(mVersionInfo.LogInfo());

            StartLockBoardPiInitialization();
        }

        private void StartLockBoardPiInitialization()
        {
            ToolControlDevice.Hardware.LockBoard_PI.Initializer initializer =
                new ToolControlDevice.Hardware.LockBoard_PI.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters);
            initializer.StatusUpdated += OnInitializerStatusUpdated;

            // The lambda captures the initializer so the handler can unsubscribe from its status
            // events.
            initializer.Start((ConditionInfo x) =>
            {
                OnLockBoardPiInitializationResult(x, initializer);
            });
        }


        private void OnLockBoardPiInitializationResult(ConditionInfo result, IHardwareInitializerExpanded initializer)
        {
            if (initializer != null)
            {
                initializer.StatusUpdated -= OnInitializerStatusUpdated;
            }
            //Update additional conditions from the PI initialization initializer in
            //a way that is transparent to calling methods.
            AdditionalConditions.AddRange(initializer.AdditionalConditions);

            // The queue and the first-failure record are rebuilt here, once the PI result is
            // known.
            mInitializerQueue = new Queue<Func<IHardwareInitializer>>();
            mFirstStepFailure = null;
            if (result.Condition == ConditionCodes.FailedHardwareBoardCompatiblity)
            {
                //Don't build PI hardware, build legacy hardware.
                Log.Write($"Legacy hardware detected ... retrying");

                if (mDeviceParameters.RechargeableHardwareConfig != BatteryControlConfig.NoBatteriesOrUPS)
                {
                    mInitializerQueue.Enqueue(() => new ToolControlDevice.Hardware.BatteryControlBoard.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters.RechargeableHardwareConfig)); //battery control board is optional
                }
                mInitializerQueue.Enqueue(() => new ToolControlDevice.Hardware.LockBoard.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters));
                mInitializerQueue.Enqueue(() => new CameraInitializer(mVersionInfo));
            }
            else //PI hardware initialized, don't add legacy hardware init, but still need to add cameras
            {
                // Any PI failure other than incompatibility queues nothing. With the queue empty,
                // OnInitializerFinished reports that failure directly through FinishProcess.
                if (result.Condition == ConditionCodes.Success)
                {
                    mInitializerQueue.Enqueue(() => new CameraInitializer(mVersionInfo));
                }
            }

            // Passing null as the current step keeps the PI result out of mFirstStepFailure, and
            // either starts the first queued step or reports at once.
            OnInitializerFinished(result, null);
        }

        private void OnInitializerFinished(ConditionInfo result, IHardwareInitializer currentInitializer)
        {
            #region initializer checks and status updates
            if(currentInitializer != null)
            {
                currentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
                // Only queued steps, which have a non-null initializer, can set the first failure,
                // and the earliest one wins.
                if (mFirstStepFailure == null && result != null && result.Condition != ConditionCodes.Success)
                {
                    mFirstStepFailure = result;
                }
            }
            Log.Write(result);

            // The camera post-processing runs only when the last step was a CameraInitializer. Any
            // other final step reports its result. An earlier failed step's result takes precedence.
            if (mInitializerQueue.Count == 0)
            {
                CameraInitializer finalInitializer = currentInitializer as CameraInitializer;
                // Example: on legacy hardware the battery step fails, then the lock board and
                // cameras succeed. Result becomes the battery failure, and because the last step
                // was cameras, OnCameraInitializationResult still installs the camera interfaces
                // before reporting that failure.
                result = mFirstStepFailure ?? result;
                if (result != null && finalInitializer != null)
                {
                    OnCameraInitializationResult(result, finalInitializer);
                }
                else
                {
                    FinishProcess(result);
                }
                return;
            }
            //Delay between subsystem initialization.
            if (result?.Condition != ConditionCodes.Success)
                System.Threading.Thread.Sleep(2000);
            else
                System.Threading.Thread.Sleep(500);
            #endregion initializer checks and status updates

            IHardwareInitializer initializer = mInitializerQueue.Dequeue().Invoke();
            initializer.StatusUpdated += OnInitializerStatusUpdated;
            // Both the background error path and the step's own callback return to
            // OnInitializerFinished with this initializer. That advances the queue the same way in
            // either case.
            ThreadHelper.BackgroundTaskWithErrorCallback(
                ConditionLocations.TBOX_OnLockBoardPiInitializationResult, 
                (r) => OnInitializerFinished(r, initializer), 
                () => initializer.Start((res) => OnInitializerFinished(res, initializer)));

        }

        private void OnCameraInitializationResult(ConditionInfo result, CameraInitializer camInitializer)
        {
            // The camera interfaces are installed even when camera initialization failed, before
            // the result is checked.
            List<CameraHW> cams = camInitializer.InitializedCameraHardwareSet;

            mHardwareResult.CameraSetInterface = cams;
            mHardwareResult.StitchedImageProvider = new ImageStitcher(cams);
            mHardwareResult.CameraCalibrationDataSet = camInitializer.CameraCalibrationDataSet;
            mHardwareResult.ToolDetectEventProvider = new ToolDetectAggregator(cams);

            // Only a successful camera result goes on to the settings check; any other result is
            // reported as is.
            if(result.Condition == ConditionCodes.Success)
            {
                //check camera operational options and image storage options are set correctly, correct if needed
                //the PI Lockboard puts configured options in the registry to be used automatically on intializationf of the cameras but there is no way to set the operational options
                //we don't want to set magnification to default every startup, so only correct if needed.
                Log.Write("Checking camera data results for correct settings");
                CheckForCorrectSettings(mHardwareResult.CameraCalibrationDataSet, camInitializer.CameraHealthDataSet);
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void CheckForCorrectSettings(List<CameraCalibrationData> calDataSet, List<ToolControlDevice.Hardware.CameraBoard.CameraHealthInfo> healthDataSet)
        {
            var configuredImageOptions = mDeviceConfig.GetImageStorageOptions();
            // A single camera whose image options differ from the configured storage options is
            // enough to trigger correction.
            bool imageOptionsIncorrect = calDataSet.Any(ccd => ccd.ImagesToSend != configuredImageOptions);

            // Compares each camera's ZoomID flag with the configured ZoomIDEnabled; a mismatch in
            // either direction counts.
            bool opOptionsIncorrect = healthDataSet.Any(hds => 
                (hds.OptionsEnabled.HasFlag(CameraHealthInfo.CameraOperationalOptions.ZoomID) != mDeviceParameters.ZoomIDEnabled));

            if (imageOptionsIncorrect || opOptionsIncorrect)
            {
                Log.Write(Log.Type.Warning, "Cameras required setting correction: " + (imageOptionsIncorrect ? "image options" : string.Empty) + " " + (opOptionsIncorrect ? "operating options" : string.Empty));
                SendMaintenanceLockedCommand();
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CameraInitializer_InitializeSecondStep));
            }
        }

        private void SendMaintenanceLockedCommand()
        {
            // MaintenanceLocked is set before the settings commands are sent, and their sending
            // waits on this mode change succeeding.
            mHardwareResult.SendSetSystemMode(SystemModes.MaintenanceLocked, OnPutCamerasInMaintenanceLockedResult);
        }
        private void OnPutCamerasInMaintenanceLockedResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                SendCorrectCameraSettings();
            }
            else
            {
                // IncorrectSystemMode maps to FailedCameraOperationNotStarted; every other failure
                // maps to FailedBecauseCamerasIncorrectlyConfigured.
                FinishProcess(new ConditionInfo(result == CommandResults.IncorrectSystemMode ? ConditionCodes.FailedCameraOperationNotStarted : ConditionCodes.FailedBecauseCamerasIncorrectlyConfigured, 
                                                ConditionLocations.CameraInitializer_OnPutCamerasInMaintenanceLockedResult));
            }
        }

        private void SendCorrectCameraSettings()
        {
            // Builds one command queue per camera, each sending both the image-options and the
            // operational-options command. The combined result goes to
            // OnSendCorrectCameraSettingsResult.
            new MultiHardwareCommandQueues(mHardwareResult.CameraSetInterface
                .Select(
                    cam => new HardwareCommandQueue(cam, 
                                                    ConditionLocations.CameraInitializer_SendCorrectCameraSettings, 
                                                    new List<IHardwareCommandProvider>() { new SetAuditImageOptionsCommand(mDeviceConfig.GetImageStorageOptions(), false, null), new SetCameraOperationalOptionsCommand(mDeviceParameters.ZoomIDEnabled, null, null) },
                                                    100)).ToList(),
                OnSendCorrectCameraSettingsResult);
        }

        private void OnSendCorrectCameraSettingsResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                SendIdleCommand();
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void SendIdleCommand()
        {
            // Suspend takes the system out of MaintenanceLocked once the settings have been
            // applied.
            mHardwareResult.SendSetSystemMode(SystemModes.Suspend, OnReturnCamerasToIdleResult);
        }
        private void OnReturnCamerasToIdleResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CameraInitializer_InitializeSecondStep));
            }
            else
            {
                // A failed return to Suspend is reported as a configuration failure even though
                // the settings commands succeeded.
                FinishProcess(new ConditionInfo(ConditionCodes.FailedBecauseCamerasIncorrectlyConfigured, ConditionLocations.CameraInitializer_OnReturnCamerasToIdleResult));
            }
        }

        /// <summary>
        /// Every path ends here, and the callback is invoked once with the final result, which may
        /// be null.
        /// </summary>
        private void FinishProcess(ConditionInfo result)
        {
            Log.Write(" Toolbox Initializer complete, reporting results " + result?.DevInfo());

            mCallback?.Invoke(result);
        }
    }

}
