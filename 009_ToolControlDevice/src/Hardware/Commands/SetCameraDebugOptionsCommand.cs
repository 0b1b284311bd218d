/*
 * Sends camera debug switches to the device as a six-byte payload, one 0x01 or 0x00 byte per
 * switch in a fixed order. CameraDebugOptions holds the switches as bindable properties that raise
 * change notifications; the first command constructor maps an options object onto the second,
 * which builds the bytes. The options class also copies itself, tells whether any switch is on,
 * and renders the active switches as text for logs or the user interface.
 */
using System;
using System.Text;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCameraDebugOptionsCommand : AbstractCommandProvider
    {
        /// <summary>
        /// Full canvas output is inverted into the cull flag, and ToolDetectHistogramOuputEnabled
        /// is not passed, so that byte takes its default of 0x00.
        /// </summary>
        public SetCameraDebugOptionsCommand(CameraDebugOptions options, Action<CommandResults> callback) :
            this(callback,
            !options.FullCanvasOutputEnabled,
            options.RoiBoxesEnabled,
            options.RoiFillEnabled,
            options.ColorFillEnabled,
            options.FullDebugStitchEnabled)
        {
        }

        /// <summary>
        /// The defaults send culling on and every other switch off.
        /// </summary>
        public SetCameraDebugOptionsCommand(Action<CommandResults> callback, bool cullOverlappingCanvasEnabled = true, bool boxesAroundRoisEnabled = false,
            bool fillRoisEnabled = false, bool colorTagFillEnabled = false,
            bool continuousStitchDebugEnabled = false, bool toolDetectionHistogramDataEnabled = false) :
            base(HardwareCommands.SetCameraDebugOptions, callback, true, 2000)
        {
            // Byte order is cull, ROI boxes, ROI fill, color-tag fill, stitch debug, histogram.
            mPayload = new[]
            {
                (byte) (cullOverlappingCanvasEnabled ? 0x01 : 0x00),
                (byte) (boxesAroundRoisEnabled ? 0x01 : 0x00),
                (byte) (fillRoisEnabled ? 0x01 : 0x00),
                (byte) (colorTagFillEnabled ? 0x01 : 0x00),
                (byte) (continuousStitchDebugEnabled ? 0x01 : 0x00),
                (byte) (toolDetectionHistogramDataEnabled ? 0x01 : 0x00)
            };
        }
    }

    /// <summary>
    /// Bindable set of six debug switches; every setter calls OnPropertyChanged, even when the
    /// value does not change.
    /// </summary>
    public class CameraDebugOptions : NotifyPropertyChangedBase
    {
        private bool mRoiBoxesEnabled;
        private bool mRoiFillEnabled;
        private bool mColorFillEnabled;
        private bool mFullDebugStitchEnabled;
        private bool mFullCanvasOutputEnabled;
        private bool mToolDetectHistogramOuputEnabled;

        public bool RoiBoxesEnabled
        {
            get { return mRoiBoxesEnabled; }
            set
            {
                mRoiBoxesEnabled = value;
                OnPropertyChanged(nameof(RoiBoxesEnabled));
            }
        }

        public bool RoiFillEnabled
        {
            get { return mRoiFillEnabled; }
            set
            {
                mRoiFillEnabled = value;
                OnPropertyChanged(nameof(RoiFillEnabled));
            }
        }

        public bool ColorFillEnabled
        {
            get { return mColorFillEnabled; }
            set
            {
                mColorFillEnabled = value;
                OnPropertyChanged(nameof(ColorFillEnabled));
            }
        }

        public bool FullDebugStitchEnabled
        {
            get { return mFullDebugStitchEnabled; }
            set
            {
                mFullDebugStitchEnabled = value;
                OnPropertyChanged(nameof(FullDebugStitchEnabled));
            }
        }

        public bool FullCanvasOutputEnabled
        {
            get { return mFullCanvasOutputEnabled; }
            set
            {
                mFullCanvasOutputEnabled = value;
                OnPropertyChanged(nameof(FullCanvasOutputEnabled));
            }
        }

        public bool ToolDetectHistogramOuputEnabled
        {
            get { return mToolDetectHistogramOuputEnabled; }
            set
            {
                mToolDetectHistogramOuputEnabled = value;
                OnPropertyChanged(nameof(ToolDetectHistogramOuputEnabled));
            }
        }

        /// <summary>
        /// Copies through the public setters, so the new object raises a change notification for
        /// each of the six properties while it is filled; the original is left unchanged.
        /// </summary>
        public CameraDebugOptions Copy()
        {
            var copy = new CameraDebugOptions();
            copy.RoiBoxesEnabled = mRoiBoxesEnabled;
            copy.RoiFillEnabled = mRoiFillEnabled;
            copy.ColorFillEnabled = mColorFillEnabled;
            copy.FullDebugStitchEnabled = mFullDebugStitchEnabled;
            copy.FullCanvasOutputEnabled = mFullCanvasOutputEnabled;
            copy.ToolDetectHistogramOuputEnabled = mToolDetectHistogramOuputEnabled;

            return copy;
        }

        /// <summary>
        /// True when at least one of the six switches is on, full canvas output included.
        /// </summary>
        public bool DebugIsActive()
        {
            return RoiBoxesEnabled ||
               RoiFillEnabled ||
               ColorFillEnabled ||
               FullDebugStitchEnabled ||
               FullCanvasOutputEnabled ||
               ToolDetectHistogramOuputEnabled;
        }

        /// <summary>
        /// Writes one line per enabled switch, as localized text when userFriendly is set or as the
        /// property name otherwise; with ROI boxes and color fill on, it returns those two lines,
        /// each ending in a newline.
        /// </summary>
        public string LogInfo(bool userFriendly = false)
        {
            var sb = new StringBuilder();

            if (RoiBoxesEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugRoiBorder : nameof(RoiBoxesEnabled));
            }

            if (RoiFillEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugRoiFill : nameof(RoiFillEnabled));
            }

            if (ColorFillEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugColorFill : nameof(ColorFillEnabled));
            }

            if (FullDebugStitchEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugStitchDebug : nameof(FullDebugStitchEnabled));
            }

            if (FullCanvasOutputEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugFullCanvas : nameof(FullCanvasOutputEnabled));
            }

            if (ToolDetectHistogramOuputEnabled)
            {
                sb.AppendLine(userFriendly ? GUIStrings.CameraDebugToolHistogram : nameof(ToolDetectHistogramOuputEnabled));
            }

            // With nothing enabled the result is GUIStrings.Normal alone, with no newline,
            // whatever userFriendly is.
            if (!DebugIsActive())
            {
                sb.Append(GUIStrings.Normal);
            }            

            return sb.ToString();
        }
    }
}
