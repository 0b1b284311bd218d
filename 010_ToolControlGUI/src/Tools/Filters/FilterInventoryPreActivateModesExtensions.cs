/*
 * Classifies each pre-activation mode as filterable for the current user or not. Six modes return
 * true, NoFilter and ManagedOutOfBox return false, and any other value throws.
 */
using System;

namespace ToolControlGUI.Tools.Filters
{
    public static class FilterInventoryPreActivateModesExtensions
    {
        public static bool IsCurrentUserFilterable(this FilterInventoryPreActivateModes mode)
        {
            switch (mode)
            {
                case FilterInventoryPreActivateModes.Alerts:
                case FilterInventoryPreActivateModes.IssuedTools:
                case FilterInventoryPreActivateModes.IssuedConsumables:
                case FilterInventoryPreActivateModes.NeedsVerifyOrConfirm:
                case FilterInventoryPreActivateModes.ShowAllToolStatuses:
                case FilterInventoryPreActivateModes.ShowDeviceStatus:
                    return true;

                case FilterInventoryPreActivateModes.NoFilter:
                case FilterInventoryPreActivateModes.ManagedOutOfBox:
                    return false;

                // An unlisted value, including an undefined integer cast, throws
                // NotImplementedException carrying its name rather than defaulting to either
                // answer.
                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }
    }
}
