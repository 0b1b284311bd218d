using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Verifications
{
	/// <summary>
	/// Filters tools by LockerHub verification rules.
	/// </summary>
	public static class VerificationStateManagerExtensions
	{
		/// <summary>Return a list of tools which can/need verify on LockerHub devices</summary>
		public static IEnumerable<ToolDisplay> GetNeedsVerificationForLockerHub(this IEnumerable<ToolDisplay> tools)
		{
			// A tool qualifies only when its NeedsVerification status is active and it is not in
			// process; a missing status counts as not due.
			return tools.Where(t => t.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.IsActive == true && t.IsInProcess == false);
		}
	}
}
