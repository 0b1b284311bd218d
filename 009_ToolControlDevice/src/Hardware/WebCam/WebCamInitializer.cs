/*
 * Creates the web camera on a background task and hands it to the HAL, reporting progress through
 * StatusUpdated and the outcome through the callback.
 */
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using ToolControlGUI;
using System;
using ToolControlSystem;
using Common;
using System.Threading;

namespace ToolControlDevice.Hardware.WebCam
{
    // Finishes facade functionality, e.g. setting up hal interface
    public class WebCamInitializer : IHardwareInitializer
    {
        private readonly IWebCamParent mHAL;
        private readonly bool mUseHighResMode;

        public WebCamInitializer(IWebCamParent hal, bool useHighResMode)
        {
            mHAL = hal;
            mUseHighResMode = useHighResMode;
        }

        public event Action<string> StatusUpdated;

        public void Start(Action<ToolControlSystem.ConditionInfo> callback)
        {
            // The helper receives the HalWebCamera location and the same callback along with the
            // work; the success callback at the end runs only if every step before it completes.
            ThreadHelper.BackgroundTaskWithErrorCallback(
                    ConditionLocations.HalWebCamera, callback,
                    () =>
            {
                StatusUpdated?.Invoke($"{ToolControlSystem.LocalizedText.GUIStrings.Initializing}: {ToolControlSystem.LocalizedText.GUIStrings.Camera}");
                var newWebcam = WebCamCVS.CreateWebCam(true, mUseHighResMode);
                    // Waits one second after creation before the camera count is read and
                    // reported.
                    Thread.Sleep(1000);
                    Log.Write($"{ToolControlSystem.LocalizedText.GUIStrings.Complete}: {ToolControlSystem.LocalizedText.GUIStrings.Camera} {ToolControlSystem.LocalizedText.GUIStrings.Count}: {newWebcam.ActiveCameraCount}");
                    StatusUpdated?.Invoke($"{ToolControlSystem.LocalizedText.GUIStrings.Complete}: {ToolControlSystem.LocalizedText.GUIStrings.Camera} {ToolControlSystem.LocalizedText.GUIStrings.Count}: {newWebcam.ActiveCameraCount}");
                    // The HAL gets the camera before success is reported, so the caller finds the
                    // interface already set.
                    mHAL.WebCameraInterface = newWebcam;
                    callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.Success, ConditionLocations.HalWebCamera, null));
            }
            );
        }
    }
}
