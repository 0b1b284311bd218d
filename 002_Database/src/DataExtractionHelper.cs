/*
 * Formats the reader's current row as name=value pairs joined by semicolons, e.g. "Id=3;Name=x".
 */
using System.Data.Common;
using System.Linq;


namespace Database
{
    public static class DataExtractionHelper
    {
        public static string LogInfo(this DbDataReader dr)
        {
            return string.Join(";", Enumerable.Range(0, dr.FieldCount).Select(idx => $"{dr.GetName(idx)}={dr[idx]}"));
        }
    }
}
