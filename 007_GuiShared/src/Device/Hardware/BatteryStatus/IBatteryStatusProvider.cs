/*
 * Publishes battery status changes as an event and requests battery eject mode, reporting the
 * ConditionCodes outcome through a callback.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public interface IBatteryStatusProvider
    {
        event Action<BatteryControlStatus> BatteryStatusUpdated;

        void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback);

        bool SupportsBatterySystemReset { get; }
    }
}
