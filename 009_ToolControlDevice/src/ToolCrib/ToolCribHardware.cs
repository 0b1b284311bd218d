using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// The tool crib has no hardware of its own: every hardware step succeeds at once, and the
    /// menus are the tool crib's.
    /// </summary>
    public class ToolCribHardware : IMainHwInterface
    {
        private readonly IDeviceInfo mInfo;

        public ToolCribHardware(IDeviceInfo info)
        {
            mInfo = info;
        }

        public string HwInfo => "Tool crib (no hardware)";
        public bool SupportsLogin => true;
        public bool SupportsLogout => true;
        public bool IsSimulator => false;
        public ConditionInfo InitializeResult { get; private set; }
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public Action TroubleshootingMenuProvider => () => new ToolCribTroubleshootingMenuVM(mInfo).Launch();
        public Action SystemChangesMenuProvider => () => new ToolCribSystemChangesMenuVM(mInfo).Launch();

        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            InitializeResult = new ConditionInfo(ConditionCodes.Success, ConditionLocations.Unknown, null);
            resultCallback?.Invoke(InitializeResult);
        }

        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.Success);
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            resultCallback?.Invoke(ConditionCodes.Success, null);
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            callback?.Invoke(ConditionCodes.Success);
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.InvalidOperation_NotSupported);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.Success);
        }
    }
}
