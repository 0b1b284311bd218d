/*
 * Reads a DataRow cell as trimmed text, giving null for a database null.
 */
using System;
using System.Data;

namespace ToolControlGUI.Shared.Importers
{
	public static class ImporterHelpers
	{
		public static String GetString(this DataRow row, Int32 idx)
		{
			if(!Convert.IsDBNull(row[idx]))
			{
				return row[idx].ToString().Trim();
			}
			return null;
		}
	}
}
