/*
 * Backs a toolbox dialog that edits camera chip settings: one shared shutter width, target
 * intensity and dark target intensity, read from the first camera's calibration data, plus
 * per-camera red, green, blue and global analog gains held in RgbGainDisplay rows. Entries stay as
 * raw text while the user types. They are parsed and range-checked only when saving or opening a
 * live view, and invalid text is reverted to the loaded value. FinishRequest validates, confirms,
 * enters a maintenance mode if needed, then sends calibration data and burns it one camera at a
 * time from a queue. CancelRequest and FinishRequest block on a ManualResetEvent until their chain
 * of dialog and command callbacks signals it, and live-view results flow back into the same text
 * fields.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CameraChipConfig
{
    /// <summary>
    /// Passed to StandardOverlayVM as its own content in Launch. Dispose is empty. Each RgbGains
    /// row's Changed handler is removed on the paths that invoke mOnFinishedCallback.
    /// </summary>
    public class CameraChipConfigEditVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
    {
        #region Constructors
        private readonly IDeviceInfo mInfo;
        private readonly ToolboxHardware mToolboxHardware;
        /// <summary>
        /// Invoked with null once the dialog is done, either after a cancel that is allowed to
        /// close or at the end of a completed save.
        /// </summary>
        private readonly Action<object> mOnFinishedCallback;

        /// <summary>
        /// Holds one camera's gain entries as editable text next to the numbers loaded at
        /// construction. Edits can then be compared with, and reverted to, the loaded values. Text
        /// is parsed only in ValuesAreValid and SetRegistersForSendToCamera, so a bound text box
        /// may hold any string until then.
        /// </summary>
        public class RgbGainDisplay : NotifyPropertyChangedBase
        {
            private string mRedGain;
            private string mBlueGain;
            private string mGreenGain;
            private string mGlobalAnalogGain;
            /// <summary>
            /// Starts false and is only raised to true by the four gain setters below, so Changed
            /// fires at most once per row unless outside code sets it back to false.
            /// </summary>
            private bool mIsChanged;

            public int CameraNumber { get; }

            /// <summary>
            /// Every assignment marks the row changed, even when the new text equals the old text.
            /// For that reason OnCameraViewsRgbFinished compares strings before assigning.
            /// </summary>
            public string RedGain
            {
                get { return mRedGain; }
                set
                {
                    mRedGain = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(RedGain));
                }
            }

            public string BlueGain
            {
                get { return mBlueGain; }
                set
                {
                    mBlueGain = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(BlueGain));
                }
            }

            public string GreenGain
            {
                get { return mGreenGain; }
                set
                {
                    mGreenGain = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(GreenGain));
                }
            }

            public string GlobalAnalogGain
            {
                get { return mGlobalAnalogGain; }
                set
                {
                    mGlobalAnalogGain = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(GlobalAnalogGain));
                }
            }

            /// <summary>
            /// Raised only on the false-to-true transition of IsChanged. The view model subscribes
            /// OnRgbChanged to it, so the first edit on any row enables Finish and records that
            /// gains changed.
            /// </summary>
            public event Action Changed;
            public bool IsChanged
            {
                get { return mIsChanged; }
                set
                {
                    if (mIsChanged != value)
                    {
                        mIsChanged = value;
                        if (mIsChanged)
                        {
                            Changed?.Invoke();
                        }
                    }
                }
            }

            /// <summary>
            /// Loaded once and never updated. Null when the calibration data has no value, and then
            /// the matching text also starts null.
            /// </summary>
            public int? InitialRedGain { get; }

            public int? InitialGreenGain { get; }

            public int? InitialBlueGain { get; }

            public int? InitialGlobalAnalogGain { get; }

            /// <summary>
            /// Writes straight into the backing fields instead of the setters. As a result, a
            /// freshly built row is not marked changed and raises no Changed event.
            /// </summary>
            public RgbGainDisplay(int camNumber, CameraCalibrationData.CameraChipConfigData calData)
            {
                CameraNumber = camNumber;

                InitialRedGain = calData.GetRedGain();
                InitialBlueGain = calData.GetBlueGain();
                InitialGreenGain = calData.GetGreenGain();
                InitialGlobalAnalogGain = calData.GlobalAnalogGain;

                mRedGain = InitialRedGain?.ToString();
                mBlueGain = InitialBlueGain?.ToString();
                mGreenGain = InitialGreenGain?.ToString();
                mGlobalAnalogGain = InitialGlobalAnalogGain?.ToString();
            }

            /// <summary>
            /// Runs every gain through ValidateProperty without logging and appends each invalid
            /// field's message. Invalid entries are reverted to their loaded value as a side
            /// effect. Valid values produce no message whether changed or not, so the result is
            /// true exactly when no field was invalid. Example: red text "40" lies outside 8-31, so
            /// a message naming the camera, RedGain and "(40)" is appended and the red text returns
            /// to the loaded number.
            /// </summary>
            public bool ValuesAreValid(out string message)
            {
                message = string.Empty;

                ValidateProperty(mRedGain, InitialRedGain, nameof(RedGain), false,
                    x => { mRedGain = x; }, out var detailMessage);
                if (detailMessage != null)
                {
                    message += detailMessage;
                }

                ValidateProperty(mBlueGain, InitialBlueGain, nameof(BlueGain), false,
                    x => { mBlueGain = x; }, out detailMessage);
                if (detailMessage != null)
                {
                    message += detailMessage;
                }

                ValidateProperty(mGreenGain, InitialGreenGain, nameof(GreenGain), false,
                    x => { mGreenGain = x; }, out detailMessage);
                if (detailMessage != null)
                {
                    message += detailMessage;
                }

                ValidateProperty(mGlobalAnalogGain, InitialGlobalAnalogGain, nameof(GlobalAnalogGain), false,
                    x => { mGlobalAnalogGain = x; }, out detailMessage);
                if (detailMessage != null)
                {
                    message += detailMessage;
                }

                return string.IsNullOrEmpty(message);
            }

            /// <summary>
            /// For each gain, a valid changed value is written. Otherwise the loaded value is
            /// written when setValueIfUnchanged is true and one exists. Otherwise the register is
            /// cleared to null. FinishRequest passes false, so only edited gains carry values.
            /// GetCameraConfigsWithLiveEdits passes true, so each live-view config holds a full
            /// gain set. Invalid text also lands in the fallback branch and is reverted here, and
            /// valid changes are logged.
            /// </summary>
            public void SetRegistersForSendToCamera(CameraCalibrationData.CameraChipConfigData configData,
                bool setValueIfUnchanged)
            {
                // ValidateProperty returns null both for invalid text and for a valid value equal
                // to the loaded one, so either case falls through to the else branch.
                var redValue = ValidateProperty(mRedGain, InitialRedGain, nameof(RedGain), true,
                    x => { mRedGain = x; }, out _);
                if (redValue != null)
                {
                    configData.SetRedGain(redValue.Value);
                }
                else
                {
                    if (setValueIfUnchanged && InitialRedGain != null)
                    {
                        configData.SetRedGain(InitialRedGain.Value);
                    }
                    else
                    {
                        // FinishRequest reuses one config object for every camera. Clearing here
                        // keeps a gain set for an earlier camera from carrying over to the next.
                        configData.RedGain = null;
                    }
                }

                var blueValue = ValidateProperty(mBlueGain, InitialBlueGain, nameof(BlueGain), true,
                    x => { mBlueGain = x; }, out _);
                if (blueValue != null)
                {
                    configData.SetBlueGain(blueValue.Value);
                }
                else
                {
                    if (setValueIfUnchanged && InitialBlueGain != null)
                    {
                        configData.SetBlueGain(InitialBlueGain.Value);
                    }
                    else
                    {
                        configData.BlueGain = null;
                    }
                }

                var greenValue = ValidateProperty(mGreenGain, InitialGreenGain, nameof(GreenGain), true,
                    x => { mGreenGain = x; }, out _);
                if (greenValue != null)
                {
                    configData.SetGreenGain(greenValue.Value);
                }
                else
                {
                    if (setValueIfUnchanged && InitialGreenGain != null)
                    {
                        configData.SetGreenGain(InitialGreenGain.Value);
                    }
                    else
                    {
                        // A single green entry maps onto two green registers, so both are cleared
                        // together while SetGreenGain takes one value.
                        configData.Green1Gain = null;
                        configData.Green2Gain = null;
                    }
                }

                var analogValue = ValidateProperty(mGlobalAnalogGain, InitialGlobalAnalogGain,
                    nameof(GlobalAnalogGain), true,
                    x => { mGlobalAnalogGain = x; }, out _);
                if (analogValue != null)
                {
                    // GlobalAnalogGain is a plain property on the config rather than a setter
                    // method like the colour gains.
                    configData.GlobalAnalogGain = analogValue.Value;
                }
                else
                {
                    if (setValueIfUnchanged && InitialGlobalAnalogGain != null)
                    {
                        configData.GlobalAnalogGain = InitialGlobalAnalogGain.Value;
                    }
                    else
                    {
                        configData.GlobalAnalogGain = null;
                    }
                }
            }

            //returns null if modifiedValue is not a valid number or is out of range
            private int? ValidateProperty(string modifiedValue, int? currentValue, string propertyName,
                bool logChanges, Action<string> revertAction, out string details)
            {
                // Besides the invalid case in the comment above, null also comes back for a valid
                // value equal to currentValue, and callers treat that as unchanged. Example with
                // loaded 12: "12" returns null with details null, "13" returns 13, and "7" or
                // "abc" sets details, reverts the text to "12" and returns null.
                const int minGainValue = 8, maxGainValue = 31;
                if (int.TryParse(modifiedValue, out var result) &&
                    result >= minGainValue && result <= maxGainValue)
                {
                    details = null;
                    // currentValue is null when no gain was loaded. Any valid entry then differs
                    // from it and counts as a change.
                    if (currentValue != result)
                    {
                        if (logChanges)
                        {
                            // Logging is off during ValuesAreValid and on during
                            // SetRegistersForSendToCamera, so a change is logged once when the
                            // values are actually applied.
                            Log.Write(
                                $"User changed Camera {CameraNumber} {propertyName} from {currentValue} to {result}");
                        }

                        return result;
                    }
                }
                else
                {
                    // User-facing text built from localized words. The Log line below records the
                    // same failure for diagnostics, including the value it reverts to.
                    var msg = $"{ToolControlSystem.LocalizedText.GUIStrings.Camera} {CameraNumber} {propertyName}: {ToolControlSystem.LocalizedText.GUIStrings.Invalid} ({modifiedValue})";
                    Log.Write(
                        $"User entered unparsable or out of bounds value {modifiedValue} ... reverting {CameraNumber} {propertyName} to {currentValue}");
                    details = msg;
                    // Writes the backing field through the lambda rather than the property setter,
                    // so the revert does not mark the row changed. OnPropertyChanged then
                    // refreshes the bound text box.
                    revertAction.Invoke(currentValue.ToString());
                    OnPropertyChanged(propertyName);
                }

                return null;
            }

            /// <summary>
            /// Loaded values print as x when null, and the current text follows "(final)". Both
            /// groups are in red, green, blue, analog order.
            /// </summary>
            public string LogInfo()
            {
                return
                    $"Cam {CameraNumber}: RGB_A: (init) {InitialRedGain?.ToString() ?? "x"},{InitialGreenGain?.ToString() ?? "x"},{InitialBlueGain?.ToString() ?? "x"},{InitialGlobalAnalogGain?.ToString() ?? "x"} (final) {RedGain},{GreenGain},{BlueGain},{GlobalAnalogGain}";
            }
        }

        /// <summary>
        /// Builds one RgbGainDisplay per calibration data set and subscribes to each. The shared
        /// brightness fields come only from CameraCalibrationDataSet[0], so at least one entry must
        /// exist when this view model is created.
        /// </summary>
        public CameraChipConfigEditVM(IDeviceInfo info, ToolboxHardware toolboxHardware,
            Action<object> onFinishedCallback)
        {
            mInfo = info;
            mToolboxHardware = toolboxHardware;
            mOnFinishedCallback = onFinishedCallback;
            // Starts from the stored device parameter. ChangeRgbProtectionState later updates both
            // the parameter and this property together.
            RgbGainsLocked = info.DeviceParameters.CameraRgbLock;
            RgbLockButtonText = "🔒";
            RgbLockClearInstructions = GUIStrings.CameraRgbGainValuesProtected + " " +
                                       string.Format(GUIStrings.PressButtonToEnableEdits, RgbLockButtonText);
            // Each row's CameraNumber comes from the data set's CameraId. sendBrightnessGains
            // matches it against each camera interface's DeviceId.
            RgbGains = mToolboxHardware.HardwareLayer.CameraCalibrationDataSet
                .Select(cds => new RgbGainDisplay(cds.CameraId, cds.CameraChipConfig)).ToList();
            RgbGains.ForEach(rgb => rgb.Changed += OnRgbChanged);

            var initialConfig = mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[0].CameraChipConfig;
            mInitialShutterWidth = initialConfig.ShutterWidth;
            mInitialTargetIntensity = initialConfig.TargetIntensity;
            // A missing dark target intensity becomes 0 rather than null. ValidateUserInputs
            // accepts 0 through allowZeroValue even though it lies below the 20-180 range.
            mInitialDarkTargetIntensity = initialConfig.DarkTargetIntensity ?? 0;
            mShutterWidth = mInitialShutterWidth?.ToString();
            mTargetIntensity = mInitialTargetIntensity?.ToString();
            mDarkTargetIntensity = mInitialDarkTargetIntensity?.ToString() ?? "0";

            // Both live-view commands can always execute. Each one validates the form before
            // opening its view.
            LaunchLiveViewBrightnessCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.CameraChipConfig_ExposureMonitorDialog, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => LaunchLiveViewCommandExecute(true)
            };

            LaunchLiveViewRgbCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.CameraChipConfig_CameraLiveViewDialog, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => LaunchLiveViewCommandExecute(false)
            };

            // Enabled only while the gains are locked, so the button serves to remove protection.
            // Locking again happens through the prompt at the end of a save.
            ChangeRgbProtectionCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.CameraChipConfig_Edit_ChangeRgbProtection, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => ChangeRgbProtectionCommandCanExecute(),
                ExecuteDelegate = x => ChangeRgbProtectionCommandExecute()
            };
        }

        #endregion

        #region Private Member Variables

        private bool mRgbGainsLocked = false;
        /// <summary>
        /// Set by the first edit to any gain row. At the end of a save, FinishRequest uses it to
        /// decide whether to ask about locking the gains.
        /// </summary>
        private bool mRgbChanged = false;
        /// <summary>
        /// Set when FinishRequest throws after a failed save. A later CancelRequest then returns
        /// the device to Normal mode and reinitializes hardware before closing.
        /// </summary>
        private bool mSavedFailed = false;

        /// <summary>
        /// The three initial values are the baseline for change detection. After a successful burn
        /// they are updated to the saved values, so a second save compares against what was just
        /// written.
        /// </summary>
        private int? mInitialShutterWidth = null;

        private int? mInitialTargetIntensity = null;

        private int? mInitialDarkTargetIntensity = null;

        #endregion

        #region Public Properties

        public bool RgbGainsLocked
        {
            get => mRgbGainsLocked;
            set
            {
                // Raises the notification on every assignment, even when the value is the same.
                mRgbGainsLocked = value;
                OnPropertyChanged(nameof(RgbGainsLocked));
            }
        }

        /// <summary>
        /// Handler for every row's Changed event. It enables Finish even when only gains were
        /// edited.
        /// </summary>
        private void OnRgbChanged()
        {
            CanFinish = true;
            mRgbChanged = true;
        }

        public string RgbLockButtonText { get; }

        public string RgbLockClearInstructions { get; }

        public List<RgbGainDisplay> RgbGains { get; }

        #endregion

        /// <summary>
        /// Shows this view model inside a standard overlay titled with the localized chip
        /// configuration name.
        /// </summary>
        public void Launch()
        {
            new StandardOverlayVM(mInfo, GUIStrings.CameraChipConfiguration, this)
                .Launch();
        }

        /// <summary>
        /// A null toolboxHardware counts as unsupported, because the null-conditional yields null,
        /// which is not equal to true.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            if (toolboxHardware?.SupportsLogin != true)
            {
                return new ConditionInfo(ConditionCodes.FW_UNSUPPORTED_OPERATION,
                    ConditionLocations.CameraChipConfig_Edit_PreCondition);
            }

            return new ConditionInfo(ConditionCodes.Success,
                ConditionLocations.CameraChipConfig_Edit_PreCondition);
        }

        #region Shutter Width

        /// <summary>
        /// These bounds serve both the range check in ValidateUserInputs and the label from
        /// ShutterWidthName, so the label always matches the accepted range.
        /// </summary>
        public const int SHUTTER_WIDTH_MIN = 0;
        public const int SHUTTER_WIDTH_MAX = 300;
        public const int SHUTTER_WIDTH_DEFAULT = 160;
        private string mShutterWidth;

        /// <summary>
        /// Any assignment enables Finish. The value stays raw text until ValidateUserInputs parses
        /// it.
        /// </summary>
        public string ShutterWidth
        {
            get { return mShutterWidth; }
            set
            {
                mShutterWidth = value;
                CanFinish = true;
                OnPropertyChanged(nameof(ShutterWidth));
            }
        }

        /// <summary>
        /// Two-line label, for example "Shutter Width" then "0-300 (Default = 160)" with localized
        /// words.
        /// </summary>
        public string ShutterWidthName =>
            $"{GUIStrings.ShutterWidth}{Environment.NewLine}{SHUTTER_WIDTH_MIN}-{SHUTTER_WIDTH_MAX} ({GUIStrings.Default} = {SHUTTER_WIDTH_DEFAULT})";

        public string ShutterWidthDetails => GUIStrings.ShutterWidthDetailedExplanation;

        #endregion

        #region Dark Target Intensity

        /// <summary>
        /// Like the other brightness fields, any assignment enables Finish.
        /// OnCameraViewsBrightnessFinished writes here when the exposure monitor was in dark mode.
        /// </summary>
        public string DarkTargetIntensity
        {
            get { return mDarkTargetIntensity.ToString(); }
            set
            {
                mDarkTargetIntensity = value;
                CanFinish = true;
                OnPropertyChanged(nameof(DarkTargetIntensity));
            }
        }

        private string mDarkTargetIntensity;
        /// <summary>
        /// The default of 0 lies outside 20-180. ValidateUserInputs passes allowZeroValue for this
        /// field only, so 0 is still accepted.
        /// </summary>
        public const int DARK_TARGET_INTENSITY_MIN = 20;
        public const int DARK_TARGET_INTENSITY_MAX = 180;
        public const int DARK_TARGET_INTENSITY_DEFAULT = 0;

        public string DarkTargetIntensityName =>
            $"*DARK {GUIStrings.TargetIntensity}{Environment.NewLine}{DARK_TARGET_INTENSITY_MIN}-{DARK_TARGET_INTENSITY_MAX} ({GUIStrings.Default} = {DARK_TARGET_INTENSITY_DEFAULT})";

        public string DarkTargetIntensityDetails => "*Sets target for non-dot exposure level (experimental)";

        #endregion

        #region Target Intensity

        /// <summary>
        /// Assigned by the user or by OnCameraViewsBrightnessFinished. Either way it enables
        /// Finish.
        /// </summary>
        public string TargetIntensity
        {
            get { return mTargetIntensity.ToString(); }
            set
            {
                mTargetIntensity = value;
                CanFinish = true;
                OnPropertyChanged(nameof(TargetIntensity));
            }
        }

        private string mTargetIntensity;
        /// <summary>
        /// A change inside this 96-216 range also changes the pre-burn warning text and writes a
        /// target intensity event log after a successful save.
        /// </summary>
        public const int TARGET_INTENSITY_MIN = 96;
        public const int TARGET_INTENSITY_MAX = 216;
        public const int TARGET_INTENSITY_DEFAULT = 160;

        public string TargetIntensityName =>
            $"{GUIStrings.TargetIntensity}{Environment.NewLine}{TARGET_INTENSITY_MIN}-{TARGET_INTENSITY_MAX} ({GUIStrings.Default} = {TARGET_INTENSITY_DEFAULT})";

        public string TargetIntensityDetails => GUIStrings.TargetIntensityDetailedExplanation;

        #endregion

        #region Red, Green, and Blue Gains

        /// <summary>
        /// The 8-31 in these labels is written out separately from minGainValue and maxGainValue in
        /// RgbGainDisplay, so a change to one must be repeated in the other.
        /// </summary>
        public string RedGainName =>
            $"{EnumStrings.TagColors_Red} Gain{Environment.NewLine}8-31";

        public string BlueGainName =>
            $"{EnumStrings.TagColors_Blue} Gain{Environment.NewLine}8-31";


        public string GreenGainName =>
            $"{EnumStrings.TagColors_Green} Gain{Environment.NewLine}8-31";

        #endregion

        #region Dialog Button State Members

        public event Action UpdateInfoRequested;

        /// <summary>
        /// Turned off by FinishRequest while saving. It is turned back on only when the save is
        /// cancelled or fails, so it stays off after a successful save.
        /// </summary>
        public bool CanCancel { get; private set; } = true;

        /// <summary>
        /// False until any brightness field or gain row is edited. CancelRequest reads it to decide
        /// whether to warn about unsaved changes.
        /// </summary>
        public bool CanFinish { get; private set; }

        /// <summary>
        /// Blocks the calling thread on resetEvent until a callback signals it, then reports
        /// whether the dialog may close. With unsaved edits, the user either discards and closes,
        /// or returns to the form and gets false. Closing first undoes side effects. If live view
        /// entered maintenance mode, a drawer warning is shown and production mode restored. After
        /// a failed save, the device returns to Normal mode and is reinitialized.
        /// </summary>
        public bool CancelRequest()
        {
            var resetEvent = new ManualResetEvent(false);
            // Captured by the callbacks below. Only the return-to-form choice sets it to false.
            bool allowCancel = true;
            using (resetEvent)
            {
                Action<ConditionCodes> onResetResponse = x =>
                {
                    // The finish callback and the signal run inside the ToolBoxSecureHelper
                    // callback, so the dialog closes only after the switch back to production
                    // reports back.
                    if (mUnlockMaintenanceModeActive)
                    {
                        //When exiting we want engineers to turn maintenance mode off so return drawer locks to normal
                        new MessageOverlayVM(GUIStrings.CloseDrawersWarning, mInfo, () =>
                        {
                            mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo,
                                SystemModes.Production, x =>
                                {
                                    RgbGains.ForEach(g =>
                                    {
                                        g.Changed -= OnRgbChanged;
                                    });
                                    mOnFinishedCallback?.Invoke(null);
                                    resetEvent.Set();
                                }, true, false));
                        }, 0, false, false).Launch();
                    }
                    else if (mSavedFailed)
                    {
                        //if save failed, we want to return the toolbox to normal operating mode,
                        //possibly overriding the user's intentions
                        mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>()
                            .Publish(DeviceOperatingModes.Normal);
                        //Want to reinitialize since action was drastic, and could bring us in bad state
                        mInfo.HardwareLayer.Reinitialize();
                        // The handlers are removed so the rows, which outlive this call through
                        // RgbGains, no longer call back into this view model.
                        RgbGains.ForEach(g =>
                        {
                            g.Changed -= OnRgbChanged;
                        });
                        mOnFinishedCallback?.Invoke(null);
                        resetEvent.Set();
                    }
                    else
                    {
                        RgbGains.ForEach(g =>
                        {
                            g.Changed -= OnRgbChanged;
                        });
                        mOnFinishedCallback?.Invoke(null);
                        resetEvent.Set();
                    }
                };

                //If form is canFinish, give user the choice to cancel or to save
                if (CanFinish)
                {
                    // A true response discards the edits and closes through onResetResponse. False
                    // keeps the form open.
                    new DialogOverlayVM(GUIStrings.UnsavedChangesWarning, mInfo,
                            discardChanges =>
                            {
                                if (discardChanges)
                                {
                                    onResetResponse(ConditionCodes.Success);
                                }
                                else
                                {
                                    allowCancel = false;
                                    resetEvent.Set();
                                }
                            }, GUIStrings.UnsavedChangesDiscardOption,
                            GUIStrings.UnsavedChangesReturnOption, 0, false, false, messageFontSize: 28)
                        .Launch();
                }
                else
                {
                    onResetResponse(ConditionCodes.Success);
                }

                // The event is disposed when the using block ends, so the callbacks that signal it
                // must run before this wait returns.
                resetEvent.WaitOne();
            }

            return allowCancel;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds a config that holds only the shared fields that are valid and changed. Unchanged
        /// or invalid fields stay null. Invalid entries are reverted in the form. The first error
        /// code is kept, and details for each invalid field are appended while that code is
        /// FW_CALIBRATION_DATA_INVALID. Returns Success when everything is valid.
        /// </summary>
        private ConditionInfo ValidateUserInputs(ConditionLocations requestSource,
            out CameraCalibrationData.CameraChipConfigData updatedConfig)
        {
            // Shared with the local ValidateProperty below. The brightness checks and the gain
            // rows then add to one error object, which is created by whichever invalid field comes
            // first.
            ConditionInfo validationError = null;
            updatedConfig = new CameraCalibrationData.CameraChipConfigData();

            // Fields are checked in a fixed order: shutter width, target intensity, dark target
            // intensity, then each gain row. This order fixes the order of lines in Details.
            // Unchanged valid fields come back null.
            updatedConfig.ShutterWidth = ValidateProperty(mShutterWidth, mInitialShutterWidth,
                SHUTTER_WIDTH_MIN,
                SHUTTER_WIDTH_MAX, nameof(ShutterWidth),
                currentValue => { mShutterWidth = currentValue; });

            updatedConfig.TargetIntensity = ValidateProperty(mTargetIntensity, mInitialTargetIntensity,
                TARGET_INTENSITY_MIN,
                TARGET_INTENSITY_MAX, nameof(TargetIntensity),
                x => { mTargetIntensity = x; });

            // Example: "0" is accepted. "10" fails, appends its detail and is reverted. "0" when 0
            // was loaded returns null as unchanged.
            updatedConfig.DarkTargetIntensity = ValidateProperty(mDarkTargetIntensity, mInitialDarkTargetIntensity,
                DARK_TARGET_INTENSITY_MIN,
                DARK_TARGET_INTENSITY_MAX, nameof(DarkTargetIntensity),
                x => { mDarkTargetIntensity = x; }, allowZeroValue: true);

            foreach (var rgb in RgbGains)
            {
                // Each row reverts its own invalid entries inside ValuesAreValid and returns their
                // combined message as one appended block.
                if (!rgb.ValuesAreValid(out var errMessage))
                {
                    validationError ??= new ConditionInfo(ConditionCodes.FW_CALIBRATION_DATA_INVALID,
                        requestSource);
                    if (validationError.Condition == ConditionCodes.FW_CALIBRATION_DATA_INVALID)
                    {
                        validationError.Details += Environment.NewLine + errMessage;
                    }
                }
            }

            return validationError ?? new ConditionInfo(ConditionCodes.Success, requestSource);

            // Unlike the row version, this one takes explicit bounds and logs every valid change.
            // Example with target intensity bounds 96-216 and loaded 160: "200" returns 200, "160"
            // returns null, and "250" appends "TargetIntensity: Invalid (250)" and restores "160".
            int? ValidateProperty(string modifiedValue, int? currentValue,
                int minValue, int maxValue, string propertyName, Action<string> revertAction, bool allowZeroValue = false)
            {
                // ReSharper disable once InvertIf
                if (int.TryParse(modifiedValue, out var result))
                {
                    // && binds tighter than ||, so this reads as "in range, or zero when zero is
                    // allowed".
                    if (result >= minValue && result <= maxValue || (allowZeroValue && result == 0))
                    {
                        // A valid value equal to the loaded one returns null without logging, so
                        // unchanged fields stay null in updatedConfig.
                        if (currentValue != result)
                        {
                            Log.Write($"User changed {propertyName} from {currentValue} to {result}");
                            return result;
                        }

                        return null;
                    }
                }

                Log.Write($"User entered unparsable or out of bounds value {modifiedValue} ... reverting to {currentValue}");
                validationError ??=
                    new ConditionInfo(ConditionCodes.FW_CALIBRATION_DATA_INVALID, requestSource);
                if (validationError.Condition == ConditionCodes.FW_CALIBRATION_DATA_INVALID)
                {
                    validationError.Details +=
                        Environment.NewLine + propertyName + ": " + GUIStrings.Invalid + " (" + modifiedValue +
                        ")";
                }

                // Reverts the backing field and then refreshes the binding, so the user sees the
                // last valid value.
                revertAction(currentValue.ToString());
                OnPropertyChanged(propertyName);

                return null;
            }
        }

        /// <summary>
        /// Runs the save as a callback chain while the caller waits on resetEvent behind a
        /// please-wait overlay. The order is validate, confirm, enter maintenance-locked mode
        /// unless live view already did, then per camera send data and burn it. After the last
        /// camera it logs brightness changes, restores production if needed, optionally locks the
        /// gains, publishes Normal mode and reinitializes hardware. Returns true on success and
        /// false when the user cancels. Any other outcome, including failed validation, throws
        /// ToolControlException.
        /// </summary>
        public bool FinishRequest()
        {
            var resetEvent = new ManualResetEvent(false);
            var allowFinish = true;
            using (resetEvent)
            {
                // Cancel stays disabled while the chain runs. mSavedFailed is reset so only this
                // attempt's outcome decides a later cancel's cleanup.
                CanCancel = false;
                mSavedFailed = false;

                // A copy of the camera interfaces. sendBrightnessGains peeks and burnCameraWindows
                // dequeues, so each camera gets its data and then its burn before the next camera
                // starts. At least one camera must be present, because Peek throws on an empty
                // queue.
                var cameraQueue =
                    new Queue<IHardwareCommandExecutorWithErrorEvent>(mToolboxHardware.HardwareLayer
                        .CameraSetInterface);

                ConditionInfo errorInfo = null;
                // The wait overlay's work delegate blocks on the same event, so the overlay stays
                // up until the chain signals. Any exception from that wait is swallowed.
                new PleaseWaitVM(() =>
                {
                    try
                    {
                        resetEvent.WaitOne();
                    }
                    catch
                    {
                        //ignored
                    }
                }, GUIStrings.PleaseWait, mInfo, ConditionLocations.CameraChipConfig_SaveVerifyDialog,
                    null, true).Launch();

                // Final stage after every camera has burned. If any gain was edited, the user is
                // asked whether to protect the gains. Protected stores the lock first and then
                // completes. Unprotected completes directly.
                Action<ConditionCodes> onResetResponse = x =>
                {
                    if (mRgbChanged)
                    {
                        Log.Write("Prompting user to lock rgb gain values");
                        new DialogOverlayVM(GUIStrings.EnableCameraRgbGainProtectedPrompt, mInfo, x =>
                        {
                            Log.Write($"User response: {x}");
                            if (x)
                            {
                                OnChangeRgbProtectionConfirmResponse(true, true, onRgbComplete);
                            }
                            else
                            {
                                onRgbComplete();
                            }
                        }, GUIStrings.Protected, GUIStrings.Unprotected, 0, false, false, messageFontSize: 28).Launch();
                    }
                    else
                    {
                        Log.Write("RGB gains not changed");
                        onRgbComplete();
                    }

                    // Runs on every successful save, whether or not gains changed. It returns the
                    // device to Normal mode, reinitializes hardware, detaches the row handlers,
                    // closes the dialog and signals the waiting thread.
                    void onRgbComplete()
                    {
                        mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>()
                            .Publish(DeviceOperatingModes.Normal);
                        //Want to reinitialize since action was drastic, and could bring us in bad state
                        mInfo.HardwareLayer.Reinitialize();
                        RgbGains.ForEach(g =>
                        {
                            g.Changed -= OnRgbChanged;
                        });
                        mOnFinishedCallback?.Invoke(null);
                        resetEvent.Set();
                    }
                };

                Action validatePropertiesAndThenBurnWindows = () =>
                {
                    // Invalid fields are reverted and reported in errorInfo. Valid changed fields
                    // are set in updatedConfig, which the later steps share.
                    errorInfo =
                        ValidateUserInputs(
                            ConditionLocations.CameraChipConfig_SaveVerifyDialog,
                            out var updatedConfig);

                    if (errorInfo.Condition == ConditionCodes.Success)
                    {
                        OnUserVerify();

                        void OnUserVerify()
                        {
                            string preBurnMessage = GUIStrings.CameraChipConfigurationChangeWarning;
                            // A changed target intensity gets its own warning text. Any other
                            // change uses the general one.
                            if (updatedConfig.TargetIntensity != null &&
                                updatedConfig.TargetIntensity != mInitialTargetIntensity)
                            {
                                preBurnMessage = GUIStrings.CameraChipConfigurationTargetIntensityChangeWarning;
                            }

                            new DialogOverlayVM(preBurnMessage + " " + GUIStrings.AreYouSure, mInfo, userIsSure =>
                            {
                                if (userIsSure)
                                {
                                    burnWindows();
                                }
                                else
                                {
                                    Log.Write("User cancelled");
                                    // ProcessCancelled is the one non-success result that
                                    // FinishRequest returns as false instead of throwing.
                                    errorInfo = new ConditionInfo(ConditionCodes.ProcessCancelled,
                                        ConditionLocations.CameraChipConfig_SaveVerifyDialog);

                                    resetEvent.Set();
                                }
                            }, GUIStrings.Save, GUIStrings.Cancel, 0, false, false, messageFontSize: 28).Launch();
                        }

                        void burnWindows()
                        {
                            // When live view already put the system in maintenance mode, no mode
                            // command is sent. Otherwise Calibration operating mode is published
                            // and MaintenanceLocked is requested first. A failed request ends the
                            // save with FW_OPERATION_FAILURE.
                            if (mUnlockMaintenanceModeActive)
                            {
                                sendBrightnessGains();
                                return;
                            }
                            else
                            {
                                mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>()
                                    .Publish(DeviceOperatingModes.Calibration);
                                mToolboxHardware.HardwareLayer.SetSystemModeInterface.SendCommandToDevice(
                                    new SetSystemModeCommand(SystemModes.MaintenanceLocked, result =>
                                    {
                                        if (result == CommandResults.Success)
                                        {
                                            sendBrightnessGains();
                                        }
                                        else
                                        {
                                            errorInfo = new ConditionInfo(ConditionCodes.FW_OPERATION_FAILURE,
                                                ConditionLocations.CameraChipConfig_SaveVerifyDialog);

                                            resetEvent.Set();
                                        }
                                    }));
                            }
                        }

                        void sendBrightnessGains()
                        {
                            // The camera is peeked rather than removed. It stays at the head of
                            // the queue until its data send succeeds, and burnCameraWindows then
                            // dequeues that same camera.
                            var currentCamera = cameraQueue.Peek();
                            // Rows are matched by CameraNumber against the interface's DeviceId,
                            // not by position. A missing match ends the save with
                            // SAVEDDATA_NO_CAMERA.
                            var rgbValues = RgbGains.FirstOrDefault(rgb => rgb.CameraNumber == currentCamera.DeviceId);
                            if (rgbValues == null)
                            {
                                //programmer error.. this shouldn't ever happen unless cameras disappear one at a time while this is opened.
                                Log.Write(Log.Type.Error,
                                    $"Did not find rgb gain for camera {currentCamera.DeviceId}.  Available values {string.Join(",", RgbGains.Select(r => r.CameraNumber))}");

                                errorInfo = new ConditionInfo(ConditionCodes.SAVEDDATA_NO_CAMERA,
                                    ConditionLocations.CameraChipConfig_SendCalData,
                                    $"{GUIStrings.Camera} #{currentCamera.DeviceId}");

                                resetEvent.Set();
                            }
                            else
                            {
                                // The same updatedConfig goes to every camera. Each call
                                // overwrites or clears all four gains for that camera, so only the
                                // brightness fields are common to all cameras.
                                rgbValues.SetRegistersForSendToCamera(updatedConfig, false);

                                Log.Write(
                                    $"Sending cal data to camera {currentCamera.DeviceId}: {updatedConfig.LogInfo()}");
                                currentCamera.SendCommandToDevice(new SendCalDataCommand(updatedConfig, (result) =>
                                {
                                    if (result == CommandResults.Success)
                                    {
                                        // The burn is sent only after the camera accepts the
                                        // calibration data. A rejected send stops the whole save
                                        // through onBurnFailed.
                                        burnCameraWindows();
                                    }
                                    else
                                    {
                                        onBurnFailed(result,
                                            ConditionLocations.CameraChipConfig_SendCalData,
                                            currentCamera.DeviceId);
                                    }
                                }));
                            }
                        }

                        void burnCameraWindows()
                        {
                            // Dequeued before the burn is sent, so Count below already excludes
                            // this camera when its result arrives.
                            var currentCamera = cameraQueue.Dequeue();
                            currentCamera.SendCommandToDevice(
                                new BurnCameraWindowDataCommand(
                                    result =>
                                    {
                                        if (result == CommandResults.Success)
                                        {
                                            if (cameraQueue.Count != 0)
                                            {
                                                // Continues with the next camera. The queue and this
                                                // chain act as a sequential loop driven by command
                                                // results.
                                                sendBrightnessGains();
                                            }
                                            else
                                            {
                                                // Event logs and baseline updates happen once, after
                                                // the last camera has burned, and only for fields
                                                // that were set and differ from the baseline.
                                                if (updatedConfig.TargetIntensity != null &&
                                                    mInitialTargetIntensity != updatedConfig.TargetIntensity)
                                                {
                                                    mInfo.SaveEventLogToDatabase(
                                                        CalibrationLogBuilder
                                                            .TargetIntensityChanged(
                                                                mInfo.EventInfo,
                                                                mInitialTargetIntensity?.ToString() ?? string.Empty,
                                                                updatedConfig.TargetIntensity?.ToString() ??
                                                                string.Empty));
                                                    //resave the initial values again if the user invokes "save" mutliple times
                                                    mInitialTargetIntensity = updatedConfig.TargetIntensity;
                                                }

                                                if (updatedConfig.DarkTargetIntensity != null &&
                                                    mInitialDarkTargetIntensity != updatedConfig.DarkTargetIntensity)
                                                {
                                                    mInfo.SaveEventLogToDatabase(CalibrationLogBuilder
                                                        .TargetIntensityChanged(
                                                            mInfo.EventInfo,
                                                            mInitialDarkTargetIntensity?.ToString() ?? string.Empty,
                                                            updatedConfig.DarkTargetIntensity?.ToString() ?? string.Empty,
                                                            isDarkTargetIntensity: true));
                                                    //resave the initial values again if the user invokes "save" mutliple times
                                                    mInitialDarkTargetIntensity = updatedConfig.DarkTargetIntensity;
                                                }

                                                if (updatedConfig.ShutterWidth != null &&
                                                    mInitialShutterWidth != updatedConfig.ShutterWidth)
                                                {
                                                    mInfo.SaveEventLogToDatabase(
                                                        CalibrationLogBuilder
                                                            .ShutterWidthChanged(
                                                                mInfo.EventInfo,
                                                                mInitialShutterWidth?.ToString() ?? string.Empty,
                                                                updatedConfig.ShutterWidth?.ToString() ?? string.Empty));
                                                    //resave the initial values again if the user invokes "save" mutliple times
                                                    mInitialShutterWidth = updatedConfig.ShutterWidth;
                                                }

                                                // When live view had unlocked maintenance mode, the
                                                // user is warned about drawers and production mode
                                                // is restored, with onResetResponse as the
                                                // completion callback.
                                                if (mUnlockMaintenanceModeActive)
                                                {
                                                    new MessageOverlayVM(
                                                        GUIStrings.CloseDrawersWarning,
                                                        mInfo, () => mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.Production, onResetResponse, true, false))
                                                        , 0,
                                                        false,
                                                        false).Launch();
                                                }
                                                else
                                                {
                                                    //Maintenance sensors are normally off, there is no need to notify customers to close drawers
                                                    onResetResponse(ConditionCodes.Success);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            onBurnFailed(result,
                                                ConditionLocations.CameraChipConfig_BurnCameraWindows,
                                                currentCamera.DeviceId);
                                        }
                                    }));
                        }
                    }
                    else
                    {
                        allowFinish = false;
                        resetEvent.Set();
                    }
                };

                // REGISTERED_INTERFACE_ERROR maps to FW_NOT_CALIBRATED, and any other result to
                // FW_CALIBRATION_WRITE_FAILURE. The camera number goes into the details, and the
                // wait is released.
                void onBurnFailed(CommandResults commandResult, ConditionLocations location, int cameraId)
                {
                    errorInfo = new ConditionInfo(commandResult == CommandResults.REGISTERED_INTERFACE_ERROR
                        ? ConditionCodes.FW_NOT_CALIBRATED
                        : ConditionCodes.FW_CALIBRATION_WRITE_FAILURE, location,
                        $"{GUIStrings.Camera} #{cameraId}");

                    resetEvent.Set();
                }

                // Starts the chain on the calling thread. The thread then waits until one of the
                // chain's steps signals.
                validatePropertiesAndThenBurnWindows();

                resetEvent.WaitOne();
                ConditionInfo endInfo = errorInfo;
                // errorInfo stays as the Success result of validation unless a later
                // step replaced it.
                if (endInfo.Condition == ConditionCodes.Success)
                {
                    // On success CanCancel stays false and allowFinish stays true.
                    Log.Write("Success");
                }
                else if (endInfo.Condition == ConditionCodes.ProcessCancelled)
                {
                    // A cancelled confirmation keeps the form open with Cancel enabled again. The
                    // system is left in whatever mode the chain had reached.
                    CanCancel = true;
                    allowFinish = false;
                }
                else
                {
                    allowFinish = false;
                    CanCancel = true;
                    // The flag makes a later CancelRequest publish Normal mode and reinitialize
                    // hardware before closing.
                    mSavedFailed = true;
                    throw new ToolControlException(endInfo);
                }

                return allowFinish;
            }
        }

        #endregion

        public ICommand ChangeRgbProtectionCommand { get; }

        /// <summary>
        /// True only while the gains are locked. The command can therefore only remove protection.
        /// </summary>
        bool ChangeRgbProtectionCommandCanExecute()
        {
            return RgbGainsLocked;
        }

        /// <summary>
        /// Confirming passes newState false, which unlocks the gains without a callback. Declining
        /// changes nothing.
        /// </summary>
        void ChangeRgbProtectionCommandExecute()
        {
            new DialogOverlayVM(GUIStrings.RemoveCameraRgbGainProtectedPrompt, mInfo, x =>
            {
                OnChangeRgbProtectionConfirmResponse(x, false, null);
            }
                , GUIStrings.Unprotected, GUIStrings.Protected, 0, false, false, messageFontSize: 28).Launch();
        }

        /// <summary>
        /// Nothing happens when confirmed is false, and the callback is not invoked in that case
        /// either.
        /// </summary>
        private void OnChangeRgbProtectionConfirmResponse(bool confirmed, bool newState, Action callback)
        {
            Log.Write($"User confirmed: {confirmed}, newState: {newState}");
            if (confirmed)
            {
                ChangeRgbProtectionState(newState, callback);
            }
        }

        /// <summary>
        /// Runs through ThreadHelper.BackgroundTaskWithDisplayHandler. It stores CameraRgbLock in
        /// the device parameter table, mirrors it into the in-memory device parameters and
        /// RgbGainsLocked, writes an event log and then invokes the callback. Because the callback
        /// comes last, FinishRequest's completion waits until the lock is stored.
        /// </summary>
        private void ChangeRgbProtectionState(bool newState, Action callback)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(
                ConditionLocations.CameraChipConfig_Edit_UserAppliedRgbLockChange, mInfo,
                () =>
                {
                    // The connection is opened per call and disposed when the delegate ends,
                    // through the using declaration.
                    using var dbConnection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString);
                    dbConnection.Open();
                    var deviceParamDb = new Database.Update.DeviceParametersDb(dbConnection);
                    deviceParamDb.UpdateSingleParameter(ParameterNamesDevice.CameraRgbLock, valueBoolean: newState);

                    mInfo.DeviceParameters.CameraRgbLock = newState;
                    // Raises RgbGainsLocked's notification. The protection command's enabled state
                    // and the editing permission passed to the RGB live view both depend on this
                    // value.
                    RgbGainsLocked = newState;
                    mInfo.SaveEventLogToDatabase(CalibrationLogBuilder.CameraRgbProtectionChanged(
                        mInfo.EventInfo,
                        newState));

                    callback?.Invoke();
                });
        }

        #region Camera Diagnostic Mode

        public ICommand LaunchLiveViewBrightnessCommand { get; }

        public ICommand LaunchLiveViewRgbCommand { get; }

        /// <summary>
        /// Set only to true, after live view switches the system into MaintenanceLocked mode. Save
        /// then skips its own mode change, and both save and cancel switch back to production with
        /// a drawer warning.
        /// </summary>
        private bool mUnlockMaintenanceModeActive = false;

        /// <summary>
        /// Validates the form first and throws on invalid input, so live views start only from
        /// entries in range. Unchanged fields are null in updatedConfig, and
        /// GetCameraConfigsWithLiveEdits fills them from stored calibration.
        /// </summary>
        private void LaunchLiveViewCommandExecute(bool isBrightnessMode)
        {
            var errorInfo = ValidateUserInputs(
                isBrightnessMode
                    ? ConditionLocations.CameraChipConfig_ExposureMonitorDialog
                    : ConditionLocations.CameraChipConfig_CameraLiveViewDialog, out var updatedConfig);

            if (errorInfo.Condition != ConditionCodes.Success)
            {
                throw new ToolControlException(errorInfo);
            }

            if (mUnlockMaintenanceModeActive)
            {
                if (isBrightnessMode)
                {
                    LaunchCameraViewsBrightness(updatedConfig);
                }
                else
                {
                    LaunchCameraViewsRgb(updatedConfig);
                }
            }
            else
            {
                // On first use the system is switched to MaintenanceLocked. The view opens only
                // after that succeeds. On failure an error overlay is shown instead.
                mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo,
                    SystemModes.MaintenanceLocked, result =>
                    {
                        ExceptionHelper.ExceptionDisplayHandler(
                            ConditionLocations.CameraChipConfig_LiveView_LaunchCameraViews,
                            mInfo, () =>
                            {
                                if (result == ConditionCodes.Success)
                                {
                                    // Set before the view launches, so later saves and cancels
                                    // know the system is already in maintenance mode.
                                    mUnlockMaintenanceModeActive = true;
                                    if (isBrightnessMode)
                                    {
                                        LaunchCameraViewsBrightness(updatedConfig);
                                    }
                                    else
                                    {
                                        LaunchCameraViewsRgb(updatedConfig);
                                    }
                                }
                                else
                                {
                                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.FW_OPERATION_FAILURE,
                                        ConditionLocations.CameraChipConfig_LiveView_EnterDiagnosticsMode), mInfo)
                                        .Launch();
                                }
                            });
                    }, false, false));
            }
        }

        /// <summary>
        /// Copies each stored chip config and writes that row's gains with setValueIfUnchanged
        /// true, so loaded values fill unedited gains. Changed brightness fields are then laid over
        /// the copy. Rows are sorted by CameraNumber, and the result is indexed by sorted position.
        /// Callers pair index i with CameraSetInterface[i] and CameraCalibrationDataSet[i].
        /// Example: rows for cameras 2 and 1 give index 0 for camera 1, built from
        /// CameraCalibrationDataSet[0].
        /// </summary>
        private List<CameraCalibrationData.CameraChipConfigData> GetCameraConfigsWithLiveEdits(
            CameraCalibrationData.CameraChipConfigData currentLiveBrightnessConfig)
        {
            return RgbGains.OrderBy(rgb => rgb.CameraNumber).Select((rgb, idx) =>
            {
                var cameraConfig = new CameraCalibrationData.CameraChipConfigData(
                    mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[idx]
                        .CameraChipConfig);
                // Invalid text is reverted here as well, though LaunchLiveViewCommandExecute has
                // already rejected invalid input before this point.
                rgb.SetRegistersForSendToCamera(cameraConfig, true);

                // Only non-null fields override, so an unchanged brightness field keeps the
                // camera's stored value.
                if (currentLiveBrightnessConfig.ShutterWidth != null)
                {
                    cameraConfig.ShutterWidth = currentLiveBrightnessConfig.ShutterWidth;
                }

                if (currentLiveBrightnessConfig.TargetIntensity != null)
                {
                    cameraConfig.TargetIntensity = currentLiveBrightnessConfig.TargetIntensity;
                }

                if (currentLiveBrightnessConfig.DarkTargetIntensity != null)
                {
                    cameraConfig.DarkTargetIntensity = currentLiveBrightnessConfig.DarkTargetIntensity;
                }

                if (currentLiveBrightnessConfig.GlobalAnalogGain != null)
                {
                    cameraConfig.GlobalAnalogGain = currentLiveBrightnessConfig.GlobalAnalogGain;
                }

                return cameraConfig;
            }).ToList();
        }

        /// <summary>
        /// Opens one RGB-adjust controller per camera. Gains can be edited there only while
        /// unlocked, and results return through OnCameraViewsRgbFinished.
        /// </summary>
        private void LaunchCameraViewsRgb(CameraCalibrationData.CameraChipConfigData currentBrightnessConfig)
        {
            var chipConfigOverrides = GetCameraConfigsWithLiveEdits(currentBrightnessConfig);
            // Brightness settings are logged from the first config only, because these fields are
            // shared across cameras.
            Log.Write(
                $"Launching all camera views (RGB): {LogStringBrightnessSettings(chipConfigOverrides[0])}, RGB gains:\n{string.Join("\n", RgbGains.Select(rgb => rgb.LogInfo()))}");

            new MultiCameraControllerVM(null, mToolboxHardware.HardwareLayer.CameraSetInterface
                .Select((c, idx) => new CameraControllerRgbAdjust(c, mInfo, chipConfigOverrides[idx],
                    mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[idx], OnCameraViewsRgbFinished,
                    mToolboxHardware.HardwareLayer.SetSystemModeInterface, !RgbGainsLocked))
                .ToList<CameraController>(), mInfo,
                $"{GUIStrings.CameraChipConfiguration}: {GUIStrings.Diagnostics} ({GUIStrings.ColorGains})").Launch();
        }

        /// <summary>
        /// Copies a camera's returned gains into the matching row by CameraNumber. Null values
        /// leave a field alone. A field is assigned only when its text differs, so an untouched row
        /// is not marked changed and does not trigger Finish or the protection prompt.
        /// </summary>
        private void OnCameraViewsRgbFinished((int CameraNumber, int? RedValue, int? GreenValue, int? BlueValue,
            int? GAnalogValue) newValue)
        {
            for (var i = 0; i < RgbGains.Count; i++)
            {
                if (RgbGains[i].CameraNumber == newValue.CameraNumber)
                {
                    if (newValue.RedValue != null)
                    {
                        var redString = newValue.RedValue.ToString();
                        if (!string.Equals(RgbGains[i].RedGain, redString))
                        {
                            RgbGains[i].RedGain = redString;
                        }
                    }

                    if (newValue.GreenValue != null)
                    {
                        var greenString = newValue.GreenValue.ToString();
                        if (!string.Equals(RgbGains[i].GreenGain, greenString))
                        {
                            RgbGains[i].GreenGain = greenString;
                        }
                    }

                    if (newValue.BlueValue != null)
                    {
                        var blueString = newValue.BlueValue.ToString();
                        if (!string.Equals(RgbGains[i].BlueGain, blueString))
                        {
                            RgbGains[i].BlueGain = blueString;
                        }
                    }

                    if (newValue.GAnalogValue != null)
                    {
                        var gAnalogString = newValue.GAnalogValue.ToString();
                        if (!string.Equals(RgbGains[i].GlobalAnalogGain, gAnalogString))
                        {
                            RgbGains[i].GlobalAnalogGain = gAnalogString;
                        }
                    }
                }
            }
        }

        private string LogStringBrightnessSettings(CameraCalibrationData.CameraChipConfigData cameraConfigData)
        {
            return
                $"{nameof(cameraConfigData.ShutterWidth)}: {cameraConfigData.ShutterWidth}, {nameof(cameraConfigData.TargetIntensity)}: {cameraConfigData.TargetIntensity}, {nameof(cameraConfigData.DarkTargetIntensity)}: {cameraConfigData.DarkTargetIntensity}";
        }

        /// <summary>
        /// The exposure monitor is seeded from the first config. The .Value calls require target
        /// intensity and shutter width to be present there, either from the edit or from stored
        /// calibration, and dark target intensity falls back to 0.
        /// </summary>
        private void LaunchCameraViewsBrightness(CameraCalibrationData.CameraChipConfigData currentBrightnessConfig)
        {
            var chipConfigOverrides = GetCameraConfigsWithLiveEdits(currentBrightnessConfig);
            Log.Write(
                $"Launching all camera views (saturation/brightness): {LogStringBrightnessSettings(chipConfigOverrides[0])}, RGB gains:\n{string.Join("\n", RgbGains.Select(rgb => rgb.LogInfo()))}");

            var exposureController = new ExposureMonitor(
                chipConfigOverrides[0].TargetIntensity.Value,
                chipConfigOverrides[0].DarkTargetIntensity ?? 0,
                chipConfigOverrides[0].ShutterWidth.Value,
                mInfo, 16);
            // The same exposure monitor is passed to every camera controller, and results return
            // through OnCameraViewsBrightnessFinished.
            new MultiCameraControllerVM(null, mToolboxHardware.HardwareLayer.CameraSetInterface
                .Select((c, idx) => new CameraControllerTargetIntensity(c, mInfo, chipConfigOverrides[idx],
                    mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[idx], exposureController,
                    OnCameraViewsBrightnessFinished, mToolboxHardware.HardwareLayer.SetSystemModeInterface))
                .ToList<CameraController>(),
                mInfo,
                $"{GUIStrings.CameraChipConfiguration}: {GUIStrings.Diagnostics} ({GUIStrings.ImageBrightness})").Launch();
        }

        /// <summary>
        /// Only camera 1's result is used. The monitor's TargetIntensity goes to
        /// DarkTargetIntensity in dark mode and to TargetIntensity otherwise. Assigning through the
        /// properties enables Finish.
        /// </summary>
        private void OnCameraViewsBrightnessFinished((int CameraNumber, ExposureMonitor CameraLiveExposureController)
            newValue)
        {
            //this is a single target setting. so no worry making this case system specific, just take the first one. Technically all should be fine
            if (newValue.CameraNumber == 1)
            {
                var exposureController = newValue.CameraLiveExposureController;
                if (!exposureController.IsDarkMode)
                {
                    var newTargetIntensity = exposureController.TargetIntensity.ToString();
                    TargetIntensity = newTargetIntensity;
                }
                else
                {
                    var newDarkTargetIntensity = exposureController.TargetIntensity.ToString();
                    DarkTargetIntensity = newDarkTargetIntensity;
                }
            }
        }

        #endregion
    }
}
