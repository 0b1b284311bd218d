/*
 * Pairs ResourceEnumConverter with the EnumStrings resources for whatever enum type the caller
 * passes.
 */
using Common;
using ToolControlSystem.LocalizedEnums;
namespace ToolControlSystem.Enums
{
	public class UserScanSourcesEnumConverter : ResourceEnumConverter
	{
		public UserScanSourcesEnumConverter(System.Type type): base(type, EnumStrings.ResourceManager)
		{
			
		}
	}
}
