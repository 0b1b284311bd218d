/*
 * Drives one camera through a repeating capture loop for calibration. TakeImage either sends
 * pending chip configuration or requests an image, and the response to each command schedules
 * TakeImage again through ThreadHelper, so the loop keeps going until the mode is Waiting,
 * Verified or Disposed. Each returned image goes to the subclass's GetFinder, and its result feeds
 * DetermineNextStep, which handles the exposure search, the return to analyzing, and the
 * valid-search and verification callbacks. The brightness, view and analyze buttons, along with
 * StartValidSearch, VerifyScan and Dispose, go through ChangeMode, which restarts the loop when it
 * leaves a stopped mode. Mode, pending configuration and callbacks are shared between these paths
 * under a single lock object.
 */
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.Commands;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Base view model for a camera calibration overlay; subclasses supply GetFinder to analyze
    /// each image and may override the virtual hooks for extra processing, logging, debug settings
    /// and validity.
    /// </summary>
    public abstract class CameraController : AbstractImageOverlayVM
    {
        /// <summary>
        /// States of the capture loop: Waiting, Verified and Disposed stop image requests (see
        /// ImagesStopped), while every other mode keeps the loop taking images.
        /// </summary>
        public enum Modes
        {
            AutoBrightness,
            DecreasingBrightness,
            IncreasingBrightness,
            ValidSearchStarting,
            VerificationStarting,
            FullCameraView,
            FullCameraViewCancel,
            Analyzing,
            Waiting,
            Verified,
            Disposed,
        }

        /// <summary>
        /// Base chip settings; the constructor copies these and layers any caller override on top,
        /// so unset override fields fall back to these values.
        /// </summary>
        protected static readonly CameraChipConfigData mConfigDefaults = new CameraChipConfigData { RowSize = 288, RowStartImageSpace = -1228, ColumnStart = 672, ColumnSize = 1280, ShutterWidth = 48 };

        /// <summary>
        /// Serializes mode changes, the image loop and configuration sends, which can be entered
        /// from button commands, public calls and command responses.
        /// </summary>
        private readonly object mLockObject = new object();
        private readonly Action<CameraController> mOverlayFinishedCallback;

        /// <summary>
        /// Passed to every ThreadHelper background task so that errors thrown there reach the
        /// display handler.
        /// </summary>
        protected IDisplayManagerInfo mInfo;
        private Action<int> mDisposedCallback;
        private bool mIsExpanded;
        private bool mDisplayRawImage;
        /// <summary>
        /// Debug settings given at construction; ToggleCameraColorTagOutputCommandExecute returns
        /// to this value when leaving or entering color-tag output.
        /// </summary>
        private TakeImageCommandDebugInfo mStartingImageDebugInfo;
        protected TakeImageCommandDebugInfo mCurrentImageDebugInfo;
        private bool mMaxLedLightsActive;
        private readonly IHardwareCommandExecuter mLedController;
        private Modes mCurrentMode;
        private string mUserInstructions;
        protected string mUserInstructionsOverride;
        private const string BRIGHTNESS_SYMBOL = "💡";

        protected readonly IHardwareCommandExecuter mCamera;

        /// <summary>
        /// Shutter widths outside 0..SHUTTER_WIDTH_MAX wrap around in SendConfigData instead of
        /// being clamped, so stepping past either end cycles the range.
        /// </summary>
        private const int SHUTTER_WIDTH_MAX = 768;
        private const int SHUTTER_WIDTH_MIN = 16;
        private const int SHUTTER_WIDTH_STEP = 8;
        private const int AUTO_BRIGHTNESS_SHUTTER_WIDTH_STEP = 16;
        /// <summary>
        /// Number of invalid images in a row that ends a verification as failed.
        /// </summary>
        private const int VERIFY_INVALID_IMAGES_MAX = 3;

        /// <summary>
        /// Lower wrap target for shutter width: at least SHUTTER_WIDTH_MIN, raised by the
        /// constructor's minimumShutterWidth.
        /// </summary>
        private readonly int mShutterWidthMin;
        private readonly CameraChipConfigData mConfigOverride;
        /// <summary>
        /// Working configuration that brightness and view changes edit; whenever it changes,
        /// mPendingConfigDataAdjustment must be set so TakeImage sends it before the next image.
        /// </summary>
        protected CameraChipConfigData mAlteredConfigData;
        /// <summary>
        /// When true, TakeImage sends mAlteredConfigData instead of requesting an image, and image
        /// responses that arrive meanwhile are discarded unprocessed.
        /// </summary>
        protected bool mPendingConfigDataAdjustment;
        /// <summary>
        /// Shutter width reported by the last processed image; null until the first image is
        /// processed, and the base for the next auto-brightness step.
        /// </summary>
        private int? mShutterWidthLower;

        private IFinder mValidFinder;

        private Action<int> mValidCallback;
        private Action<int> mVerifiedCallback;
        /// <summary>
        /// Countdown of invalid images still allowed during verification; reset to
        /// VERIFY_INVALID_IMAGES_MAX by VerifyScan.
        /// </summary>
        private int mVerifyCount;

        /// <summary>
        /// Starts in Analyzing with a pending adjustment, so the first TakeImage sends the merged
        /// configuration to the camera before any image is requested.
        /// </summary>
        protected CameraController(IHardwareCommandExecuter camera, IDisplayManagerInfo info, CameraChipConfigData configOverride = null, int minimumShutterWidth = 0, Action<CameraController> overlayFinishedCallback = null, TakeImageCommandDebugInfo cameraDebugInfo = null, IHardwareCommandExecuter ledController = null)
            : base(string.Empty, info, true)
        {
            Common.Log.Write($"Staring for camera {camera.DeviceId} (one-indexed)");
            mInfo = info;

            mOverlayFinishedCallback = overlayFinishedCallback;
            mStartingImageDebugInfo = cameraDebugInfo;
            mCurrentImageDebugInfo = cameraDebugInfo;

            mConfigOverride = new CameraChipConfigData(mConfigDefaults);
            if (configOverride != null)
            {
                mConfigOverride.Update(configOverride);
            }

            // For example, minimumShutterWidth 0 gives 16 and 32 gives 32.
            mShutterWidthMin = Math.Max(SHUTTER_WIDTH_MIN, minimumShutterWidth);

            mCamera = camera;

            mLedController = ledController;

            StartAnalyzingCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationAnalyzingTask) { CanExecuteDelegate = x => StartAnalyzingCommandCanExecute(), ExecuteDelegate = x => StartAnalyzingCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "▶"), StartAnalyzingCommand, null, isVisible: true, " ", GUIStrings.Start));

            PauseCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationPauseTask) { CanExecuteDelegate = x => PauseCommandCanExecute(), ExecuteDelegate = x => PauseCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "⏸\uFE0F"), PauseCommand, null, isVisible: true, " ", GUIStrings.Pause));

            StartAutoBrightnessCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationAutoStartTask) { CanExecuteDelegate = x => StartAutoBrightnessCommandCanExecute(), ExecuteDelegate = x => StartAutoBrightnessCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, BRIGHTNESS_SYMBOL), StartAutoBrightnessCommand, null, isVisible: true, GUIStrings.ImageBrightness, $"{GUIStrings.ImageBrightness}: {GUIStrings.AutomaticAbbrev}"));

            IncreaseBrightnessCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationBrightKeyTask) { CanExecuteDelegate = x => IncreaseBrightnessCommandCanExecute(), ExecuteDelegate = x => IncreaseBrightnessCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "▲"), IncreaseBrightnessCommand, null, isVisible: true, GUIStrings.ImageBrightness, $"{GUIStrings.ImageBrightness}: {GUIStrings.Increase}"));

            DecreaseBrightnessCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationDarkKeyTask) { CanExecuteDelegate = x => DecreaseBrightnessCommandCanExecute(), ExecuteDelegate = x => DecreaseBrightnessCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "▼"), DecreaseBrightnessCommand, null, isVisible: true, GUIStrings.ImageBrightness, $"{GUIStrings.ImageBrightness}: {GUIStrings.Decrease}"));

            ExpandedWindowCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationFullTask) { CanExecuteDelegate = x => ExpandedWindowCommandCanExecute(), ExecuteDelegate = x => ExpandedWindowCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "⛶"), ExpandedWindowCommand, null, isVisible: true, GUIStrings.Options, GUIStrings.CameraViewFullToggleButton));

            DisplayRawImageToggleCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.CameraCalibrationFlippedUpsideDownTask) { CanExecuteDelegate = x => DisplayRawImageToggleCommandCanExecute(), ExecuteDelegate = x => DisplayRawImageToggleCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "🎨"), DisplayRawImageToggleCommand, null, isVisible: true, GUIStrings.Options, GUIStrings.CameraViewEnhancedToggleButton));

            ToggleCameraColorTagOutputCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.ColorTrackingDebugOutputTask) { CanExecuteDelegate = x => ToggleCameraColorTagOutputCommandCanExecute(), ExecuteDelegate = x => ToggleCameraColorTagOutputCommandExecute() };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "🏷"), ToggleCameraColorTagOutputCommand, null, isVisible: true, GUIStrings.Options, $"{GUIStrings.ColorIdTag}: {GUIStrings.Diagnostics}"));

            // The command is always created, but its button is only shown and its CanExecute only
            // true when an LED controller was supplied.
            ToggleMaxLedLightsCommand = new AdvancedCommand(errorHandlerFactory: info.ErrorHandlerFactory, location: ConditionLocations.ColorTrackingPositioningTask) { CanExecuteDelegate = x => ToggleMaxLedLightsCommandCanExecute(), ExecuteDelegate = x => ToggleMaxLedLightsCommandExecute() };
            if (ledController != null)
            {
                mButtonChoices.Add(new ScreenObjectSelectorDisplay(new NameId(-1, "☼"), ToggleMaxLedLightsCommand, null, isVisible: true, GUIStrings.Options, $"{GUIStrings.MaxLights}"));
            }

            RoiSelectMessage = GUIStrings.ImageViewRoiSelectPrompt;

            // mCamera is already assigned here, so the mode setter's instruction text carries the
            // correct camera id.
            CurrentMode = Modes.Analyzing;
            mAlteredConfigData = new CameraChipConfigData(mConfigOverride);
            mPendingConfigDataAdjustment = true;
            TakeImage();
        }

        protected void WriteToLog(string message)
        {
            Common.Log.Write($"CameraID {CameraId}: {message}");
        }

        /// <summary>
        /// Stores the callback and moves to Disposed on a background task; the callback fires from
        /// TakeImage once the reset configuration has been sent. If the mode is already Disposed,
        /// ChangeMode returns at once and nothing further happens.
        /// </summary>
        public void Dispose(Action<int> callback)
        {
            mDisposedCallback = callback;
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CameraCalibrationDisposeTask, mInfo, () => ChangeMode(Modes.Disposed));
        }

        /// <summary>
        /// Notifies the creator's callback before the base class finishes the overlay.
        /// </summary>
        protected override void OnFinished()
        {
            mOverlayFinishedCallback?.Invoke(this);
            base.OnFinished();
        }

        public ICommand StartAutoBrightnessCommand { get; }
        private void StartAutoBrightnessCommandExecute()
        {
            WriteToLog("Starting auto brightness");
            ChangeMode(Modes.AutoBrightness);
        }
        private bool StartAutoBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand PauseCommand { get; }
        private void PauseCommandExecute()
        {
            Common.Log.Write("Paused");
            ChangeMode(Modes.Waiting);
        }
        private bool PauseCommandCanExecute()
        {
            return true;
        }

        public ICommand IncreaseBrightnessCommand { get; }
        private void IncreaseBrightnessCommandExecute()
        {
            ChangeMode(Modes.IncreasingBrightness);
        }
        private bool IncreaseBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand DecreaseBrightnessCommand { get; }
        private void DecreaseBrightnessCommandExecute()
        {
            ChangeMode(Modes.DecreasingBrightness);
        }
        private bool DecreaseBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand ExpandedWindowCommand { get; }
        /// <summary>
        /// The mode is picked from the state before the flip: the first press requests the full
        /// view, the second restores the configured window.
        /// </summary>
        private void ExpandedWindowCommandExecute()
        {
            WriteToLog("Full camera view: " + (mIsExpanded ? "cancel" : "starting"));
            if (mIsExpanded)
            {
                ChangeMode(Modes.FullCameraViewCancel);
            }
            else
            {
                ChangeMode(Modes.FullCameraView);
            }

            mIsExpanded = !mIsExpanded;
        }
        private bool ExpandedWindowCommandCanExecute()
        {
            return true;
        }

        public ICommand StartAnalyzingCommand { get; }
        private void StartAnalyzingCommandExecute()
        {
            WriteToLog("User input: start analyzing");
            ChangeMode(Modes.Analyzing);
        }
        private bool StartAnalyzingCommandCanExecute()
        {
            return true;
        }

        public ICommand DisplayRawImageToggleCommand { get; }
        /// <summary>
        /// Only the display choice in ProcessImage changes; no configuration is sent and the loop
        /// is not restarted.
        /// </summary>
        private void DisplayRawImageToggleCommandExecute()
        {
            WriteToLog("User input: display raw image " + (mDisplayRawImage ? "off" : "on"));
            mDisplayRawImage = !mDisplayRawImage;
        }
        private bool DisplayRawImageToggleCommandCanExecute()
        {
            return true;
        }

        public ICommand ToggleCameraColorTagOutputCommand { get; }
        /// <summary>
        /// Alternates between color-tag debug output and the other option. With a non-color-tag
        /// starting setting it switches between a new ColorTagDebug info and that starting setting.
        /// With a color-tag starting setting it switches between that setting and null.
        /// </summary>
        private void ToggleCameraColorTagOutputCommandExecute()
        {
            Common.Log.Write("User input");
            if (mCurrentImageDebugInfo?.IsColorTagMode() == true)
            {
                if (mStartingImageDebugInfo?.IsColorTagMode() == true)
                {
                    mCurrentImageDebugInfo = null;
                }
                else
                {
                    mCurrentImageDebugInfo = mStartingImageDebugInfo;
                }
            }
            else
            {
                if (mStartingImageDebugInfo?.IsColorTagMode() == true)
                {
                    mCurrentImageDebugInfo = mStartingImageDebugInfo;
                }
                else
                {
                    mCurrentImageDebugInfo = new TakeImageCommandDebugInfo(TakeImageCommandDebugInfo.ImageModes.ColorTagDebug);
                }
            }

            Common.Log.Write("Cal image mode changed to " + (mCurrentImageDebugInfo?.DebugMode.ToString() ?? "normal"));
        }
        private bool ToggleCameraColorTagOutputCommandCanExecute()
        {
            return true;
        }

        public ICommand ToggleMaxLedLightsCommand { get; }
        private bool ToggleMaxLedLightsCommandCanExecute()
        {
            return (mLedController != null);
        }
        /// <summary>
        /// Flips the stored state and sends it to the LED controller; only reachable when
        /// CanExecute saw a non-null controller.
        /// </summary>
        private void ToggleMaxLedLightsCommandExecute()
        {
            mMaxLedLightsActive = !mMaxLedLightsActive;
            Common.Log.Write("User input: setting max led state to " + (mMaxLedLightsActive ? "on" : "off"));
            mLedController.SendCommandToDevice(new GuiShared.Device.Hardware.Commands.SetSystemLedStateCommand(true, mMaxLedLightsActive));
        }

        /// <summary>
        /// True when the loop is currently stopped and the requested mode needs it running again,
        /// or when a stopped loop is being disposed so the reset configuration still gets sent.
        /// Example: Waiting to Analyzing restarts; Analyzing to Waiting does not, because the
        /// running loop stops by itself.
        /// </summary>
        private bool NeedToRestart(Modes? mode)
        {
            if (CurrentMode == Modes.Disposed)
            {
                return false;
            }

            return ImagesStopped(CurrentMode) && (!ImagesStopped(mode) || (mode == Modes.Disposed));
        }

        /// <summary>
        /// A null argument means the current mode.
        /// </summary>
        private bool ImagesStopped(Modes? mode = default)
        {
            mode = mode ?? CurrentMode;

            return (mode == Modes.Waiting) || (mode == Modes.Verified) || (mode == Modes.Disposed);
        }

        /// <summary>
        /// Every assignment refreshes UserInstructions, including the direct assignments in
        /// DetermineNextStep that bypass ChangeMode.
        /// </summary>
        private Modes CurrentMode
        {
            get { return mCurrentMode; }
            set
            {
                mCurrentMode = value;
                UpdateUserInstructions();
            }
        }

        public override string UserInstructions
        {
            get { return mUserInstructions; }
            // Prefixes each message with the camera label and id, e.g. id 2 gives "Camera - 2 - "
            // followed by the mode text.
            protected set { mUserInstructions = $"{GUIStrings.Camera} - {CameraId:d} - {value}"; OnPropertyChanged(nameof(UserInstructions)); }
        }

        /// <summary>
        /// A pending override is shown once in place of the mode text and then cleared, so the next
        /// mode or finder change shows normal text again.
        /// </summary>
        private void UpdateUserInstructions()
        {
            if (mUserInstructionsOverride != null)
            {
                UserInstructions = mUserInstructionsOverride;
                mUserInstructionsOverride = null;
                return;
            }
            switch (CurrentMode)
            {
                case Modes.Analyzing:
                    UserInstructions = GUIStrings.Analyzing + (ValidFinder != null ? $" ({GUIStrings.Valid})" : string.Empty);
                    break;
                case Modes.AutoBrightness:
                    UserInstructions = $"{GUIStrings.ImageBrightness}: {GUIStrings.AutomaticAbbrev}";
                    break;
                case Modes.IncreasingBrightness:
                    UserInstructions = $"{GUIStrings.ImageBrightness}: {GUIStrings.Increasing}";
                    break;
                case Modes.DecreasingBrightness:
                    UserInstructions = $"{GUIStrings.ImageBrightness}: {GUIStrings.Decreasing}";
                    break;
                case Modes.ValidSearchStarting:
                    UserInstructions = GUIStrings.Validating;
                    break;
                case Modes.VerificationStarting:
                    UserInstructions = GUIStrings.Verifying;
                    break;
                case Modes.FullCameraView:
                    UserInstructions = $"{GUIStrings.CameraViewFull}: {GUIStrings.Requested}";
                    break;
                case Modes.FullCameraViewCancel:
                    UserInstructions = $"{GUIStrings.CameraViewFull}: {GUIStrings.Cancelled}";
                    break;
                case Modes.Verified:
                    UserInstructions = GUIStrings.Verified;
                    break;
                case Modes.Waiting:
                    UserInstructions = GUIStrings.Waiting + (IsValid ? $" ({GUIStrings.Valid})" : string.Empty);
                    break;
                case Modes.Disposed:
                    UserInstructions = GUIStrings.Exit;
                    break;
            }
        }

        /// <summary>
        /// Applies the configuration side effects of the requested mode, restarts the loop if
        /// needed, then stores the mode. Disposed is final: once reached, every later request is
        /// ignored.
        /// </summary>
        private void ChangeMode(Modes mode)
        {
            lock (mLockObject)
            {
                if (CurrentMode == Modes.Disposed)
                {
                    return;
                }
                switch (mode)
                {
                    case Modes.AutoBrightness:
                        StartAutoBrightness();
                        break;
                    case Modes.IncreasingBrightness:
                        // No range check here; SendConfigData wraps values past SHUTTER_WIDTH_MAX
                        // back to the minimum.
                        mAlteredConfigData.ShutterWidth += SHUTTER_WIDTH_STEP;
                        WriteToLog($"Increasing brightness to {mAlteredConfigData.ShutterWidth}");
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.DecreasingBrightness:
                        // For example 0 - 8 = -8, which SendConfigData wraps to 768; 8 - 8 = 0
                        // passes unchanged.
                        mAlteredConfigData.ShutterWidth -= SHUTTER_WIDTH_STEP;
                        WriteToLog($"Decreasing brightness to {mAlteredConfigData.ShutterWidth}");
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.FullCameraView:
                        // Widens the window to the full sensor while keeping the current shutter
                        // width.
                        mAlteredConfigData.RowSize = CameraChipConfigData.ROW_SIZE_MAX;
                        mAlteredConfigData.RowStartImageSpace = -1998;
                        mAlteredConfigData.ColumnStart = CameraChipConfigData.COLUMN_START_MIN;
                        mAlteredConfigData.ColumnSize = CameraChipConfigData.COLUMN_SIZE_MAX;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.FullCameraViewCancel:
                        // Restores the window from the constructor's configuration but keeps any
                        // shutter width changed in the meantime.
                        mAlteredConfigData.RowStart = mConfigOverride.RowStart;
                        mAlteredConfigData.RowSize = mConfigOverride.RowSize;
                        mAlteredConfigData.ColumnStart = mConfigOverride.ColumnStart;
                        mAlteredConfigData.ColumnSize = mConfigOverride.ColumnSize;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.ValidSearchStarting:
                        // A new valid search cancels any verification still waiting.
                        mVerifiedCallback = null;
                        break;
                    case Modes.Disposed:
                        // Resets the camera to a default-constructed configuration; TakeImage
                        // sends it first and then makes the disposed callback.
                        mAlteredConfigData = new CameraChipConfigData();
                        mPendingConfigDataAdjustment = true;
                        break;
                    default:
                        break;
                }
                // NeedToRestart must compare the old CurrentMode with the requested one, so the
                // mode is only stored after this check.
                if (NeedToRestart(mode))
                {
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CameraCalibrationTakeImageTask, mInfo, TakeImage);
                }

                // change mode after restarting calibration if required
                CurrentMode = mode;
            }
        }

        /// <summary>
        /// Called once per processed image, under the lock. It picks the following mode and
        /// settings from the result, then reports pending valid-search or verification callbacks.
        /// Mode changes here assign CurrentMode directly, so a stopped mode set here ends the loop
        /// at the next TakeImage.
        /// </summary>
        private void DetermineNextStep(IFinder finder)
        {
            switch (CurrentMode)
            {
                case Modes.AutoBrightness:
                    // Auto brightness ends as soon as an image is valid; otherwise the next
                    // exposure is derived from the width of the image just processed.
                    if (finder?.IsValid == true)
                    {
                        CurrentMode = Modes.Analyzing;
                    }
                    else
                    {
                        IFinderExposureControl controlFinder = finder as IFinderExposureControl;
                        if (controlFinder != null)
                        {
                            // A finder that controls exposure suggests the next width itself,
                            // using 0 when no image width is known yet.
                            mAlteredConfigData.ShutterWidth = controlFinder.GetSuggestedExposure(mShutterWidthLower ?? 0);
                        }
                        else
                        {
                            // Otherwise it steps up from the last image's width, e.g. 48 gives 64;
                            // values above SHUTTER_WIDTH_MAX wrap to the minimum on send, so the
                            // search cycles.
                            mAlteredConfigData.ShutterWidth = mShutterWidthLower + AUTO_BRIGHTNESS_SHUTTER_WIDTH_STEP;
                        }
                        mPendingConfigDataAdjustment = true;
                    }
                    break;
                case Modes.DecreasingBrightness:
                case Modes.IncreasingBrightness:
                case Modes.FullCameraView:
                case Modes.FullCameraViewCancel:
                    // Manual brightness and view changes last for one processed image, taken with
                    // the new settings, and then return to normal analysis.
                    CurrentMode = Modes.Analyzing;
                    break;
                case Modes.ValidSearchStarting:
                    // If a subclass's IsValid is false while a valid finder still exists, neither
                    // branch applies and the next image is checked in this mode again.
                    if (IsValid)
                    {
                        CurrentMode = Modes.Analyzing;
                    }
                    else if (ValidFinder == null)
                    {
                        // this begins auto brightness
                        StartAutoBrightness();
                        CurrentMode = Modes.AutoBrightness;
                    }
                    break;
            }

            // Finder and subclass details are only logged while a valid search or verification is
            // waiting for a result.
            if (mValidCallback != null || mVerifiedCallback != null)
            {
                WriteToLog(finder?.LogInfo() + " " + SpecificLogInfo());
            }

            // A pending valid search takes precedence over verification, and its callback fires
            // only once, on the first valid image.
            if (mValidCallback != null)
            {
                if (IsValid)
                {
                    mValidCallback(CameraId);
                    mValidCallback = null;
                }
            }
            else if (mVerifiedCallback != null)
            {
                // A valid image ends verification at once; each invalid one uses up one of the
                // allowed attempts. Example from 3: invalid, invalid, valid gives 2, 1, 0 and ends
                // Verified; three invalid images give 2, 1, 0 and end Waiting.
                if (IsValid)
                {
                    mVerifyCount = 0;
                }
                else
                {
                    mVerifyCount--;
                }

                if (mVerifyCount == 0)
                {
                    mVerifiedCallback(CameraId);
                    mVerifiedCallback = null;
                    CurrentMode = IsValid ? Modes.Verified : Modes.Waiting;
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to add their own state to the callback-related log line.
        /// </summary>
        protected virtual string SpecificLogInfo()
        {
            return string.Empty;
        }

        /// <summary>
        /// The shutter width always comes first in the details text, e.g. "💡48", followed by the
        /// finder's details.
        /// </summary>
        private List<string> GetDetailsForDisplay()
        {
            return new List<string> { $"{BRIGHTNESS_SYMBOL}{mAlteredConfigData.ShutterWidth}" };
        }

        /// <summary>
        /// The search begins at the minimum width and climbs through DetermineNextStep until an
        /// image is valid.
        /// </summary>
        protected virtual void StartAutoBrightness()
        {
            mAlteredConfigData.ShutterWidth = mShutterWidthMin;
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// -1 when no camera is attached.
        /// </summary>
        public int CameraId
        {
            get { return mCamera?.DeviceId ?? -1; }
        }

        /// <summary>
        /// One step of the loop. A pending configuration is sent first and its response calls back
        /// here. Otherwise a running mode requests an image whose response calls back here. A
        /// Disposed loop with nothing left to send makes the disposed callback, while Waiting and
        /// Verified do nothing, which ends the loop.
        /// </summary>
        private void TakeImage()
        {
            lock (mLockObject)
            {
                if (mPendingConfigDataAdjustment)
                {
                    SendConfigData();
                }
                else if (!ImagesStopped(CurrentMode))
                {
                    // only proceed if current mode is capable of analyzing images
                    mCamera.SendCommandToDevice(new TakeImageCommand(OnTakeImageCommandResponse, GetImageDebugSettings()));
                }
                else if (CurrentMode == Modes.Disposed)
                {
                    // if disposing, communication with hardware is complete, make the callback
                    mDisposedCallback?.Invoke(CameraId);
                }
            }
        }

        /// <summary>
        /// Default uses the debug info chosen by the color-tag toggle; null requests a normal
        /// image.
        /// </summary>
        protected virtual TakeImageCommandDebugInfo GetImageDebugSettings()
        {
            return mCurrentImageDebugInfo;
        }

        /// <summary>
        /// Passes the result to the command's own callback first, then processes the image on a
        /// background task under the lock.
        /// </summary>
        private void OnTakeImageCommandResponse(CommandResults result, CalibrationImage calImage, Action<CommandResults> callback)
        {
            callback?.Invoke(result);
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CameraCalibrationReceiveCalImageTask, mInfo, () =>
            {
                lock (mLockObject)
                {
                    if (result != CommandResults.Success)
                    {
                        // ResultsNotReceived is reported as a device problem and any other failure
                        // as a communication error; the throw skips the TakeImage call below, so
                        // this response requests no further image.
                        throw new ToolControlException(new ConditionInfo((result == CommandResults.ResultsNotReceived) ? ConditionCodes.DeviceProblem : ConditionCodes.CommunicationError, ConditionLocations.CameraCalibrationReceiveCalImageTask, $"Camera {mCamera.DeviceId}, result: {result}"));
                    }

                    // we're already done with this picture if things have stopped or we just sent new config data
                    if (!(ImagesStopped() || mPendingConfigDataAdjustment))
                    {
                        IFinder finder = ProcessImage(calImage);

                        List<string> allDetails = GetDetailsForDisplay();
                        allDetails.AddRange(finder?.DetailDisplays ?? new List<string>(0));
                        Details = string.Join(",", allDetails);

                        DetermineNextStep(finder);
                    }

                    // Runs whether or not the image was used, so a pending configuration gets sent
                    // and a stopped or disposed loop gets its final handling.
                    TakeImage();
                }
            });
        }

        /// <summary>
        /// Clears the pending flag before sending, so a change made while the send is in progress
        /// sets it again and is sent on the next TakeImage.
        /// </summary>
        private void SendConfigData()
        {
            lock (mLockObject)
            {
                mPendingConfigDataAdjustment = false;
                // Wraps out-of-range widths: below zero becomes SHUTTER_WIDTH_MAX, above it
                // becomes the minimum; zero is sent as is.
                if (mAlteredConfigData.ShutterWidth < 0)
                {
                    mAlteredConfigData.ShutterWidth = SHUTTER_WIDTH_MAX;
                }
                else if (mAlteredConfigData.ShutterWidth > SHUTTER_WIDTH_MAX)
                {
                    mAlteredConfigData.ShutterWidth = mShutterWidthMin;
                }

                if (LogConfigDataChanges)
                {
                    WriteToLog(mAlteredConfigData.LogInfo());
                }

                mCamera.SendCommandToDevice(new SendCalDataCommand(mAlteredConfigData, OnSendCalDataCommandResponse, LogConfigDataChanges));
            }
        }

        /// <summary>
        /// Controls both the local log of each configuration and the logging flag passed to
        /// SendCalDataCommand.
        /// </summary>
        protected virtual bool LogConfigDataChanges { get { return true; } }

        /// <summary>
        /// The result is not examined; the loop continues with TakeImage either way.
        /// </summary>
        private void OnSendCalDataCommandResponse(CommandResults result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CameraCalibrationSendCalDataTask, mInfo, TakeImage);
        }

        /// <summary>
        /// Copy of the last finder image; not updated while the raw image is shown or no finder was
        /// found, so it may hold older data.
        /// </summary>
        public int[] ImageData { get; private set; }

        public IFinder ValidFinder
        {
            get { return mValidFinder; }
            // Refreshes the instruction text, because the Analyzing and Waiting texts show whether
            // a valid finder exists.
            private set
            {
                mValidFinder = value;
                UpdateUserInstructions();
            }
        }

        /// <summary>
        /// Records the image's shutter width for auto brightness, keeps the finder only if it is
        /// valid, and lets the subclass ask for a configuration change. The OR means the subclass
        /// can add an adjustment but cannot cancel one already pending.
        /// </summary>
        private IFinder ProcessImage(CalibrationImage calImage)
        {
            mShutterWidthLower = calImage.ShutterWidth;

            IFinder finder = GetFinder(calImage);
            ValidFinder = finder?.IsValid == true ? finder : null;

            mPendingConfigDataAdjustment |= SpecificImageProcessing(finder, mValidCallback != null);

            // Without a finder, or when the raw toggle is on, the debayered camera image is shown
            // instead of the finder's output.
            if (mDisplayRawImage || finder == null)
            {
                CalibrationImageDebayered calImageDebayered = new CalibrationImageDebayered(calImage);
                LoadImageSource(calImageDebayered.ImageData, calImageDebayered.ImageResolution);
            }
            else
            {
                ImageData = finder.ImageData.ToArray();
                LoadImageSource(finder.ImageData, finder.Resolution);
            }

            return finder;
        }

        protected virtual bool SpecificImageProcessing(IFinder finder, bool adjustmentsAllowed)
        {
            return false;
        }

        protected abstract IFinder GetFinder(CalibrationImage calImage);

        /// <summary>
        /// Subclasses may override this, which changes every decision in DetermineNextStep and the
        /// Waiting instruction text.
        /// </summary>
        public virtual bool IsValid => (ValidFinder != null);

        /// <summary>
        /// The callback receives the camera id once an image is valid. If the loop is stopped, the
        /// mode change restarts it.
        /// </summary>
        public void StartValidSearch(Action<int> validCallback)
        {
            mValidCallback = validCallback;
            ChangeMode(Modes.ValidSearchStarting);
        }

        /// <summary>
        /// Does not clear a pending valid-search callback; if one is still set, DetermineNextStep
        /// serves it instead and the countdown does not run.
        /// </summary>
        public void VerifyScan(Action<int> verifiedCallback)
        {
            mVerifyCount = VERIFY_INVALID_IMAGES_MAX;
            mVerifiedCallback = verifiedCallback;
            ChangeMode(Modes.VerificationStarting);
        }

        /// <summary>
        /// Drops both callbacks without changing the mode, so the loop keeps running in its current
        /// mode.
        /// </summary>
        public void StopScan()
        {
            mValidCallback = null;
            mVerifiedCallback = null;
        }
    }
}
