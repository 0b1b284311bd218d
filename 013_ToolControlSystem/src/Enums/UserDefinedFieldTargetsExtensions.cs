/*
 * Maps a user-defined field target, MasterTool or Tool, to a fixed short prefix and to a localized
 * object name; any other target throws NotImplementedException.
 */
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
	public static class UserDefinedFieldTargetsExtensions
	{
		/// <summary>
		/// The prefixes are literal strings that are not localized, unlike the names from
		/// GetUserFacingObjectTypeName.
		/// </summary>
		public static string GetUdfTargetTablePrefix(this UserDefinedFieldTargets targetTable)
		{
			switch (targetTable)
			{
				case UserDefinedFieldTargets.MasterTool:
				{
					return "mt";
				}

				case UserDefinedFieldTargets.Tool:
				{
					return "t";
				}

				default:
				{
					throw new System.NotImplementedException(targetTable.ToString());
				}
			}
		}

		public static string GetUserFacingObjectTypeName(this UserDefinedFieldTargets targetTable)
		{
			switch (targetTable)
			{
				case UserDefinedFieldTargets.MasterTool:
				{
					return GUIStrings.MasterTool;
				}

				case UserDefinedFieldTargets.Tool:
				{
					return GUIStrings.Tool;
				}

				default:
				{
					throw new System.NotImplementedException(targetTable.ToString());
				}
			}
		}
	}
}
