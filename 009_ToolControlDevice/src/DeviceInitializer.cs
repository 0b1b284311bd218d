using System;
using System.Globalization;
using System.Threading;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    /// <summary>
    /// Start-up of the device application under Windows: log, database, configuration and the
    /// device parameters, giving the results the Mediator is built from.
    /// </summary>
    public class DeviceInitializer : AbstractDeviceInitializer
    {
        /// <summary>
        /// The expected hardware type counts only while the device has no serial number yet;
        /// afterwards the serial number decides.
        /// </summary>
        public DeviceInitializerResults Initialize(DeviceHardwareTypes expectedHardwareType, bool isReinit, Mutex mutex = null)
        {
            return Initialize(GetApplicationType(expectedHardwareType), expectedHardwareType, isReinit, mutex);
        }

        public static ApplicationTypes GetApplicationType(DeviceHardwareTypes hardwareType)
        {
            switch (hardwareType)
            {
                case DeviceHardwareTypes.ToolCrib:
                    return ApplicationTypes.ToolCribManager;
                case DeviceHardwareTypes.LockerHub:
                case DeviceHardwareTypes.EmulatorLockerHub:
                case DeviceHardwareTypes.RotaryTambour:
                case DeviceHardwareTypes.EmulatorRotaryTambour:
                    return ApplicationTypes.LockerHub;
                case DeviceHardwareTypes.Portal:
                case DeviceHardwareTypes.EmulatorPortal:
                    return ApplicationTypes.Portal;
                case DeviceHardwareTypes.KeylessEntry:
                case DeviceHardwareTypes.EmulatorKeylessEntry:
                    return ApplicationTypes.KeylessEntry;
                default:
                    return ApplicationTypes.SmartDevice;
            }
        }

        protected override void OsSpecificLogging(string deviceSerialNumber)
        {
            Log.Write($"Device {deviceSerialNumber ?? "(no serial number)"} on {Environment.OSVersion}, {Environment.MachineName}, CLR {Environment.Version}");
        }

        protected override void SetUiCulture(Languages language)
        {
            var culture = new CultureInfo(language.ToCultureString());
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
