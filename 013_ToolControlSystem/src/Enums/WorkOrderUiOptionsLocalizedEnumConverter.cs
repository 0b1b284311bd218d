/*
 * Internal converter tying ResourceEnumConverter to WorkOrderUiOptions and the EnumStrings
 * resource manager.
 */
using Common;
using ToolControlSystem.LocalizedEnums;
namespace ToolControlSystem.Enums
{
	internal class WorkOrderUiOptionsLocalizedEnumConverter : ResourceEnumConverter
	{
		public WorkOrderUiOptionsLocalizedEnumConverter(): base(typeof(WorkOrderUiOptions), EnumStrings.ResourceManager)
		{
			
		}
	}
}
