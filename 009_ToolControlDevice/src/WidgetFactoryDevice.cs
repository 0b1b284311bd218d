using ToolControlDevice.Tools;
using ToolControlGUI.Dashboard;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    /// <summary>
    /// Dashboard tiles of a device: the shared tiles plus the device's own tool status.
    /// </summary>
    public class WidgetFactoryDevice : DashboardWidgetFactory
    {
        private readonly IDeviceInfo mInfo;

        public WidgetFactoryDevice(IDeviceInfo info) : base(info)
        {
            mInfo = info;
        }

        public override AbstractDashboardWidget MakeCustomWidget(DashboardWidgetTypes widgetType, int? currentLocationIdOverride, int configSetting)
        {
            if (widgetType == DashboardWidgetTypes.DeviceToolStatus)
                return new DeviceToolStatusWidgetVM(mInfo, currentLocationIdOverride);

            return base.MakeCustomWidget(widgetType, currentLocationIdOverride, configSetting);
        }
    }
}
