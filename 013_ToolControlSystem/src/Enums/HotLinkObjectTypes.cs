/*
 * Numbers the kinds of object that a hot link can point at; 10 is unused, so EventLog is 11.
 */
namespace ToolControlSystem.Enums
{
	public enum HotLinkObjectTypes
	{
		Tool = 0,
		Group = 1,
		Employee = 2,
		Location = 3,
		PersonalTool = 4,
		ToolMaintenance = 5,
		EmployeeSignature = 6,
		MasterTool = 7,
		Gage = 8,
		ToolCrib = 9,
		EventLog = 11,
	}
}
