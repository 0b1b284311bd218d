/*
 * UI language choices, starting at English = 0, with display text supplied by the converter named
 * in the attribute.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LanguagesLocalizedEnumConverter))]
	public enum Languages
	{
		English = 0,
		Italian,
		French,
		Spanish,
		German,
		Portuguese,
		Chinese,
		Korean,
		Japanese,
	}
}
