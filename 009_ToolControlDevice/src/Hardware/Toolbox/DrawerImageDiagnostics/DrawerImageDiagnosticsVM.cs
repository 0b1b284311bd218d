using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using GuiShared.Device.Hardware;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    /// <summary>
    /// Archive-image diagnostics screen of the toolbox troubleshooting menu. While it is open it
    /// keeps the latest stitched drawer image set reported by the cameras, lets the user change
    /// the camera debug options (sent to every camera board) and opens the image-set browser on
    /// the latest set. The debug options are put back to the defaults when the screen closes.
    /// </summary>
    /// <remarks>
    /// Only this part of the original screen is rebuilt: the maintenance-mode lock toggle and the
    /// stitch-debug / advanced-menu commands named by its condition locations are not.
    /// </remarks>
    public class DrawerImageDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        private readonly ToolboxHardware mToolboxHardware;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<object> mCallback;
        private readonly object mImageSetLock = new object();
        private List<DrawerImageData> mLatestImageSet;
        private CameraDebugOptions mDebugOptions = new CameraDebugOptions();
        private bool mDebugOptionsChanged;

        public DrawerImageDiagnosticsVM(ToolboxHardware toolboxHardware, IDeviceInfo info, Action<object> callback)
            : base(GUIStrings.ArchiveImage + ": " + GUIStrings.Diagnostics, info)
        {
            mToolboxHardware = toolboxHardware;
            mDeviceInfo = info;
            mCallback = callback;

            ChangeDebugModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DrawerImageDiagnosticsChangeDebugMode, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => Cameras.Any(),
                ExecuteDelegate = x => new CameraDebugOptionsSelectVM(mDeviceInfo, mDebugOptions.Copy(), OnDebugOptionsSelected).Launch()
            };

            ViewImageSetCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DrawerImageDiagnosticsMenuTitle, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => HasImageSet,
                ExecuteDelegate = x => ViewImageSetCommandExecute()
            };

            var provider = mToolboxHardware.HardwareLayer?.StitchedImageProvider;
            if (provider != null)
            {
                provider.ImageSetCompleted += OnImageSetCompleted;
            }
        }

        /// <summary>
        /// The screen needs nothing beyond the menu's own permission check.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.DrawerImageDiagnosticsMenuTitle);
        }

        public ICommand ChangeDebugModeCommand { get; }
        public ICommand ViewImageSetCommand { get; }

        public bool HasImageSet
        {
            get { lock (mImageSetLock) { return mLatestImageSet?.Count > 0; } }
        }

        public int ImageCount
        {
            get { lock (mImageSetLock) { return mLatestImageSet?.Count ?? 0; } }
        }

        public CameraDebugOptions DebugOptions => mDebugOptions;

        private IEnumerable<IHardwareCommandExecutorWithErrorEvent> Cameras =>
            mToolboxHardware.HardwareLayer?.CameraSetInterface ?? Enumerable.Empty<IHardwareCommandExecutorWithErrorEvent>();

        private void OnImageSetCompleted(IEnumerable<DrawerImageData> imageSet)
        {
            lock (mImageSetLock)
            {
                mLatestImageSet = imageSet?.ToList();
            }
            OnPropertyChanged(nameof(HasImageSet));
            OnPropertyChanged(nameof(ImageCount));
            ThreadHelper.RefreshCommandCanExecute();
        }

        private void OnDebugOptionsSelected(CameraDebugOptions options)
        {
            // Null means the selection screen was cancelled: nothing changes.
            if (options == null)
            {
                return;
            }
            mDebugOptions = options;
            mDebugOptionsChanged = true;
            OnPropertyChanged(nameof(DebugOptions));
            SendDebugOptions(options);
        }

        private void SendDebugOptions(CameraDebugOptions options)
        {
            foreach (var camera in Cameras)
            {
                var deviceId = camera.DeviceId;
                camera.SendCommandToDevice(new SetCameraDebugOptionsCommand(options, result =>
                {
                    if (result != CommandResults.Success)
                    {
                        Log.Write(Log.Type.Warning, $"Setting camera debug options on camera {deviceId} failed: {result}");
                    }
                }));
            }
        }

        private void ViewImageSetCommandExecute()
        {
            List<DrawerImageData> imageSet;
            lock (mImageSetLock)
            {
                imageSet = mLatestImageSet;
            }
            if (imageSet == null || imageSet.Count == 0)
            {
                return;
            }
            var calData = mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[0];
            new DrawerImageSetBrowsingVM(mDeviceInfo, mDeviceInfo.Device.SerialNumber, mDeviceInfo.DeviceLocation.Name, imageSet, calData).Launch();
        }

        protected override void OnFinished()
        {
            var provider = mToolboxHardware.HardwareLayer?.StitchedImageProvider;
            if (provider != null)
            {
                provider.ImageSetCompleted -= OnImageSetCompleted;
            }
            // Debug output is not left on for normal use.
            if (mDebugOptionsChanged)
            {
                mDebugOptionsChanged = false;
                SendDebugOptions(new CameraDebugOptions());
            }
            base.OnFinished();
            mCallback?.Invoke(null);
        }
    }
}
