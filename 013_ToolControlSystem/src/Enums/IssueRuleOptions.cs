/*
 * Bit flags for issue rules, one bit per option, so a rule holds any mix in one value.
 */
using System;

namespace ToolControlSystem.Enums
{
	[Flags]
	public enum IssueRuleOptions
	{
		/// <summary>
		/// There is no zero member: an empty set is plain 0, and
		/// ForbidIssueIfOffline|NotifyOnCommFailure is 0x42.
		/// </summary>
		RuleAppliesLocallyOnly = 0x01,
		ForbidIssueIfOffline = 0x02,
		AllowAssignedIssueIfOffline = 0x04,
		ForceAssignedIssueFirst = 0x08,
		AllowUnassignedIfNoLocalAssigned = 0x10,
		NoAutoRetrieveExistingIssued = 0x20,
		NotifyOnCommFailure = 0x40,
		IncludeAssignedToolsInCheck = 0x80,
		NoAutoReturnAssignedAvailableTools = 0x100,
	}
}
