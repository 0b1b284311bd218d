/*
 * View model that shows several camera controllers together and coordinates their calibration
 * check and their disposal. The constructor sets up the instructions, a Start and a Restart button
 * bound to the same StartCommand, and any extra buttons. Cancel reports
 * CalibrationVerificationCancelled through the same callback that later reports Success. Disposal
 * asks every controller to dispose and fires one callback when all have reported back.
 */
using GuiShared.ViewModels;
using ToolControlGUI.Shared.Images;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice;
using GuiShared;
using static GuiShared.Events;
using Common;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public partial class MultiCameraControllerVM : MultiImageOverlayVM
    {
        /// <summary>
        /// Guards the per-camera bool arrays, which are updated from callbacks raised for each
        /// camera.
        /// </summary>
        private readonly object mLockObject;

        /// <summary>
        /// Set only after every camera has verified, in CameraControllers order.
        /// </summary>
        public IFinder[] ValidFinders { get; private set; }
        public List<CameraController> CameraControllers { get; }
        private readonly Action<ConditionCodes> mVerifiedCallback;
        private Action mDisposedCallback;

        private bool[] mDisposedCameras;
        private readonly string mInitialInstructions;
        private readonly ScreenObjectSelectorDisplay mStartButton;
        private readonly ScreenObjectSelectorDisplay mRestartButton;
        private bool mStarted;

        private bool[] mValidatedCameras;
        private bool[] mVerifiedCamerasReported;

        /// <summary>
        /// Shows the camera views side by side. With the start button the cameras are validated and
        /// then verified together, and verifiedCallback gets Success once all are verified, or
        /// CalibrationVerificationCancelled on cancel. Additional buttons are shown beside it.
        /// </summary>
        public MultiCameraControllerVM(string title, List<CameraController> cameraControllers, IDisplayManagerInfo info, string instructions,
            Action<ConditionCodes, MultiCameraControllerVM> verifiedCallback = null, List<ScreenObjectSelectorDisplay> additionalButtons = null,
            bool showStartButton = false)
            : base(cameraControllers, info, Math.Max(1, cameraControllers.Count))
        {
            // Created before any command can run, since every callback handler locks on it.
            mLockObject = new object();
            CameraControllers = cameraControllers;
            // Wraps the caller's two-argument callback so the handlers can report a code alone;
            // the wrapper passes this view model along.
            mVerifiedCallback = verifiedCallback == null ? (Action<ConditionCodes>)null : code => verifiedCallback(code, this);
            // The combined title and instructions also prefix every log line written by
            // WriteToLog.
            mInitialInstructions = string.IsNullOrEmpty(title) ? instructions : $"{title}{Environment.NewLine}{instructions}";
            UserInstructions = mInitialInstructions;

            StartCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MultiCameraController_Start, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => StartCommandCanExecute(),
                ExecuteDelegate = x => StartCommandExecute()
            };
            // Start visibility follows showStartButton; Restart starts hidden and is shown once a
            // run begins.
            mStartButton = new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, GUIStrings.Start), StartCommand, null, showStartButton);
            mRestartButton = new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, GUIStrings.Restart), StartCommand, null, false);
            mButtonChoices.Add(mStartButton);
            mButtonChoices.Add(mRestartButton);
            // Extra buttons are appended after Start and Restart.
            if (additionalButtons != null)
            {
                mButtonChoices.AddRange(additionalButtons);
            }
        }
        private void WriteToLog(string message)
        {
            Common.Log.Write($"{mInitialInstructions}: {message}");
        }

        protected override void CancelCommandExecute()
        {
            WriteToLog("User Cancelled");
            // Callers learn of the cancel before the base class handles it.
            mVerifiedCallback?.Invoke(ConditionCodes.CalibrationVerificationCancelled);
            base.CancelCommandExecute();
        }

        public void Dispose(Action callback)
        {
            // The guard is on the stored callback, so a call with null, as from OnFinished,
            // disposes the controllers but still lets a later call with a callback through.
            if (mDisposedCallback == null)
            {
                mDisposedCallback = callback;
                // Fresh flags sized to the controller list; with no controllers no report arrives,
                // so the callback is not invoked.
                mDisposedCameras = new bool[CameraControllers.Count];
                CameraControllers.ForEach(c =>
                {
                    c.Dispose(ControllerDisposed);
                });
            }
        }

        private void ControllerDisposed(int cameraId)
        {
            lock (mLockObject)
            {
                // Ids map to positions as in the command handlers, and the callback fires when the
                // last flag turns true.
                var idx = CameraControllers.FindIndex(c => c.CameraId == cameraId);
                mDisposedCameras[idx] = true;

                if (mDisposedCameras.All(dc => dc))
                    mDisposedCallback?.Invoke();
            }
        }

        protected override void OnFinished()
        {
            // Finishing disposes the controllers before the base class completes its own finish.
            Dispose(null);
            base.OnFinished();
        }
    }
}
