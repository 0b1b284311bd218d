/*
 * Builds a menu overlay whose choices sit in a list of button providers, and advancing the menu
 * ends it. When the device has an embedded display, Activate creates a controller for it before
 * the base starts the inactivity timer. OnFinished disposes that controller before the base
 * finishes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    public abstract class AbstractMenuVM : AbstractStandardDeviceOverlayBaseVM
    {
        protected List<IMenuButtonProvider> mMenuOptionsCollection;
        protected IEmbeddedDisplayController mEmbeddedDisplayController;

        protected AbstractMenuVM(IDisplayManagerBase info, string title, bool enableSettingsCommand = false)
            : base(title, info, enableCancelCommand: false, enableAdvanceCommand: true, enableSettingsCommand: enableSettingsCommand)
        {
            mMenuOptionsCollection = new List<IMenuButtonProvider>();
        }

        public override void Activate()
        {
            if (Info.EmbeddedDisplay != null && mEmbeddedDisplayController == null)
            {
                // The null check stops a repeated Activate from creating a second controller while
                // one is still live.
                mEmbeddedDisplayController = new EmbeddedDisplayMenuController(Info, UserInstructions, mMenuOptionsCollection, CancelCommand);
            }

            base.Activate();
        }

        /// <summary>
        /// A menu has no cancel: advancing closes it, as it does an error message.
        /// </summary>
        protected override void AdvanceCommandExecute()
        {
            FinishCommandExecute();
        }

        protected override void OnFinished()
        {
            if (mEmbeddedDisplayController != null)
            {
                mEmbeddedDisplayController.Dispose();
                // Cleared so that a later Activate on the same instance builds a new controller.
                mEmbeddedDisplayController = null;
            }

            base.OnFinished();
        }

        [ExcludeFromCodeCoverage]
        public IEnumerable<IMenuButtonProvider> MenuOptionsCollection => mMenuOptionsCollection;
    }
}
