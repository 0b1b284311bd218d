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
		None = 0x2000,
		CheckedIn = 0x4000,
		Handcart = 0x8000,
		Issued = 0x10000,
		SimpleMatrix = 0x20000,
		AdditionOrSubtraction = 0x40000,
		KitComposition = 0x80000,
		Shutdown_Pending_Removal = 0x100000,
		Response_Pending_Going_Down = 0x200000,
		Response_Pending_Going_Up = 0x400000,
		Response_Pending_Restart = 0x800000,
		Checking_Out = 0x1000000,
		Checking_In = 0x2000000,
		Loaned_Hard = 0x4000000,
		Loaned_Soft = 0x8000000,
		Timed_Out_Hard = 0x10000000,
		Timed_Out_Soft = 0x20000000,
		Requisitionable = 0x40000000,
	}
}
