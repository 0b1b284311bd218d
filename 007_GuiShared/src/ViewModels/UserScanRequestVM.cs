using System;
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Prompts for a scan. The callback receives the scanned value, or null when the prompt is
    /// cancelled or times out.
    /// </summary>
    public class UserScanRequestVM : AbstractStandardDeviceOverlayBaseVM
    {
        private Action<string> mCallback;
        private readonly Func<UserScanData, bool> mShouldAllowScan;
        private readonly Func<UserScanData, bool> mValidator;
        private readonly object mFinishLock = new object();
        private bool mIsFinished;

        public UserScanRequestVM(string userPrompt, Action<string> callback, IDisplayManagerBase info, int milliSecToShow = 10000, bool speakUserPrompt = false,
            Func<UserScanData, bool> shouldAllowScan = null, Func<UserScanData, bool> validator = null)
            : base(userPrompt, info, HelpMenuKey.Undefined, false, milliSecToShow / 1000, speakUserPrompt)
        {
            mCallback = callback;
            mShouldAllowScan = shouldAllowScan;
            mValidator = validator;
        }

        /// <summary>
        /// Scans go to this prompt only while it is open; the normal scan handling ignores them.
        /// </summary>
        public override void Activate()
        {
            Info.EventManager.GetEvent<Events.UserScanRequestEvent>().Publish(true);
            Info.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Publish(true);
            Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.PublisherThread, true);
            base.Activate();
        }

        private void OnUserScanReceived(UserScanData data)
        {
            // A scan from a source that is not allowed, or one the validator refuses, leaves the
            // prompt open.
            if ((mShouldAllowScan != null && !mShouldAllowScan(data)) || (mValidator != null && !mValidator(data)))
            {
                Log.Write("Scan refused: " + data.LogInfo());
                Info.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WrongPatronProjection));
                return;
            }

            FinishType = OverlayFinishTypes.Accept;
            Finish(data.ScanValue);
        }

        protected override void CancelCommandExecute()
        {
            FinishType = OverlayFinishTypes.UserCancel;
            Finish(null);
        }

        private void Finish(string result)
        {
            lock (mFinishLock)
            {
                if (mIsFinished)
                {
                    return;
                }
                mIsFinished = true;
            }

            Log.Write("User scan prompt finished " + GetType().Name);
            OnFinished();

            var callback = mCallback;
            mCallback = null;
            callback?.Invoke(result);
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            Info.EventManager.GetEvent<Events.UserScanRequestEvent>().Publish(false);
            Info.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Publish(false);

            base.OnFinished();
        }
    }
}
