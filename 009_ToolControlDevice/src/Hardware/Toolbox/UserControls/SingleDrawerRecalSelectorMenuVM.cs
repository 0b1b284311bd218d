/*
 * Selects a drawer and starts single-drawer camera calibration for it. Every drawer passes the
 * filter. Finishing or cancelling this menu runs the base behaviour and then invokes the caller's
 * callback with null, so the caller is notified on both exits.
 */
using GuiShared;
using GuiShared.Device.Hardware.DrawerState;
using ToolControlSystem.LocalizedText;
using static GuiShared.Events;
using GuiShared.ViewModels;
using Path = System.IO.Path;
using System;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class SingleDrawerRecalSelectorMenuVM : AbstractDrawerSelectorMenuVM
    {
        /// <summary>
        /// The caller's callback, invoked with null after finish or cancel; it may be null, which
        /// the invocations guard against.
        /// </summary>
        private readonly Action<object> mCallback;

        public SingleDrawerRecalSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<Object> callback) : 
            base(info, toolboxHardware, GUIStrings.ToolboxCalibration + ": " + GUIStrings.Full, GUIStrings.NoneAvailable, 
                ConditionLocations.SingleDrawerCalibrationBackTitle, true, true, false)
        {
            mCallback = callback;
        }

        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            // The calibration object is created but not stored; its completion callback routes
            // into FinishCommandExecute, so a completed calibration both finishes this menu and
            // fires mCallback.
            new ToolControlDevice.Hardware.Toolbox.Camera_Calibration.SingleDrawerCalibration(drawerNumber, mDeviceInfo, mToolboxHardware, x => FinishCommandExecute());
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            // No drawer is excluded, unlike the foam menu, which requires a file on disk.
            return true;
        }
    }
}
