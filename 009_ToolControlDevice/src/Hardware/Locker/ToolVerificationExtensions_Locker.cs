/*
 * Selects which tools a locker should offer for on-demand verification, joining four tests for
 * each tool with OR.
 */
namespace ToolControlDevice.Hardware.Locker
{
    using System.Collections.Generic;
    using System.Linq;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.Verifications;
    using ToolControlSystem.Wcf;

    public static class ToolVerificationExtensions_Locker
    {
        public static IEnumerable<ToolDisplay> OnDemandVerificationCandidates_Locker(this IEnumerable<ToolDisplay> tools, int? employeeId, bool isEmployeeLoggedIn, List<int> preverifiedTools, List<int> pendingReturnsForOtherUsersRequiringVerification)
        {
            // preverifiedTools is read only when an employee is logged in and the tool is a
            // preverify-return candidate. A null pending-returns list counts as containing
            // nothing.
            return tools.Where(t => (isEmployeeLoggedIn && t.IsVerificationPreverifyReturnCandidate(employeeId) && !preverifiedTools.Contains(t.Id)) || t.IsVerificationPreviouslyDeclinedIssueCandidate(employeeId) || t.IsVerificationPreviouslyDeclinedReturnCandidate(employeeId) || (pendingReturnsForOtherUsersRequiringVerification?.Contains(t.Id) ?? false));
        }
    }
}
