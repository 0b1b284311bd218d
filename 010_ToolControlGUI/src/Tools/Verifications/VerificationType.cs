/*
 * Verification situations: issue and return cases, earlier declines, location and usage.
 */
namespace ToolControlGUI.Tools.Verifications
{
    public enum VerificationType
    {
        Preverify_Return, BeingIssued, BeingReturned, PreviouslyDeclined_Issue, PreviouslyDeclined_Return,
        Location, Usage
    }
}
