/*
 * Chooses the state manager for a device from its configured hardware type, with each emulator
 * type mapped to the same manager class as its real hardware. Each call builds a new manager
 * instance; nothing is cached or shared between calls.
 */
using System;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;

namespace ToolControlDevice.StateManagers
{
    public static class DeviceStateManagerFactory
    {   
        /// <summary>
        /// Only DeviceParameters.HardwareConfig decides the result; no other field of deviceInfo
        /// affects which manager class is picked.
        /// </summary>
        public static IStateManager GetHardwareLayer(IDeviceInfo deviceInfo)
        {
            // Each hardware type and its emulator share a manager.
            switch (deviceInfo.DeviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.ToolCrib: 
                    return new ToolCribStateManager(deviceInfo);
                case DeviceHardwareTypes.Toolbox:
                case DeviceHardwareTypes.EmulatorToolbox:
                    return new ToolboxStateManager(deviceInfo);
                case DeviceHardwareTypes.Locker:
                case DeviceHardwareTypes.EmulatorLocker:
                    return new LockerStateManager(deviceInfo);
                case DeviceHardwareTypes.LockerHub:
                case DeviceHardwareTypes.EmulatorLockerHub:
                    return new LockerHubStateManager(deviceInfo);
                case DeviceHardwareTypes.Portal:
                case DeviceHardwareTypes.EmulatorPortal:
                    return new PortalStateManager(deviceInfo);
                case DeviceHardwareTypes.RotaryTambour:
                case DeviceHardwareTypes.EmulatorRotaryTambour:
                    return new RotaryTambourStateManager(deviceInfo);
                // Any hardware type without a case here throws NotSupportedException, including a
                // new emulator type. A new type therefore needs its own case before this factory
                // can build a manager for it.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
