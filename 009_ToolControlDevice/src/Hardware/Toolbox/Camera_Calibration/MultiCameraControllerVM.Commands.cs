/*
 * Runs the two-phase check started by the Start or Restart button. Every camera controller first
 * searches until it reports valid, and once all have done so, every controller runs a verification
 * scan. Progress is tracked in two bool arrays indexed by position in CameraControllers. They are
 * reset on each start and updated under mLockObject from per-camera callbacks handled on
 * background tasks. When all verification reports are in, any invalid camera sends the whole
 * sequence back to the start. Otherwise the finders are collected into ValidFinders, an optional
 * summary is shown and the verified callback receives Success.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public partial class MultiCameraControllerVM
    {
        #region Commands
        public ICommand StartCommand { get; }

        protected virtual void StartCommandExecute()
        {
            WriteToLog("User input");
            if (mStarted)
            {
                // On a restart the counter's total is the length of the previous run's array,
                // which equals the number of controllers.
                UserInstructions = $"{GUIStrings.Validating}: 0 / {mValidatedCameras.Count()}";
                WriteToLog("Restarting validation search");
            }
            else
            {
                UserInstructions = GUIStrings.Validating;
                WriteToLog("Starting validation search");
            }

            mStarted = true;
            mStartButton.IsVisible = false;
            mRestartButton.IsVisible = true;

            // Both arrays are replaced before any search starts, so reports from the new run land
            // in fresh state.
            mValidatedCameras = CameraControllers.Select(c => false).ToArray();
            mVerifiedCamerasReported = CameraControllers.Select(c => false).ToArray();

            // Each controller calls OnValidSearchResult with its camera id once its search finds a
            // valid result.
            CameraControllers.ForEach(c => c.StartValidSearch(OnValidSearchResult));   
        }

        private void OnValidSearchResult(int cameraId)
        {
            // Reports may arrive from several cameras at once; the lock keeps each array update
            // and the all-valid check together, so near-simultaneous reports cannot see a
            // half-updated array.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CalibrationFindFidValidator, mInfo, () =>
            {
                lock (mLockObject)
                {
                    // Camera ids are mapped to positions, so the arrays follow the order of
                    // CameraControllers rather than id values.
                    var idx = CameraControllers.FindIndex(c => c.CameraId == cameraId);
                    mValidatedCameras[idx] = true;

                    UserInstructions =
                        $"{GUIStrings.Validating}: ({mValidatedCameras.Count(c => c)} / {mValidatedCameras.Count()})";

                    WriteToLog($"CameraID {cameraId} reported valid; Current status = {string.Join(",", mValidatedCameras)}");

                    if (mValidatedCameras.All(c => c))
                    {
                        UserInstructions = GUIStrings.Verifying;
                        WriteToLog("All cameras valid. Starting verification.");
                        // Verification results come back through OnVerifyScanResult.
                        CameraControllers.ForEach(c => c.VerifyScan(OnVerifyScanResult));
                    }
                }
            });
        }

        protected virtual bool StartCommandCanExecute()
        {
            // Start and Restart are always enabled; only the visibility of the two buttons
            // changes.
            return true;
        }

        private void OnVerifyScanResult(int cameraId)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CalibrationFindFidVerifier, mInfo, () =>
            {
                lock (mLockObject)
                {
                    var idx = CameraControllers.FindIndex(c => c.CameraId == cameraId);
                    mVerifiedCamerasReported[idx] = true;

                    // Lists 1-based positions of cameras that have reported and are not valid;
                    // e.g. invalid reports from the first and third controllers give "1,3".
                    var invalidCameras = string.Join(",", mVerifiedCamerasReported.Select((reported, idx) => new { reported, idx })
                        .Where(s => s.reported && !CameraControllers[s.idx].IsValid).Select(s => s.idx + 1));

                    if (invalidCameras.Length == 0)
                        UserInstructions =
                            $"{GUIStrings.Verifying}: ({mVerifiedCamerasReported.Count(c => c)} / {mVerifiedCamerasReported.Count()})";
                    else
                        UserInstructions =
                            $"{GUIStrings.Verifying}: ({mVerifiedCamerasReported.Count(c => c)} / {mVerifiedCamerasReported.Count()}); {GUIStrings.Invalid}: {invalidCameras}";

                    WriteToLog($"CameraID {cameraId} reported IsValid = {CameraControllers[idx].IsValid}; Current status = {string.Join(",", mVerifiedCamerasReported)}");

                    if (mVerifiedCamerasReported.All(c => c))
                    {
                        // Any invalid camera restarts the whole run from validation, still inside
                        // the lock, which is reentrant for the same thread.
                        if (CameraControllers.Any(c => !c.IsValid))
                        {
                            WriteToLog("All cameras completed verification check, but we are restarting becauase the following cameras are invalid: " + invalidCameras);
                            StartCommandExecute();
                            return;
                        }
                        else
                        {

                            UserInstructions = GUIStrings.Verified;
                            WriteToLog("All cameras successfully verified!");
                            mStarted = false;
                            mRestartButton.IsVisible = false;
                            // ValidFinders keeps the order of CameraControllers.
                            var validStrings = CameraControllers.Select(c => (c.CameraId, c.ValidFinder)).ToList();
                            ValidFinders = validStrings.Select(c => c.ValidFinder).ToArray();
                            var message = string.Join(Environment.NewLine,
                                validStrings
                                .Where(fwid => fwid.ValidFinder.VerifiedSummary != null)
                                .Select(fwid => $"{GUIStrings.Camera} {fwid.CameraId}: {fwid.ValidFinder.VerifiedSummary}"));

                            // When there is a summary, the Success callback is handed to the
                            // summary overlay; otherwise it is invoked at once.
                            if (!string.IsNullOrEmpty(message))
                            {
                                // Log summary note since popup may be ignored
                                Common.Log.Write(message);
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None));
                                new MessageOverlayVM($"{GUIStrings.Summary}{Environment.NewLine}{message}", mInfo, () =>
                                {
                                    mVerifiedCallback?.Invoke(ConditionCodes.Success);
                                }).Launch();
                            }
                            else mVerifiedCallback?.Invoke(ConditionCodes.Success);
                        }
                    }
                }
            });
        }





        #endregion
    }
}
