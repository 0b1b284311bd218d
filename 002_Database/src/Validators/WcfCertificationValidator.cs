/*
 * Validates a certification, using its presence in the database to tell a create from an update. A
 * new certification must carry custom text that passes the text validator. An existing one may not
 * change its custom text. A delete is rejected while any employee or master tool still references
 * it.
 */
using Common;
using Database.Getters;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfCertificationValidator
    {
        public static List<ValidationError> Validate(this WcfCertification item, DbConnection dbConnection)
        {
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            // Adds at most one error per relationship list, naming the first related Id1 plus how
            // many more there are. Example: Id1 values 12, 15 and 20 give "12,...+2".
            void ValidateRelationships(List<WcfIdRelation> relationships, FieldTypes fieldType, string associationName)
            {
                if (relationships.Count > 0)
                {
                    string one;
                    one = relationships[0].Id1.ToString();
                    if (relationships.Count > 1)
                    {
                        one += $",...+{relationships.Count - 1}";
                    }

                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StillExists,
                        fieldType, one, $"All {associationName} associations must be removed before certification deletion."));
                }
            }

            WcfCertification itemInDb =
                new WcfCertificationGetter(dbConnection).GetByPrimaryKey(item.Id);
            if (itemInDb == null)
            {
                if (item.CustomText == null)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.NonNullableField,
                        FieldTypes.Id, string.Empty, "CustomText"));
                }
                else
                {
                    errors.AddRange(item.CustomText.Validate(FieldTypes.Name, item.Id, WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT));
                }
            }
            else // updating
            {
                // A null CustomText on an update is not compared, so only a supplied text that
                // differs from the stored one is rejected.
                if (item.CustomText != null &&
                    !item.CustomText.TextEqual(itemInDb.CustomText))
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StillExists,
                        FieldTypes.Name, string.Empty));
                }

                // Runs both relationship lookups, so a certification still linked to both
                // employees and master tools yields two errors.
                if (item.Delete)
                {
                    ValidateRelationships(
                        new EmployeeCertificationsGetter(dbConnection).FilterByCertificationId(item.Id),
                        FieldTypes.EmployeeName, "employee");

                    ValidateRelationships(
                        new MasterTools_CertificationsGetter(dbConnection).FilterByCertificationId(item.Id),
                        FieldTypes.MasterToolNumber, "master tool");
                }
            }

            return errors;
        }
    }
}
