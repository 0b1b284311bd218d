using System;

namespace ToolControlSystem.Enums
{
	// Retained to preserve prior views that still reference these values from older versions.
	// View conditions are now calculated client-side, and no longer stored in the database.
	[Flags]
	public enum ConditionViewTypes
	{
		/// <summary>
		/// Each value is a single bit so several conditions can be combined in one field; zero
		/// means no condition is set.
		/// </summary>
		NoCondition = 0,
		KitOrphan = 0x1,
		IndicatorIssuedConsumable = 0x2,
		IndicatorIssued = 0x4,
		IndicatorMaintenanceWarned = 0x8,
		KitBelowMinQuantity = 0x10,
		KitNeedsInstance = 0x20,
		WaitingForCourier = 0x40,
		WaitingForEmployee = 0x80,
		InTransit = 0x100,
		IndicatorMaintenanceAlert = 0x200,
		IndicatorAlert = 0x400,
		IndicatorMgdOut_Maint = 0x800,
		IndicatorMgdOut = 0x1000,
	}
}
