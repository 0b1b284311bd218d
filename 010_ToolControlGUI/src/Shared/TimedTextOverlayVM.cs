/*
 * Shows a title and text through the shared overlay base, passing timeoutSecs (3 unless given),
 * and runs an optional callback once the overlay finishes.
 */
namespace ToolControlGUI.Shared {
    using System;

    using GuiShared;
    using GuiShared.ViewModels;

    /// <summary>
    /// Misc timed overlay to replace messageboxes
    /// </summary>
    public class TimedTextOverlayVM : AbstractOverlayVM {
        #region Constructors

        public TimedTextOverlayVM(string title, string text, IDisplayManagerInfo info, int timeoutSecs = 3, Action callback=null) : base(info, timeoutSecs) {
            mCallback = callback;
            Title = title;
            Text = text;
        }

        #endregion //Constructors

        #region TimedTextOverlayVM Properties

        public string Title { get; }
        public string Text { get; }
        #endregion //TimedTextOverlayVM Properties

        #region Protected Methods

        /// <summary>
        /// The base finish runs first, so the callback sees an overlay that has already finished. A
        /// null callback is skipped.
        /// </summary>
        protected override void OnFinished() {
            base.OnFinished();
            mCallback?.Invoke();
        }

        #endregion //Protected Methods

        #region Member Variables

        private readonly Action mCallback;

        #endregion //Member Variables
    }
}
