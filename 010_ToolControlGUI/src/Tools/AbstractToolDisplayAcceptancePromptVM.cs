/*
 * Shows a tool for a worker to accept or decline, optionally with a webcam picture the worker can
 * freeze. Activate reads the tool's location path, the user-defined field titles and the applied
 * config in one database connection. It then publishes UserScanIgnoreEvent(true) and listens for
 * badge scans on a background thread. A valid scan by the current employee while no live capture
 * is pending finishes as Accept, and the decline command finishes as Decline. EnableImageCapture
 * creates the webcam, whose frame events pick a camera index and fill LiveImage. OnFinished undoes
 * the subscription and the ignore flag, may save the chosen camera, and disposes the webcam.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.Device.Employees;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Subclasses must supply GetImage and ConditionLocation_OnUserScanReceived, and can extend the
    /// virtual command and scan handlers.
    /// </summary>
    public abstract class AbstractToolDisplayAcceptancePromptVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// statusExecute, when given, lets the worker change the tool's status from the prompt;
        /// declineTextOverride replaces the decline button's text.
        /// </summary>
        protected AbstractToolDisplayAcceptancePromptVM(IDisplayManagerInfo info, DisplayClasses.ToolDisplay toolDisplay,
            Action<OverlayFinishTypes> onFinishedCallback, Action statusExecute, string instructions,
            string declineTextOverride = null, int inactivityTimeoutSecs = 0)
            : base(instructions, info, HelpMenuKey.Undefined, false, inactivityTimeoutSecs, false, onFinishedCallback)
        {
            ToolDisplay = toolDisplay;
            Instructions = instructions;
            DeclineButtonText = declineTextOverride ?? GUIStrings.Decline;
            // Portrait screens stack the tool and the image panel.
            PanelOrientation = IsPortraitMode ? Orientation.Vertical : Orientation.Horizontal;
            // The ID card starts with no location path; Activate selects the tool again once the
            // path has been read from the database.
            IdCard = new ToolIdCardVM(info);
            IdCard.ChangeSelection(toolDisplay, null);

            AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => AcceptCommandExecute()
            };
            DeclineCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => DeclineCommandExecute()
            };
            // Without a status delegate this command can never execute, so its button stays
            // disabled.
            ChangeStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => statusExecute != null,
                ExecuteDelegate = x => statusExecute()
            };
            // Freezing needs capture switched on and a webcam that was actually created.
            ToggleImageStateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ImageCaptureIsActive && mWebCam != null,
                ExecuteDelegate = x => ToggleImageStateCommandExecute()
            };
            // Switching needs at least two active cameras; with a null webcam the lifted
            // comparison is false, so the command is disabled.
            ChangeCameraCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ImageCaptureIsActive && mWebCam?.ActiveCameraCount > 1,
                ExecuteDelegate = x => ChangeCameraCommandExecute()
            };
        }

        public Orientation PanelOrientation { get; }

        public ICommand AcceptCommand { get; }
        public ICommand ChangeStatusCommand { get; }
        public ICommand DeclineCommand { get; }
        public ICommand ToggleImageStateCommand { get; }
        public ICommand ChangeCameraCommand { get; }

        private string mInstructions;
        public string Instructions
        {
            get { return mInstructions; }
            set
            {
                mInstructions = value;
                OnPropertyChanged(nameof(Instructions));
            }
        }

        public string DeclineButtonText { get; }

        public string UserDefinedFieldTitle01 { get; private set; }
        public string UserDefinedFieldTitle02 { get; private set; }

        public WcfTool Tool
        {
            get { return ToolDisplay.ToolInfo; }
        }
        public DisplayClasses.ToolDisplay ToolDisplay { get; }
        public ToolIdCardVM IdCard { get; }

        private ImageSource mDisplayImage;
        /// <summary>
        /// Filled lazily from GetImage on first read; if GetImage returns null it is asked again on
        /// every read.
        /// </summary>
        public ImageSource DisplayImage
        {
            get
            {
                if (mDisplayImage == null)
                {
                    mDisplayImage = GetImage();
                }
                return mDisplayImage;
            }
            protected set
            {
                mDisplayImage = value;
                OnPropertyChanged(nameof(DisplayImage));
            }
        }

        private string mAdditionalInfo;
        public string AdditionalInfo
        {
            get { return mAdditionalInfo; }
            protected set
            {
                mAdditionalInfo = value;
                OnPropertyChanged(nameof(AdditionalInfo));
            }
        }

        private bool mImageCaptureIsActive;
        /// <summary>
        /// Turning capture off also clears any capture error, so the error view never outlives
        /// capture.
        /// </summary>
        public bool ImageCaptureIsActive
        {
            get { return mImageCaptureIsActive; }
            set
            {
                mImageCaptureIsActive = value;
                if (!value)
                {
                    this.ImageCaptureError = false;
                }
                OnPropertyChanged(nameof(ImageCaptureIsActive));
            }
        }

        /// <summary>
        /// True while the preview is paused; a frozen frame is treated like capture being off by
        /// the accept and scan checks.
        /// </summary>
        protected bool ImageCaptureFrozen;

        private bool mImageCaptureError;

        public bool ImageCaptureError
        {
            get { return mImageCaptureError; }
            set
            {
                // Only a real change notifies the view; entering the error state swaps the
                // instructions for the verify prompt, while clearing it leaves them unchanged.
                if (this.mImageCaptureError != value)
                {
                    this.mImageCaptureError = value;
                    if (value)
                    {
                        this.Instructions = GUIStrings.VerifyPrompt;
                    }
                    OnPropertyChanged(nameof(ImageCaptureError));
                }
            }
        }

        private string mImageCaptureErrorMessage;

        public string ImageCaptureErrorMessage
        {
            get { return mImageCaptureErrorMessage; }
            set
            {
                mImageCaptureErrorMessage = value;
                OnPropertyChanged(nameof(ImageCaptureErrorMessage));
            }
        }

        private BitmapSource mLiveImage;

        public BitmapSource LiveImage
        {
            get { return mLiveImage; }
            set
            {
                mLiveImage = value;
                OnPropertyChanged(nameof(LiveImage));
            }
        }

        protected abstract ImageSource GetImage();

        private WcfConfig mConfig;
        /// <summary>
        /// Set under mUserScanLockObject while a scan is handled, so overlapping scans are dropped.
        /// </summary>
        private bool mUserScanBusy;
        private readonly object mUserScanLockObject = new object();
        private WebCamCVS mWebCam = null;
        /// <summary>
        /// Static, so it is shared by every prompt in the process and loaded at most once through
        /// CameraPreferences.
        /// </summary>
        private static CamPreferences mCameraPreferences;
        /// <summary>
        /// Stays -1 until the first frame with cameras arrives; OnWebCamImageAvailable then picks
        /// the preferred camera or the first one.
        /// </summary>
        protected int mSelectedWebCamIndex = -1;
        protected abstract ConditionLocations ConditionLocation_OnUserScanReceived { get; }

        /// <summary>
        /// All database reads share one connection, and they finish before the ID card is updated
        /// and scan listening starts. fieldTitles needs at least two entries.
        /// </summary>
        public override void Activate()
        {
            string locationPath = string.Empty;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                locationPath = new LocationTreeDb(dbConnection).GetLocationPath(Tool.HomeLocationID, Tool.DeviceLocationID);
                var fieldTitles = new ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
                this.UserDefinedFieldTitle01 = fieldTitles[0];
                this.UserDefinedFieldTitle02 = fieldTitles[1];
                this.mConfig = new WcfConfigGetter(dbConnection, null, null).GetAppliedConfigForLocationId(this.Tool.DeviceLocationID);
            }
            IdCard.ChangeSelection(ToolDisplay, locationPath);

            // The ignore flag is published before subscribing; OnFinished reverses both steps in
            // the opposite order.
            this.Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);
            // Handlers run on a background thread, so OnUserScanReceived serialises its own work.
            this.Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// Called by DeclineCommandExecute and UserScanHandler once FinishType is set, and it
        /// undoes what Activate and EnableImageCapture set up.
        /// </summary>
        protected override void OnFinished()
        {
            this.Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            this.Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(false);
            // The camera choice is saved only when a frozen picture was accepted on a multi-camera
            // setup and the choice differs. E.g. preference 0 and camera #2 (index 1) accepted:
            // the file is rewritten with 1.
            if ((this.ImageCaptureFrozen && (this.FinishType == OverlayFinishTypes.Accept))
                && ((mWebCam.ActiveCameraCount > 1) && (CameraPreferences.PreferredCamIndex != this.mSelectedWebCamIndex)))
            {
                CameraPreferences.PreferredCamIndex = mSelectedWebCamIndex;
                // A failed write is only logged and does not stop the prompt from finishing.
                try
                {
                    CameraPreferences.WriteToFile();
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex);
                }
            }
            if (this.mWebCam != null)
            {
                // The handler is detached and output stopped before Dispose, so no late frame
                // reaches this view model. The null field makes the camera commands see no webcam.
                this.mWebCam.DebugImageUpdatedEvent -= this.OnWebCamImageAvailable;
                this.mWebCam.DebugImageOutEnabled = false;
                this.mWebCam.Dispose();
                this.mWebCam = null;
            }
            base.OnFinished();
        }

        /// <summary>
        /// With capture off or the frame frozen, acceptance must come from a badge scan, so
        /// pressing the button only plays a warning with the current instructions. A live, unfrozen
        /// capture falls through with no action here.
        /// </summary>
        protected virtual void AcceptCommandExecute()
        {
            if (!this.ImageCaptureIsActive || this.ImageCaptureFrozen)
            {
                this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WarningDialog01, Instructions, SoundInfo.PlayOptions.Once));
                return;
            }
        }

        /// <summary>
        /// FinishType is set before OnFinished, so the camera-preference check sees Decline and
        /// skips saving.
        /// </summary>
        protected virtual void DeclineCommandExecute()
        {
            FinishType = OverlayFinishTypes.Decline;
            this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WarningDialog02));
            OnFinished();
        }

        /// <summary>
        /// A scan arriving while another is still being handled is dropped and logged, not queued;
        /// only the check-and-set of the busy flag runs under the lock.
        /// </summary>
        private void OnUserScanReceived(UserScanData data)
        {
            lock (mUserScanLockObject)
            {
                if (mUserScanBusy)
                {
                    Common.Log.Write("User scan received while processing the previous scan ... ignoring: " + data.LogInfo());
                    return;
                }
                mUserScanBusy = true;
            }
            UserScanReceived();
            mUserScanBusy = false;
            void UserScanReceived()
            {
                ExceptionHelper.ExceptionDisplayHandler(
                    ConditionLocation_OnUserScanReceived, Info,
                    () =>
                    {
                        Common.Log.Write("User input");

                        // A null employee ends handling with no database work.
                        var employee = BadgeScanHelpers.BadgeValidityCheck(Info, mConfig, data);
                        if (employee != null)
                        {
                            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                            {
                                dbConnection.Open();
                                this.UserScanHandler(dbConnection, employee);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Accepts only when capture is off or frozen and the badge belongs to the signed-in
        /// employee. Any other scan, or any scan during live capture, is ignored.
        /// </summary>
        protected virtual void UserScanHandler(DbConnection dbConnection, WcfEmployee employee)
        {
            if (!this.ImageCaptureIsActive || this.ImageCaptureFrozen)
            {
                if (employee.Id == Info.CurrentEmployee.Id)
                {
                    this.FinishType = OverlayFinishTypes.Accept;
                    this.OnFinished();
                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing while capture is already on. A creation failure keeps capture active but
        /// enters the error state, whose message gives the condition and the dual-user-scan
        /// fallback.
        /// </summary>
        protected void EnableImageCapture()
        {
            if (!this.ImageCaptureIsActive)
            {
                this.ImageCaptureIsActive = true;
                this.Instructions = GUIStrings.VerificationImageCaptureButtonPrompt;
                // Shown until the first frame with cameras clears it in OnWebCamImageAvailable.
                this.ImageCaptureErrorMessage = GUIStrings.Camera + "... " + GUIStrings.Connecting;
                ConditionInfo condition = null;
                try
                {
                    mWebCam = WebCamCVS.CreateWebCam(false, true);
                    this.mWebCam.DebugImageOutEnabled = true;
                    this.mWebCam.DebugImageUpdatedEvent += this.OnWebCamImageAvailable;
                }
                catch (ToolControlException ex)
                {
                    // A ToolControlException supplies its own condition; any other exception is
                    // logged and reported as a generic error at this location.
                    condition = ex.Condition;
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex);
                    condition = new ConditionInfo(ConditionCodes.Error, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, null);
                }
                if (condition != null)
                {
                    this.ImageCaptureErrorMessage = $"{condition}\n{GUIStrings.DefaultToDualUserScan}";
                    this.ImageCaptureError = true;
                }
            }
        }

        /// <summary>
        /// Loaded from file on first use. An exception or a null result falls back to new
        /// CamPreferences(0), which is then kept like a loaded file.
        /// </summary>
        protected static CamPreferences CameraPreferences
        {
            get
            {
                if (mCameraPreferences == null)
                {
                    try { mCameraPreferences = CamPreferences.LoadFromFile(); }
                    catch (Exception) { }
                    if (mCameraPreferences == null)
                    {
                        mCameraPreferences = new CamPreferences(0);
                    }
                }
                return mCameraPreferences;
            }
        }

        /// <summary>
        /// On the first frame with cameras present it picks a camera and clears the connecting
        /// message. On every frame it points the webcam at the selected index and publishes its
        /// debug image.
        /// </summary>
        private void OnWebCamImageAvailable()
        {
            if (mWebCam != null)
            {
                int totalCameras = mWebCam.ActiveCameraCount;
                if (totalCameras > 0)
                {
                    if (this.mSelectedWebCamIndex < 0)
                    {
                        this.ImageCaptureErrorMessage = null;
                        if (totalCameras > 1)
                        {
                            int c = CameraPreferences?.PreferredCamIndex ?? -1;
                            // Index 0 is the fallback anyway. E.g. with 3 cameras, preference 2
                            // selects 2, while preference 5 selects 0.
                            if ((c > 0) && (c < totalCameras))
                            {
                                this.mSelectedWebCamIndex = c;
                            }
                            else { mSelectedWebCamIndex = 0; }
                        }
                        else { mSelectedWebCamIndex = 0; }
                        OnPropertyChanged(nameof(this.SelectedWebCamDisplay)); // Data Binding Change Notification
                        // The camera commands' CanExecute depends on the camera count, so it is
                        // re-queried once the cameras are known.
                        ThreadHelper.RefreshCommandCanExecute();
                    }
                    mWebCam.TargetImageIndex = this.mSelectedWebCamIndex;
                    LiveImage = mWebCam?.DebugImage;
                }
                else
                {
                    // Zero active cameras is reported as a hardware disconnect, set once rather
                    // than on every frame.
                    if (!this.ImageCaptureError)
                    {
                        var condition = new ConditionInfo(ConditionCodes.HardwareDisconnected, ConditionLocations.AbstractToolDisplayAcceptancePromptVM, null);
                        this.ImageCaptureErrorMessage = $"{condition}\n{GUIStrings.DefaultToDualUserScan}";
                        this.ImageCaptureError = true;
                    }
                }
            }
        }

        /// <summary>
        /// Turning debug output off freezes the last LiveImage. The frozen flag mirrors output
        /// being off, and the instructions switch between the capture prompt and the retake prompt.
        /// </summary>
        protected virtual void ToggleImageStateCommandExecute()
        {
            mWebCam.DebugImageOutEnabled = !mWebCam.DebugImageOutEnabled;
            this.ImageCaptureFrozen = !this.mWebCam.DebugImageOutEnabled;
            if (ImageCaptureFrozen)
            {
                this.Instructions = GUIStrings.VerificationImageCaptureButtonRetakePrompt;
                return;
            }
            Instructions = GUIStrings.VerificationImageCaptureButtonPrompt;
        }

        /// <summary>
        /// Shows a one-based number, e.g. index 1 displays #2; before any camera is selected it
        /// shows #0.
        /// </summary>
        public string SelectedWebCamDisplay
        {
            get { return $"📷⇵\n#{this.mSelectedWebCamIndex + 1}"; }
        }

        /// <summary>
        /// Cycles through the cameras, e.g. with 3 cameras index 2 wraps to 0. With a null webcam
        /// the comparison is false and the index resets to 0. The next frame applies it through
        /// TargetImageIndex.
        /// </summary>
        protected virtual void ChangeCameraCommandExecute()
        {
            if (this.mSelectedWebCamIndex < (this.mWebCam?.ActiveCameraCount - 1))
            {
                this.mSelectedWebCamIndex++;
            }
            else { this.mSelectedWebCamIndex = 0; }
            OnPropertyChanged(nameof(this.SelectedWebCamDisplay)); // Data Binding Change Notification
        }
    }
}
