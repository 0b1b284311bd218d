/*
 * Names the areas that a customization can target, from dashboards through operational
 * permissions.
 */
namespace ToolControlSystem.Enums
{
	public enum CustomizationTypes
	{
		AdminDashboard,
		ToolCribDashboard,
		ToolDisplay,
		PortalDashboard,
		OperationalPermissions,
	}
}
