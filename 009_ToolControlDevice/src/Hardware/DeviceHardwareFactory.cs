/*
 * Maps the hardware configuration stored in the device parameters to a driver object behind the
 * main hardware interface. Each real device type and its emulator share one driver class, and the
 * third constructor argument is true only in the Emulator cases. A configuration with no case here
 * fails with NotImplementedException instead of returning null.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.Portal;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    public static class DeviceHardwareFactory
    {
        /// <summary>
        /// isTestMode reaches only emulator Toolbox, LockerHub, Portal and both RotaryTambour drivers;
        /// real Toolbox, LockerHub and Portal always get false. Rotary tambour drivers take no
        /// device parameters.
        /// </summary>
        public static IMainHwInterface GetMainHwInterface(IDeviceInfo info, WcfDeviceParameters deviceParameters, bool isTestMode = false)
        {
            // Every case returns directly, so no break is needed and control reaches the throw
            // below only for an unmatched value.
            switch (deviceParameters.HardwareConfig)
            {
                case DeviceHardwareTypes.Toolbox:
                    return new ToolboxHardware(info, deviceParameters, false, false);
                case DeviceHardwareTypes.Locker:
                    // The locker driver takes no test-mode flag, for real or emulated hardware
                    // alike.
                    return new LockerHardware(info, deviceParameters, false);
                case DeviceHardwareTypes.LockerHub:
                    return new LockerHubHardware(info, deviceParameters, false, false);
                case DeviceHardwareTypes.Portal:
                    return new PortalHardware(info, deviceParameters, false, false);
                case DeviceHardwareTypes.EmulatorToolbox:
                    return new ToolboxHardware(info, deviceParameters, true, isTestMode);
                case DeviceHardwareTypes.EmulatorLocker:
                    return new LockerHardware(info, deviceParameters, true);
                case DeviceHardwareTypes.EmulatorLockerHub:
                    return new LockerHubHardware(info, deviceParameters, true, isTestMode);
                case DeviceHardwareTypes.EmulatorPortal:
                    return new PortalHardware(info, deviceParameters, true, isTestMode);
                case DeviceHardwareTypes.RotaryTambour:
                    // Unlike the other real drivers, the real rotary tambour driver is passed the
                    // caller's isTestMode.
                    return new RotaryTambourHardware(info, false, isTestMode);
                case DeviceHardwareTypes.EmulatorRotaryTambour:
                    return new RotaryTambourHardware(info, true, isTestMode);
            }
            // Any HardwareConfig value without a case, including enum members added later, ends
            // here.
            throw new System.NotImplementedException();
        }
    }
}
