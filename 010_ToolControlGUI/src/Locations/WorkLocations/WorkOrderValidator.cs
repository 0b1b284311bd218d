/*
 * Extension methods that decide whether a user scan may be taken as a work order:
 * IsValidWorkOrderWorkLocationScan must accept the scan source, and the value must be non-blank
 * and, by default, no longer than WORK_ORDER_MAX_LENGTH.
 */
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System;
using Database.Getters;
using System.Data.Common;
using GuiShared;

using Database;
using GuiShared.ViewModels;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.WorkLocations
{
    internal static class WorkOrderValidator
    {
        #region Private
        /// <summary>
        /// Returns false without logging for a null scan or a rejected source. A blank value is
        /// logged before returning false, and an overlong value is logged and shown in an error
        /// overlay. Passing false for validateLength skips only the length check, and an unlisted
        /// scan source throws instead of returning false.
        /// </summary>
        internal static bool IsValidWorkOrderScan(this UserScanData scanData, IDisplayManagerBase info, bool validateLength = true)
        {
            if (scanData == null || !scanData.ScanSource.IsValidWorkOrderWorkLocationScan())
                return false;

            if (string.IsNullOrWhiteSpace(scanData.ScanValue))
            {
                Log.Write(Log.Type.Error, "NULL or White Space scanned");
                return false;
            }

            if (validateLength && scanData.ScanValue.Length > Database.Update.EventLogDb.WORK_ORDER_MAX_LENGTH)
            {
                var exception = new ToolControlException(new ConditionInfo(ConditionCodes.ObjectExceedsMaximumLengthType, ConditionLocations.UserScanRequestWorkLocationValidatorValidate,
                    LocalizedText.GUIStrings.WorkOrder + ": " + LocalizedText.GUIStrings.ExceedsMaxLength));
                Log.Write(Log.Type.Error, exception.LogInfo());

                new ErrorMessageOverlayVM(exception, info).Launch();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Badge reader scans are not accepted for work orders. A new scan source
        /// throws until it is listed here.
        /// </summary>
        internal static bool IsValidWorkOrderWorkLocationScan(this UserScanSources scanSource)
        {
            switch (scanSource)
            {
                case UserScanSources.RfIdeasBadgeReader:
                case UserScanSources.BadgeReaderSecondary:
                    return false;
                case UserScanSources.Zebra:
                case UserScanSources.Keyboard:
                    return true;
                default:
                    throw new NotImplementedException(scanSource.ToString());
            }
        }

        #endregion
    }
}
