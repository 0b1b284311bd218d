using System;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;

namespace ToolControlDevice.StateManagers
{
    /// <summary>
    /// This maps each cabinet hardware configuration to its state manager.
    /// </summary>
    public static class DeviceStateManagerFactory
    {   
        public static IStateManager GetHardwareLayer(IDeviceInfo deviceInfo)
        {
            // Paired G1 and G2 values share a manager. SMCG1 and SMCG2 map to LockerStateManager,
            // while the underscored SMC_G1 and SMC_G2 map to LockerHubStateManager.
            switch (deviceInfo.DeviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.TC_8ROW: 
                    return new ToolCribStateManager(deviceInfo);
                case DeviceHardwareTypes.C7_DRAWER:
                case DeviceHardwareTypes.C18_DRAWER:
                    return new ToolboxStateManager(deviceInfo);
                case DeviceHardwareTypes.SMCG2:
                case DeviceHardwareTypes.SMCG1:
                    return new LockerStateManager(deviceInfo);
                case DeviceHardwareTypes.SMCG2:
                case DeviceHardwareTypes.SMCG1:
                    return new LockerHubStateManager(deviceInfo);
                case DeviceHardwareTypes.G2_PORTAL:
                case DeviceHardwareTypes.G1_PORTAL:
                    return new PortalStateManager(deviceInfo);
                case DeviceHardwareTypes.ROTARY_TAMBOUR_G1:
                case DeviceHardwareTypes.ROTARY_TAMBOUR_G2:
                    return new RotaryTambourStateManager(deviceInfo);
                default:
                    // An unlisted hardware type throws NotSupportedException and never falls back
                    // to a default manager.
                    throw new NotSupportedException();
            }
        }
    }
}
