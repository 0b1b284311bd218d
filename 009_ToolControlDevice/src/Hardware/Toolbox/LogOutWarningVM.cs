/*
 * Shows the logout warning list before logging out and reports the user's answer through a
 * callback. Activate subscribes to drawer state changes and plays a sound; OnFinished
 * unsubscribes, so the handler is detached once the overlay closes. Cancel reports false, finish
 * reports true, and opening a drawer while the overlay is up runs the finish path.
 */
using System.Collections.Generic;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DrawerState;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Overrides standard warning view model for logout - prevents using the provider or drawer monitor after logout
    /// </summary>
    public class LogOutWarningVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IToolboxHAL mHAL;
        /// <summary>
        /// Cleared after its first use so only one of cancel, finish or a drawer event can report a
        /// result.
        /// </summary>
        private System.Action<bool> mCallback;

        public LogOutWarningVM(List<string> warnings, DrawerStateMonitor drawerMonitor, IToolboxHAL hal, IDeviceInfo info, System.Action<bool> callback)
            : base(GUIStrings.LogoutErrorPrompt, info)
        {
            mHAL = hal;
            mCallback = callback;
            WarningList = warnings;
            DrawerMonitor = drawerMonitor;
        }

        public DrawerStateMonitor DrawerMonitor { get; }

        public List<string> WarningList { get; }

        public override void Activate()
        {
            // The drawer provider is optional; with none, drawer openings do not affect this
            // overlay.
            if (mHAL.DrawerStateChangeProvider != null)
            {
                mHAL.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
            }

            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.RemainLoggedIn));

            base.Activate();
        }

        protected override void OnFinished()
        {
            if (mHAL.DrawerStateChangeProvider != null)
            {
                // Matches the subscription in Activate.
                mHAL.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }

            base.OnFinished();
        }

        protected override void CancelCommandExecute()
        {
            mCallback?.Invoke(false);
            mCallback = null;

            base.CancelCommandExecute();
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish is always allowed, whatever the warnings.
            return true;
        }

        protected override void FinishCommandExecute()
        {
            mCallback?.Invoke(true);
            mCallback = null;

            base.FinishCommandExecute();
        }

        private void OnDrawerStateChanged(DrawerStateChangeData data)
        {
            // Closing events are ignored; only an opening runs the finish path, which reports
            // true.
            if (data.IsOpen)
            {
                Log.Write("User opened drawer, cancelling logout");
                FinishCommandExecute();
            }
        }
    }
}
