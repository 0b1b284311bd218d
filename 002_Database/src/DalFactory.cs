/*
 * Turns one process-wide engine setting, SQLEngine, into SQL text fragments and ADO.NET objects
 * for SQL Server or SQLite, so the same query-building code can run on either engine. Callers set
 * SQLEngine first. They then splice the fragment properties and helpers into command text and run
 * it through the connections, commands and parameters these factory methods create. An engine
 * value outside the enum throws: NotImplementedException from the fragment members,
 * NotSupportedException from the object factories. A static SQLite connection is also kept open,
 * so a shared in-memory database lives on between caller connections; OpenInMemoryCache replaces
 * it and ClearInMemoryCache closes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Transactions;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace Database
{
    public class DalFactory
    {
        /// <summary>
        /// The connection that keeps the shared in-memory SQLite database alive. It is static, so
        /// every caller shares it. OpenInMemoryCache closes the old one before storing a new one.
        /// ClearInMemoryCache closes it but keeps the reference.
        /// </summary>
        private static DbConnection mSQLiteMemoryCache = null;

        /// <summary>
        /// Powers most of the if/else SQL switch statements
        /// </summary>
        public enum SQLEngineType
        {
            SQLServer,
            SQLite
        }

        #region Database Engine Switches

        /// <summary>
        /// Static for the whole process, not per connection, and it defaults to SQLServer, the
        /// first enum value, until set. Every fragment read after a change reflects the new engine,
        /// so text built before a switch must not be mixed with text built after it.
        /// </summary>
        public static SQLEngineType SQLEngine { get; set; }

        /// <summary>
        /// SQL Server Schema name.
        /// </summary>
        public static string SCHEMA
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        // The trailing dot lets callers write SCHEMA + name in the same way on
                        // both engines, e.g. $"{SCHEMA}T" gives "[dbo].T" on SQL Server and "T" on
                        // SQLite.
                        return "[dbo].";
                    }
                    case SQLEngineType.SQLite:
                        return string.Empty;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Keyword that starts a recursive common table expression.
        /// </summary>
        public static string RECURSIVE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        // SQL Server does not accept the RECURSIVE keyword, so it gets plain WITH
                        // even for a self-referencing common table expression.
                        return "WITH";
                    }
                    case SQLEngineType.SQLite:
                        return "WITH RECURSIVE";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Each engine's default comparison is left alone and the opposite one is forced with a
        /// collation. SQLite's default BINARY collation already compares case-sensitively, so only
        /// SQL Server gets a COLLATE clause. Example: CHAR_CS(10) gives "char(10) COLLATE
        /// sql_latin1_general_cp1_cs_as" on SQL Server and "char(10)" on SQLite.
        /// </summary>
        public static string CHAR_CS(int length)
        {
            return MakeCaseSensitive($"char({length})");
        }

        public static string NVARCHAR_CS(int length)
        {
            return MakeCaseSensitive($"nvarchar({length})");
        }

        public static string VARCHAR_CS(int length)
        {
            return MakeCaseSensitive($"varchar({length})");
        }

        /// <summary>
        /// The mirror of the _CS helpers: SQL Server keeps the database's default collation and
        /// SQLite gets NOCASE, e.g. NVARCHAR_CI(50) gives "nvarchar(50) COLLATE NOCASE" on SQLite
        /// and "nvarchar(50)" on SQL Server.
        /// </summary>
        public static string CHAR_CI(int length)
        {
            return MakeCaseInsensitive($"char({length})");
        }

        public static string NVARCHAR_CI(int length)
        {
            return MakeCaseInsensitive($"nvarchar({length})");
        }


        public static string VARCHAR_CI(int length)
        {
            return MakeCaseInsensitive($"varchar({length})");
        }

        public static string NVARCHAR_MAX()
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $"NVARCHAR(MAX)";
                case SQLEngineType.SQLite:
                    // On SQLite the unbounded text column is declared with NOCASE, so its
                    // comparisons ignore case there too.
                    return MakeCaseInsensitive("text");
                default:
                    throw new NotImplementedException();
            }
        }

        public static string LONG_INT()
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $"bigint";
                case SQLEngineType.SQLite:
                    // SQLite integer storage takes up to 8 bytes, so "integer" holds the same
                    // 64-bit range as bigint.
                    return "integer";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The items are inserted verbatim, so string literals must arrive already quoted. Example:
        /// ["a", "b", "c"] gives "CONCAT(a, b, c)" on SQL Server and "a || b || c" on SQLite. A
        /// NULL operand makes the SQLite || result NULL, while SQL Server's CONCAT treats NULL as
        /// an empty string.
        /// </summary>
        public static string CONCAT(List<string> strings)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                {
                    return $"CONCAT({string.Join(", ", strings)})";
                }
                case SQLEngineType.SQLite:
                {
                    return $"{string.Join(" || ", strings)}";
                }
                default:
                    throw new NotImplementedException();
            }
        }

        public static string CONCAT(string string1, string string2)
        {
            return CONCAT(new List<string>(){string1, string2});
        }

        public static string RenameTableCommandText(string oldTableName, string newTableName)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    // Both names are inserted verbatim. SQL Server renames through the sp_rename
                    // procedure with quoted string arguments, while SQLite uses ALTER TABLE with
                    // bare identifiers.
                    return $"EXEC sp_rename '{oldTableName}', '{newTableName}'";
                case SQLEngineType.SQLite:
                    return $"ALTER TABLE {oldTableName} RENAME TO {newTableName};";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Used only by the _CS helpers and adds nothing on SQLite, whose default collation is
        /// already case-sensitive.
        /// </summary>
        private static string MakeCaseSensitive(string type)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                {
                    return type + " COLLATE sql_latin1_general_cp1_cs_as";
                }
                case SQLEngineType.SQLite:
                {
                    return type;
                }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Used by the _CI helpers and NVARCHAR_MAX, and adds nothing on SQL Server.
        /// </summary>
        private static string MakeCaseInsensitive(string type)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                {
                    return type;
                }
                case SQLEngineType.SQLite:
                {
                    return type + " COLLATE NOCASE";
                }
                default:
                    throw new NotImplementedException();
            }
        }



        /// <summary>
        /// Sql server has select top in the middle of the query, sqlite uses a limit at the end.
        /// Examples:
        /// SQLServer: SELECT TOP(1) A, B FROM TABLE
        /// SQLite: SELECT A, B FROM TABLE LIMIT 1
        /// </summary>
        public static string SelectTop(string body, string qty)
        {
            // body is everything after SELECT, including FROM, WHERE and ORDER BY, because SQLite
            // appends LIMIT at the very end. qty is text, so it can be a number such as "1" or a
            // parameter name.
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $"SELECT TOP({qty}) {body}";
                case SQLEngineType.SQLite:
                    return $"SELECT {body} LIMIT {qty}";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// GETUTCDATE
        /// </summary>
        public static string GETUTCDATE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return "GETUTCDATE()";
                    case SQLEngineType.SQLite:
                        // DATETIME('now') yields UTC text in the form YYYY-MM-DD HH:MM:SS, which
                        // fits the DateTimeKind.Utc setting in the SQLite connection strings
                        // below.
                        return "DATETIME('now')";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// NOT EMPTY SQL String
        /// String returns checking whether a varchar is not empty
        /// Different version are declared here because sql server has an N character that prefixes strings
        /// </summary>
        public static string NOTEMPTY
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        // Meant to follow a column name directly, e.g. "col" + NOTEMPTY gives
                        // "col<>N''" on SQL Server and "col<>''" on SQLite.
                        return "<>N''";
                    case SQLEngineType.SQLite:
                        return "<>''";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        #region CREATE_TEMP_TABLE

        /// <summary>
        /// The "#" marks a session temporary table on SQL Server, whereas SQLite marks one with the
        /// TEMPORARY keyword, so its prefix is empty. BulkInsert also strips "#" for SQLite, so
        /// names built with this prefix work in both places.
        /// </summary>
        public static string TEMP_TABLE_PREFIX
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        return "#";
                    }
                    case SQLEngineType.SQLite:
                    {
                        return "";
                    }
                    default:
                    {
                        throw new NotImplementedException();
                    }
                }
            }
        }
        /// <summary>
        /// CREATE TEMP TABLE
        /// </summary>
        public static string CREATE_TEMP_TABLE
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        // Callers append the table name and column list, e.g. CREATE_TEMP_TABLE +
                        // "X (...)" gives "CREATE TABLE #X (...)" or "CREATE TEMPORARY TABLE X
                        // (...)".
                        return $"CREATE TABLE {TEMP_TABLE_PREFIX}";
                    }
                    case SQLEngineType.SQLite:
                    {
                        return $"CREATE TEMPORARY TABLE {TEMP_TABLE_PREFIX}";
                    }
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public static string IDENTITY
        {
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        return "int identity (1,1)";
                    }
                    case SQLEngineType.SQLite:
                    {
                        // In SQLite an INTEGER PRIMARY KEY column aliases the rowid and is
                        // numbered automatically. Because it is already the primary key,
                        // IDENTITY_PK_CONSTRAINT adds nothing for SQLite.
                        return "INTEGER PRIMARY KEY";
                    }
                    default:
                    {
                        throw new NotImplementedException();
                    }
                }
            }
        }

        /// <summary>
        /// The text starts with a comma so it can be appended after the last column definition.
        /// Example: ("T", "Id") gives ", CONSTRAINT PK_T PRIMARY KEY (Id)" on SQL Server and "" on
        /// SQLite, which would otherwise declare a second primary key.
        /// </summary>
        public static string IDENTITY_PK_CONSTRAINT(string tableName, string columnName)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                {
                    return $", CONSTRAINT PK_{tableName} PRIMARY KEY ({columnName})";
                }
                case SQLEngineType.SQLite:
                {
                    return "";
                }
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        #endregion

        #region MERGE
        /// <summary>
        /// MERGE AVAILABLE
        /// </summary>
        public static bool SupportsMerge
        {
            // Callers branch on this to choose between a MERGE statement and separate statements.
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                        return true;
                    case SQLEngineType.SQLite:
                        return false;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        #endregion

        #region Get Last Inserted ID
        /// <summary>
        /// SELECT LAST INSERTED ROW
        /// </summary>
        public static string SELECT_LAST_INSERTED_ROW
        {
            // Works together with OutputInsertedValue. On SQL Server the new id comes from an
            // OUTPUT INSERTED clause inside the INSERT. On SQLite it comes from a separate
            // last_insert_rowid() query placed after the INSERT in the same connection. Each
            // member returns empty on the other engine, so both can be spliced into one command
            // text.
            get
            {
                switch (SQLEngine)
                {
                    case SQLEngineType.SQLServer:
                    {
                        return string.Empty;
                    }
                    case SQLEngineType.SQLite:
                    {
                        return "SELECT last_insert_rowid();";
                    }
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public static string OutputInsertedValue(string columnName)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return $"OUTPUT INSERTED.{columnName}";
                case SQLEngineType.SQLite:
                    return string.Empty;
                default:
                    throw new NotImplementedException();
            }
        }
        #endregion

        #region IF Exists ... Then
        /// <summary>
        /// Depending on the environment the Build script will be run either against SQL Server, against SQLite or both
        /// For any SQL script the workstation developer needs to check could such script even be ran against both environments
        /// In addition Sqlite can't do certain statements.
        /// For examples
        /// Environment specific DDL/SQL Script: DROP CONSTRAINT IF EXISTS
        /// 
        /// Passing environment specific DDL as a string will cause the script to fail if it's ran in both SQL Server and SQLite.
        /// If you pass the DDL to IfSqlServer it will run correctly in SQL Server but not run in SQlite.
        /// </summary>
        public static string IfSqlServer(string sqlServerText)
        {
            // Returns empty on SQLite, so the statement disappears from concatenated script text
            // instead of failing there.
            return SQLEngine == SQLEngineType.SQLServer ? sqlServerText : string.Empty;
        }
        #endregion
        #endregion

        #region Methods to support Database Engine Switches

        /// <summary>
        /// Gets a Database connection object.
        /// </summary>
        public static DbConnection GetDbConnection(DbConnectionStringBuilder connectionString)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    // The builder is only rendered with ToString, so its settings must suit the
                    // engine in effect; use the matching Create method for the engine.
                    return new SqlConnection(connectionString.ToString());
                case SQLEngineType.SQLite:
                    return new SQLiteConnection(connectionString.ToString());
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a Database Command
        /// </summary>
        public static DbCommand GetDbCommand(string cmdText, DbConnection connection)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    // The "as" casts turn a connection of the other provider into null here rather
                    // than throwing.
                    return new SqlCommand(cmdText, connection as SqlConnection);
                case SQLEngineType.SQLite:
                    return new SQLiteCommand(cmdText, connection as SQLiteConnection);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a Database parameter
        /// </summary>
        public static DbParameter GetDbParameter(string parameterName, SqlDbType sqlType, object value)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    return new SqlParameter(parameterName, sqlType) { Value = value };
                case SQLEngineType.SQLite:
                    // Only the SQLite branch converts the type through GetDbType. A SqlDbType
                    // outside that list therefore works on SQL Server but throws
                    // NotSupportedException on SQLite.
                    return new SQLiteParameter(parameterName, GetDbType(sqlType)) { Value = value };
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Bit becomes Int32, so booleans are stored as 0 or 1 on SQLite. All four character types
        /// become DbType.String, so length and fixed width are not carried over.
        /// </summary>
        private static DbType GetDbType(SqlDbType sqlType)
        {
            switch (sqlType)
            {
                case SqlDbType.Bit:
                    return DbType.Int32;
                case SqlDbType.Date:
                    return DbType.Date;
                case SqlDbType.DateTime:
                    return DbType.DateTime;
                case SqlDbType.Float:
                    return DbType.Double;
                case SqlDbType.Decimal:
                    return DbType.Decimal;
                case SqlDbType.Int:
                    return DbType.Int32;
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                    return DbType.String;
                case SqlDbType.BigInt:
                    return DbType.Int64;
                default:
                    throw new NotSupportedException(string.Format("Type {0} is not supported", sqlType));
            }
        }

        /// <summary>
        /// Used by BulkInsert on each DataColumn's .NET type. Boolean becomes Int32 to match the
        /// Bit mapping. Any other type code, such as Int16 or Object (which covers Guid and byte
        /// arrays), throws.
        /// </summary>
        private static DbType GetDbType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int32:
                    return DbType.Int32;
                case TypeCode.Boolean:
                    return DbType.Int32;
                case TypeCode.String:
                    return DbType.String;
                case TypeCode.DateTime:
                    return DbType.DateTime;
                case TypeCode.Single:
                    return DbType.Single;
                case TypeCode.Decimal:
                    return DbType.Decimal;
                case TypeCode.Double:
                    return DbType.Double;
                case TypeCode.Int64:
                    return DbType.Int64;
                default:
                    throw new NotSupportedException(string.Format("Type {0} is not supported", type));
            }
        }

        /// <summary>
        /// Checks if a query in a command must return a non 0 value. (WHERE EXISTS IN SQLS SERVER)
        /// SQLS Server can do it on a bool but SQLite can't so we can't do just the command.
        /// </summary>
        public static bool CheckIfCommandReturnsNonZero(DbCommand command)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    // ExecuteScalar returns a boxed value that is unboxed with an exact cast. SQL
                    // Server int results arrive as Int32 and SQLite integers as Int64, hence the
                    // two casts. The query must yield one integer, because no row or a NULL makes
                    // the unboxing throw.
                    return (int)command.ExecuteScalar() != 0;
                case SQLEngineType.SQLite:
                    return (long)command.ExecuteScalar() != 0;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Bulk Insert a database table.
        /// The datatable provided will have to have column names that match the database table being targeted.
        /// </summary>
        /// <param name="dbConnection">Db Connection (Needs to be Open)</param>
        /// <param name="tableName">The Table we are inserting into</param>
        /// <param name="tableData">The data we are inserting.</param>
        public static void BulkInsert(DbConnection dbConnection, string tableName, DataTable tableData)
        {
            switch (SQLEngine)
            {
                case SQLEngineType.SQLServer:
                    {
                        // CheckConstraints makes the copy enforce table constraints, and the null
                        // transaction argument means no external transaction is passed. Columns
                        // are mapped by name, so the DataTable's column order need not match the
                        // table's.
                        using (var bulkCopy = new SqlBulkCopy(dbConnection as SqlConnection, SqlBulkCopyOptions.CheckConstraints, null))
                        {
                            bulkCopy.DestinationTableName = tableName;

                            foreach (DataColumn column in tableData.Columns)
                            {
                                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                            }

                            bulkCopy.WriteToServer(tableData);
                            break;
                        }
                    }
                case SQLEngineType.SQLite:
                {
                    //Knock off the # used to designate temp tables in sql server
                    tableName = tableName.Replace("#", "");
                    using (var bulk = new SQLiteBulkInsert(dbConnection as SQLiteConnection, tableName) { AllowBulkInsert = true })
                    {
                        // Parameters are registered in DataTable column order, and each row's
                        // ItemArray is passed in that same order, so values line up with their
                        // columns by position.
                        foreach (DataColumn column in tableData.Columns)
                        {
                            bulk.AddParameter(column.ColumnName, GetDbType(column.DataType));
                        }

                        foreach (DataRow dataRow in tableData.Rows)
                        {
                            bulk.Insert(dataRow.ItemArray);
                        }

                        bulk.Flush();
                    }

                    break;
                }
                default:
                {
                    throw new NotSupportedException();
                }
            }
        }

        public static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog)
        {
            // The two-argument form uses Windows integrated security and the four-argument form
            // uses a SQL login; both go through the private overload.
            return CreateSqlDatabaseConnectionString(dataSource, initialCatalog, null, null, true);
        }

        public static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog, string userId, string password)
        {
            return CreateSqlDatabaseConnectionString(dataSource, initialCatalog, userId, password, false);
        }

        private static DbConnectionStringBuilder CreateSqlDatabaseConnectionString(string dataSource, string initialCatalog, string userId, string password, bool useIntegratedSecurity)
        {
            // MultipleActiveResultSets lets more than one reader be open on one connection at a
            // time. A null user id is stored as an empty string.
            SqlConnectionStringBuilder result = new SqlConnectionStringBuilder
            {
                DataSource = dataSource,
                InitialCatalog = initialCatalog,
                UserID = userId ?? string.Empty,
                MultipleActiveResultSets = true
            };
            if (useIntegratedSecurity)
            {
                // With integrated security any password is cleared, so only the Windows identity
                // is used.
                result.Password = string.Empty;
                result.IntegratedSecurity = true;
            }
            else
            {
                result.Password = password;
                result.IntegratedSecurity = false;
            }
            return result;
        }

        /// <summary>
        /// Sqlite does not have instances, just a file based database that's located in a specific location depending on what machine its on.
        /// </summary>
        public static DbConnectionStringBuilder CreateSqliteFileDatabaseConnectionString(string fileName)
        {
            // The third argument is true only when fileName is exactly "Device", with a
            // case-sensitive comparison. The located path is then made absolute with
            // Path.GetFullPath.
            var device = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.DatabaseFile, FileName = fileName }, null, fileName.Equals("Device"));

            return new SQLiteConnectionStringBuilder
            {
                DataSource = Path.GetFullPath(device.FullPath),
                Version = 3,
                DateTimeKind = DateTimeKind.Utc,
                ForeignKeys = true,
                BusyTimeout = 2000
            };
        }

        public static DbConnectionStringBuilder CreateSqliteInMemoryDatabaseConnectionString()
        {
            var connectionString = new SQLiteConnectionStringBuilder()
            {
                FullUri = "file::memory:?cache=shared",
                Version = 3,
                DateTimeKind = DateTimeKind.Utc,
                ForeignKeys = true,
                BusyTimeout = 2000
            };

            // Opening the holding connection before returning keeps the database alive while
            // callers open and close their own connections.
            OpenInMemoryCache(connectionString);

            return connectionString;
        }

        public static void ClearInMemoryCache()
        {
            // If this was the last open connection to the shared in-memory database, closing it
            // discards the database and its data.
            mSQLiteMemoryCache?.Close();
        }

        /// <summary>
        /// SQLite In Memory DBs have to have a connection open continuosly while they are used or they get deleted. 
        /// See: https://www.sqlite.org/inmemorydb.html
        /// This method opens a connections for caching purposes.
        /// </summary>
        public static void OpenInMemoryCache(DbConnectionStringBuilder dbConnectionString)
        {
            // Closing first leaves at most one holding connection. If no other connection is open,
            // reopening with the same string therefore starts a fresh, empty database.
            ClearInMemoryCache();

            // Goes through GetDbConnection, so SQLEngine must already be SQLite, or a
            // SqlConnection would be created instead.
            mSQLiteMemoryCache = GetDbConnection(dbConnectionString);
            mSQLiteMemoryCache.Open();
        }

        /// <summary>
        /// Wrap a query in a transaction if not already in one
        /// </summary>
        public static string WrapQueryInTransaction(string queryString, bool commitTransaction = false)
        {
            // Inside an ambient System.Transactions scope the text is returned unchanged, so the
            // script does not open a second transaction of its own.
            if (Transaction.Current != null)
            {
                return queryString;
            }

            // BEGIN IMMEDIATE takes the SQLite write lock up front so later writes in the script
            // can't fail with a busy error. Without commitTransaction both engines roll back.
            string result = $"\r\n{(DalFactory.SQLEngine == SQLEngineType.SQLite ? "BEGIN IMMEDIATE" : "BEGIN TRANSACTION")};\r\n{queryString};\r\n{(commitTransaction ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION")}";

            // Example: "DELETE FROM T" on SQL Server with the default flag gives "\r\nBEGIN
            // TRANSACTION;\r\nDELETE FROM T;\r\nROLLBACK TRANSACTION", so the statement runs but
            // its effects are undone.
            return result;
        }
        #endregion
    }
}
