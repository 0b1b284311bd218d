using System.Data;
using System.Data.Common;


namespace Database
{
    public static class DbModificationHelper
    {
        /// <summary>
        /// Checks whether a table with the given name exists in the database.
        /// </summary>
        public static bool DbTableExists(string tableName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            bool result;
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    {
                        using (var dbCommand = DalFactory.GetDbCommand(@"IF EXISTS
                        (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name) SELECT 1 ELSE SELECT 0", dbConnection))
                        {
                            dbCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));

                            // IF EXISTS ... SELECT 1 ELSE SELECT 0 always yields one int, so the
                            // unboxing always has a value. The match ignores schema, so a table
                            // with that name in any schema counts.
                            result = ((int)dbCommand.ExecuteScalar() == 1);
                        }

                        break;
                    }
                case DalFactory.SQLEngineType.SQLite:
                    {
                        using (var dbCommand = DalFactory.GetDbCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=@name", dbConnection))
                        {
                            dbCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, tableName));

                            // When the table is missing, SQLite returns no row and ExecuteScalar
                            // gives null, so the test is for null rather than for a value.
                            // Temporary tables are listed in sqlite_temp_master, not
                            // sqlite_master, so they report false.
                            var exists = dbCommand.ExecuteScalar();

                            result = exists != null;
                        }

                        break;
                    }
                default:
                    {
                        throw new System.NotImplementedException();
                    }
            }

            return result;
        }

        /// <summary>
        /// Checks whether a column with the given name exists on the given table.
        /// </summary>
        public static bool DbColumnExists(string tableName, string columnName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
            {
                return false;
            }

            bool result;

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    using (var dbCommand = DalFactory.GetDbCommand(@"IF EXISTS
                        (select column_name from INFORMATION_SCHEMA.columns WHERE table_name = @tableName and column_name = @columnName)
                        SELECT 1 ELSE SELECT 0", dbConnection))
                    {
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@columnName", SqlDbType.NVarChar, columnName));

                        result = ((int)dbCommand.ExecuteScalar() == 1);
                    }

                    break;
                case DalFactory.SQLEngineType.SQLite:
                    using (var dbCommand = DalFactory.GetDbCommand($"PRAGMA table_info({tableName});", dbConnection))
                    using (var dr = dbCommand.ExecuteReader())
                    {
                        result = false;

                        while (dr.Read())
                        {
                            if (System.Convert.ToString(dr["name"]) == columnName)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    break;
                default:
                    {
                        throw new System.NotImplementedException();
                    }
            }

            return result;
        }

        public static void CreateIndexIfNotExists(string indexName, string indexDetails, DbConnection dbConnection)
        {
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    // indexDetails is the text after ON, e.g. ("IX_A", "T (A)") gives "CREATE
                    // INDEX IF NOT EXISTS IX_A ON T (A);" on SQLite. The SQL Server check looks
                    // for the index name in any table.
                    ExecuteSqlString($@"IF NOT EXISTS (SELECT name FROM sys.indexes WHERE name = N'{indexName}')
                    CREATE NONCLUSTERED INDEX {indexName} ON {indexDetails}", dbConnection);
                    break;

                case DalFactory.SQLEngineType.SQLite:
                    ExecuteSqlString($@"CREATE INDEX IF NOT EXISTS {indexName} ON {indexDetails};", dbConnection);

                    break;

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Runs one statement and disposes the command; the connection stays open.
        /// </summary>
        public static void ExecuteSqlString(string commandText, DbConnection dbConnection)
        {
            using (var com = DalFactory.GetDbCommand(commandText, dbConnection))
            {
                com.ExecuteNonQuery();
            }
        }

        public static bool DbConstraintExists(string tableName, string constraintName, DbConnection dbConnection)
        {
            if (string.IsNullOrWhiteSpace(constraintName))
            {
                return false;
            }

            bool result;

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    using (var dbCommand = DalFactory.GetDbCommand(@"IF EXISTS
                        (select * from INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE constraint_name = @constraintName)
                        SELECT 1 ELSE SELECT 0", dbConnection))
                    {
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@constraintName", SqlDbType.NVarChar, constraintName));

                        // tableName is used only by the SQLite branch. SQL Server matches the
                        // constraint by name alone.
                        result = DalFactory.CheckIfCommandReturnsNonZero(dbCommand);
                    }

                    break;
                case DalFactory.SQLEngineType.SQLite:
                    using (var dbCommand = DalFactory.GetDbCommand("select 1 from sqlite_master where type = 'table' and name = @tableName and sql LIKE @constraintPattern", dbConnection))
                    {
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        // SQLite has no constraint catalog, so this searches the table's stored
                        // CREATE TABLE text for the name with a space on each side. For "FK_X" the
                        // pattern "% FK_X %" matches "CONSTRAINT FK_X FOREIGN KEY", but not a name
                        // followed directly by a comma or parenthesis. LIKE ignores ASCII case,
                        // and "_" matches any single character.
                        dbCommand.Parameters.Add(DalFactory.GetDbParameter("@constraintPattern", SqlDbType.NVarChar, $"% {constraintName} %"));

                        var exists = dbCommand.ExecuteScalar();

                        result = exists != null;
                    }
                    break;
                default:
                    {
                        throw new System.NotImplementedException();
                    }
            }

            return result;
        }
    }
}
