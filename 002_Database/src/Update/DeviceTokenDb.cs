/*
 * Keeps device tokens in the DeviceTokens table, keyed by the token's Subject stored as
 * SerialNumber, with issued-at, not-before and expiry stored as 64-bit integers. Add and
 * IsActiveToken bind the same four parameters through AddParameters. A token counts as active only
 * when a stored row matches all four values exactly. No time check against the current clock is
 * made here.
 */
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class DeviceTokenDb
    {
        private readonly DbConnection mDbConnection;

        public DeviceTokenDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Inserts without removing earlier rows for the same serial number. Callers that want a
        /// single token per device must call Delete first.
        /// </summary>
        public void Add(BaseWcfToken wcfToken)
        {
            using (var command = DalFactory.GetDbCommand(
            @"INSERT INTO DeviceTokens
            (
                SerialNumber,
                IssuedAt,
                NotBefore,
                Expires
            )
            VALUES
            (
                @serialNumber,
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
        /// Removes every row for the serial number. An unknown serial affects no rows and does not
        /// throw.
        /// </summary>
        public void Delete(string serialNumber)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM DeviceTokens WHERE SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The query always returns a single 1 or 0, which CheckIfCommandReturnsNonZero turns into
        /// a bool.
        /// </summary>
        public bool ExistsForSerialNumber(string serialNumber)
        {
            using (var command = DalFactory.GetDbCommand("IF EXISTS (SELECT 1 FROM DeviceTokens WHERE SerialNumber = @serialNumber) SELECT 1 ELSE SELECT 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));

                return DalFactory.CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// A token whose serial matches but whose IssuedAt, NotBefore or Expires differs by any
        /// amount returns false.
        /// </summary>
        public bool IsActiveToken(BaseWcfToken token)
        {
            using (var command = DalFactory.GetDbCommand(
                @"IF EXISTS (SELECT 1 FROM DeviceTokens WHERE SerialNumber = @serialNumber
                AND IssuedAt = @issuedAt
                AND NotBefore = @notBefore
                AND Expires = @expires)
                SELECT 1 ELSE SELECT 0", mDbConnection))
            {
                AddParameters(command, token);

                return DalFactory.CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// Returns null when no row exists. If several rows share the serial number, only the first
        /// one read is used. The serial in the result is the argument, not the column value.
        /// </summary>
        public BaseWcfToken GetForSerialNumber(string serialNumber)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM DeviceTokens WHERE SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, serialNumber));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        return new BaseWcfToken(serialNumber, System.Convert.ToInt64(reader["IssuedAt"]), System.Convert.ToInt64(reader["NotBefore"]), System.Convert.ToInt64(reader["Expires"]));
                    else
                        return null;
                }
            }
        }

        private void AddParameters(DbCommand command, BaseWcfToken wcfToken)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, wcfToken.Subject));
            command.Parameters.Add(DalFactory.GetDbParameter("@issuedAt", SqlDbType.BigInt, wcfToken.IssuedAt));
            command.Parameters.Add(DalFactory.GetDbParameter("@notBefore", SqlDbType.BigInt, wcfToken.NotBefore));
            command.Parameters.Add(DalFactory.GetDbParameter("@expires", SqlDbType.BigInt, wcfToken.Expires));
        }
    }
}
