/*
 * Tool list view model for a locker hub that combines the filter, grid and toolbar interfaces and
 * adds device status.
 */
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
	public interface ILockerHubToolListVM : IStatusFilterButtons,IToolListViewHiRes,IToolGridDevice,IFilteredDataGridColumns,IFilterTextToolbar
	{
		DeviceStatusVM DeviceStatus { get; }
	}
}
