/*
 * Maps a scan source to the UserScanSourceDisplay value for a GUI type. The GUI type picks one of
 * two tables. The standard table serves most GUI types; the portal table splits Keyboard and Zebra
 * into separate modes. Both tables map the secondary badge reader to AuxBarcode and the RfIdeas
 * reader to RfidCard, and any source or GUI type they don't list throws.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public static class UserScanSourceExtensions
    {
        public static UserScanSourceDisplay GetDataIdValueForScanSource(this UserScanSources scanSource, GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.RotaryTambour:
                    return GetDataIdValueStandardTypes(scanSource);
                case GuiTypes.Portal:
                    return GetDataIdValuePortal(scanSource);
                // ServiceConfig is a known GUI type with no mapping and throws
                // NotSupportedException, while unlisted GUI types throw NotImplementedException,
                // so callers can tell the two cases apart.
                case GuiTypes.ServiceConfig:
                    throw new NotSupportedException(guiType.ToString());
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Keyboard and Zebra both give MainBarcode here, so on these GUI types the result can't
        /// tell the two sources apart.
        /// </summary>
        public static UserScanSourceDisplay GetDataIdValueStandardTypes(this UserScanSources scanSource)
        {
            switch (scanSource)
            {
                case UserScanSources.Keyboard:
                case UserScanSources.Zebra:
                    return UserScanSourceDisplay.MainBarcode;
                case UserScanSources.BadgeReaderSecondary:
                    return UserScanSourceDisplay.AuxBarcode;
                case UserScanSources.RfIdeasBadgeReader:
                    return UserScanSourceDisplay.RfidCard;
                // Any other source throws instead of falling back to a default display value.
                default:
                    throw new NotImplementedException(scanSource.ToString());
            }
        }

        public static UserScanSourceDisplay GetDataIdValuePortal(this UserScanSources scanSource)
        {
            switch (scanSource)
            {
                // On the portal, Keyboard and Zebra are told apart as keyboard-emulation and HID
                // serial-port modes.
                case UserScanSources.Keyboard:
                    return UserScanSourceDisplay.MainBarcodeKeyboardEmulationMode;
                case UserScanSources.Zebra:
                    return UserScanSourceDisplay.MainBarcodeHidSerialPortMode;
                case UserScanSources.BadgeReaderSecondary:
                    return UserScanSourceDisplay.AuxBarcode;
                case UserScanSources.RfIdeasBadgeReader:
                    return UserScanSourceDisplay.RfidCard;
                default:
                    throw new NotImplementedException(scanSource.ToString());
            }
        }
    }
}
