/*
 * Reads and writes rows of the Parameters table, a store keyed by name in which each row has up to
 * five typed value columns (text, date-time, integer, floating point, boolean), any of which may
 * be NULL. Derived classes share the connection passed in at construction, and each method builds
 * its own command on it and disposes it before returning. Add and Update both bind their values
 * through AddParameters, and both reads turn rows back into WcfParameter objects through
 * ExtractFromDataReader, which maps NULL columns to null properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public abstract class AbstractParametersDb
    {
        /// <summary>
        /// Connection every command runs on; it is neither opened nor disposed in this class, so
        /// the caller keeps it open for as long as the object is used.
        /// </summary>
        protected readonly DbConnection mDbConnection;

        protected AbstractParametersDb( DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Returns the first row whose Name equals parameterName, or null when no row matches; any
        /// further matching rows are not read.
        /// </summary>
        protected WcfParameter GetByName( string parameterName)
        {
            using (var dbCommand = DalFactory.GetDbCommand("SELECT * FROM Parameters WHERE Name = @name", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.VarChar, parameterName));
                using (var dbReader = dbCommand.ExecuteReader())
                {
                    if (dbReader.Read())
                    {
                        var parameter = ExtractFromDataReader(dbReader);
                        return parameter;
                    }
                    else
                    {
                        return null;
                    }

                }
            }
        }

        /// <summary>
        /// Returns true only when exactly one row was inserted.
        /// </summary>
        protected bool Add(WcfParameter parameter)
        {

            using (var dbCommand = DalFactory.GetDbCommand(@"INSERT INTO Parameters
            (
                Name,
                ValueText,
                ValueDateTime,
                ValueLong,
                ValueDouble,
                ValueBoolean
                )
            VALUES
            (
                @name,
                @valueText,
                @valueDateTime,
                @valueLong,
                @valueDouble,
                @valueBoolean
            )", mDbConnection))
            {
                AddParameters(dbCommand, parameter);
                return dbCommand.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Overwrites all five value columns of the row with this name and leaves the name itself
        /// unchanged. Returns false when no row has that name and also when several rows matched.
        /// </summary>
        protected bool Update(WcfParameter parameter)
        {
            using (var dbCommand = DalFactory.GetDbCommand(@"UPDATE Parameters
            SET
                ValueText = @valueText,
                ValueDateTime = @valueDateTime,
                ValueLong = @valueLong,
                ValueDouble = @valueDouble,
                ValueBoolean = @valueBoolean
            WHERE Name = @name
            ", mDbConnection))
            {
                AddParameters(dbCommand, parameter);
                return dbCommand.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Reads every row into a new list; an empty table gives an empty list, not null.
        /// </summary>
        protected List<WcfParameter> GetListOfAll()
        {
            using (var dbCommand = DalFactory.GetDbCommand("SELECT * FROM Parameters", mDbConnection))
            {
                using (var dbReader = dbCommand.ExecuteReader())
                {
                    var retval = new List<WcfParameter>();
                    while (dbReader.Read())
                    {
                        retval.Add(ExtractFromDataReader(dbReader));
                    }
                    return retval;
                }
            }
        }

        /// <summary>
        /// Each null value is bound as DBNull.Value and stored as SQL NULL; a parameter with only
        /// ValueLong = 5 binds 5 and NULL for the other four values.
        /// </summary>
        private static void AddParameters( DbCommand command, WcfParameter parameter)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.VarChar, parameter.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@valueText", SqlDbType.NVarChar, parameter.ValueText ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@valueDateTime", SqlDbType.DateTime, parameter.ValueDateTime.HasValue ? parameter.ValueDateTime.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@valueLong", SqlDbType.Int, parameter.ValueLong.HasValue ? parameter.ValueLong.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@valueDouble", SqlDbType.Float, parameter.ValueDouble.HasValue ? parameter.ValueDouble.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@valueBoolean", SqlDbType.Bit, parameter.ValueBoolean.HasValue ? parameter.ValueBoolean.Value : (object)DBNull.Value));
        }

        /// <summary>
        /// When a column is missing or fails to convert, the reader's data is logged through
        /// DataExtractionHelper.LogInfo and the original exception is rethrown unchanged.
        /// </summary>
        private static WcfParameter ExtractFromDataReader( DbDataReader dr)
        {
            try
            {
                // DBNull columns become null, and other values go through Convert, so ValueLong is
                // read as a 32-bit int.
                return new WcfParameter(Convert.ToString(dr["Name"]), Convert.IsDBNull(dr["ValueText"]) ? null : Convert.ToString(dr["ValueText"]), Convert.IsDBNull(dr["ValueDateTime"]) ? (DateTime?)null : Convert.ToDateTime(dr["ValueDateTime"]), Convert.IsDBNull(dr["ValueLong"]) ? (int?)null : Convert.ToInt32(dr["ValueLong"]), Convert.IsDBNull(dr["ValueDouble"]) ? (double?)null : Convert.ToDouble(dr["ValueDouble"]), Convert.IsDBNull(dr["ValueBoolean"]) ? (bool?)null : Convert.ToBoolean(dr["ValueBoolean"]));
            }
            catch
            {
                Common.Log.Write(Common.Log.Type.Error, DataExtractionHelper.LogInfo(dr));
                throw;
            }
        }
    }
}
