/*
 * Contract for a locker hub state manager, exposing service connection state, the menu command,
 * the tool list view model and the locker content view model.
 */
using System.Windows.Input;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlSystem.Enums;
using ToolControlDevice.Tools;

namespace ToolControlDevice.StateManagers;

public interface ILockerHubStateManager
{
    bool IsConnectedToService { get; }
    ICommand MenuCommand { get; }

    LockerHubToolListVM ToolListManager { get; }

    FxLockerVM FxLocContentVM { get; }
}
