/*
 * Classifies ToolStatuses values against five yes/no questions: kit status, tool process status,
 * device diagnostics support, delayed notification and pocket lock. Every method is a switch that
 * names each handled status, returns true for a short list and false for a long one, and throws
 * NotImplementedException for anything unnamed. A status added to the enum must therefore be
 * placed in all five switches, or these calls will throw for it at runtime. The true lists of the
 * first four methods do not overlap. The pocket-lock list is a subset of the delayed-notification
 * list.
 */
using System;


namespace ToolControlSystem.Enums
{
    public static class ToolStatusesExtensionMethods
    {
        /// <summary>
        /// Answers whether a status belongs to the kit group. For example, KitLowQuantity returns
        /// true, while ToolQuantityLow, which lacks the Kit prefix, returns false.
        /// </summary>
        public static bool IsKitStatus(this ToolStatuses status)
        {
            // Every named status is listed, so a status forgotten here is not silently treated as
            // false. It reaches the default and throws, which surfaces the omission the first time
            // that value is checked.
            switch (status)
            {
                    // These are the three kit statuses; none of the other four methods returns
                    // true for them.
                    case ToolStatuses.KitTemplateMismatch:
                    case ToolStatuses.KitIncomplete:
                    case ToolStatuses.KitLowQuantity:
                    {
                        return true;
                    }
            
                    // All other named statuses return false, including the device, battery and
                    // process statuses and the nine UserCustom values.
                    case ToolStatuses.NotReceived:
                    case ToolStatuses.ReplacementRequested:
                    case ToolStatuses.Lost:
                    case ToolStatuses.OutForMaintenance:
                    case ToolStatuses.CalibrationRequested:
                    case ToolStatuses.RepairRequested:
                    case ToolStatuses.InspectionRequested:
                    case ToolStatuses.NotAvailable:
                    case ToolStatuses.MaintenanceOverdue:
                    case ToolStatuses.MaintenancePending:
                    case ToolStatuses.WrongTool:
                    case ToolStatuses.OutForReplaceOrRepair:
                    case ToolStatuses.NotIssued:
                    case ToolStatuses.NotReturned:
                    case ToolStatuses.IssuedPastDue:
                    case ToolStatuses.NeedsConfirm:
                    case ToolStatuses.DeviceOffline:
                    case ToolStatuses.BadDrawerState:
                    case ToolStatuses.DeviceHardwareError:
                    case ToolStatuses.UnlockedWithKey:
                    case ToolStatuses.LowBattery:
                    case ToolStatuses.BatteryCritical:
                    case ToolStatuses.DeviceLockedDown:
                    case ToolStatuses.AccessTimeout:
                    case ToolStatuses.ToolQuantityLow:
                    case ToolStatuses.CommunicationError:
                    case ToolStatuses.NeedsVerification:
                    case ToolStatuses.InfoConflict:
                    case ToolStatuses.WaitingForCourier:
                    case ToolStatuses.InProcess:
                    case ToolStatuses.InTransit:
                    case ToolStatuses.WaitingForEmployee:
                    case ToolStatuses.NoCompartmentsAvailable:
                    case ToolStatuses.RestockBagTagDrawer:
                    case ToolStatuses.UserCustom1:
                    case ToolStatuses.UserCustom2:
                    case ToolStatuses.UserCustom3:
                    case ToolStatuses.UserCustom4:
                    case ToolStatuses.UserCustom5:
                    case ToolStatuses.UserCustom6:
                    case ToolStatuses.UserCustom7:
                    case ToolStatuses.UserCustom8:
                    case ToolStatuses.UserCustom9:
                    case ToolStatuses.BatteryError:
                    case ToolStatuses.TagScanCompleteAtDevice:
                    case ToolStatuses.OwnershipIssue:
                    case ToolStatuses.OwnershipOk:
                    case ToolStatuses.InactivationRequest:
                    case ToolStatuses.RepairUnrepairable:
                    case ToolStatuses.NotInSmartStation:
                    case ToolStatuses.NotInUse:
                    case ToolStatuses.ToolDiagnosticsRequest:
                    {
                        return false;
                    }
            
                    // Unnamed values, such as a new enum member or an integer cast to
                    // ToolStatuses, throw NotImplementedException. The message is the value's
                    // name, or its number if the value is undefined.
                    default:
                    {
                        throw new NotImplementedException(status.ToString());
                    }
            }
        }
        
        /// <summary>
        /// True only for WaitingForCourier, InProcess, InTransit and WaitingForEmployee. For
        /// example, InTransit gives true and NotReceived gives false.
        /// </summary>
        public static bool IsToolProcessStatus(this ToolStatuses status)
        {
            // Example: InProcess gives true here but false from IsKitStatus,
            // SupportsDeviceDiagnostics, IsDelayedNotificationType and IsLockedWithPocket.
            switch (status)
            {
                    // None of these four is a kit, device-diagnostics, delayed-notification or
                    // pocket-lock status.
                    case ToolStatuses.WaitingForCourier:
                    case ToolStatuses.InProcess:
                    case ToolStatuses.InTransit:
                    case ToolStatuses.WaitingForEmployee:
                    {
                        return true;
                    }
            
                    // Unlike in IsKitStatus, this false list includes the three kit statuses and
                    // leaves out the four process statuses.
                    case ToolStatuses.NotReceived:
                    case ToolStatuses.ReplacementRequested:
                    case ToolStatuses.Lost:
                    case ToolStatuses.OutForMaintenance:
                    case ToolStatuses.CalibrationRequested:
                    case ToolStatuses.RepairRequested:
                    case ToolStatuses.InspectionRequested:
                    case ToolStatuses.NotAvailable:
                    case ToolStatuses.MaintenanceOverdue:
                    case ToolStatuses.MaintenancePending:
                    case ToolStatuses.WrongTool:
                    case ToolStatuses.OutForReplaceOrRepair:
                    case ToolStatuses.NotIssued:
                    case ToolStatuses.NotReturned:
                    case ToolStatuses.IssuedPastDue:
                    case ToolStatuses.NeedsConfirm:
                    case ToolStatuses.DeviceOffline:
                    case ToolStatuses.BadDrawerState:
                    case ToolStatuses.DeviceHardwareError:
                    case ToolStatuses.UnlockedWithKey:
                    case ToolStatuses.LowBattery:
                    case ToolStatuses.BatteryCritical:
                    case ToolStatuses.DeviceLockedDown:
                    case ToolStatuses.AccessTimeout:
                    case ToolStatuses.ToolQuantityLow:
                    case ToolStatuses.KitTemplateMismatch:
                    case ToolStatuses.KitIncomplete:
                    case ToolStatuses.CommunicationError:
                    case ToolStatuses.NeedsVerification:
                    case ToolStatuses.KitLowQuantity:
                    case ToolStatuses.InfoConflict:
                    case ToolStatuses.NoCompartmentsAvailable:
                    case ToolStatuses.RestockBagTagDrawer:
                    case ToolStatuses.UserCustom1:
                    case ToolStatuses.UserCustom2:
                    case ToolStatuses.UserCustom3:
                    case ToolStatuses.UserCustom4:
                    case ToolStatuses.UserCustom5:
                    case ToolStatuses.UserCustom6:
                    case ToolStatuses.UserCustom7:
                    case ToolStatuses.UserCustom8:
                    case ToolStatuses.UserCustom9:
                    case ToolStatuses.BatteryError:
                    case ToolStatuses.TagScanCompleteAtDevice:
                    case ToolStatuses.OwnershipIssue:
                    case ToolStatuses.OwnershipOk:
                    case ToolStatuses.InactivationRequest:
                    case ToolStatuses.RepairUnrepairable:
                    case ToolStatuses.NotInSmartStation:
                    case ToolStatuses.NotInUse:
                    case ToolStatuses.ToolDiagnosticsRequest:
                    {
                        return false;
                    }
            
                    // Same default as the other methods. Adding a new status to only some of the
                    // switches makes the others throw for it.
                    default:
                    {
                        throw new NotImplementedException(status.ToString());
                    }
            }
        }
        
        /// <summary>
        /// True only for DeviceOffline and CommunicationError. Other device problems, such as
        /// DeviceHardwareError, BadDrawerState and DeviceLockedDown, return false.
        /// </summary>
        public static bool SupportsDeviceDiagnostics(this ToolStatuses status)
        {
            // Example: DeviceOffline gives true here and false in every other method of this
            // class.
            switch (status)
            {
                    case ToolStatuses.DeviceOffline:
                    case ToolStatuses.CommunicationError:
                    {
                        return true;
                    }
            
                    // Includes LowBattery, BatteryCritical and BatteryError, so battery statuses
                    // do not count as supporting device diagnostics.
                    case ToolStatuses.NotReceived:
                    case ToolStatuses.ReplacementRequested:
                    case ToolStatuses.Lost:
                    case ToolStatuses.OutForMaintenance:
                    case ToolStatuses.CalibrationRequested:
                    case ToolStatuses.RepairRequested:
                    case ToolStatuses.InspectionRequested:
                    case ToolStatuses.NotAvailable:
                    case ToolStatuses.MaintenanceOverdue:
                    case ToolStatuses.MaintenancePending:
                    case ToolStatuses.WrongTool:
                    case ToolStatuses.OutForReplaceOrRepair:
                    case ToolStatuses.NotIssued:
                    case ToolStatuses.NotReturned:
                    case ToolStatuses.IssuedPastDue:
                    case ToolStatuses.NeedsConfirm:
                    case ToolStatuses.BadDrawerState:
                    case ToolStatuses.DeviceHardwareError:
                    case ToolStatuses.UnlockedWithKey:
                    case ToolStatuses.LowBattery:
                    case ToolStatuses.BatteryCritical:
                    case ToolStatuses.DeviceLockedDown:
                    case ToolStatuses.AccessTimeout:
                    case ToolStatuses.ToolQuantityLow:
                    case ToolStatuses.KitTemplateMismatch:
                    case ToolStatuses.KitIncomplete:
                    case ToolStatuses.NeedsVerification:
                    case ToolStatuses.KitLowQuantity:
                    case ToolStatuses.InfoConflict:
                    case ToolStatuses.WaitingForCourier:
                    case ToolStatuses.InProcess:
                    case ToolStatuses.InTransit:
                    case ToolStatuses.WaitingForEmployee:
                    case ToolStatuses.NoCompartmentsAvailable:
                    case ToolStatuses.RestockBagTagDrawer:
                    case ToolStatuses.UserCustom1:
                    case ToolStatuses.UserCustom2:
                    case ToolStatuses.UserCustom3:
                    case ToolStatuses.UserCustom4:
                    case ToolStatuses.UserCustom5:
                    case ToolStatuses.UserCustom6:
                    case ToolStatuses.UserCustom7:
                    case ToolStatuses.UserCustom8:
                    case ToolStatuses.UserCustom9:
                    case ToolStatuses.BatteryError:
                    case ToolStatuses.TagScanCompleteAtDevice:
                    case ToolStatuses.OwnershipIssue:
                    case ToolStatuses.OwnershipOk:
                    case ToolStatuses.InactivationRequest:
                    case ToolStatuses.RepairUnrepairable:
                    case ToolStatuses.NotInSmartStation:
                    case ToolStatuses.NotInUse:
                    case ToolStatuses.ToolDiagnosticsRequest:
                    {
                        return false;
                    }
            
                    // As in the other methods, a status must appear in one of this switch's two
                    // lists or the call throws.
                    default:
                    {
                        throw new NotImplementedException(status.ToString());
                    }
            }
        }
        
        /// <summary>
        /// True for WrongTool, NeedsConfirm and NeedsVerification. For example, NeedsVerification
        /// gives true and InTransit gives false.
        /// </summary>
        public static bool IsDelayedNotificationType(this ToolStatuses status)
		{
			switch (status)
			{
					// NeedsVerification is true here but false in IsLockedWithPocket; the other
					// two are true in both methods.
					case ToolStatuses.WrongTool:
					case ToolStatuses.NeedsConfirm:
					case ToolStatuses.NeedsVerification:
					{
						return true;
					}
			
					// Process statuses such as InTransit and device statuses such as DeviceOffline
					// are not delayed.
					case ToolStatuses.NotReceived:
					case ToolStatuses.ReplacementRequested:
					case ToolStatuses.Lost:
					case ToolStatuses.OutForMaintenance:
					case ToolStatuses.CalibrationRequested:
					case ToolStatuses.RepairRequested:
					case ToolStatuses.InspectionRequested:
					case ToolStatuses.NotAvailable:
					case ToolStatuses.MaintenanceOverdue:
					case ToolStatuses.MaintenancePending:
					case ToolStatuses.OutForReplaceOrRepair:
					case ToolStatuses.NotIssued:
					case ToolStatuses.NotReturned:
					case ToolStatuses.IssuedPastDue:
					case ToolStatuses.DeviceOffline:
					case ToolStatuses.BadDrawerState:
					case ToolStatuses.DeviceHardwareError:
					case ToolStatuses.UnlockedWithKey:
					case ToolStatuses.LowBattery:
					case ToolStatuses.BatteryCritical:
					case ToolStatuses.DeviceLockedDown:
					case ToolStatuses.AccessTimeout:
					case ToolStatuses.ToolQuantityLow:
					case ToolStatuses.KitTemplateMismatch:
					case ToolStatuses.KitIncomplete:
					case ToolStatuses.CommunicationError:
					case ToolStatuses.KitLowQuantity:
					case ToolStatuses.InfoConflict:
					case ToolStatuses.WaitingForCourier:
					case ToolStatuses.InProcess:
					case ToolStatuses.InTransit:
					case ToolStatuses.WaitingForEmployee:
					case ToolStatuses.NoCompartmentsAvailable:
					case ToolStatuses.RestockBagTagDrawer:
					case ToolStatuses.UserCustom1:
					case ToolStatuses.UserCustom2:
					case ToolStatuses.UserCustom3:
					case ToolStatuses.UserCustom4:
					case ToolStatuses.UserCustom5:
					case ToolStatuses.UserCustom6:
					case ToolStatuses.UserCustom7:
					case ToolStatuses.UserCustom8:
					case ToolStatuses.UserCustom9:
					case ToolStatuses.BatteryError:
					case ToolStatuses.TagScanCompleteAtDevice:
					case ToolStatuses.OwnershipIssue:
					case ToolStatuses.OwnershipOk:
					case ToolStatuses.InactivationRequest:
					case ToolStatuses.RepairUnrepairable:
					case ToolStatuses.NotInSmartStation:
					case ToolStatuses.NotInUse:
					case ToolStatuses.ToolDiagnosticsRequest:
					{
						return false;
					}
			
					// Throws for unnamed values. Because IsLockedWithPocket depends on the same
					// statuses, a new status needs a place in both switches.
					default:
					{
						throw new NotImplementedException(status.ToString());
					}
			}
        }

        /// <summary>
        /// True for WrongTool and NeedsConfirm only. Both are also delayed-notification statuses,
        /// but NeedsVerification is delayed without being locked with a pocket, so the two methods
        /// cannot stand in for each other.
        /// </summary>
        public static bool IsLockedWithPocket(this ToolStatuses status)
		{
			// Example: WrongTool gives true here and in IsDelayedNotificationType, and false in
			// the other three methods.
			switch (status)
            {
                    case ToolStatuses.WrongTool:
                    case ToolStatuses.NeedsConfirm:
                    {
                        return true;
                    }

                    // NeedsVerification sits in this list, which is the only difference from the
                    // false list of IsDelayedNotificationType.
                    case ToolStatuses.NotReceived:
                    case ToolStatuses.ReplacementRequested:
                    case ToolStatuses.Lost:
                    case ToolStatuses.OutForMaintenance:
                    case ToolStatuses.CalibrationRequested:
                    case ToolStatuses.RepairRequested:
                    case ToolStatuses.InspectionRequested:
                    case ToolStatuses.NotAvailable:
                    case ToolStatuses.MaintenanceOverdue:
                    case ToolStatuses.MaintenancePending:
                    case ToolStatuses.OutForReplaceOrRepair:
                    case ToolStatuses.NotIssued:
                    case ToolStatuses.NotReturned:
                    case ToolStatuses.IssuedPastDue:
                    case ToolStatuses.DeviceOffline:
                    case ToolStatuses.BadDrawerState:
                    case ToolStatuses.DeviceHardwareError:
                    case ToolStatuses.UnlockedWithKey:
                    case ToolStatuses.LowBattery:
                    case ToolStatuses.BatteryCritical:
                    case ToolStatuses.DeviceLockedDown:
                    case ToolStatuses.AccessTimeout:
                    case ToolStatuses.ToolQuantityLow:
                    case ToolStatuses.KitTemplateMismatch:
                    case ToolStatuses.KitIncomplete:
                    case ToolStatuses.CommunicationError:
                    case ToolStatuses.NeedsVerification:
                    case ToolStatuses.KitLowQuantity:
                    case ToolStatuses.InfoConflict:
                    case ToolStatuses.WaitingForCourier:
                    case ToolStatuses.InProcess:
                    case ToolStatuses.InTransit:
                    case ToolStatuses.WaitingForEmployee:
                    case ToolStatuses.NoCompartmentsAvailable:
                    case ToolStatuses.RestockBagTagDrawer:
                    case ToolStatuses.UserCustom1:
                    case ToolStatuses.UserCustom2:
                    case ToolStatuses.UserCustom3:
                    case ToolStatuses.UserCustom4:
                    case ToolStatuses.UserCustom5:
                    case ToolStatuses.UserCustom6:
                    case ToolStatuses.UserCustom7:
                    case ToolStatuses.UserCustom8:
                    case ToolStatuses.UserCustom9:
                    case ToolStatuses.BatteryError:
                    case ToolStatuses.TagScanCompleteAtDevice:
                    case ToolStatuses.OwnershipIssue:
                    case ToolStatuses.OwnershipOk:
                    case ToolStatuses.InactivationRequest:
                    case ToolStatuses.RepairUnrepairable:
                    case ToolStatuses.NotInSmartStation:
                    case ToolStatuses.NotInUse:
                    case ToolStatuses.ToolDiagnosticsRequest:
                    {
                        return false;
                    }

                    // Same throw as in the other methods; each of the five switches must be
                    // extended whenever ToolStatuses gains a member.
                    default:
                    {
                        throw new NotImplementedException(status.ToString());
                    }
            }
        }
    }
}
