/*
 * Backs a device overlay that shows the current display rotation and lets the user turn the screen
 * a quarter turn or a half turn. Activate reads the rotation through the statically imported
 * DisplayRotator helpers and stores it in CurrentOrientation. Each command reads the rotation
 * again, works out the next value with GetNewRotation, applies it and updates CurrentOrientation.
 * That update raises property-changed so bound views refresh. When an employee is logged in, every
 * attempted change is written to the device event log, whether it succeeded or not.
 */
using System;
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using static ToolControlOperations.DisplayRotator;
using LocalizedText = ToolControlSystem.LocalizedText;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDevice.ITNetworking
{
    public class DisplayOrientationVM : AbstractStandardDeviceOverlayBaseVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Holds display text rather than an enum: either the orientation's enum name, such as
        /// DEGREES_CW_90, or the localized Error string after a failed read or write.
        /// </summary>
        private string mCurrentOrientation;
        /// <summary>
        /// The overlay's close callback ignores its result value and only forwards to
        /// finishedCallback when one was supplied. The info object is also kept for event logging
        /// after a change.
        /// </summary>
        public DisplayOrientationVM(IDeviceInfo info, Action finishedCallback) :
            base(LocalizedText.GUIStrings.DisplayRotationEditInstructions, info, Enums.HelpMenuKey.Undefined,
                false, 0, false, false, true, false, false, false,
                r =>
                {
                    finishedCallback?.Invoke();
                })
        {
            this.mDeviceInfo = info;
            // Both commands can always execute. Failures inside them show up through
            // CurrentOrientation rather than by disabling the buttons.
            this.RotateDisplay90DegreesCommand = new AdvancedCommand(info.ErrorHandlerFactory, Enums.ConditionLocations.DisplayOrientationVM_Rotate, GuiShared.HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => 
                {
                    this.RotateDisplay90DegreesCommandExecute();
                }
            };
            this.FlipDisplay180DegreesCommand = new AdvancedCommand(info.ErrorHandlerFactory, Enums.ConditionLocations.DisplayOrientationVM_Flip, GuiShared.HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) =>
                {
                    this.FlipDisplay180DegreesCommandExecute();
                }
            };
        }
        public override void Activate() 
        {
            // Reads the live rotation on every activation, so the shown value reflects changes
            // made since the overlay was last shown.
            if (TryGetCurrentDisplayRotation(out Orientations orientation))
            {
                this.CurrentOrientation = orientation.ToString();
            }
            else
            {
                this.CurrentOrientation = LocalizedText.GUIStrings.Error;
            }
            base.Activate();
        }
        public string CurrentOrientation {
            get
            {
                return this.mCurrentOrientation;
            }
            set
            {
                this.mCurrentOrientation = value;
                // Notifies on every set, even when the text is unchanged, so a second failure that
                // sets Error again still raises the event.
                this.OnPropertyChanged(nameof(CurrentOrientation));
            }
        }
        public ICommand RotateDisplay90DegreesCommand { get; } 
        private void RotateDisplay90DegreesCommandExecute()
        {
            // The success flag is discarded; the user sees the outcome only through
            // CurrentOrientation.
            _ = this.ChangeCurrentRotation(false);
        }
        public ICommand FlipDisplay180DegreesCommand { get; }
        private void FlipDisplay180DegreesCommandExecute()
        {
            _ = this.ChangeCurrentRotation(true);
        }
        /// <summary>
        /// Both cycles are fixed: a quarter turn goes 0, 90, 180, 270 degrees clockwise and back
        /// to 0, and a flip moves two steps along it, e.g. 0 becomes 180. Any other value throws.
        /// </summary>
        private Orientations GetNewRotation(Orientations currentOrientation, bool is180Flip)
        {
            switch (currentOrientation)
            {
                case Orientations.DEGREES_CW_0:
                    return (is180Flip == false) ? Orientations.DEGREES_CW_90 : Orientations.DEGREES_CW_180;
                case Orientations.DEGREES_CW_90:
                    return (is180Flip == false) ? Orientations.DEGREES_CW_180 : Orientations.DEGREES_CW_270;
                case Orientations.DEGREES_CW_180:
                    return (is180Flip == false) ? Orientations.DEGREES_CW_270 : Orientations.DEGREES_CW_0;
                case Orientations.DEGREES_CW_270:
                    return (is180Flip == false) ? Orientations.DEGREES_CW_0 : Orientations.DEGREES_CW_90;
                default:
                    throw (new NotImplementedException(currentOrientation.ToString()));
            }
        }
        private bool ChangeCurrentRotation(bool is180Flip)
        {
            // This placeholder is kept only when the current rotation cannot be read. In that case
            // the Error text is shown instead, so the placeholder is never displayed.
            Orientations newOrientation = checked((Orientations)(-1));
            // Works from the rotation read now rather than from the stored CurrentOrientation
            // text, so each step starts from the actual screen state. For example, reading
            // DEGREES_CW_270 with a quarter turn gives DEGREES_CW_0.
            bool success = TryGetCurrentDisplayRotation(out Orientations currentOrientation);
            if (success)
            {
                newOrientation = this.GetNewRotation(currentOrientation, is180Flip);
                success = TrySetMonitorOrientation(newOrientation);
            }
            // A failed read and a failed write both end as the Error text; a successful change
            // shows the new enum name.
            CurrentOrientation = (success) ? newOrientation.ToString() : LocalizedText.GUIStrings.Error;
            // The event is saved only while an employee is logged in. It carries the display text,
            // so a failed attempt is logged as Error.
            if (mDeviceInfo.IsEmployeeLoggedIn)
            {
                mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DeviceDisplayOrientationChanged(this.mDeviceInfo.EventInfo, this.CurrentOrientation));
            }
            return success;
        }
    }
}
