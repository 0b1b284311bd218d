/*
 * Provides the Validate extension for issued-tool updates with the same signature as the other
 * validators, returning a new list with no entries.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfIssuedToolUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfIssuedToolUpdate update, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            return errors;
        }
    }
}
