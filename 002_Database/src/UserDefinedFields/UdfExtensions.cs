/*
 * Supports user-defined fields, which are stored as extra columns on the MasterTools and Tools
 * tables, one column per field named from its ID. Maps field data types to CLR types, SqlDbType
 * values and SQL column types. Builds the column fragments that updaters append to their INSERT
 * and UPDATE text, binds the matching parameters, and adds or drops the columns themselves with
 * ALTER TABLE. Column names from GetUserDefinedColumnName link these pieces, so the fragments, the
 * parameter names and the DataTable columns must all come from the same field list in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UserDefinedFields
{
    public static class UdfExtensions
    {
        private const string BASE_UDF_COLUMN_NAME = "User";
        /// <summary>
        /// Must match the D6 width in GetUserDefinedColumnName, because the column scan recognizes
        /// only names with exactly this many characters after the prefix.
        /// </summary>
        private const int NUM_UDF_COLUMN_NAME_DIGITS = 6;

        /// <summary>
        /// Pads the ID to six digits after the prefix, so ID 42 gives User000042.
        /// </summary>
        public static string GetUserDefinedColumnName(this WcfUserDefinedField userDefinedField)
        {
            return string.Format("{0}{1:D6}", BASE_UDF_COLUMN_NAME, userDefinedField.ID);
        }


        /// <summary>
        /// Adds one column per field in list order, typed by GetSystemType; a null list adds
        /// nothing.
        /// </summary>
        public static void AddUserDefinedColumnsToDataTable(this DataTable tableData, List<WcfUserDefinedField> userDefinedFields)
        {
            if (userDefinedFields != null)
            {
                foreach (var udf in userDefinedFields)
                {
                    tableData.Columns.Add(GetUserDefinedColumnName(udf), udf.DataType.GetSystemType());
                }
            }
        }

        public static string CreateUserDefinedFieldsForInsert(this List<WcfUserDefinedField> userDefinedFields, bool isParameters)
        {
            if ( (userDefinedFields?.Count ?? 0) == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            foreach (var udf in userDefinedFields)
            {
                sb.AppendLine(", " + (isParameters ? "@" : string.Empty) + GetUserDefinedColumnName(udf));

            }

            return sb.ToString();
        }

        public static string CreateUserDefinedFieldsForUpdate(this List<WcfUserDefinedField> userDefinedFields)
        {
            if ((userDefinedFields?.Count ?? 0) == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            foreach (var udf in userDefinedFields)
            {
                sb.AppendLine(", " + GetUserDefinedColumnName(udf) + " = @" + GetUserDefinedColumnName(udf));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Values are matched to fields by position. A null entry, a null array or an array shorter
        /// than the field list binds DBNull, so with three fields and two values the third column
        /// is set to NULL; extra values are ignored.
        /// </summary>
        public static void AddUserDefinedFieldParametersToCommand(this DbCommand command, List<WcfUserDefinedField> userDefinedFields, object[] userDefinedValues)
        {
            if (userDefinedFields == null)
            {
                return;
            }

            for (var i = 0; i < userDefinedFields.Count; i++)
            {
                object udValue;
                if (userDefinedValues == null || userDefinedValues.Length <= i)
                {
                    udValue = DBNull.Value;
                }
                else
                {
                    udValue = userDefinedValues[i] ?? DBNull.Value;
                }

                command.Parameters.Add(DalFactory.GetDbParameter("@" + GetUserDefinedColumnName(userDefinedFields[i]), userDefinedFields[i].DataType.GetDbType(), udValue));
            }
        }

        /// <summary>
        /// Must stay in step with GetDbType and GetColumnAddFragment so that DataTable columns,
        /// parameters and SQL columns agree; unmapped values throw NotImplementedException.
        /// </summary>
        public static Type GetSystemType(this UserDefinedFieldDataTypes userDefinedFieldDataType)
        {
            switch (userDefinedFieldDataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return typeof(bool);
                case UserDefinedFieldDataTypes.Date:
                    return typeof(DateTime);
                case UserDefinedFieldDataTypes.Decimal:
                    return typeof(decimal);
                case UserDefinedFieldDataTypes.Integer:
                    return typeof(int);
                case UserDefinedFieldDataTypes.Text:
                    return typeof(string);
                default:
                    throw new NotImplementedException(userDefinedFieldDataType.ToString());
            }
        }

        public static SqlDbType GetDbType(this UserDefinedFieldDataTypes userDefinedFieldDataType)
        {
            switch (userDefinedFieldDataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return SqlDbType.Bit;
                case UserDefinedFieldDataTypes.Date:
                    return SqlDbType.DateTime;
                case UserDefinedFieldDataTypes.Decimal:
                    return SqlDbType.Decimal;
                case UserDefinedFieldDataTypes.Integer:
                    return SqlDbType.Int;
                case UserDefinedFieldDataTypes.Text:
                    return SqlDbType.NVarChar;
                default:
                    throw new NotImplementedException(userDefinedFieldDataType.ToString());
            }
        }

        /// <summary>
        /// Drops the field's column from its target table; nothing happens when the column does not
        /// exist.
        /// </summary>
        public static void DropColumn(this WcfUserDefinedField item, DbConnection dbConnection)
        {
            var userDefinedColumnName = GetUserDefinedColumnName(item);

            DropColumn(item.TargetTable, userDefinedColumnName, dbConnection);
        }

        private static void DropColumn( UserDefinedFieldTargets targetTable, string columnName, DbConnection dbConnection)
        {
            var tableName = GetTableName(targetTable);

            if (DbModificationHelper.DbColumnExists(tableName, columnName, dbConnection))
            {
                using (var dbc = DalFactory.GetDbCommand("ALTER TABLE " + tableName + " DROP COLUMN " + columnName + ";", dbConnection))
                {
                    dbc.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Drops every column whose name fits the user-defined pattern, found by scanning the table
        /// schema rather than from stored field definitions.
        /// </summary>
        public static void DropAllUserDefinedFieldsForTable( UserDefinedFieldTargets targetTable, DbConnection dbConnection)
        {
            var udfColumns = GetUserDefinedFieldColumnNamesForTable(targetTable, dbConnection);

            foreach (var item in udfColumns)
            {
                DropColumn(targetTable, item, dbConnection);
            }
        }

        /// <summary>
        /// Visits every UserDefinedFieldTargets value, and GetTableName throws
        /// NotImplementedException for any value it does not map.
        /// </summary>
        public static void DropAllUserDefinedFields(this DbConnection dbConnection)
        {
            var targetTables = Enum.GetValues(typeof(UserDefinedFieldTargets));
            foreach (var targetTable in targetTables)
            {
                DropAllUserDefinedFieldsForTable((UserDefinedFieldTargets)targetTable, dbConnection);
            }
        }

        public static List<string> GetUserDefinedFieldColumnNamesForTable( UserDefinedFieldTargets targetTable, DbConnection dbConnection)
        {
            var tableName = GetTableName(targetTable);

            var udfColumnNames = new List<string>();
            // Keeps names that start with "User" and are 4 plus 6 characters long, so User000042
            // is kept while UserName and User1234567 are not. The prefix test is case-sensitive.
            void ReadColumnNamesFromCommand( DbCommand dbCommand, string colNameValue)
            {
                using (var dbReader = dbCommand.ExecuteReader())
                    while (dbReader.Read())
                    {
                        var colName = Convert.ToString(dbReader[colNameValue]);
                        if (colName.StartsWith(BASE_UDF_COLUMN_NAME) && colName.Length == BASE_UDF_COLUMN_NAME.Length + NUM_UDF_COLUMN_NAME_DIGITS)
                        {
                            udfColumnNames.Add(colName);
                        }
                    }
            }
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    using (var dbCommand = DalFactory.GetDbCommand("select column_name from INFORMATION_SCHEMA.columns WHERE table_name = @tableName", dbConnection))
                    {
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        ReadColumnNamesFromCommand(dbCommand, "column_name");
                    }
                    break;
                case DalFactory.SQLEngineType.SQLite:
                    using (var dbCommand = DalFactory.GetDbCommand("PRAGMA table_info(" + tableName + ");", dbConnection))
                    {
                        ReadColumnNamesFromCommand(dbCommand, "name");
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }


            return udfColumnNames;
        }

        /// <summary>
        /// Adds the column only when it is absent, so repeating the call for the same field does
        /// nothing.
        /// </summary>
        public static void AddColumn(this WcfUserDefinedField item, DbConnection dbConnection)
        {
            var tableName = GetTableName(item.TargetTable);
            var columnName = GetUserDefinedColumnName(item);

            if (!DbModificationHelper.DbColumnExists(tableName, columnName, dbConnection))
            {
                using (var dbc = DalFactory.GetDbCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + GetColumnAddFragment(item.DataType) + ";", dbConnection))
                {
                    dbc.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// decimal(9,2) allows seven digits before the point and two after, so the largest value is
        /// 9999999.99.
        /// </summary>
        public static string GetColumnAddFragment( this UserDefinedFieldDataTypes item)
        {
            switch (item)
            {
                case UserDefinedFieldDataTypes.Integer:
                    return "int";

                case UserDefinedFieldDataTypes.Decimal:
                    return "decimal(9,2)";

                case UserDefinedFieldDataTypes.Date:
                    return "datetime";

                case UserDefinedFieldDataTypes.Text:
                    return DalFactory.NVARCHAR_CI(255);

                case UserDefinedFieldDataTypes.Boolean:
                    return "bit";

                default:
                    throw new NotImplementedException(item.ToString());
            }
        }

        public static string GetTableName( this UserDefinedFieldTargets item)
        {
            switch (item)
            {
                case UserDefinedFieldTargets.MasterTool:
                    return "MasterTools";

                case UserDefinedFieldTargets.Tool:
                    return "Tools";

                default:
                    throw new NotImplementedException(item.ToString());
            }
        }

        /// <summary>
        /// Null is equal only to null. Otherwise both values must be boxed as the exact CLR type
        /// GetSystemType gives for dataType, because each cast unboxes to that type; a boxed long
        /// passed as Integer throws InvalidCastException.
        /// </summary>
        public static bool EqualityCheck(object a, object b, UserDefinedFieldDataTypes dataType)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            switch (dataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return ((bool?)a).Equals((bool?)b);
                    
                case UserDefinedFieldDataTypes.Integer:
                    return ((int?)a).Equals((int?)b);

                case UserDefinedFieldDataTypes.Date:
                    return ((DateTime?)a).Equals((DateTime?)b);

                case UserDefinedFieldDataTypes.Text:
                    return ((string)a).Equals((string)b);

                case UserDefinedFieldDataTypes.Decimal:
                    return ((decimal?)a).Equals((decimal?)b);

                default:
                    throw new NotImplementedException(dataType.ToString());
            }
        }
    }
}
