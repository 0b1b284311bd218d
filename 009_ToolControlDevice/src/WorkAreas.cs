using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
    /// <summary>
    /// The device's work area is the location it serves. A system mode job there (calibration,
    /// maintenance) goes on only while the employee at the device holds admin mode.
    /// </summary>
    public class WorkAreas
    {
        private readonly IDeviceInfo mInfo;

        public WorkAreas(IDeviceInfo info)
        {
            mInfo = info;
        }

        public WcfLocation ActiveWorkArea => mInfo.DeviceLocation;

        public bool AreSystemModeConditionsMetForWorkArea(WcfLocation workArea)
        {
            return workArea != null && workArea.Id == mInfo.DeviceLocation?.Id && mInfo.IsDeviceAdmin;
        }
    }
}
