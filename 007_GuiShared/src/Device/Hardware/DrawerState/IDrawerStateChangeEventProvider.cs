/*
 * Exposes the current drawer state and an event raised when that state changes.
 */
using System;

namespace GuiShared.Device.Hardware.DrawerState
{
    public interface IDrawerStateChangeEventProvider
    {
        event Action<DrawerStateChangeData> DrawerStateChangedEvent;

        DrawerStateChangeData DrawerStateStatus { get; }
    }
}
