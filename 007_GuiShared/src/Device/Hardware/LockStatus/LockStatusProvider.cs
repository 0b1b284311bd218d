using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.LockStatus
{
    /// <summary>
    /// Reports lock changes the board made on its own, from its spontaneous lock and unlock error
    /// states; the event argument is true when the box is now locked.
    /// </summary>
    public class LockStatusProvider : ILockStatusProvider, IHardwareMessageHandler
    {
        public event Action<bool> UnexpectedIsLockedStatusChange;

        public bool WasUnlockedAtStartupSticky { get; set; }

        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            return false;
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            switch (error)
            {
                case ReportErrorStateErrors.SpontaneousLock:
                    Log.Write(Log.Type.Warning, "Lock board reported a spontaneous lock");
                    UnexpectedIsLockedStatusChange?.Invoke(true);
                    return true;
                case ReportErrorStateErrors.SpontaneousUnlock:
                    Log.Write(Log.Type.Warning, "Lock board reported a spontaneous unlock");
                    UnexpectedIsLockedStatusChange?.Invoke(false);
                    return true;
                default:
                    return false;
            }
        }
    }
}
