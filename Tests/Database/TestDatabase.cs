using System;
using System.Data.SQLite;
using System.IO;
using Database;

namespace Tests.Database
{
    /// <summary>
    /// A SQLite database in a temporary file, opened the way the device and the admin client open
    /// theirs (DalFactory on SQLite), and deleted again on dispose.
    /// </summary>
    internal sealed class TestDatabase : IDisposable
    {
        private readonly string mPath = Path.Combine(Path.GetTempPath(), "db-" + Guid.NewGuid().ToString("N") + ".db");

        public TestDatabase()
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ConnectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = mPath,
                Version = 3,
                DateTimeKind = DateTimeKind.Utc,
                ForeignKeys = true,
                BusyTimeout = 2000
            };
            Connection = (SQLiteConnection)DalFactory.GetDbConnection(ConnectionString);
            Connection.Open();
        }

        public SQLiteConnectionStringBuilder ConnectionString { get; }

        public SQLiteConnection Connection { get; }

        public void Dispose()
        {
            Connection.Dispose();
            SQLiteConnection.ClearAllPools();
            File.Delete(mPath);
        }
    }
}
