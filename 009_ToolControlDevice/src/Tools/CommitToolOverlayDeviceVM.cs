/*
 * Extends the tool commit overlay with a quick-edit mode for when no employee is logged in. The
 * quick-edit command requests a badge scan. A non-null scanned employee switches on special admin
 * mode in the hardware layer and publishes a login scan route request. The mIsQuickEditMode flag
 * ties these steps together: it makes the overlay count as changed and blocks a second quick edit.
 * EndQuickEditMode clears it after a successful save, an undo, or when the overlay finishes. That
 * also switches admin mode off and publishes the matching route request with false.
 */
using System.ComponentModel;
using Common;
using GuiShared;
using GuiShared.Device.Login;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
    public class CommitToolOverlayDeviceVM : CommitToolOverlayVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// True from a successful badge scan until EndQuickEditMode, except briefly during a save.
        /// While set, admin mode is on in the hardware layer.
        /// </summary>
        private bool mIsQuickEditMode = false;

        /// <summary>
        /// The overlay counts as changed for the whole quick-edit session, even before any field is
        /// edited.
        /// </summary>
        public override bool IsChanged => mIsQuickEditMode || base.IsChanged;

        public CommitToolOverlayDeviceVM(IDeviceInfo info, WcfEmployee sessionEmployee, ICollectionView toolView, bool statusEditOnly = false)
            : base(info, sessionEmployee, toolView, statusEditOnly)
        {
            mDeviceInfo = info;
        }

        public CommitToolOverlayDeviceVM(IDeviceInfo info, WcfEmployee sessionEmployee, int? toolId, bool statusEditOnly = false)
            : base(info, sessionEmployee, toolId, statusEditOnly)
        {
            mDeviceInfo = info;
        }

        protected override bool QuickEditCommandCanExecute()
        {
            // Quick edit is offered only when nobody is logged in and it is not already active.
            return !Info.IsEmployeeLoggedIn && !mIsQuickEditMode;
        }

        protected override void QuickEditCommandExecute()
        {
            // The scan result arrives later in OnLogInRequestResult, so nothing changes here until
            // that callback runs.
            new UserNonStandardLogInRequestVM(
                    GUIStrings.ScanBadgeForAccess,
                    OnLogInRequestResult,
                    mDeviceInfo,
                    10000)
                .Launch();
        }

        private void OnLogInRequestResult(WcfEmployee employee)
        {
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.CommitToolOverlayDeviceVM_OnLogInRequestResult,
                mDeviceInfo,
                () => {
                    if (employee != null) //nonstandard login
                    {
                        // A null employee leaves everything as it was. Otherwise admin mode is
                        // switched on first, then the flag is set, the route request is published,
                        // and command states are refreshed so QuickEditCommand disables itself.
                        mDeviceInfo.HardwareLayer.SetSpecialAdminMode(employee, true);
                        mIsQuickEditMode = true;
                        mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>()
                            .Publish(new LogInScanRouteRequest(true, "CommitToolOverlayDeviceVM", "admin only tool edit", (x) => { }));
                        ThreadHelper.RefreshCommandCanExecute();
                    }
                });
        }

        protected override bool SaveChangesCommandExecute()
        {
            // The flag is cleared before the base save, so IsChanged during the save reflects only
            // the base state. A failed save restores the flag, leaving admin mode active for
            // another attempt.
            bool isQuickEdit = mIsQuickEditMode;

            mIsQuickEditMode = false;
            bool retval = base.SaveChangesCommandExecute();

            if (isQuickEdit)
            {
                if (retval)
                {
                    // Only a successful quick-edit save turns admin mode off and announces the
                    // route change.
                    EndQuickEditMode();
                }
                else
                {
                    mIsQuickEditMode = true;
                }
            }

            return retval;
        }

        protected override void UndoChangesCommandExecute()
        {
            if (mIsQuickEditMode)
            {
                // Undo during quick edit leaves admin mode before the base undo runs.
                EndQuickEditMode();
            }

            base.UndoChangesCommandExecute();
        }

        private void EndQuickEditMode()
        {
            // Admin mode is switched off before the flag is cleared and before the route request
            // with false is published.
            mDeviceInfo.HardwareLayer.SetSpecialAdminMode(null, false, true);
            mIsQuickEditMode = false;
            mDeviceInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>()
                            .Publish(new LogInScanRouteRequest(false, "CommitToolOverlayDeviceVM", "admin only tool edit", (x) => { }));
        }

        protected override void OnFinished()
        {
            // Closing the overlay while quick edit is active still leaves admin mode, so the
            // hardware does not stay in it after the overlay is gone.
            if (mIsQuickEditMode)
            {
                EndQuickEditMode();
            }

            base.OnFinished();
        }

    }
}
