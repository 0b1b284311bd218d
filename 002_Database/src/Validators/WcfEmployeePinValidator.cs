/*
 * Validates an employee PIN submitted for storage: a plain PIN must be all digits and 4 to 8
 * characters long, while a record carrying only a hash is accepted. Errors stop at the first
 * failed rule, except for the final length check. Every error shows the value as "****", so the
 * PIN itself never appears in it.
 */
using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
	public static class WcfEmployeePinValidator
	{
		public const int EMPLOYEE_PIN_MINIMUM_LENGTH = 4;
		public const int EMPLOYEE_PIN_MAXIMUM_LENGTH = 8;
		
		public static List<ValidationError> Validate(this WcfEmployeePin employeePin)
		{
			employeePin.CleanUpStringProperties();
			// A supplied Pin takes priority, and the Hash decides only when Pin is null; having
			// neither is reported as NullOrEmpty.
			if (employeePin.Pin != null)
				return ValidateEnteredPin(employeePin.Pin, employeePin.EmployeeId);
			return employeePin.Hash != null
				? new List<ValidationError>(0)
				: new List<ValidationError> { CreateValidationError(employeePin.EmployeeId,ValidationErrorTypes.NullOrEmpty)};
		}

		public static List<ValidationError> ValidateEnteredPin(string employeePin, int employeeId)
		{
			List<ValidationError> pinValidationErrors = new List<ValidationError>();
			if (employeePin == null || employeePin.Length == 0)
			{
				pinValidationErrors.Add(CreateValidationError(employeeId,ValidationErrorTypes.NullOrEmpty));
				return pinValidationErrors;
			}

			int intPin;
			// Parsing comes before the digit scan, so a PIN too large for int, such as
			// "9999999999", reports NotANumber rather than TooLongBy, and "-1234" reports
			// NegativeNumber.
			if (!int.TryParse(employeePin, out intPin))
			{
				pinValidationErrors.Add(CreateValidationError(employeeId,ValidationErrorTypes.NotANumber));
				return pinValidationErrors;
			}
			if (intPin < 0)
			{
				pinValidationErrors.Add(CreateValidationError(employeeId, ValidationErrorTypes.NegativeNumber));
				return pinValidationErrors;
			}
			// The scan catches characters that TryParse accepts but a PIN must not hold, such as a
			// leading '+' or surrounding spaces.
			for (var i = 0; i < employeePin.Length; i++)
				if (!char.IsDigit(employeePin[i]))
				{
					pinValidationErrors.Add(CreateValidationError(employeeId,ValidationErrorTypes.IllegalCharacter, "VALID => 0-9"));
					return pinValidationErrors;
				}

			// Length is counted in characters, so leading zeros count: "0012" is four long and
			// passes, while "123" is TooShortBy.
			if (employeePin.Length > EMPLOYEE_PIN_MAXIMUM_LENGTH)
				pinValidationErrors.Add(CreateValidationError(employeeId,ValidationErrorTypes.TooLongBy, GUIStrings.Max + " = " + EMPLOYEE_PIN_MAXIMUM_LENGTH));
			else if (employeePin.Length < EMPLOYEE_PIN_MINIMUM_LENGTH)
					pinValidationErrors.Add(CreateValidationError(employeeId,ValidationErrorTypes.TooShortBy, GUIStrings.Min + " = " + EMPLOYEE_PIN_MINIMUM_LENGTH));

			return pinValidationErrors;
		}
        
		private static ValidationError CreateValidationError(int employeeId, ValidationErrorTypes errorType, string details = null)
		{
			return new ValidationError(employeeId, errorType, FieldTypes.DelayedRelease, "****", details);
		}
	}
}
