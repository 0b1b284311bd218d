using System.ComponentModel;
using System.Windows.Input;
using GuiShared.Device.Hardware;
using ToolControlDevice.Tools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;

namespace ToolControlDevice.Tools;

// this is the base of the tool lists, in my design this is all of the newly implemented methods that
// are unique to the devices, (portal/enterprise) which justifies using the "device" namespace
// using the "device:" part of class naming that many developers use to differentiate other namespaces
public interface IToolListDeviceVM : IToolGridDevice, IFilteredDataGridColumns, IStatusFilterButtons
{
	/// <summary>
	/// Two commands: one edits the tool instance, the other only its status.
	/// </summary>
	ICommand EditInstanceCommand { get; }
	ICommand EditInstanceStatusCommand { get; }
	/// <summary>
	/// Sorted and filtered view over the tool list for grid binding.
	/// </summary>
	ICollectionView ToolsView { get; }
}
