using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    #region Classes

    /// <summary>
    /// 
    /// </summary>
    public class CameraControllerCameraView : CameraControllerHueHistogram
    {
        #region Member Vars
        /// <summary>
        /// Zero means no drawer is selected, so the plain camera view finder is used.
        /// </summary>
        private int mActiveDrawer = 0;
        private readonly CameraCalibrationData mCamCalData;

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
            // The base finder takes precedence. The drawer-limits or plain view is only a
            // fallback.
            IFinder finder = base.GetFinder(calImage);

            if (finder != null) { return finder; }

            if (mActiveDrawer > 0)
            {
                // A selected drawer draws its limits using the stored camera calibration data.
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
            // The argument must be a ScreenObjectSelectorDisplay; any other type throws on the
            // cast.
            mActiveDrawer = ((GuiShared.ViewModels.ScreenObjectSelectorDisplay)x).Id;
        }
        private void OnDrawerButtonClicked(object x)
        {
            mActiveDrawer = ((GuiShared.ViewModels.ScreenObjectSelectorDisplay)x).Id;
        }
    }
    #endregion Classes


}
