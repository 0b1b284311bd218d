/*
 * Overlay that edits a CameraDebugOptions instance and hands it back through a callback when the
 * overlay finishes.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    public class CameraDebugOptionsSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<CameraDebugOptions> mCallback;
        /// <summary>
        /// A null preSelection becomes a new default instance, so DebugOptions is never null; a
        /// supplied instance is stored by reference, not copied.
        /// </summary>
        public CameraDebugOptionsSelectVM(IDeviceInfo deviceInfo, CameraDebugOptions preSelection, Action<CameraDebugOptions> callback)
            : base(GUIStrings.Select + ": " + GUIStrings.Diagnostics + " " + GUIStrings.Options, deviceInfo)
        {
            mCallback = callback;
            DebugOptions = preSelection ?? new CameraDebugOptions();
        }

        public CameraDebugOptions DebugOptions { get; }

        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// After the base handling, the callback gets null on cancel and the edited options
        /// otherwise; a null callback is skipped.
        /// </summary>
        protected override void OnFinished()
        {
            base.OnFinished();
            if (FinishType.IsCancelled())
            {
                mCallback?.Invoke(null);
                return;
            }
            mCallback?.Invoke(DebugOptions);
        }
    }
}
