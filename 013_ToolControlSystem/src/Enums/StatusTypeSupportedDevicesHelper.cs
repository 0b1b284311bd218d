/*
 * Walks the StatusTypeSupportedDevices members other than All and zero, and tells which device
 * kinds support kit inspection.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class StatusTypeSupportedDevicesHelper
    {
        public static void IterateAllFlags(Action<StatusTypeSupportedDevices> action)
        {
            foreach (StatusTypeSupportedDevices flag in Enum.GetValues(typeof(StatusTypeSupportedDevices)))
            {
                // All and any zero member are skipped, but any other combined member would still
                // be passed to the action. Enum.GetValues yields the values sorted by their
                // unsigned magnitude.
                if (flag == StatusTypeSupportedDevices.All || flag == 0)
                {
                    continue;
                }

                action(flag);
            }
        }

        public static bool SupportsKitInspection(this StatusTypeSupportedDevices toolType)
        {
            // Matches exact values only, so All or any other combination falls to the default and
            // throws. Toolbox and ToolCribTool return true, while ToolboxTool and PortalTool
            // return false.
            switch (toolType)
            {
                case StatusTypeSupportedDevices.Toolbox:
                case StatusTypeSupportedDevices.RfidLocker:
                case StatusTypeSupportedDevices.ToolCribTool:
                case StatusTypeSupportedDevices.ToolCrib:
                case StatusTypeSupportedDevices.LockerHub_RotaryTambourTool:
                case StatusTypeSupportedDevices.LockerHub_RotaryTambour:
                {
                    return true;
                }

                case StatusTypeSupportedDevices.ToolboxTool:
                case StatusTypeSupportedDevices.RfidLockerTool:
                case StatusTypeSupportedDevices.PortalTool:
                case StatusTypeSupportedDevices.Portal:
                case StatusTypeSupportedDevices.LockerHubToolDropOff:
                case StatusTypeSupportedDevices.KeylessEntry:
                {
                    return false;
                }

                default:
                    throw new NotImplementedException(toolType.ToString());
            }
        }
    }
}
