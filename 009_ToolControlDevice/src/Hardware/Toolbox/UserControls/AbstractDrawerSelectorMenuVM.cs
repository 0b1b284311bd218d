using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Abstract class to inherit from to create a drawer selection menu
    /// </summary>
    public abstract class AbstractDrawerSelectorMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        /// <summary>
        /// Reference to the hardware object to use in derived classes
        /// </summary>
        protected ToolboxHardware mToolboxHardware;

        //Whether or not the hardware must be transitioning states to click
        private readonly bool mHardwareMustSupportStateChange;
        //Whether or not the hardware cannot be logging out
        private readonly bool mHardwareCannotBeLoggingOut;
        //Whether or not the hardware must be able to log in
        private readonly bool mHardwareMustSupportLogIn;
        //Button location
        private readonly ConditionLocations mButtonLocation;
        //No items message
        protected readonly string NoItemsMessage;

        /// <summary>
        /// The three hardware flags default to true and are stored but not read here, so derived
        /// menus rely on the defaults unless they pass values.
        /// </summary>
        protected AbstractDrawerSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware, string titleString,string noItemsMessage, ConditionLocations buttonLocation, bool hardwareMustSupportStateChange = true, bool hardwareCannotBeLoggingOut = true, bool hardwareMustSupportLogIn = true)
            : base(info, titleString)
        {
            mHardwareMustSupportLogIn = hardwareMustSupportLogIn;
            mHardwareMustSupportStateChange = hardwareMustSupportStateChange;
            mHardwareCannotBeLoggingOut = hardwareCannotBeLoggingOut;
            mToolboxHardware = toolboxHardware;
            mButtonLocation = buttonLocation;
            NoItemsMessage = noItemsMessage;

            // Zero drawers leads to the single no items entry below.
            int drawers = 0; //Safety default to zero drawers
            // Null hardware, a null layer or an empty calibration list all leave the drawer count
            // at zero.
            List<CameraCalibrationData> calibDataSet = mToolboxHardware?.HardwareLayer?.CameraCalibrationDataSet;
            if (calibDataSet != null && calibDataSet.Count > 0)
            {
                // Only the first calibration entry is used, and negative counts are clamped to
                // zero.
                drawers = Math.Max(mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[0].NumToolboxDrawers, 0);
            }

            // The count is capped at 14 drawers, so larger values still build at most 14 buttons.
            drawers = Math.Min(drawers, 14); //We get bad data in some edge cases

            // Drawer numbers are one based, matching the numbers passed to ButtonLaunchMethod.
            for (int x = 1; x <= drawers; x++)
            {
                // The copy gives each delegate its own drawer number, so each button launches its
                // own drawer.
                int closureCopy = x; //Copied for each iteration of the loop
                //Only display drawers not in denied drawers list
                if (DrawerSelectFilter(closureCopy))
                {
                    // DrawerSelectFilter is a virtual call from the base constructor, so a derived
                    // override runs before its own constructor body.
                    mMenuOptionsCollection.Add(new MainMenuItem($"{GUIStrings.Drawer} {closureCopy}", delegate { ButtonLaunchMethod(closureCopy); }, buttonLocation, info, false));
                }
            }
            // A menu with no drawers still shows one entry so the user gets a message instead of a
            // blank menu.
            if (mMenuOptionsCollection.Count == 0)
            { 
                // The empty delegate makes the message entry do nothing when clicked.
                mMenuOptionsCollection.Add(new MainMenuItem(NoItemsMessage, delegate { }, buttonLocation, info, false));
            }
        }

        /// <summary>
        /// Implementations can override this method to filter which buttons are available to add
        /// </summary>
        /// <param name="drawerNumber">Drawer Number</param>
        /// <returns>Whether or not to show this button</returns>
        protected abstract bool DrawerSelectFilter(int drawerNumber);

        /// <summary>
        /// Called when a drawer selection button is clicked
        /// </summary>
        /// <param name="drawerNumber">that was clicked</param>
        protected abstract void ButtonLaunchMethod(int drawerNumber);
    }
}
