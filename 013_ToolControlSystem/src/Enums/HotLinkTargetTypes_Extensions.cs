/*
 * Sorts hot-link targets into whole tabs or sub-tabs versus overlays and single-record actions, so
 * callers can choose between switching tabs and opening an overlay.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class HotLinkTargetTypes_Extensions
    {
        /// <summary>
        /// True for tab and sub-tab targets, false for overlays, signature capture, custody
        /// transfer and quantity update. Each new enum member must be added to one group.
        /// </summary>
        public static bool IsTabTarget(this HotLinkTargetTypes type)
        {
            switch (type)
            {
                case HotLinkTargetTypes.DashboardTab:
                case HotLinkTargetTypes.LocationsTab:
                case HotLinkTargetTypes.GroupsTab:
                case HotLinkTargetTypes.EmployeesTab:
                case HotLinkTargetTypes.ToolsTab:
                case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                case HotLinkTargetTypes.HistoryTabForensics:
                case HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut:
                    {
                        return true;
                    }

                case HotLinkTargetTypes.ToolsOverlay:
                case HotLinkTargetTypes.PersonalToolsOverlay:
                case HotLinkTargetTypes.EmployeeSignature:
                case HotLinkTargetTypes.IssuedToolCustodyTransferFromEmployee:
                case HotLinkTargetTypes.ToolQuantityUpdate:
                    {
                        return false;
                    }

                // Any unlisted value throws, and the message carries the member's name so the
                // missing case can be found.
                default:
                    {
                        throw new NotImplementedException(type.ToString());
                    }
            }
        }
    }
}
