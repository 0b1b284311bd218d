using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Used in newly asynchronous camera initialization.
    /// Add methods where we need to initialize a camera.
    /// Provide a callback and wait for it.
    /// </summary>
    public class CameraInitializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private Action<ConditionInfo> mCallback;
        private readonly FirmwareVersions mFirmwareVersions;
        private readonly object mResultsLock = new object();
        private volatile bool mResultsSent;
        private readonly List<CameraBoard.Initializer> mCameraInitializers = new List<CameraBoard.Initializer>();
        
        // We have to keep track of these while some of the cameras are still polling
        private List<CameraInitStatus> mLastReportedCameraStatuses;
        private CameraCalibrationData mFirstReportedCalibrationData;
        private int mSuccessfulCamerasReported = 0;
        
        public List<CameraHW> InitializedCameraHardwareSet = new List<CameraHW>();
        public List<CameraCalibrationData> CameraCalibrationDataSet;
        public List<CameraHealthInfo> CameraHealthDataSet;

        public CameraInitializer(FirmwareVersions versionInfo)
        {
            mFirmwareVersions = versionInfo;
        }

        /// <summary>
        /// Starts the initializer.
        /// </summary>
        /// <param name="callback">Provides results somewhere.</param>
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mLastReportedCameraStatuses = new List<CameraInitStatus>();

            // Every enum value gets a status entry, including Unconfigured, which starts hidden and
            // is not waited for. Master gets an entry but no initializer yet.
            foreach (CameraHardwareSlots camSlot in Enum.GetValues(typeof(CameraHardwareSlots)).Cast<CameraHardwareSlots>().ToList())
            {
                var camStatus = new CameraInitStatus(camSlot);
                mLastReportedCameraStatuses.Add(camStatus);
                
                // The master will be processed later
                if (camSlot == CameraHardwareSlots.Master)
                {
                    camStatus.UpdateStatus(GUIStrings.WaitingForOtherCameras);
                    continue;
                }

                AddInitializer(camSlot);
            }
        }

        private void AddInitializer(CameraHardwareSlots camSlot)
        {
            var i = new CameraBoard.Initializer(mFirmwareVersions, new HardwareInterface(camSlot), false);
            mCameraInitializers.Add(i);
            i.StatusUpdatedAlt += OnCameraInitializerStatusUpdated;
            i.Start(OnCameraInitializerResultReported);
        }

        private void UpdateStatusAllCameras()
        {
            var mergedString = string.Join("\n",
                mLastReportedCameraStatuses.Where(s => s.ShowStatus && s.LastStatus != null)
                    .Select(s => s.LastStatus));
                                           
            StatusUpdated?.Invoke(mergedString);
        }

        /// <summary>
        /// Receives status notifications from each camera initializer and
        /// sends it to anything registered for StatusUpdated.
        /// </summary>
        private void OnCameraInitializerStatusUpdated(string status, CameraHardwareSlots slot)
        {
            // Events coming out of order
            // Breaks control flow and causes problems
            lock (mResultsLock)
            {
                // Broken cameras can polluted events which are coming in while shutting down
                if (!mResultsSent)
                {
                    // This throws if the slot has no status entry. Every CameraHardwareSlots value
                    // gets one in Start.
                    var stat = mLastReportedCameraStatuses.First(s => s.CameraSlot == slot);
                    stat.UpdateStatus(status);
                    UpdateStatusAllCameras();
                }
            }
        }

        /// <summary>
        /// Receives result notifications from each camera initializer and
        /// waits for all of them to finish before reporting its results.
        /// </summary>
        private void OnCameraInitializerResultReported(ConditionInfo result, CameraBoard.Initializer sender)
        {
            // Events coming out of order
            // Breaks control flow and causes problems
            lock (mResultsLock)
            {
                // Broken cameras can pollute events which are coming in while shutting down
                if (!mResultsSent)
                {
                    ProcessInitResult(result, sender);
                }
            }
        }

        private void MarkCameraAsIgnore(CameraHardwareSlots slot)
        {
            var stat = mLastReportedCameraStatuses.First(s => s.CameraSlot == slot);
            stat.ShowStatus = false;
            stat.WaitingForResults = false;
        }

        private void ProcessInitResult(ConditionInfo result, CameraBoard.Initializer sender)
        {
            var camStatus = mLastReportedCameraStatuses.First(s => s.CameraSlot == sender.AssignedCameraSlot);

            camStatus.UpdateStatus(result.Condition.ToString());
            camStatus.WaitingForResults = false;
            camStatus.ReportedResult = result;

            if (result.Condition == ConditionCodes.Success)
            {
                mSuccessfulCamerasReported++;
                if (mFirstReportedCalibrationData == null)
                {
                    mFirstReportedCalibrationData = sender.CalibrationInfo;
                    // The first Success camera decides the system size. In a four-camera system,
                    // Camera4 and Camera5 are never waited for or shown, and Caboose is labelled
                    // as camera 4.
                    if (mFirstReportedCalibrationData.NumSystemCameras == 4)
                    {
                        MarkCameraAsIgnore(CameraHardwareSlots.Camera4);
                        MarkCameraAsIgnore(CameraHardwareSlots.Camera5);
                        mLastReportedCameraStatuses.First(s => s.CameraSlot == CameraHardwareSlots.Caboose).StatusPrepend
                            = GUIStrings.Camera + " 4";
                    }
                }
            }
            else if (!camStatus.ShowStatus) // Suppress extra status updates
            {
                if (result.Condition != ConditionCodes.PolledLost) // Suppress an only seen once i/o error
                {
                    camStatus.ShowStatus = true;
                    UpdateStatusAllCameras();
                }

                // Returning here skips the completion check, so a hidden camera's failure cannot
                // finish the process.
                return;
            }

            // If we don't have a caboose, don't stress
            if (mLastReportedCameraStatuses.All(s => !s.WaitingForResults || s.CameraSlot == CameraHardwareSlots.Master))
            {
                var master = mLastReportedCameraStatuses.First(s => s.CameraSlot == CameraHardwareSlots.Master);
                
                // No caboose found before final completion?
                // Try to talk to it here
                if (master.WaitingForResults)
                {
                    master.UpdateStatus(GUIStrings.Connecting);
                    AddInitializer(CameraHardwareSlots.Master);
                }
                else if (mSuccessfulCamerasReported == mFirstReportedCalibrationData?.NumSystemCameras)
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CameraInitialization));
                }
                else
                {
                    // Only visible cameras with a non-Success result are listed in the failure
                    // details, one per line, as "prefix: short display".
                    var mergedString = string.Join("\n",
                        mLastReportedCameraStatuses.Where(s =>
                                                              s.ShowStatus && s.ReportedResult != null &&
                                                              s.ReportedResult.Condition !=
                                                              ConditionCodes.Success)
                            .Select(s => s.StatusPrepend + ": " + s.ReportedResult.ShortDisplay));
                    FinishProcess(new ConditionInfo(ConditionCodes.CamerasFailedSetup, ConditionLocations.CameraInitialization, mergedString));
                }
            }

            UpdateStatusAllCameras();
        }

        private void FinishProcess(ConditionInfo result)
        {
            try
            {
                // This is set first, so any later status or result events are ignored by the
                // handlers, even if something below throws.
                mResultsSent = true;
                Log.Write(result.DevInfo());
                
                // Detected unconfigured camera connected
                if (mLastReportedCameraStatuses.Any(s =>
                                                           s.ReportedResult != null &&
                                                           s.ReportedResult.Condition ==
                                                           ConditionCodes.CameraConfiguration))
                {
                    Log.Write(Log.Type.Warning, "Detected unconfigured camera connected during init");
                    result.Condition = ConditionCodes.CameraConfiguration;
                    result.Details = GUIStrings.Required + ": " + GUIStrings.Change + ": " + GUIStrings.DrawerHeights;
                }

                // healthDataSet and CameraHealthDataSet are built by the same query, so both hold
                // the same items in slot order; only cameras whose initializer produced health
                // info appear.
                var healthDataSet = mCameraInitializers.Where(c => c.HealthInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.HealthInfo).ToList();
                CameraCalibrationDataSet = mCameraInitializers.Where(c => c.CalibrationInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.CalibrationInfo).ToList();
                CameraHealthDataSet = mCameraInitializers.Where(c => c.HealthInfo != null).OrderBy(c => c.AssignedCameraSlot).Select(c => c.HealthInfo).ToList();

                Log.Write(CameraHealthInfo.LogInfo(healthDataSet));
                Log.Write(CameraCalibrationData.LogInfo(CameraCalibrationDataSet));

                // Reports any errors with the camera's connectivity/hardware
                if (result.Condition == ConditionCodes.Success)
                {
                    // The health check replaces the Success result entirely, so its condition
                    // decides the branches that follow.
                    result = CameraHealthInfo.CheckForInitializeFailures(healthDataSet);
                    if (result.Condition != ConditionCodes.Success)
                        Log.Write(result.DevInfo());
                }

                // We NEED these to be the same value
                // We double check here since we don't want to blow up from bad config
                if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.CameraHealthWarning)
                {
                    foreach (var calData in CameraCalibrationDataSet)
                    {
                        if (!mFirstReportedCalibrationData.IsConsistentSystemConfig(calData))
                        {
                            result.Condition = ConditionCodes.CalibrationDataInconsistent;
                            Log.Write($"Camera {calData.CameraId} cal data inconsistent with camera {mFirstReportedCalibrationData.CameraId}");
                        }
                    }
                }

                // We use the first camera's targets for all - we don't want cameras with differing targets
                bool systemHasCaboose;
                // CalibrationDataInconsistent and CameraHealthWarning skip target alignment here,
                // which selects raw slot numbering below.
                if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.CameraFirmwareWarning)
                {
                    systemHasCaboose = true;
                    // Index 0 is the lowest-slot camera with calibration data, which need not be
                    // the camera whose data is held in mFirstReportedCalibrationData. This branch
                    // assumes at least one camera reported calibration data.
                    var masterLight = CameraCalibrationDataSet[0].CameraChipConfig.TargetIntensity;
                    var masterDark = CameraCalibrationDataSet[0].CameraChipConfig.DarkTargetIntensity;
                    // The light target must lie in 96..216 inclusive; anything outside is logged
                    // and replaced with 160 before it is copied to every camera.
                    if (masterLight > Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MAX ||
                        masterLight < Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MIN)
                    {
                        Common.Log.Write(Log.Type.Warning,
                                         $"Master target intensity set to invalid {masterLight}, coercing to default {Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_DEFAULT}");
                        masterLight = Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_DEFAULT;
                    }

                    // A null dark target is kept as null. Zero, or a value outside 20..180, is
                    // logged and forced to 0, so 0 is the value every camera gets after coercion.
                    if (masterDark != null && (masterDark == 0 || masterDark > Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MAX
                                                               || masterDark < Camera_Calibration.CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MIN))
                    {
                        Common.Log.Write(Log.Type.Warning,
                                         $"Master dark target intensity set to invalid {masterDark}, coercing to default {0}");
                        masterDark = 0;
                    }

                    // Every camera gets the same light and dark targets, so brightness matches
                    // across the cabinet even if the calibration data disagreed.
                    foreach (var calData in CameraCalibrationDataSet)
                    {
                        calData.CameraChipConfig.TargetIntensity = masterLight;
                        calData.CameraChipConfig.DarkTargetIntensity = masterDark;
                    }
                }
                else
                {
                    systemHasCaboose = false;
                }

                // Map camera hardware to the index matching it's camera number
                // i.e. set caboose number to 1 if it's the only camera in the system
                InitializedCameraHardwareSet = new List<CameraHW>();
                // Numbering starts at 1 and only counts cameras that have calibration data. For
                // example, with calibration data only on Caboose, that camera becomes number 1.
                var currentCamSlot = 1;
                foreach (var item in mCameraInitializers.OrderBy(i => i.AssignedCameraSlot).ToList())
                {
                    // Without calibration data the interface is not wrapped in a CameraHW and is
                    // disposed here. The initializer is disposed on both paths.
                    if (item.CalibrationInfo == null)
                    {
                        Log.Write($"Disposing unneeded camera hardware interface for {item.AssignedCameraSlot}");
                        item.HardwareInterface.Dispose();
                        item.Dispose();
                        continue;
                    }
                    
                    Log.Write($"Creating camera hardware for {item.AssignedCameraSlot}");
                    InitializedCameraHardwareSet.Add(
                        new CameraHW(
                            item.HardwareInterface, 
                            systemHasCaboose ? currentCamSlot++ : (int)item.AssignedCameraSlot,
                            item.HealthInfo?.BoardVersion ?? -1));
                    item.Dispose();
                }

                // Return failure or results
                Log.Write("Camera initializer reporting results " + result.DevInfo() + " to hardware");
                mCallback?.Invoke(result);
            }
            catch (Exception e)
            {
                // Any exception still produces exactly one callback, with BadResults.
                Log.Write(e);
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.BadResults, ConditionLocations.CameraInitDevelop));
            }
        }

        private class CameraInitStatus
        {
            public bool ShowStatus;
            public string LastStatus { get; private set; }
            public string StatusPrepend;
            public ConditionInfo ReportedResult;
            public bool WaitingForResults;
            public CameraHardwareSlots CameraSlot;

            public CameraInitStatus(CameraHardwareSlots slot)
            {
                switch (slot)
                {
                    case CameraHardwareSlots.Unconfigured:
                        ShowStatus = false;
                        WaitingForResults = false;
                        StatusPrepend = GUIStrings.Camera + " " + GUIStrings.Undefined;
                        break;
                    default:
                        ShowStatus = true;
                        WaitingForResults = true;
                        StatusPrepend = $"{GUIStrings.Camera} {(int)slot}";
                        break;
                }

                LastStatus = null;
                CameraSlot = slot;
            }

            public void UpdateStatus(string status)
            {
                // The prefix is read on each update, so a changed StatusPrepend only shows from
                // the next update onward.
                LastStatus = StatusPrepend + ": " + status;
            }
        }
    }
}
