/*
 * Rollup tile whose single command, which can always execute, passes the rollup to a
 * caller-supplied callback. A null callback makes the press do nothing. The label comes from the
 * caller rather than from issue counts.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools;

public class ToolDisplayRollupSelectCallback : ToolDisplayRollup
{
	public ToolDisplayRollupSelectCallback(List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo, System.Action<ToolDisplayRollup> onSelectedCallback, string customLabel) : base(toolDisplays, deviceInfo, customLabel)
	{
		SelectCommand = new AdvancedCommand(
			mDeviceInfo.ErrorHandlerFactory,
			ConditionLocations.DeviceRollupOptions,
			HandlerType.DisplayOverlay,
			false)
		{
			CanExecuteDelegate = x => true,
			ExecuteDelegate = x => onSelectedCallback?.Invoke(this)
		};
	}

	public ICommand SelectCommand { get; }
}
