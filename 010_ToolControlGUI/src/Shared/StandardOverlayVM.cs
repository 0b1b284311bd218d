/*
 * Hosts one content view model inside the standard overlay and lets that content decide whether
 * Finish and Cancel are enabled and whether a request actually proceeds. The content can ask for
 * the displayed id-and-timestamp text to be refreshed through its UpdateInfoRequested event. On
 * finish, the subscription is removed, the content disposed, the base finish logic run, and the
 * optional callback invoked with null.
 */
using System;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Viewmodel for the standard overlay container. A standard overlay will contain a title bar, a sub-content area, and a bottom bar, all maximized vertically.
    /// </summary>
	public class StandardOverlayVM : AbstractStandardDeviceOverlayVM, IStandardOverlay<IStandardOverlayContent>
    {
        #region Construction ...

        public StandardOverlayVM(IDisplayManagerInfo info, string userInstructions, IStandardOverlayContent contentVM, bool displaySystemInfo = false, HelpMenuKey helpMenuKey = HelpMenuKey.Undefined, bool supportsQr = false, int inactivityTimeoutSecs = 0, bool isHorizontallyMaximized = false, Action<object> callback = null) : base(userInstructions, info, helpMenuKey, supportsQr, inactivityTimeoutSecs)
        {
            ContentVM = contentVM;
            mCallback = callback;

            DisplayTestInfo = displaySystemInfo;
            TestInfo = info.IdAndTimeStamp(true);
            // Subscribed here and removed in OnFinished, so update requests stop reaching this
            // view model once it has finished.
            ContentVM.UpdateInfoRequested += OnContentVmRequestedUpdateInfo;
            IsHorizontallyMaximized = isHorizontallyMaximized;
        }

        private void OnContentVmRequestedUpdateInfo()
        {
            TestInfo = Info.IdAndTimeStamp(true);
        }

        #endregion

        #region Properties ...

        public IStandardOverlayContent ContentVM { get; }
        public bool IsHorizontallyMaximized { get; }

        public bool DisplayTestInfo { get; }

        public string TestInfo
        {
            get => mTestInfo;
            private set
            {
                mTestInfo = value;
                OnPropertyChanged(nameof(TestInfo));
            }
        }

        #endregion

        #region Command Imps ...

        protected override bool FinishCommandCanExecute() => ContentVM.CanFinish;
        protected override void FinishCommandExecute()
        {
            // base.FinishCommandExecute runs only when the content's FinishRequest returns true; a
            // false return skips it.
            if (ContentVM.FinishRequest())
                base.FinishCommandExecute();
        }

        protected override bool CancelCommandCanExecute() => ContentVM.CanCancel;

        protected override void CancelCommandExecute()
        {
            // As with finish, the content's CancelRequest must return true before the base cancel
            // logic runs.
            if (ContentVM.CancelRequest())
                base.CancelCommandExecute();
        }

        #endregion

        #region Overrides ...

        protected override void OnFinished()
        {
            // Unsubscribing comes before Dispose so a late update request cannot call back into
            // this view model, and the callback runs last, after the base finish logic.
            ContentVM.UpdateInfoRequested -= OnContentVmRequestedUpdateInfo;
            ContentVM.Dispose();
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        #endregion

        #region Private Fields ...

        private readonly Action<object> mCallback;
        private string mTestInfo;

        #endregion
    }
}
