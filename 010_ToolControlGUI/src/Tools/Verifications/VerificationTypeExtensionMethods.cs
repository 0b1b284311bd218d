/*
 * Tells whether a verification type is one of the two previously-declined kinds; the other three
 * listed types give false, and any type not listed, such as Location or Usage, throws.
 */
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Verifications
{
	public static class VerificationTypeExtensionMethods
	{
		public static bool IsPreviouslyDeclined(this VerificationType verfificationType)
		{
			switch (verfificationType)
			{
				case VerificationType.Preverify_Return:
				case VerificationType.BeingIssued:
				case VerificationType.BeingReturned:
					return false;
				case VerificationType.PreviouslyDeclined_Issue:
				case VerificationType.PreviouslyDeclined_Return:
					return true;
			}
			throw new System.NotImplementedException(verfificationType.ToString());
		}
	}
}
