/*
 * Ties ResourceEnumConverter to ScheduledReportDateTypes and the EnumStrings resource manager,
 * adding nothing of its own.
 */
using Common;
using ToolControlSystem.LocalizedEnums;
namespace ToolControlSystem.Enums
{
	public class ScheduledReportDateTypesLocalizedEnumConverter : ResourceEnumConverter
	{
		public ScheduledReportDateTypesLocalizedEnumConverter(): base(typeof(ScheduledReportDateTypes), EnumStrings.ResourceManager)
		{
		}
	}
}
