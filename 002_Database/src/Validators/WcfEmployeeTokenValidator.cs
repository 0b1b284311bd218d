/*
 * Checks an employee's API token against the licensed number of API users, then checks that its
 * validity times are consistent and non-negative. A deleted token is accepted without checks.
 * Hitting the licence limit returns at once, while the time checks report their errors together.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
	public static class WcfEmployeeTokenValidator
	{
		public static List<ValidationError> Validate(this WcfEmployeeToken empToken, List<WcfEmployeeToken> existingTokens, LicenseInfo license)
		{
			List<ValidationError> validationErrors = new List<ValidationError>();
			if (empToken.IsDeleted)
				return validationErrors;
			// The limit applies only when the employee has no token yet. With NumberOfApiUsers 5
			// and 5 existing tokens, a new employee is refused, while an employee who already has
			// one passes; a null license counts as a limit of 0.
			if (existingTokens.Any(t => t.EmployeeId == empToken.EmployeeId) == false &&
				((license?.NumberOfApiUsers ?? 0) <= existingTokens.Count))
			{
				validationErrors.Add(new ValidationError(empToken.EmployeeId, ValidationErrorTypes.ReachedApiLimit, FieldTypes.LessThanTwo, empToken.EmployeeId.ToString()));
				return validationErrors;
			}

			if (empToken.Expires < empToken.NotBefore)
				validationErrors.Add(new ValidationError(empToken.EmployeeId, ValidationErrorTypes.IllegalCharacter, FieldTypes.ApiTokenExpires, empToken.Expires.ToString(), GUIStrings.ValidTo + " < " + GUIStrings.ValidFrom));
			validationErrors.AddRange(ValidationHelper.CheckForNegative<long>(empToken.IssuedAt, empToken.EmployeeId, FieldTypes.ApiTokenIssuedAt, GUIStrings.IssuedAt));
			validationErrors.AddRange(ValidationHelper.CheckForNegative<long>(empToken.NotBefore, empToken.EmployeeId, FieldTypes.ApiTokenNotBefore, GUIStrings.ValidFrom));
			validationErrors.AddRange(ValidationHelper.CheckForNegative<long>(empToken.Expires, empToken.EmployeeId, FieldTypes.ApiTokenExpires, GUIStrings.ValidTo));
			return validationErrors;
		}
	}
}
