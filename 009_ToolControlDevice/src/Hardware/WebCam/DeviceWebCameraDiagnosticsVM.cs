/*
 * View model for camera diagnostics that shows camera status and streams debug images on demand.
 * The constructor sets the status text according to whether a camera provider exists and whether
 * security cameras are enabled. It then builds start and stop commands whose availability follows
 * CameraStreamIsActive. Starting subscribes to the provider's debug image event and turns on debug
 * output, and each image is copied into CameraImage with a change notification. Stopping, directly
 * or through Dispose, undoes both steps.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common;

namespace ToolControlDevice.Hardware.WebCam
{
    public class DeviceWebCameraDiagnosticsVM : Common.NotifyPropertyChangedBase
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly IWebCameraProvider mCameraInterface;
        private string mResults;
        private string mCameraStatus;
        private bool mCameraStreamIsActive;

        public DeviceWebCameraDiagnosticsVM(IDeviceInfo deviceInfo, IWebCameraProvider cameraInterface)
        {
            mDeviceInfo = deviceInfo;
            mCameraInterface = cameraInterface;

            if (mCameraInterface == null)
            {
                // A missing provider is reported as unavailable hardware when the feature is
                // enabled, and as the localized disabled state otherwise.
                if (deviceInfo.DeviceParameters.SecurityCamerasEnabled)
                {
                    Results = "Camera hardware not available\n";
                    CameraStatus = "Camera hardware not available\n";
                }
                else
                {
                    var status = string.Format(
                        ToolControlSystem.LocalizedText.GUIStrings.SecurityCamerasFeatureState,
                        ToolControlSystem.LocalizedText.GUIStrings.Disabled);
                    Results = status;
                    CameraStatus = status;
                }
            }
            else
            {
                CameraStatus = $"{mCameraInterface.ActiveCameraCount} cameras detected";
            }

            // Both commands are created in every case; with no provider,
            // StartCameraStreamCommandCanExecute returns false, so start stays disabled.
            StartCameraStreamCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagnosticsStartCamerasStream, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => StartCameraStreamCommandCanExecute(),
                ExecuteDelegate = x => StartCameraStreamCommandExecute()
            };

            StopCameraStreamCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DiagnosticsStopCamerasStream, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => StopCameraStreamCommandCanExecute(),
                ExecuteDelegate = x => StopCameraStreamCommandExecute()
            };
        }

        public void Dispose()
        {
            // Stopping on dispose detaches this object from the provider's event, which would
            // otherwise keep calling OnCameraDebugImageReady.
            if (mCameraStreamIsActive)
            {
                StopCameraStreamCommandExecute();
            }
        }

        public string Results
        {
            get { return mResults; }
            set
            {
                mResults = value;
                // The string must match the property name for bindings to update.
                OnPropertyChanged("Results");
            }
        }

        public ICommand StartCameraStreamCommand { get; }

        public BitmapSource CameraImage { get; private set; }

        public ICommand StopCameraStreamCommand { get; }

        public string CameraStatus
        {
            get { return mCameraStatus; }
            set
            {
                mCameraStatus = value;
                OnPropertyChanged("CameraStatus");
            }
        }

        public bool CameraStreamIsActive
        {
            get { return mCameraStreamIsActive; }
            set
            {
                mCameraStreamIsActive = value;
                OnPropertyChanged("CameraStreamIsActive");
            }
        }

        private bool StopCameraStreamCommandCanExecute()
        {
            return mCameraStreamIsActive;
        }

        /// <summary>
        /// Only reached while a stream is active, which Start allows only when a provider exists,
        /// so mCameraInterface is non-null here.
        /// </summary>
        private void StopCameraStreamCommandExecute()
        {
            // Stop Camera
            mCameraInterface.DebugImageUpdatedEvent -= OnCameraDebugImageReady;
            // The handler is removed before output is disabled, so no further image reaches this
            // view model.
            mCameraInterface.DebugImageOutEnabled = false;

            CameraStreamIsActive = false;
            Results = "Stopped stream";
        }

        private bool StartCameraStreamCommandCanExecute()
        {
            return !CameraStreamIsActive && mCameraInterface != null;
        }

        private void StartCameraStreamCommandExecute()
        {
            // The null check repeats the CanExecute condition for calls that bypass it.
            if (mCameraInterface != null)
            {
                // Setting the flag first also makes the start command report that it cannot
                // execute again.
                CameraStreamIsActive = true;
                mCameraInterface.DebugImageUpdatedEvent += OnCameraDebugImageReady;
                mCameraInterface.DebugImageOutEnabled = true;
                CameraStatus = $"{mCameraInterface.ActiveCameraCount} cameras detected";
                Results = "Started stream";
                return;
            }
            Log.Write("Camera interface not available");
            Results = "Camera hardware not available";
        }

        private void OnCameraDebugImageReady()
        {
            // CameraImage has a private setter without notification, so the change is announced
            // here explicitly.
            CameraImage = mCameraInterface.DebugImage;
            OnPropertyChanged("CameraImage");
        }

    }
}
