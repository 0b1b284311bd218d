/*
 * Live view of one camera with a selector button for each toolbox drawer. Clicking a button
 * records that drawer, and later finder requests then draw its limits from the stored calibration
 * data. A finder from the base class takes priority. With no drawer chosen, a plain
 * CameraViewFinder is used.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    #region Classes

    /// <summary>
    /// 
    /// </summary>
    public class CameraControllerCameraView : CameraControllerHueHistogram
    {
        #region Member Vars
        private int mActiveDrawer = 0;
        private readonly CameraCalibrationData mCamCalData;

        #endregion

        #region Constructor

        /// <summary>
        /// Live view of one camera with a button per drawer; a chosen drawer has its limits drawn
        /// from the stored calibration data.
        /// </summary>
        public CameraControllerCameraView(IHardwareCommandExecuter camera, CameraCalibrationData camCalData, IDisplayManagerInfo info,
            CameraCalibrationData.CameraChipConfigData chipConfigDataOverride = null, TakeImageCommandDebugInfo cameraDebugInfo = null,
            IHardwareCommandExecuter ledController = null)
            : base(camera, info, chipConfigDataOverride, camCalData, cameraDebugInfo, ledController)
        {
            mCamCalData = camCalData;
            // With null calibration data the drawer count falls back to zero and no buttons are
            // added. Drawers are numbered from 1.
            for (int drawer = 1; drawer <= (camCalData?.NumToolboxDrawers ?? 0); drawer++)
            {
                // The variable is declared before the command so that its lambda captures it. It
                // is assigned once the button exists, and each loop pass gets its own variable.
                GuiShared.ViewModels.ScreenObjectSelectorDisplay drawerButton = null;
                var selectCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerCameraView_Selectcommand)
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x => OnDrawerButtonClicked(drawerButton)
                };
                drawerButton = new GuiShared.ViewModels.ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(drawer, $"{GUIStrings.DrawerAbbrev} {drawer}"),
                    selectCommand, null, true, GUIStrings.Drawer);
                mButtonChoices.Add(drawerButton);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public override bool IsValid { get { return true; } }

        #endregion

        #region Overrides

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            IFinder finder = base.GetFinder(calImage);

            // A non-null base finder is returned unchanged, so the chosen drawer matters only when
            // the base returns none.
            if (finder != null) { return finder; }

            if (mActiveDrawer > 0)
            {
                return new DrawerLimitsFinder(calImage, mCamCalData, mActiveDrawer);
            }
            else
            {
                return new CameraViewFinder(calImage);
            }
        }


        #endregion

        private void SetActiveDrawer(object x)
        {
            mActiveDrawer = ((GuiShared.ViewModels.ScreenObjectSelectorDisplay)x).Id;
        }
        /// <summary>
        /// The Id read here is the first value given to the button's NameId, which is the drawer
        /// number in the constructor loop.
        /// </summary>
        private void OnDrawerButtonClicked(object x)
        {
            mActiveDrawer = ((GuiShared.ViewModels.ScreenObjectSelectorDisplay)x).Id;
        }
    }
    #endregion Classes


}
