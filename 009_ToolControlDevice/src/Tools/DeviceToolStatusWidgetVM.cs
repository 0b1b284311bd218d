/*
 * Dashboard widget that hands the view the tool list manager of the device's hardware layer. The
 * constructor takes the current manager, and each Refresh re-reads it and raises a change
 * notification when a different one is found.
 */
using System.Data.Common;
using Database.Update;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Tools;

namespace ToolControlDevice.Tools;

public class DeviceToolStatusWidgetVM : AbstractDashboardWidget
{
    private readonly IDeviceInfo mDeviceInfo;

    public DeviceToolStatusWidgetVM(IDeviceInfo info, int? currentLocationIdOverride)
        : base(info, currentLocationIdOverride)
    {
        mDeviceInfo = info;
        ToolListManager = info.HardwareLayer?.ToolListManager;
    }

    public override void Dispose() { }

    public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
    {
        // This compares references, so a manager that was swapped or became null because the
        // hardware layer is missing gets picked up here; an unchanged manager raises no
        // notification.
        if (ToolListManager != mDeviceInfo.HardwareLayer?.ToolListManager)
        {
            ToolListManager = mDeviceInfo.HardwareLayer?.ToolListManager;
            OnPropertyChanged(nameof(ToolListManager));
        }
    }

    public IAbstractToolInventoryListVM ToolListManager { get; private set; }
}
