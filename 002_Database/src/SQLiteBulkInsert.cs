using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Transactions;

namespace Database
{
    /// <summary>
    /// Inserts rows into one SQLite table through a single prepared INSERT command. With
    /// AllowBulkInsert the rows are written inside one transaction that Flush commits (unless an
    /// ambient transaction already holds the connection, which then decides); without it every
    /// row is written on its own.
    /// </summary>
    public class SQLiteBulkInsert : IDisposable
    {
        private readonly SQLiteConnection mDbConnection;
        private readonly string mTableName;
        private readonly List<string> mColumnNames = new List<string>();
        private readonly List<DbType> mColumnTypes = new List<DbType>();
        private SQLiteCommand mCommand;
        private SQLiteTransaction mTransaction;

        public SQLiteBulkInsert(SQLiteConnection dbConnection, string tableName)
        {
            mDbConnection = dbConnection;
            mTableName = tableName;
        }

        public bool AllowBulkInsert { get; set; }

        /// <summary>
        /// Columns are added in the order Insert receives their values.
        /// </summary>
        public void AddParameter(string name, DbType dbType)
        {
            if (mCommand != null)
                throw new InvalidOperationException("Parameters must be added before the first insert.");
            mColumnNames.Add(name);
            mColumnTypes.Add(dbType);
        }

        public void Insert(object[] paramValues)
        {
            if (paramValues.Length != mColumnNames.Count)
                throw new ArgumentException($"{paramValues.Length} values given for {mColumnNames.Count} columns of {mTableName}.");

            if (mCommand == null)
                mCommand = BuildCommand();

            if (AllowBulkInsert && mTransaction == null && Transaction.Current == null)
            {
                mTransaction = mDbConnection.BeginTransaction();
                mCommand.Transaction = mTransaction;
            }

            for (int i = 0; i < paramValues.Length; i++)
            {
                mCommand.Parameters[i].Value = paramValues[i] ?? DBNull.Value;
            }
            mCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Commits the rows written since the last flush.
        /// </summary>
        public void Flush()
        {
            if (mTransaction == null)
                return;
            try
            {
                mTransaction.Commit();
            }
            finally
            {
                mTransaction.Dispose();
                mTransaction = null;
                if (mCommand != null)
                    mCommand.Transaction = null;
            }
        }

        private SQLiteCommand BuildCommand()
        {
            var columns = string.Join(", ", mColumnNames.Select(n => "[" + n + "]"));
            var values = string.Join(", ", mColumnNames.Select((n, i) => "@p" + i));
            var command = new SQLiteCommand($"INSERT INTO [{mTableName}] ({columns}) VALUES ({values});", mDbConnection);
            for (int i = 0; i < mColumnNames.Count; i++)
            {
                command.Parameters.Add(new SQLiteParameter("@p" + i, mColumnTypes[i]));
            }
            return command;
        }

        /// <summary>
        /// Rows not flushed are rolled back.
        /// </summary>
        public void Dispose()
        {
            mTransaction?.Dispose();
            mTransaction = null;
            mCommand?.Dispose();
            mCommand = null;
        }
    }
}
