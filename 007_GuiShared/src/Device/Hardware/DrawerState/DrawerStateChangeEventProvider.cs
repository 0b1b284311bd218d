using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.DrawerState
{
    /// <summary>
    /// Turns the board's BoxStatus messages into drawer state changes and keeps the latest one.
    /// </summary>
    public class DrawerStateChangeEventProvider : IDrawerStateChangeEventProvider, IHardwareMessageHandler
    {
        public event Action<DrawerStateChangeData> DrawerStateChangedEvent;

        public DrawerStateChangeData DrawerStateStatus { get; private set; } = new DrawerStateChangeData();

        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            if (command != HardwareCommands.BoxStatus)
            {
                return false;
            }

            DrawerStateStatus = new DrawerStateChangeData(payload);
            Log.Write(DrawerStateStatus.LogInfo());
            DrawerStateChangedEvent?.Invoke(DrawerStateStatus);
            return true;
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            return false;
        }
    }
}
