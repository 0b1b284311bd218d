/*
 * Base state manager contract that is disposable, exposes a tool inventory list and a disposable
 * hardware monitor, and starts an audit that returns a condition code.
 */
using System;
using GuiShared.Device;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Tools;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;

namespace ToolControlDevice.StateManagers;

public interface IStateManager : IStateManagerBase, IDisposable
{
	IAbstractToolInventoryListVM ToolListManager { get; }
	IDisposable HardwareMonitor { get; }

    ConditionCodes StartAudit();
}
