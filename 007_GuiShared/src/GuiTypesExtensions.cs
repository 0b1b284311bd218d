/*
 * Answers per-kind questions about GuiTypes, such as which features a front end offers and how its
 * display is laid out, and converts between hardware types, location types and GuiTypes. Each
 * method is one switch that names every known value of its input enum, and each default case
 * throws NotImplementedException. A listed kind that has no answer throws NotSupportedException
 * instead, so callers can tell an unsupported known kind from an unlisted value. Adding a new enum
 * member makes every method here throw for it until its case is placed in each switch. Hardware
 * types enter through GetGuiTypeFromDeviceHardwareType, and device kinds round-trip through
 * GetDummyDeviceLocationForGuiType and GetGuiTypeFromLocationType.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System;

namespace GuiShared
{
    public static class GuiTypesExtensions
    {
        /// <summary>
        /// True for the six device kinds and false for AdminClient and ServiceConfig.
        /// IsInDevicesTable and IsDevice give the same answer for every listed kind, but each is
        /// its own switch, so editing one leaves the others unchanged.
        /// </summary>
        public static bool HasDeviceDb(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
                return true;
            
            case GuiTypes.AdminClient:
            case GuiTypes.ServiceConfig:
                return false;

            // Reached only for a value not listed above, such as a newly added enum member or an
            // integer cast to GuiTypes.
            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Folds each emulator variant into the same GuiTypes as its real hardware: EmulatorLocker
        /// and Locker both give Device. Toolbox, Locker, RfidToolbox, EmulatorToolbox and
        /// EmulatorLocker all land on Device. ToolCrib has no emulator case here, and any hardware
        /// type not listed throws NotImplementedException.
        /// </summary>
        public static GuiTypes GetGuiTypeFromDeviceHardwareType(this DeviceHardwareTypes hardwareType)
        {
            switch (hardwareType)
            {
            case DeviceHardwareTypes.LockerHub:
            case DeviceHardwareTypes.EmulatorLockerHub:
                return GuiTypes.LockerHub;

            case DeviceHardwareTypes.Toolbox:
            case DeviceHardwareTypes.Locker:
            case DeviceHardwareTypes.RfidToolbox:
            case DeviceHardwareTypes.EmulatorToolbox:
            case DeviceHardwareTypes.EmulatorLocker:
                return GuiTypes.Device;

            case DeviceHardwareTypes.ToolCrib:
                return GuiTypes.ToolCrib;

            case DeviceHardwareTypes.Portal:
            case DeviceHardwareTypes.EmulatorPortal:
                return GuiTypes.Portal;

            case DeviceHardwareTypes.KeylessEntry:
            case DeviceHardwareTypes.EmulatorKeylessEntry:
                return GuiTypes.KeylessEntry;

            case DeviceHardwareTypes.RotaryTambour:
            case DeviceHardwareTypes.EmulatorRotaryTambour:
                return GuiTypes.RotaryTambour;

            default:
                throw new NotImplementedException(hardwareType.ToString());
            }
        }

        /// <summary>
        /// Builds a placeholder WcfLocation from just a location type for a device kind. Traced
        /// round trip: Locker hardware gives Device, Device gives a location of type
        /// OpticalToolBox, and GetGuiTypeFromLocationType turns OpticalToolBox back into Device.
        /// The two non-device kinds throw NotSupportedException because no device location exists
        /// for them.
        /// </summary>
        public static WcfLocation GetDummyDeviceLocationForGuiType(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.Device:
                return new WcfLocation(LocationTypes.OpticalToolBox);

            case GuiTypes.LockerHub:
                return new WcfLocation(LocationTypes.LockerHub);

            case GuiTypes.Portal:
                return new WcfLocation(LocationTypes.Portal);

            case GuiTypes.ToolCrib:
                return new WcfLocation(LocationTypes.ToolCrib);

            case GuiTypes.KeylessEntry:
                return new WcfLocation(LocationTypes.KeylessEntry);

            case GuiTypes.RotaryTambour:
                return new WcfLocation(LocationTypes.RotaryTambour);

            case GuiTypes.AdminClient:
            case GuiTypes.ServiceConfig:
                throw new NotSupportedException();

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Reverse of GetDummyDeviceLocationForGuiType, except that two location kinds map to
        /// Device: OpticalToolBox and RfidCabinet. So Device turns into OpticalToolBox and never back
        /// into RfidCabinet.
        /// </summary>
        public static GuiTypes GetGuiTypeFromLocationType(this LocationTypes locationType)
        {
            // OrgLocation, WorkLocation and ToolCribSub are known location types that name no GUI
            // kind, so they throw NotSupportedException carrying the type name rather than falling
            // to the default.
            switch (locationType)
            {
            case LocationTypes.LockerHub:
                return GuiTypes.LockerHub;

            case LocationTypes.OpticalToolBox:
            case LocationTypes.RfidCabinet:
                return GuiTypes.Device;

            case LocationTypes.ToolCrib:
                return GuiTypes.ToolCrib;

            case LocationTypes.Portal:
                return GuiTypes.Portal;

            case LocationTypes.KeylessEntry:
                return GuiTypes.KeylessEntry;

            case LocationTypes.RotaryTambour:
                return GuiTypes.RotaryTambour;

            case LocationTypes.OrgLocation:
            case LocationTypes.WorkLocation:
            case LocationTypes.ToolCribSub:
                throw new NotSupportedException(locationType.ToString());

            default:
                throw new NotImplementedException(locationType.ToString());
            }
        }

        /// <summary>
        /// Kept as a separate switch from HasDeviceDb and IsDevice, although all three agree on
        /// every listed kind.
        /// </summary>
        public static bool IsInDevicesTable(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ServiceConfig:
                return false;

            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
                return true;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// True for every device kind except ToolCrib, which is grouped with AdminClient and
        /// ServiceConfig as false.
        /// </summary>
        public static bool DoesGuiTypeSoftwareControlOS(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.ServiceConfig:
                return false;

            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
                return true;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Device is the only kind answering true; every other listed kind, including LockerHub and
        /// Portal, returns false.
        /// </summary>
        public static bool Has_eGalaxTouchscreen(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.Device:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Cuts across the device split: AdminClient plus ToolCrib, LockerHub and Portal are true,
        /// while Device, KeylessEntry, RotaryTambour and ServiceConfig are false.
        /// </summary>
        public static bool SupportsPrinterConfig(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
                return true;

            case GuiTypes.Device:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// True only for AdminClient and ToolCrib, the same pair that UseToolSelectDesktopMode and
        /// SupportsVerificationImageCapture return true for. SupportsHotLinkTabNavigation narrows
        /// this to AdminClient alone.
        /// </summary>
        public static bool SupportsHotLinks(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
                return true;

            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Only AdminClient returns true, so every kind that answers true here also answers true in
        /// SupportsHotLinks.
        /// </summary>
        public static bool SupportsHotLinkTabNavigation(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
                return true;

            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// AdminClient only; every other listed kind, device or not, returns false.
        /// </summary>
        public static bool SupportsSubscriptionEdit(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
                return true;

            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Phrased in the negative: a true result means the dual user verify step is never shown.
        /// Only ToolCrib and Portal return true, and the other six listed kinds return false.
        /// </summary>
        public static bool NeverShowDualUserVerify(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.ToolCrib:
            case GuiTypes.Portal:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// True for Device, ToolCrib and Portal. The device kinds LockerHub, KeylessEntry and
        /// RotaryTambour return false, alongside the two non-device kinds.
        /// </summary>
        public static bool SupportsAutoAdminLoginPrompt(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.Portal:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.LockerHub:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Only AdminClient returns true, which matches SupportsSubscriptionEdit case for case.
        /// </summary>
        public static bool SupportsEmployeeSpreadsheetImport(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.AdminClient:
                return true;

            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Same partition as HasDeviceDb: the six device kinds are true, and AdminClient and
        /// ServiceConfig are false.
        /// </summary>
        public static bool IsDevice(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// True for LockerHub and RotaryTambour, the same pair that SupportsDoorNumberBarCodes
        /// returns true for.
        /// </summary>
        public static bool AlwaysBypassWorkLocationSelection(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.LockerHub:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// True for AdminClient and ToolCrib; all other listed kinds, including ServiceConfig,
        /// return false.
        /// </summary>
        public static bool UseToolSelectDesktopMode(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
                return true;

            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Only Portal and RotaryTambour are portrait. They are also the two kinds that share
        /// PortalDashboard in GetDashBoardCustomizationType.
        /// </summary>
        public static bool DisplayIsPortraitMode(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.Portal:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Device is the single kind reported as not large, mirroring the touchscreen check, where
        /// Device is the only true case.
        /// </summary>
        public static bool DisplayIsLarge(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return true;

            case GuiTypes.Device:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Only AdminClient, ToolCrib, Portal and RotaryTambour have a dashboard customization.
        /// Portal and RotaryTambour share PortalDashboard. The other known kinds throw
        /// NotSupportedException, so callers must check the kind first.
        /// </summary>
        public static CustomizationTypes GetDashBoardCustomizationType(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.AdminClient:
                return CustomizationTypes.AdminDashboard;

            case GuiTypes.ToolCrib:
                return CustomizationTypes.ToolCribDashboard;

            case GuiTypes.Portal:
            case GuiTypes.RotaryTambour:
                return CustomizationTypes.PortalDashboard;

            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                throw new NotSupportedException(type.ToString());

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Device alone returns true; every other listed kind, device or not, returns false.
        /// </summary>
        public static bool SupportsInternalNetworkConfigMenuOption(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.Device:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Five kinds return true. ToolCrib and KeylessEntry are the device kinds left out,
        /// together with ServiceConfig.
        /// </summary>
        public static bool SupportsWirelessNetworkMenuOption(this GuiTypes type)
        {
            switch (type)
            {
            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.ToolCrib:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Cases are listed false-first here; the true pair is AdminClient and ToolCrib.
        /// </summary>
        public static bool SupportsVerificationImageCapture(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.Device:
            case GuiTypes.LockerHub:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.RotaryTambour:
            case GuiTypes.ServiceConfig:
                return false;

            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
                return true;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// True for ToolCrib, LockerHub and RotaryTambour, a superset of the kinds that
        /// SupportsDoorNumberBarCodes accepts.
        /// </summary>
        public static bool SupportsBarCodeScanProcess(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.ToolCrib:
            case GuiTypes.LockerHub:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// LockerHub and RotaryTambour only; each kind that is true here is also true in
        /// SupportsBarCodeScanProcess.
        /// </summary>
        public static bool SupportsDoorNumberBarCodes(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.LockerHub:
            case GuiTypes.RotaryTambour:
                return true;

            case GuiTypes.AdminClient:
            case GuiTypes.Device:
            case GuiTypes.ToolCrib:
            case GuiTypes.Portal:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                return false;

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Returns a bare file name with no directory for the four kinds that have a mock camera
        /// image; unlike the others, Portal's name carries no kind suffix. ToolCrib and
        /// KeylessEntry are device kinds yet throw NotSupportedException here, as do AdminClient
        /// and ServiceConfig.
        /// </summary>
        public static string GetEmulatorMockImageFileName(this GuiTypes guiType)
        {
            switch (guiType)
            {
            case GuiTypes.LockerHub:
                return "CamEmulatorLockerHub.jpg";

            case GuiTypes.RotaryTambour:
                return "CamEmulatorRotaryTambour.jpg";

            case GuiTypes.Device:
                return "CamEmulatorDevice.jpg";

            case GuiTypes.Portal:
                return "CamEmulator.jpg";

            case GuiTypes.AdminClient:
            case GuiTypes.ToolCrib:
            case GuiTypes.KeylessEntry:
            case GuiTypes.ServiceConfig:
                throw new NotSupportedException(guiType.ToString());

            default:
                throw new NotImplementedException(guiType.ToString());
            }
        }
    }
}
