/*
 * Holds the capability and permission rules for each LocationTypes member, written as extension
 * methods so callers ask the type itself. Each method is a standalone switch that sorts the
 * members into groups (true/false, a Permissions value, or a device or status enum), with no
 * shared state or call order. A value missing from a switch throws NotImplementedException (or
 * NotSupportedException where a type is deliberately excluded), so any new LocationTypes member
 * must be placed in every method here. Several methods return the same set, noted where it
 * applies, and changing one does not change the others.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class LocationTypesExtensionMethods
    {
        /// <summary>
        /// Only OpticalToolBox has drawers. Compartments are covered by HasCompartments.
        /// </summary>
        public static bool HasDrawers(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OpticalToolBox:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            // Reached only for a value the switch does not list. The message names the value so
            // the missing case is easy to spot.
            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// True only for LockerHub and RotaryTambour. SupportsCertification and
        /// SupportsAssignedTools return the same pair.
        /// </summary>
        public static bool HasCompartments(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.LockerHub:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Devices are the hardware-backed types. ToolCrib is a device but ToolCribSub is not, and
        /// neither are OrgLocation and WorkLocation.
        /// </summary>
        public static bool IsDevice(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// The device types minus KeylessEntry, plus ToolCribSub, may be a tool's home.
        /// </summary>
        public static bool IsValidToolHome(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Same true set as IsValidToolHome but without ToolCribSub, so a sub-crib can hold tools
        /// yet cannot be an import target.
        /// </summary>
        public static bool CanImportTools(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Follows CanImportTools, except OpticalToolBox is false and ToolCribSub is true. For
        /// example, an optical toolbox can import tools but refuses a manual add.
        /// </summary>
        public static bool CanManuallyAddToolInstance(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Leaf-only types may not have children. The non-leaf types (OrgLocation, ToolCrib,
        /// ToolCribSub, Portal) are exactly the parents that IsParentTypeValid accepts anywhere.
        /// </summary>
        public static bool IsLeafOnly(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Checks whether parentType may contain a location of this type. For example, RfidCabinet
        /// under ToolCribSub is true, but RfidCabinet under Portal is false.
        /// </summary>
        public static bool IsParentTypeValid(this LocationTypes type, LocationTypes parentType)
        {
            switch (type)
            {
                case LocationTypes.ToolCribSub:
                {
                    // A sub-crib may nest under another sub-crib, a crib or a portal, so sub-crib
                    // chains of any depth pass.
                    return (parentType == LocationTypes.ToolCribSub)
                        || (parentType == LocationTypes.ToolCrib)
                        || (parentType == LocationTypes.Portal);
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    // These types hang only from an organisational location, and that includes
                    // OrgLocation itself.
                    return parentType == LocationTypes.OrgLocation;
                }

                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.KeylessEntry:
                {
                    // These three may also sit inside a crib or sub-crib, but not under a portal.
                    return (parentType == LocationTypes.ToolCribSub)
                        || (parentType == LocationTypes.ToolCrib)
                        || (parentType == LocationTypes.OrgLocation);
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Maps a location type to the device category used for status types, where isDevice picks
        /// between the device itself and a tool stored in it.
        /// </summary>
        public static StatusTypeSupportedDevices GetStatusTypeSupportedDevices(this LocationTypes deviceLocationType, bool isDevice)
        {
            // On the device side, non-device types throw NotSupportedException rather than
            // returning None.
            if (isDevice)
            {
                switch (deviceLocationType)
                {
                    case LocationTypes.OpticalToolBox:
                    {
                        return StatusTypeSupportedDevices.Toolbox;
                    }

                    case LocationTypes.RfidCabinet:
                    {
                        return StatusTypeSupportedDevices.RfidLocker;
                    }

                    case LocationTypes.ToolCrib:
                    {
                        return StatusTypeSupportedDevices.ToolCrib;
                    }

                    case LocationTypes.LockerHub:
                    // LockerHub and RotaryTambour share one status category on both the device and
                    // the tool side.
                    case LocationTypes.RotaryTambour:
                    {
                        return StatusTypeSupportedDevices.LockerHub_RotaryTambour;
                    }

                    case LocationTypes.Portal:
                    {
                        return StatusTypeSupportedDevices.Portal;
                    }

                    case LocationTypes.KeylessEntry:
                    {
                        return StatusTypeSupportedDevices.KeylessEntry;
                    }

                    case LocationTypes.OrgLocation:
                    case LocationTypes.WorkLocation:
                    case LocationTypes.ToolCribSub:
                    {
                        // These are not device types (see IsDevice), so asking for their device
                        // status category is refused.
                        throw new NotSupportedException(string.Format("{0}, isDevice = {1}", deviceLocationType, isDevice));
                    }
                }
            }
            else
            {
                // On the tool side, every non-storage type, including KeylessEntry, maps to None
                // instead of throwing.
                switch (deviceLocationType)
                {
                    case LocationTypes.OpticalToolBox:
                    {
                        return StatusTypeSupportedDevices.ToolboxTool;
                    }

                    case LocationTypes.RfidCabinet:
                    {
                        return StatusTypeSupportedDevices.RfidLockerTool;
                    }

                    case LocationTypes.ToolCrib:
                    {
                        return StatusTypeSupportedDevices.ToolCribTool;
                    }

                    case LocationTypes.LockerHub:
                    case LocationTypes.RotaryTambour:
                    {
                        return StatusTypeSupportedDevices.LockerHub_RotaryTambourTool;
                    }

                    case LocationTypes.Portal:
                    {
                        return StatusTypeSupportedDevices.PortalTool;
                    }

                    case LocationTypes.OrgLocation:
                    case LocationTypes.WorkLocation:
                    case LocationTypes.ToolCribSub:
                    case LocationTypes.KeylessEntry:
                    {
                        return StatusTypeSupportedDevices.None;
                    }
                }
            }

            // Reached only for a type absent from whichever branch ran, and the message includes
            // both inputs.
            throw new NotImplementedException(string.Format("{0}, isDevice = {1}", deviceLocationType, isDevice));
        }

        /// <summary>
        /// Picks the hardware kind for a device location, choosing the emulator variant when
        /// isEmulator is set.
        /// </summary>
        public static DeviceHardwareTypes GetDeviceHardwareType(this LocationTypes locationType, bool isEmulator)
        {
            switch (locationType)
            {
                case LocationTypes.ToolCrib:
                {
                    // ToolCrib ignores isEmulator and has no emulator variant.
                    return DeviceHardwareTypes.ToolCrib;
                }

                case LocationTypes.OpticalToolBox:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorToolbox : DeviceHardwareTypes.Toolbox;
                }

                case LocationTypes.RfidCabinet:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorLocker : DeviceHardwareTypes.Locker;
                }

                case LocationTypes.LockerHub:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorLockerHub : DeviceHardwareTypes.LockerHub;
                }

                case LocationTypes.Portal:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorPortal : DeviceHardwareTypes.Portal;
                }

                case LocationTypes.KeylessEntry:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorKeylessEntry : DeviceHardwareTypes.KeylessEntry;
                }

                case LocationTypes.RotaryTambour:
                {
                    return isEmulator ? DeviceHardwareTypes.EmulatorRotaryTambour : DeviceHardwareTypes.RotaryTambour;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                {
                    // Non-device types have no hardware, so this is refused rather than treated as
                    // an unknown value.
                    throw new NotSupportedException(string.Format("Location type {0} not supported for device hardware", locationType));
                }

                // Only unlisted values reach here, using the same message as
                // NotImplementedException elsewhere in this class.
                default:
                {
                    throw new NotImplementedException(string.Format("Location type {0} not implemented for device hardware", locationType));
                }
            }
        }

        /// <summary>
        /// Same true set as IsDevice: every hardware device type carries its own database.
        /// </summary>
        public static bool HasInternalDb(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }
                
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locationType.ToString());
        }

        /// <summary>
        /// False for OpticalToolBox, RfidCabinet and KeylessEntry, the three types that
        /// IsParentTypeValid lets sit inside a crib. Every other type allows issued kit children.
        /// </summary>
        public static bool AllowIssuedKitChildren(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
                
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }
            }

            throw new NotImplementedException(locationType.ToString());
        }

        /// <summary>
        /// Only crib, sub-crib and portal locations add the storage location name to the bespoke
        /// report.
        /// </summary>
        public static bool IncludeToolStorageLocationNameInBespokeReport(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                {
                    return true;
                }
                
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locationType.ToString());
        }

        /// <summary>
        /// OrgLocation, ToolCrib and Portal are valid general home locations.
        /// IsNonMoveableTypeForEventParentLog returns the same set.
        /// </summary>
        public static bool IsValidGeneralHomeLocation(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.Portal:
                {
                    return true;
                }
                
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Uses the same three types as IsValidGeneralHomeLocation, here treated as fixed parents
        /// when logging events.
        /// </summary>
        public static bool IsNonMoveableTypeForEventParentLog(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.Portal:
                {
                    return true;
                }
                
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Same true set as CanImportTools: device types except KeylessEntry.
        /// </summary>
        public static bool IncludeInToolStorageLocationReportNodeFilter(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }
                
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// The CanImportTools set without ToolCrib, so a tool crib does not offer the join merge
        /// option.
        /// </summary>
        public static bool SupportsServiceJoinMergeOption(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }
                
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Chooses the edit permission by category: organisational, work location, or any
        /// device-side type, with ToolCribSub in the device group.
        /// </summary>
        public static Permissions GetCanEditInfoPermission(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                {
                    return Permissions.LocationOrgEdit;
                }
                
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return Permissions.LocationDeviceEdit;
                }

                case LocationTypes.WorkLocation:
                {
                    return Permissions.LocationWorkEdit;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Uses exactly the same mapping as GetCanEditInfoPermission, kept as a separate switch.
        /// </summary>
        public static Permissions GetPermissionToAddOrRemoveLocationType(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                {
                    return Permissions.LocationOrgEdit;
                }
                
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return Permissions.LocationDeviceEdit;
                }

                case LocationTypes.WorkLocation:
                {
                    return Permissions.LocationWorkEdit;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Only OrgLocation and WorkLocation may be changed through the API. Every device-side type
        /// is rejected.
        /// </summary>
        public static bool ApiCanModify(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                {
                    return true;
                }
                
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            throw new NotImplementedException(locType.ToString());
        }

        /// <summary>
        /// Moving a work location or device uses a move permission, but OrgLocation reuses its edit
        /// permission.
        /// </summary>
        public static Permissions GetChangeHomeLocationExecutePermission(this LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.OrgLocation:
                {
                    return Permissions.LocationOrgEdit;
                }

                case LocationTypes.WorkLocation:
                {
                    return Permissions.LocationWorkMove;
                }
                
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return Permissions.LocationDeviceMove;
                }
            }

            throw new NotImplementedException(string.Format("Location type {0} not implemented", locType));
        }

        /// <summary>
        /// Only OrgLocation and WorkLocation may be saved as a favorite, the same pair that
        /// ApiCanModify accepts.
        /// </summary>
        public static bool IsValidLocationFavorite(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                {
                    return true;
                }

                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// Separate from IsValidLocationFavorite. WorkLocation gives false here but true there, and
        /// device types except KeylessEntry give true here but false there.
        /// </summary>
        public static bool SupportsFavorites(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// True for cribs, sub-cribs, portals, locker hubs and rotary tambours. The optical toolbox
        /// and RFID cabinet are false.
        /// </summary>
        public static bool SupportsToolIssuedStateAdminOverride(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// True only for LockerHub and RotaryTambour.
        /// </summary>
        public static bool SupportsCertification(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.LockerHub:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }

        /// <summary>
        /// True only for LockerHub and RotaryTambour, the same pair as HasCompartments and
        /// SupportsCertification.
        /// </summary>
        public static bool SupportsAssignedTools(this LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.LockerHub:
                case LocationTypes.RotaryTambour:
                {
                    return true;
                }

                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                {
                    return false;
                }
            }

            throw new NotImplementedException(string.Format("{0} not implemented", type));
        }
    }
}
