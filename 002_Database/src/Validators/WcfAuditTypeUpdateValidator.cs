/*
 * Cleans an audit type update's strings and requires a non-null AuditType. It then hands that
 * AuditType to the WcfAuditType validator with the same connection and service-database flag, and
 * returns those errors.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfAuditTypeUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfAuditTypeUpdate auditTypeUpdate,
            DbConnection dbConnection, bool isServiceDb)
        {
            auditTypeUpdate.CleanUpStringProperties();

            List<ValidationError> validationErrors = new List<ValidationError>();

            if (auditTypeUpdate.AuditType == null)
            {
                // -1 stands in as the object ID because there is no audit type to take an ID from.
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NonNullableField,
                    FieldTypes.Id, string.Empty, "AuditType"));
            }
            else
            {
                validationErrors.AddRange(auditTypeUpdate.AuditType.Validate(dbConnection, isServiceDb));
            }
            return validationErrors;
        }
    }
}
