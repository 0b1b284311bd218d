/*
 * Wraps a bottom-control content view model in an overlay and finishes the overlay when that
 * content raises its Finished event.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlGUI.Shared
{
    public class BottomControlOverlayVM : AbstractOverlayVM
    {
        public BottomControlOverlayVM(IDisplayManagerInfo info, IBottomControlOverlayContent theContent)
            : base(info)
        {
            ContentVM = theContent;
            ContentVM.Finished += OnContentFinished;
        }

        public IBottomControlOverlayContent ContentVM { get; }

        private void OnContentFinished(object sender, EventArgs e)
        {
            OnFinished();
        }

        protected override void OnFinished()
        {
            // Detaching first means a later Finished from the same content no longer calls
            // OnFinished on this overlay.
            ContentVM.Finished -= OnContentFinished;
            base.OnFinished();
        }
    }
}
