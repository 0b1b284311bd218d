/*
 * Shows a live camera diagnostics overlay, driven either by a provider passed in or by a WebCamCVS
 * that Activate creates. The provider's DebugImageUpdatedEvent, raised on the provider's thread
 * (the capture thread for WebCamCVS), calls OnCameraDebugImageReady. That handler copies the image
 * and active camera count into bindable properties under mCameraLock, and CameraCount in turn
 * rewrites the status texts and refreshes command availability. The commands switch between the
 * first two cameras or ask the provider to rescan. OnFinished runs Dispose, which unsubscribes and
 * turns off debug output, and disposes the camera only when this view model created it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using OpenCvSharp.WpfExtensions;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public class WebCameraDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        public WebCameraDiagnosticsVM(IDisplayManagerInfo info, Action<object> callback = null, IWebCameraProvider cameraInterface = null, bool combineAllCameraImages = false, bool useHighResolution = false) :
            base(GUIStrings.Camera + " " + GUIStrings.Diagnostics, info)
        {
            mCallback = callback;
            mCombineAllCameraImages = combineAllCameraImages;
            mUseHighResolution = useHighResolution;

            ChangeTargetCameraCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WebCamSwitchTargetButton)
            {
                CanExecuteDelegate = p => !combineAllCameraImages && CameraCount > 1,
                ExecuteDelegate = p =>
                {
                    if (mWebCam != null)
                    {
                        // Toggles between indices 0 and 1; any other value goes to 0.
                        int value = mWebCam.TargetImageIndex == 0 ? 1 : 0;
                        mWebCam.TargetImageIndex = value;
                        RefreshTargetCameraStatus();
                    }
                }
            };

            RescanForCamerasCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WebCamRescanButton)
            {
                CanExecuteDelegate = p => mWebCam != null && !RescanActive,
                ExecuteDelegate = p =>
                {
                    mWebCam?.RescanCameras();
                    // CameraCount is reset before the status is set to Scanning, because a change
                    // to 0 makes the CameraCount setter write NoInputDetected, which Scanning must
                    // overwrite. RescanActive stays true, disabling this command, until the next
                    // image event.
                    Thread.Sleep(500);
                    CameraCount = 0;
                    RescanActive = true;
                    CameraStatus = GUIStrings.Scanning;
                }
            };

            mWebCam = cameraInterface;
            TestInfo = info.IdAndTimeStamp();
        }

        /// <summary>
        /// A missing camera is created and subscribed; a supplied camera is resubscribed; a camera
        /// already created here is left as it is.
        /// </summary>
        public override void Activate()
        {
            if (mWebCam == null)
            {
                try
                {
                    CameraStatus = GUIStrings.Connecting;
                    mWebCam = WebCamCVS.CreateWebCam(mCombineAllCameraImages, mUseHighResolution);
                    System.Threading.Thread.Sleep(1000);

                    mWebCam.DebugImageUpdatedEvent += OnCameraDebugImageReady;
                    mWebCam.DebugImageOutEnabled = true;
                    // Set only after creation succeeds; on an exception mWebCam stays null, so a
                    // later Activate tries again.
                    mWebCamWasCreatedHere = true;
                }
                catch (ToolControlException tce)
                {
                    // A failure is shown both in the status text and as an error overlay, and
                    // base.Activate still runs.
                    CameraStatus = tce.Condition.ToString();
                    var errorVM = new ErrorMessageOverlayVM(tce.Condition, Info);
                    errorVM.Launch();
                }
                catch (Exception exc)
                {
                    Log.Write(exc);
                    ConditionInfo conditionInfo = new ConditionInfo(ConditionCodes.Error, ConditionLocations.WebCam);
                    CameraStatus = conditionInfo.ToString();
                    var errorVM = new ErrorMessageOverlayVM(conditionInfo, Info);
                    errorVM.Launch();
                }
            }
            else if (!mWebCamWasCreatedHere)
            {
                // Removing before adding keeps repeated activations from subscribing the handler
                // twice.
                mWebCam.DebugImageUpdatedEvent -= OnCameraDebugImageReady;
                mWebCam.DebugImageUpdatedEvent += OnCameraDebugImageReady;
                mWebCam.DebugImageOutEnabled = true;
            }

            base.Activate();
        }

        private void RefreshTargetCameraStatus()
        {
            if (mCameraCount is 0)
            {
                TargetCameraStatus = null;
            }
            else if (mCombineAllCameraImages)
            {
                TargetCameraStatus = GUIStrings.Showing + " " + GUIStrings.AllCameras;
            }
            else
            {
                if (mWebCam?.TargetImageIndex is int index)
                {
                    // Shown one-based: index 0 reads as camera 1.
                    TargetCameraStatus = $"{GUIStrings.Showing}: {GUIStrings.Camera} {index + 1}";
                }
                else
                {
                    TargetCameraStatus = null;
                }
            }
        }

        protected override void OnFinished()
        {
            // Dispose runs before the base finish and the callback, and the callback always
            // receives null.
            Dispose();
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        #region private members

        private IWebCameraProvider mWebCam;
        private readonly Action<object> mCallback;
        private readonly bool mCombineAllCameraImages;
        private readonly bool mUseHighResolution;
        private bool mWebCamWasCreatedHere = false;

        private string mCameraStatus;
        private string mTargetCameraStatus;
        private int mCameraCount = 0;
        private bool mRescanActive = false;

        /// <summary>
        /// Shared by Dispose and the image handler, so the camera cannot be released or nulled
        /// while a frame is being handled.
        /// </summary>
        private readonly object mCameraLock = new object();

        #endregion // private members

        /// <summary>
        /// A camera supplied by the caller is unsubscribed, its debug output switched off, and left
        /// running; one created in Activate is also disposed, under the lock shared with the image
        /// handler.
        /// </summary>
        public void Dispose()
        {
            if (mWebCamWasCreatedHere)
            {
                lock (mCameraLock)
                {
                    if (mWebCam != null)
                    {
                        mWebCam.DebugImageUpdatedEvent -= OnCameraDebugImageReady;
                        mWebCam.DebugImageOutEnabled = false;
                        mWebCam.Dispose();
                        // With the reference cleared and the created-here flag still set, a later
                        // Activate builds a new camera.
                        mWebCam = null;
                    }
                }
            }
            else
            {
                lock (mCameraLock)
                {
                    if (mWebCam != null)
                    {
                        mWebCam.DebugImageUpdatedEvent -= OnCameraDebugImageReady;
                        mWebCam.DebugImageOutEnabled = false;
                    }
                }
            }
        }

        public string TestInfo { get; private set; } = "";

        public ICommand ChangeTargetCameraCommand { get; }
        public ICommand RescanForCamerasCommand { get; }

        /// <summary>
        /// The setter raises no notification; OnCameraDebugImageReady raises it after assigning.
        /// </summary>
        public BitmapSource CameraImage { get; private set; }

        public string CameraStatus
        {
            get => mCameraStatus;
            set
            {
                mCameraStatus = value;
                OnPropertyChanged(nameof(CameraStatus));
            }
        }

        public string TargetCameraStatus
        {
            get => mTargetCameraStatus;
            set
            {
                mTargetCameraStatus = value;
                OnPropertyChanged(nameof(TargetCameraStatus));
            }
        }

        public int CameraCount
        {
            get => mCameraCount;
            set
            {
                // Only a real change updates the status and commands; for example, going from 0 to
                // 2 shows the camera count text and lets the switch command re-evaluate
                // CameraCount > 1.
                if (mCameraCount != value)
                {
                    mCameraCount = value;
                    OnPropertyChanged(nameof(CameraCount));

                    if (mCameraCount is 0)
                    {
                        CameraStatus = GUIStrings.NoInputDetected;
                    }
                    else
                    {
                        CameraStatus = $"{GUIStrings.Camera} {GUIStrings.Count}: {value}";
                    }

                    RefreshTargetCameraStatus();
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        public bool RescanActive
        {
            get => mRescanActive;
            set
            {
                if (mRescanActive != value)
                {
                    mRescanActive = value;
                    OnPropertyChanged(nameof(RescanActive));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        /// <summary>
        /// Any image event ends a rescan, even one with no cameras.
        /// </summary>
        private void OnCameraDebugImageReady()
        {
            lock (mCameraLock)
            {
                RescanActive = false;

                if (mWebCam?.ActiveCameraCount > 0)
                {
                    CameraImage = mWebCam?.DebugImage;
                    CameraCount = mWebCam?.ActiveCameraCount ?? 0;
                    OnPropertyChanged(nameof(CameraImage));
                }
                else
                {
                    CameraImage = null;
                    CameraCount = 0;
                    // Set directly because CameraCount may already be 0, for example after a
                    // rescan, in which case its setter would leave Scanning on screen.
                    CameraStatus = GUIStrings.NoInputDetected;
                }
            }
        }
    }
}
