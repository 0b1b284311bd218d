/*
 * Stores and queries employee token records in the EmployeeTokens table, each an employee ID with
 * three 64-bit time values (issued at, not before, expires). All commands run on one
 * caller-supplied connection. AddParameters binds the same four named parameters for insert,
 * update and the active-token check, and ExtractFromDataReader turns a row back into a
 * WcfEmployeeToken. IsActiveToken only reports whether a stored row matches the given token field
 * for field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class EmployeeTokensDb
    {
        private readonly DbConnection mDbConnection;

        public EmployeeTokensDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeeToken wcfToken)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
            @"INSERT INTO EmployeeTokens
            (
                EmployeeID,
                IssuedAt,
                NotBefore,
                Expires
            )
            VALUES
            (
                @employeeId,
                @issuedAt,
                @notBefore,
                @expires
            )", mDbConnection))
            {
                AddParameters(command, wcfToken);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows are found by EmployeeID only; the token's three time values replace the stored ones
        /// on every matching row.
        /// </summary>
        public void Update(WcfEmployeeToken wcfToken)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"UPDATE EmployeeTokens
            SET
                IssuedAt = @issuedAt,
                NotBefore = @notBefore,
                Expires = @expires
            WHERE EmployeeTokens.EmployeeID = @employeeId", mDbConnection))
            {
                AddParameters(command, wcfToken);

                command.ExecuteNonQuery();
            }
        }

        public void Delete(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                        @"DELETE FROM EmployeeTokens WHERE EmployeeTokens.EmployeeID = @employeeId", mDbConnection))
            {

                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Joins Employees so each token also carries the employee's display name; a token whose
        /// EmployeeId has no Employees row is left out by the inner join.
        /// </summary>
        public List<WcfEmployeeToken> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                        @" SELECT 
                        etk.EmployeeId,
                        etk.IssuedAt,
                        etk.NotBefore,
                        etk.Expires,
                        e.DisplayName
                    FROM EmployeeTokens AS etk
                    INNER JOIN Employees AS e ON etk.EmployeeId = e.Id", mDbConnection))
            {
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployeeToken> results = new List<WcfEmployeeToken>();
                    while (dr.Read())
                    {
                        WcfEmployeeToken token = ExtractFromDataReader(dr);

                        results.Add(token);

                        // The token was already added to the list above; the list holds the same
                        // object, so setting the name here still reaches the returned entry.
                        token.EmployeeName = Convert.ToString(dr["DisplayName"]);
                    }
                    return results;
                }
            }
        }

        /// <summary>
        /// Returns the first row read, or null when the employee has no token. Unlike GetListOfAll,
        /// EmployeeName is not filled in.
        /// </summary>
        public WcfEmployeeToken GetByEmployeeId(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                        @"SELECT * FROM EmployeeTokens WHERE EmployeeID = @targetID", mDbConnection))
            {

                command.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, employeeId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// A token counts as active only if a row for its employee has exactly the same IssuedAt,
        /// NotBefore and Expires values, so after Update stores new values a token object holding
        /// the old ones no longer matches. No comparison against the current time happens here.
        /// </summary>
        public bool IsActiveToken(WcfEmployeeToken token)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @" SELECT 1 FROM EmployeeTokens 
                WHERE EmployeeID = @employeeId
                    AND IssuedAt = @issuedAt
                    AND NotBefore = @notBefore
                    AND Expires = @expires", mDbConnection))
            {
                AddParameters(command, token);

                using (DbDataReader dr = command.ExecuteReader())
                {
                    // True when at least one row matches; the row's content is never read.
                    return dr.Read();
                }
            }
        }

        /// <summary>
        /// Binds the four parameter names used by Add, Update and IsActiveToken; the times are sent
        /// as BigInt, matching the Int64 values read back in ExtractFromDataReader.
        /// </summary>
        private void AddParameters(DbCommand command, WcfEmployeeToken wcfToken)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, wcfToken.EmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@issuedAt", SqlDbType.BigInt, wcfToken.IssuedAt));
            command.Parameters.Add(DalFactory.GetDbParameter("@notBefore", SqlDbType.BigInt, wcfToken.NotBefore));
            command.Parameters.Add(DalFactory.GetDbParameter("@expires", SqlDbType.BigInt, wcfToken.Expires));
        }

        /// <summary>
        /// Reads columns by name, so it serves both the explicit column list in GetListOfAll and
        /// the SELECT * in GetByEmployeeId; a NULL in any of these columns makes the Convert call
        /// throw.
        /// </summary>
        private static WcfEmployeeToken ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfEmployeeToken(
                Convert.ToInt32(dr["EmployeeID"]),
                Convert.ToInt64(dr["IssuedAt"]),
                Convert.ToInt64(dr["NotBefore"]),
                Convert.ToInt64(dr["Expires"]));
        }
    }
}
