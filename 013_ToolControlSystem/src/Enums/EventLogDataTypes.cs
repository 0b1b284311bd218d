/*
 * Numbers the kinds of data an event log entry can concern, each with an explicit value, and
 * converts values through LocalizedEnumConverter.
 */
using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum EventLogDataTypes
	{
		/// <summary>
		/// Zero, the default value, means the entry names no kind of data.
		/// </summary>
		Empty = 0,
		/// <summary>
		/// A kind separate from MasterTools (7) and Certifications (15).
		/// </summary>
		MasterTools_Certifications = 1,
		Groups = 2,
		LocalFileServers = 3,
		Locations = 4,
		LocationTemplates = 5,
		MaintenanceTypes = 6,
		MasterTools = 7,
		Notifications = 8,
		Profiles = 9,
		Reports = 10,
		ScheduledReports = 11,
		Shifts = 12,
		StatusTypes = 13,
		LocationGenerics = 14,
		Certifications = 15,
		Tools = 16,
		Units = 17,
		Verifications = 18,
		Employees = 19,
		/// <summary>
		/// IssuedTools keeps value 20 although obsolete, so code that names it gets an obsolete
		/// warning, and stored 20s still map to it.
		/// </summary>
		[Obsolete("Obsoleted in version 9.2.0.0")]
		IssuedTools = 20,
		Pockets = 21,
		AuditType = 22,
		TrackingBag = 23,
		PersonalTool = 24,
		Customizations = 25,
		UserScanSources = 26,
		ImageTriggerEvent = 27,
		UserDefinedFieldTarget = 28,
		Compartment = 29,
		Automations = 30,
		IssueRules = 31,
		Category = 32,
	}
}
