/*
 * Internal converter tying ResourceEnumConverter to WorkLocationPromptOptions and the EnumStrings
 * resource manager.
 */
using Common;
using ToolControlSystem.LocalizedEnums;
namespace ToolControlSystem.Enums
{
	internal class WorkLocationPromptOptionsLocalizedEnumConverter : ResourceEnumConverter
	{
		public WorkLocationPromptOptionsLocalizedEnumConverter(): base(typeof(WorkLocationPromptOptions), EnumStrings.ResourceManager)
		{
			
		}
	}
}
