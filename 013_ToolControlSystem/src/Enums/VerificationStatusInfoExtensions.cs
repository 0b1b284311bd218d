/*
 * Reads VerificationStatusInfo flags to tell whether issue or return verification is needed, and
 * whether an answer to it is still awaited.
 */
namespace ToolControlSystem.Enums
{
    public static class VerificationStatusInfoExtensions
    {
        public static bool IsVerificationResponsePending(this VerificationStatusInfo info)
        {
            // True if either side is pending; for example, a pending return still counts when the
            // issue side was declined.
            return info.IssueVerificationResponsePending() || info.ReturnVerificationResponsePending();
        }

        public static bool IssueVerificationResponsePending(this VerificationStatusInfo info)
        {
            // Pending means needed and not declined. IssueNeeded alone gives true, IssueNeeded |
            // IssueDeclined gives false, and IssueDeclined without IssueNeeded also gives false.
            return info.IsIssueVerificationNeeded() && !info.HasFlag(VerificationStatusInfo.IssueDeclined);
        }
        
        public static bool ReturnVerificationResponsePending(this VerificationStatusInfo info)
        {
            return info.IsReturnVerificationNeeded() && !info.HasFlag(VerificationStatusInfo.ReturnDeclined);
        }
        
        public static bool IsVerificationNeeded(this VerificationStatusInfo info)
        {
            return info.IsIssueVerificationNeeded() || info.IsReturnVerificationNeeded();
        }

        public static bool IsIssueVerificationNeeded(this VerificationStatusInfo info)
        {
            return info.HasFlag(VerificationStatusInfo.IssueNeeded);
        }

        public static bool IsReturnVerificationNeeded(this VerificationStatusInfo info)
        {
            return info.HasFlag(VerificationStatusInfo.ReturnNeeded);
        }
    }
}
