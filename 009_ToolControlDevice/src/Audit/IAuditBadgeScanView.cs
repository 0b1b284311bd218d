/*
 * Read-only state for a badge-scan screen that checks one or two auditor ID cards and tracks which
 * of them have been scanned.
 */
using ToolControlGUI.Employees;

namespace ToolControlDevice.Audit
{
	interface IAuditBadgeScanView
	{
		string BadgeScanTitle { get; }
		EmployeeIdCardVM PrimaryAuditorCard { get; }
		EmployeeIdCardVM SecondaryAuditorCard { get; }
		bool PrimaryScanned { get; }
		bool SecondaryScanned { get; }
		bool IsWaitingForBadgeScan { get; }
		bool DualAuditors { get; }
	}
}
