/*
 * Checks a WcfDevice before it is stored and returns every problem found rather than stopping at
 * the first. The serial number must be present and four free-text fields must fit their maximum
 * lengths. Each error carries the device's InventoryLocationId; length errors also carry the
 * offending value and a localized "name: max = limit" detail.
 */
using System.Collections.Generic;
using Common;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
	public static class WcfDeviceValidator
	{
		//Device
		public const int DEVICE_SOFTWAREVERSION_MAX_LENGTH = 32;
		public const int DEVICE_PCINFO_MAX_LENGTH = 255;
		public const int DEVICE_OSVERSION_MAX_LENGTH = 64;		
		public const int DEVICE_HWINFO_MAX_LENGTH = 255;

		public static List<ValidationError> Validate(this WcfDevice item, DbConnection dbConnection, bool isServiceDb)
		{
			// Cleanup runs first, so the blank check and the length limits apply to the cleaned
			// strings.
			item.CleanUpStringProperties();
			List<ValidationError> validationErrors = new List<ValidationError>();
			if (string.IsNullOrWhiteSpace(item.SerialNumber))
			{
				validationErrors.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.NullOrEmpty, FieldTypes.SerialNumber, string.Empty));
			}
			// With ?. a null field gives a null length, and comparing null with a number is false,
			// so absent optional fields pass; a 33-character SoftwareVersion fails against the
			// limit of 32.
			if (item.SoftwareVersion?.Length > DEVICE_SOFTWAREVERSION_MAX_LENGTH)
			{
				validationErrors.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.TooLongBy, FieldTypes.LessThanTwo, item.SoftwareVersion, GUIStrings.SoftwareVersion + ": " + GUIStrings.Max + " = " + DEVICE_SOFTWAREVERSION_MAX_LENGTH));
			}
			if (item.PcInfo?.Length > DEVICE_PCINFO_MAX_LENGTH)
			{
				validationErrors.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.TooLongBy, FieldTypes.LessThanTwo, item.PcInfo, GUIStrings.PcInfo + ": " + GUIStrings.Max + " = " + DEVICE_PCINFO_MAX_LENGTH));
			}
			if (item.OsVersion?.Length > DEVICE_OSVERSION_MAX_LENGTH)
			{
				validationErrors.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.TooLongBy, FieldTypes.LessThanTwo, item.OsVersion, GUIStrings.OsVersion + ": " + GUIStrings.Max + " = " + DEVICE_OSVERSION_MAX_LENGTH));
			}
			if (item.HwInfo?.Length > DEVICE_HWINFO_MAX_LENGTH)
			{
				validationErrors.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.TooLongBy, FieldTypes.LessThanTwo, item.HwInfo, GUIStrings.HwInfo + ": " + GUIStrings.Max + " = " + DEVICE_HWINFO_MAX_LENGTH));
			}
			return validationErrors;
		}
	}
}
