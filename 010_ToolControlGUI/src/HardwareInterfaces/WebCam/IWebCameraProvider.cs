/*
 * Disposable camera source that hands images to a callback registered with SetImageReadyCallback.
 * It also exposes an optional debug image with its own update event, the active camera count, a
 * settable target image index and a camera rescan.
 */
using System;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public interface IWebCameraProvider : IDisposable
    {
        event Action DebugImageUpdatedEvent;
        bool DebugImageOutEnabled { get; set; }
        BitmapSource DebugImage { get; }
        int ActiveCameraCount { get; }
        int TargetImageIndex { get; set; }
        void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback);
        void RescanCameras();

    }
}
