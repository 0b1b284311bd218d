using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    /// <summary>
    /// Leaves a system mode job (calibration, maintenance) for the device's home screen.
    /// </summary>
    public class SystemMode
    {
        private readonly IDeviceInfo mInfo;

        public SystemMode(IDeviceInfo info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Closes every screen open over the home screen.
        /// </summary>
        public void CloseCurrentOrAllApplicationsAndgotoHome()
        {
            mInfo.CloseAllOverlays(OverlayFinishTypes.HardCancel);
        }
    }
}
