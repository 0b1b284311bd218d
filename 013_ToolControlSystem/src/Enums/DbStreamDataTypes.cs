namespace ToolControlSystem.Enums
{
	/// <summary>
	/// Values are implicit, so any insertion shifts every later member, and senders and receivers
	/// must share the same order.
	/// </summary>
	public enum DbStreamDataTypes
	{
		/// <summary>
		/// For testing streaming, does not retrieve data from the database.
		/// </summary>
		TestString,
		/// <summary>
		/// Member order here must match between client and service, since the numeric value is what
		/// travels.
		/// </summary>
		AssignedTools,
		AuditTypes,
		AuditTypesLocations,
		AuditTypesStatusTypes,
		AuditTypesMaintenanceTypes,
		Automations,
		Batteries,
		Categories,
		Categories_MasterTools,
		Certifications,
		Compartments,
		Configurations,
		Customizations,
		CustomText,
		DefaultTools,
		DeviceParameters,
		Devices,
		DrawerData,
		EmployeeCertifications,
		Employees,
		EmployeeDefaultCustomizations,
		EmployeePins,
		/// <summary>
		/// Not a database query. Signals system database change to live streaming clients.
		/// </summary>
		EmployeeTokens,
		/// <summary>
		/// Members after EmployeeTokens keep their positions only while nothing is added above
		/// them.
		/// </summary>
		EmployeesGroups,
		EmployeesLocationsProfiles,
		EmployeeUpdate,
		EventLogDisplay,
		Groups,
		GroupsLocationsProfiles,
		IssuedTools,
		IssueRules,
		LocalFileServers,
		LocationGenerics,
		Locations,
		LocationsContacts,
		LocationDefaultCustomizations,
		LocationsFavorites,
		LocationTreeFull,
		LocationsTemplates,
		LocationTemplatesGenerics,
		MaintenanceTypes,
		MasterMaintenance,
		MasterTools,
		MasterToolsData,
		MasterToolParentChilds,
		MasterToolsCertifications,
		Notifications,
		Pallets,
		Parameters,
		Pockets,
		PocketSignatures,
		Profiles,
		ProfilesGranting,
		ROIs,
		Reports,
		ScheduledReports,
		Shifts,
		StatusTypes,
		ToolMaintenance,
		Tools,
		ToolParentChilds,
		ToolQuantityMonitors,
		ToolStatus,
		TrackingBags,
		Units,
		UserDefinedFields,
		Verifications,
		WcfPersonalTool,
		WcfToolDisplay,
		WcfToolProcessHistory,
		WorkOrderWhiteList,
	}
}
