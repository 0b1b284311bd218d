using System;
using System.Threading;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Message overlay closed by its close button, by cancel or proceed when shown, or by the
    /// timeout; the callback runs once whichever way it closes.
    /// </summary>
    public class MessageOverlayVM : AbstractStandardDeviceOverlayBaseVM
    {
        private Action mCallback;
        private EmbeddedDisplayController mEmbeddedController;

        public MessageOverlayVM(string message, IDisplayManagerBase info, Action callback = null, int timeoutSeconds = 0, bool showCancel = false,
            bool showProceedImmediately = false, bool hasCloseButton = true)
            : base(message, info, HelpMenuKey.Undefined, false, timeoutSeconds, false, showCancel, showProceedImmediately, false, hasCloseButton, false)
        {
            mCallback = callback;
            HasCloseButton = hasCloseButton;
            Common.Log.Write("Message: " + message);
        }

        public bool HasCloseButton { get; }

        /// <summary>
        /// Shows the message and blocks the calling thread until the overlay closes, so it must not
        /// be called on the UI thread.
        /// </summary>
        public static void LaunchInOverlayAndWait(IDisplayManagerBase info, string message)
        {
            using (var closedEvent = new ManualResetEvent(false))
            {
                new MessageOverlayVM(message, info, () => closedEvent.Set()).Launch();
                closedEvent.WaitOne();
            }
        }

        public override void Activate()
        {
            if (Info.EmbeddedDisplay != null && mEmbeddedController == null)
            {
                mEmbeddedController = new EmbeddedDisplayController(Info, HasCloseButton ? FinishCommand : CancelCommand, UserInstructions);
            }

            base.Activate();
        }

        /// <summary>
        /// Proceeding closes the message the same way as the close button.
        /// </summary>
        protected override void AdvanceCommandExecute()
        {
            FinishType = OverlayFinishTypes.Accept;
            FinishCommandExecute();
        }

        protected override void OnFinished()
        {
            if (mEmbeddedController != null)
            {
                mEmbeddedController.Dispose();
                mEmbeddedController = null;
            }

            base.OnFinished();

            // Cleared before the call so a second finish cannot call back again.
            var callback = mCallback;
            mCallback = null;
            callback?.Invoke();
        }
    }
}
