/*
 * Raises an event on unexpected lock-state changes and holds a settable sticky unlocked-at-startup
 * flag.
 */
using System;

namespace GuiShared.Device.Hardware.LockStatus
{
    public interface ILockStatusProvider
    {
        event Action<bool> UnexpectedIsLockedStatusChange;

        bool WasUnlockedAtStartupSticky { get; set; }
    }
}
