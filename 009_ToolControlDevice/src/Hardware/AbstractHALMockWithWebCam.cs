using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Mocks;
using GuiShared.ViewModels;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// Simulated hardware layer that is also its own web camera: after a successful simulated
    /// init the HAL's camera interface is the mock itself, and every image request is answered with
    /// a plain grey frame.
    /// </summary>
    public abstract class AbstractHALMockWithWebCam : AbstractHALMock, IWebCameraProvider
    {
        private const int MOCK_IMAGE_WIDTH = 640;
        private const int MOCK_IMAGE_HEIGHT = 480;

        private Action<BitmapSource> mImageReadyCallback;

        protected AbstractHALMockWithWebCam(IDeviceInfoBase deviceInfo, bool simulateInitWithWait, int webCamCount)
            : base(deviceInfo, simulateInitWithWait)
        {
            ActiveCameraCount = webCamCount;
        }

        public IWebCameraProvider WebCameraInterface { get; set; }

        /// <summary>
        /// The simulated init; the camera is handed out once it reports success.
        /// </summary>
        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            return GetInitializer();
        }

        protected override void InitializerUtilityCallback(ConditionInfo result)
        {
            base.InitializerUtilityCallback(result);
            WebCameraInterface = SuccessfulInit ? this : null;
        }

        #region IWebCameraProvider

        public event Action DebugImageUpdatedEvent;

        public bool DebugImageOutEnabled { get; set; }

        public BitmapSource DebugImage { get; private set; }

        public int ActiveCameraCount { get; }

        public int TargetImageIndex { get; set; }

        /// <summary>
        /// The callback gets one mock frame on a background task.
        /// </summary>
        public void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback)
        {
            mImageReadyCallback = imageReadyCallback;
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                var image = GetMockCameraImage();
                if (DebugImageOutEnabled)
                {
                    DebugImage = image;
                    DebugImageUpdatedEvent?.Invoke();
                }
                mImageReadyCallback?.Invoke(image);
            });
        }

        public void RescanCameras()
        {
        }

        #endregion

        private BitmapSource GetMockCameraImage()
        {
            int stride = MOCK_IMAGE_WIDTH;
            var pixels = new byte[stride * MOCK_IMAGE_HEIGHT];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 0x80;
            }
            var image = BitmapSource.Create(MOCK_IMAGE_WIDTH, MOCK_IMAGE_HEIGHT, 96, 96, PixelFormats.Gray8, null, pixels, stride);
            image.Freeze();
            return image;
        }

        public override void Dispose()
        {
            mImageReadyCallback = null;
            WebCameraInterface = null;
            base.Dispose();
        }
    }
}
