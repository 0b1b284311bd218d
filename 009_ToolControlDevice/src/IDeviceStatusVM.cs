/*
 * Tells whether device alerts are raised and gives the command that shows them.
 */
using System.Windows.Input;

namespace ToolControlDevice
{
	public interface IDeviceStatusVM
	{
		bool IsDeviceStatusAlerted { get; }
		ICommand ShowDeviceAlertsCommand { get; }
	}
}
