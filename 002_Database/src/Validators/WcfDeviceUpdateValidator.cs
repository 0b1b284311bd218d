/*
 * Checks the wrapper of a device update: it cleans the wrapper's strings, reports a missing Device
 * with ID -1, and otherwise passes the device, connection and service flag to
 * WcfDeviceValidator.Validate, appending the errors that call returns.
 */
using System.Collections.Generic;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;

using Common;

namespace Database.Validators
{
    public static class WcfDeviceUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfDeviceUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> errorList = new List<ValidationError>();

            // A null Device is the only check made on the wrapper itself, and in that case nothing
            // is delegated.
            if (item.Device == null)
            {
                errorList.Add(new ValidationError(
                                        -1,
                                        ToolControlSystem.Enums.ValidationErrorTypes.MissingDataElement,
                                        ToolControlSystem.Enums.FieldTypes.Undefined,
                                        string.Empty,
                                        nameof(WcfDeviceUpdate.Device)));
            }
            else
            {
                errorList.AddRange(WcfDeviceValidator.Validate(item.Device, dbConnection, isServiceDb));
            }

            return errorList;
        }
    }
}
