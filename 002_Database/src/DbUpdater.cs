/*
 * Brings an existing service or device database up to the current schema by running a fixed
 * sequence of update steps, most of which look for a table, column or constraint before changing
 * it, so an already-updated database skips them. DbUpdate drives the sequence and hands most steps
 * an open connection inside their own TransactionScope, or the raw connection string to steps that
 * open their own connections, such as SQLite rebuilds done with foreign keys switched off. The
 * service flag set at construction picks each step's branch. Every step appends timed lines to one
 * shared log, written once when DbUpdate ends or fails.
 */
namespace Database
{
    #region

    using System;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Transactions;
    using Common;
    using Database.Getters;
    using Database.TableFillers;
    using Database.Update;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    #endregion
    /// <summary>
    /// Runs the update sequence against one database, identified by the connection string builder
    /// and the service flag fixed at construction. The log StringBuilder and Stopwatch are replaced
    /// on each DbUpdate call, and every private step appends to them, so the steps are only usable
    /// through DbUpdate. Calling DbUpdate again on the same instance starts a fresh log and a fresh
    /// timer.
    /// </summary>
    public class DbUpdater
    {
        #region construction

        /// <summary>
        /// Only stores its two arguments and opens nothing. Every step later opens its own
        /// connection from this same builder instance, and the flag decides service or device
        /// branches for the whole run.
        /// </summary>
        public DbUpdater(
            DbConnectionStringBuilder dbConnectionString,
            bool isServiceDb)
        {
            mDbConnectionString = dbConnectionString;
            mIsServiceDb = isServiceDb;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Runs every step in a fixed order, oldest schema change first, because later steps rely
        /// on objects created by earlier ones; for example Update9_2_1_0 adds a foreign key on
        /// Tags.TrackingID, a column that only exists after the Tags rebuild in Update9_2_0_0. Each
        /// step commits on its own, so a failure partway leaves the earlier steps applied, and a
        /// rerun skips most of them through their existence checks before reaching the failed one
        /// again.
        /// </summary>
        public void DbUpdate()
        {
            // A new StringBuilder per call discards the log of any earlier run on this instance;
            // every step appends to this one and it is written out once, in the finally block
            // below.
            mLogs = new StringBuilder("Starting" + Environment.NewLine);
            mStopWatch = new Stopwatch();
            // Timing starts before the first step, so every ElapsedMilliseconds value in the log
            // is cumulative since this point rather than per step; entries at 120 and 450 mean the
            // step between them took about 330 ms.
            mStopWatch.Start();
            try
            {
                // Runs first so that a database lacking the baseline tables is rejected before any
                // step alters it; its exception ends the sequence at this line.
                this.TransactionWrapper(this.VerifyMinimumDB);
                this.TransactionWrapper(this.Update9_0_0_8);
                this.TransactionWrapper(this.Update9_0_0_9);
                this.TransactionWrapper(this.Update9_0_0_10);
                this.TransactionWrapper(this.Update9_0_0_11);
                this.TransactionWrapper(this.Update9_0_0_12);
                this.TransactionWrapper(this.Update9_0_0_15);
                this.TransactionWrapper(this.Update9_0_0_16);
                this.TransactionWrapper(this.Update9_0_2_1);
                this.TransactionWrapper(this.Update9_0_5_1);
                // Update9_0_6_0 takes the connection string rather than a connection because on a
                // device database it first runs a SQLite table rebuild on a separate connection
                // with foreign keys switched off, and only then opens its own transaction for the
                // remaining checks.
                this.DbStringWrapper(this.Update9_0_6_0);
                this.TransactionWrapper(this.Update9_1_1_0);
                // Update9_2_0_0, like Update9_3_7_0 below, wraps its shared changes in
                // TransactionWrapper itself and, on device databases, runs a SQLite rebuild
                // outside that transaction, so it needs the connection string too.
                this.DbStringWrapper(this.Update9_2_0_0);
                this.TransactionWrapper(this.Update9_2_1_0);
                this.TransactionWrapper(this.Update9_2_3_0);
                this.TransactionWrapper(this.Update9_2_5_0);
                this.TransactionWrapper(this.Update9_2_9_0);
                this.TransactionWrapper(this.Update9_2_14_0);
                this.TransactionWrapper(this.Update9_2_15_0);
                this.TransactionWrapper(this.Update9_2_27_0);
                this.TransactionWrapper(this.Update9_2_29_0);
                this.TransactionWrapper(this.Update9_2_31_0);
                this.TransactionWrapper(this.Update9_3_1_0);
                this.DbStringWrapper(this.Update9_3_7_0);
                this.TransactionWrapper(this.Update9_3_8_0);
                this.TransactionWrapper(this.Update9_3_13_0);
                this.TransactionWrapper(this.Update9_3_19_0);
                this.TransactionWrapper(this.Update9_4_7_0);
                this.TransactionWrapper(this.Update9_5_4_0);
                this.TransactionWrapper(this.Update9_5_5_0);
                this.TransactionWrapper(this.Update9_5_8_0);
                this.TransactionWrapper(this.Update9_6_4_0);
                this.TransactionWrapper(this.Update9_6_7_0);
                // Called without a wrapper because the step chooses its own: TransactionWrapper
                // for service databases, and DbStringWrapper with the foreign-key-disabled SQLite
                // rebuild for device databases.
                this.Update9_7_1_0();
                this.TransactionWrapper(this.Update9_7_12_0);
                this.TransactionWrapper(this.Update9_8_5);
                this.TransactionWrapper(this.Update9_9_1);
                this.TransactionWrapper(this.Update9_9_9);
                this.TransactionWrapper(this.Update9_10_2);
                this.TransactionWrapper(this.Update9_11_1);
                this.TransactionWrapper(this.Update9_11_3);
                this.TransactionWrapper(this.Update9_13_7);
                this.TransactionWrapper(this.Update9_14_1);
                this.TransactionWrapper(this.Update9_15_2);
                this.TransactionWrapper(this.Update9_15_6);
                this.TransactionWrapper(this.Update9_16_1);
                this.TransactionWrapper(this.Update9_17_1);
                this.TransactionWrapper(this.Update9_17_3);
                this.TransactionWrapper(this.Update9_18_1);
                // Unlike the versioned steps, this cleanup has no completion marker and runs on
                // every update; on service databases it does nothing.
                this.TransactionWrapper(this.RemoveOrphanedRoiFromDevices);
                // Runs on every update for service databases and catches and logs its own
                // exceptions, so a failure here does not stop Update_FillTables from running.
                this.DbStringWrapper(this.RemoveDeactivatedDevicePendingUpdates);
                // Runs last, after every schema step, so the tables it fills already carry all
                // columns the earlier steps add, such as StatusTypes.UndefinedState and
                // StatusTypes.IssueLockOut.
                this.TransactionWrapper(this.Update_FillTables);
                // Reached only when no step threw; the timestamp here is the total run time of the
                // whole sequence.
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Complete");
            }
            catch (Exception e)
            {
                // The full exception text goes into the accumulated log, right after the progress
                // line of the step that was running, so the written entry shows where the run
                // stopped.
                this.mLogs.AppendLine($"Error: {e}");
                // A bare throw keeps the original exception and stack trace for the caller; the
                // finally block still runs first and writes the log.
                throw;
            }
            finally
            {
                // Writes the whole run as one log entry, on success and on failure alike.
                Log.Write(this.mLogs.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Gives a step one freshly opened connection inside a new TransactionScope. The connection
        /// is opened after the scope exists, so a provider that enlists on open joins the ambient
        /// transaction. If the step throws, Complete is never called and disposing the scope rolls
        /// back that step's work; the exception then propagates to DbUpdate and stops the sequence.
        /// </summary>
        private void TransactionWrapper(Action<DbConnection> method)
        {
            using (var scope = new TransactionScope())
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(this.mDbConnectionString))
                {
                    dbConnection.Open();
                    method(dbConnection);
                }

                // Complete is reached only after the step returned normally and the connection was
                // disposed; the commit itself happens when the scope is disposed at the end of
                // this using block.
                scope.Complete();
            }
        }

        /// <summary>
        /// Passes the shared connection string builder straight through, with no connection and no
        /// transaction, leaving the step responsible for opening, enlisting and disposing every
        /// connection it uses.
        /// </summary>
        private void DbStringWrapper(Action<DbConnectionStringBuilder> method)
        {
            method.Invoke(this.mDbConnectionString);
        }

        /// <summary>
        /// The service parameters exist only in the service database. Event-log actions (joined by
        /// the event history report), status types and profile tasks are filled in both databases.
        /// </summary>
        private void Update_FillTables(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EventLogActions table");
            // EventLogActions is created here rather than in a versioned step, using the creation
            // script that TableCreation builds for the service or device target chosen by the
            // flag; when the table already exists it is left as it is.
            if (DbModificationHelper.DbTableExists("EventLogActions", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    new TableCreation(dbConnection, this.mIsServiceDb ? TableCreation.DatabaseTargets.Service : TableCreation.DatabaseTargets.Device).EventLogActionsTableCreateScript,
                    dbConnection);
            }
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): {nameof(EventLogActionsTableFiller.FillInEventLogActions)}");
            // Called on every update, whether or not the table was created just above.
            EventLogActionsTableFiller.FillInEventLogActions(dbConnection);
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): {nameof(ServiceParametersDb.ValidateServiceParameters)}");
                new ServiceParametersDb(dbConnection).ValidateServiceParameters();
            }
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): {nameof(StatusTypesTableFiller.CreateDefaultStatusTypes)}");
            // The status-type and profile fillers receive the service flag and the shared
            // StringBuilder, so anything they append appears inside this run's single log entry.
            StatusTypesTableFiller.CreateDefaultStatusTypes(dbConnection, this.mIsServiceDb, this.mLogs);
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): {nameof(ProfilesTableFiller.FillProfilesTableWithMissingTasks)}");
            ProfilesTableFiller.FillProfilesTableWithMissingTasks(dbConnection, this.mIsServiceDb, this.mLogs);
        }

        /// <summary>
        /// Throws a plain Exception when MinimumDbTablesExist returns false. The longer explanation
        /// goes into mLogs first, so it is written by DbUpdate's finally block even though the
        /// exception message itself is short.
        /// </summary>
        private void VerifyMinimumDB(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Verify minimum expected db");
            if (DbUpdater.MinimumDbTablesExist(dbConnection) == false)
            {
                this.mLogs.AppendLine("The minimum expected db table(s) do not exist.\r\n" +
                                      "This could be caused by improper db creation, external db modification, or db corruption.\r\n" +
                                      "Contact technical support for assistance.");

                throw new Exception("Missing minimum database table(s)");
            }
        }

        /// <summary>
        /// Public and static, so a caller can test a database without constructing a DbUpdater. The
        /// || chain stops at the first lookup that reports a missing table: a database with Tools
        /// but no Employees returns false without LocationsClosure being checked.
        /// </summary>
        public static bool MinimumDbTablesExist(DbConnection dbConnection)
        {
            // As of version 2 only three tables are guaranteed to exist in every release of the db.
            // This provides a method of validating safe entry into the update routines.
            // If any of these tables do not exist the db is corrupt.
            if (DbModificationHelper.DbTableExists("Tools", dbConnection) == false ||
                DbModificationHelper.DbTableExists("Employees", dbConnection) == false ||
                DbModificationHelper.DbTableExists("LocationsClosure", dbConnection) == false)
            {
                return false;
            }

            return true;
        }

        // 9.0.0.8 - MasterToolsParentChild is missing which causes on-boarding to fail for 8.6.5.0+ migrations to 9.0.0.6/7
        private void Update9_0_0_8(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check MasterToolsParentChild table exists");
            // Only creates the table when absent; an existing MasterToolsParentChild is left
            // untouched, whatever its columns.
            if (DbModificationHelper.DbTableExists("MasterToolsParentChild", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // The composite key (ParentId, ChildId) allows one row per pair of master tools,
                // and both ends must be existing MasterTools IDs. Update9_2_0_0 later replaces
                // this table with one that adds LocationGenericsId and drops the key.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterToolsParentChild]
                (
	                ParentId        int		        NOT NULL,
	                ChildId		    int		        NOT NULL,
                    MinQuantity     decimal(9,2)    NOT NULL,
                    ReloadQuantity  decimal(9,2),
	
	                CONSTRAINT PK_MasterToolsParentChild PRIMARY KEY (ParentId, ChildId),
	                CONSTRAINT FK_MasterToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES MasterTools(ID)
                )",
                    dbConnection);
            }
        }

        // 9.0.0.9 - Battery tables need IDENTITY to be set
        //           Battery updates into pending updates need to use 256x multiplication
        private void Update9_0_0_9(DbConnection dbConnection)
        {
            // The branch is chosen by the SQL engine, not by the service flag. On SQLite,
            // Batteries is dropped and recreated when UpsSlot is missing, so existing battery rows
            // are not carried over; the other engine path below adds the columns in place and
            // keeps its rows.
            if (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLite)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/UpsSlot column");
                if (DbModificationHelper.DbColumnExists("Batteries", "UpsSlot", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script (Drop/add Batteries table)");
                    // The drop comes first because the recreated table reuses the name Batteries.
                    DbModificationHelper.ExecuteSqlString("DROP TABLE Batteries", dbConnection);
                    // The recreated table includes BatteriesCheckState, which limits BatteryState
                    // to 0 through 3; Update9_7_1_0 later rebuilds the SQLite table without that
                    // check.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + @"[Batteries]
                        (
	                        SerialNumber		" + DalFactory.CHAR_CI(15) +@"	NOT NULL,
	                        Slot				int			NOT NULL,
                            UpsSlot             bit         NOT NULL,
	                        LocationID			int			NOT NULL,
	                        ChargeLevel			int			NOT NULL,
	                        ChargeCapacity		int			NOT NULL,
	                        BatteryState		int			NOT NULL,
	                        LastUpdatedTime		datetime	NOT NULL,
                            ManufacturingDate   datetime    NOT NULL,
                            TemperatureDegF     float       NOT NULL,
	
	                        CONSTRAINT PK_Batteries PRIMARY KEY (SerialNumber),
	                        CONSTRAINT FK_Batteries_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                        CONSTRAINT BatteriesCheckSlotUps CHECK (Slot > 0),
	                        CONSTRAINT BatteriesCheckState CHECK
	                        (
		                        BatteryState >= 0 AND BatteryState <= 3
	                        )
                        )",
                        dbConnection);
                }
            }
            else
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/ManufacturingDate column");
                // Each of the three columns is checked and added on its own, so a database that
                // already has some of them only receives the missing ones.
                if (DbModificationHelper.DbColumnExists("Batteries", "ManufacturingDate", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // NOT NULL with a default constraint lets the column be added to a table that
                    // already has rows: each existing battery receives 01/01/2000.
                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE Batteries ADD ManufacturingDate DateTime NOT NULL CONSTRAINT DF_Batteries_ManfDate DEFAULT '01/01/2000'",
                        dbConnection);
                }

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/TemperatureDegF column");
                if (DbModificationHelper.DbColumnExists("Batteries", "TemperatureDegF", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // Existing battery rows receive 0 through the named default.
                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE Batteries ADD TemperatureDegF float NOT NULL CONSTRAINT DF_Batteries_Temp DEFAULT 0",
                        dbConnection);
                }

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/UpsSlot column");
                // Adding UpsSlot is paired with replacing the BatteriesCheckSlot constraint by
                // BatteriesCheckSlotUps, so the constraint swap happens exactly once, on the run
                // that adds the column.
                if (DbModificationHelper.DbColumnExists("Batteries", "UpsSlot", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE Batteries ADD UpsSlot bit NOT NULL DEFAULT 0",
                        dbConnection);

                    // Dropping by name fails if BatteriesCheckSlot is not present, and the
                    // exception ends the step before Complete is called.
                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE Batteries DROP CONSTRAINT BatteriesCheckSlot",
                        dbConnection);

                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE Batteries ADD CONSTRAINT BatteriesCheckSlotUps CHECK(Slot > 0)",
                        dbConnection);
                }
            }

            // Runs on every update, unguarded. Only values below 32 change: 20 becomes 3200, 23
            // becomes 4736 and any other value is multiplied by 256, so 5 becomes 1280. Converted
            // values from 1 to 31 all land at 256 or above, so a second run leaves them alone, and
            // 0 stays 0.
            DbModificationHelper.ExecuteSqlString(
                @"UPDATE PendingUpdates SET UpdateType = 
                    CASE WHEN UpdateType = 20 THEN 3200
                         WHEN UpdateType = 23 THEN 4736
                         ELSE UpdateType * 256
                    END
                    WHERE UpdateType < 32",
                dbConnection);
        }

        // 9.0.0.10 - Removing majority of SDS from Tool Control System
        private void Update9_0_0_10(DbConnection dbConnection)
        {
            // All three changes apply to device databases only; a service database passes through
            // this step without any statement.
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check if PocketSignatures table exists");
                if (DbModificationHelper.DbTableExists("PocketSignatures", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // PocketID is both primary key and foreign key to Pockets, so each pocket has
                    // at most one signature row.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + @"[PocketSignatures]
                (
	                PocketID	    int				NOT NULL,
	                TimeUpdated	    datetime		NOT NULL,
                    TrainingType    int             NOT NULL,
	                Signature		" + DalFactory.NVARCHAR_MAX() +@"	NOT NULL,
	
	                CONSTRAINT PK_PocketID PRIMARY KEY (PocketID),
                    CONSTRAINT FK_PocketSignatures_Pockets FOREIGN KEY (PocketID) REFERENCES Pockets(ID)
                )",
                        dbConnection);
                }

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check for legacy Colors table exists");
                // Unlike most checks this branch runs when the table is present: the legacy Colors
                // table has its rows deleted and is then dropped, so later runs find nothing and
                // skip it.
                if (DbModificationHelper.DbTableExists("Colors", dbConnection))
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "DELETE FROM Colors",
                        dbConnection);
                    DbModificationHelper.ExecuteSqlString(
                        "DROP TABLE Colors",
                        dbConnection);
                }

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check for legacy Regions table exists");
                // Same removal as for Colors, applied to the Regions table.
                if (DbModificationHelper.DbTableExists("Regions", dbConnection))
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "DELETE FROM Regions",
                        dbConnection);
                    DbModificationHelper.ExecuteSqlString(
                        "DROP TABLE Regions",
                        dbConnection);
                }
            }
        }

        // 9.0.0.11 - Tags tables need FK indexes setup
        // 9.0.0.11 - Auto-launch training if no training data exists
        // 9.0.0.11 - Bad scans also need to be recorded to the service db
        private void Update9_0_0_11(DbConnection dbConnection)
        {
            // Runs on both database kinds. Each call names the index and its filtered target, so
            // each index covers only rows where that column is not NULL.
            DbModificationHelper.CreateIndexIfNotExists("IDX_Tags_ToolID", "Tags(ToolID) WHERE ToolID IS NOT NULL", dbConnection);
            DbModificationHelper.CreateIndexIfNotExists("IDX_Tags_MasterToolID", "Tags(MasterToolID) WHERE MasterToolID IS NOT NULL", dbConnection);
            DbModificationHelper.CreateIndexIfNotExists("IDX_Tags_LocationID", "Tags(LocationID) WHERE LocationID IS NOT NULL", dbConnection);

            // DrawerData is created on device databases only.
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check if DrawerData table exists");
                if (DbModificationHelper.DbTableExists("DrawerData", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // DrawerNumber is the key, giving one row per drawer; every date column is NOT
                    // NULL without a default, so each insert must supply all of them.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + @"[DrawerData]
                    (
	                    DrawerNumber                    int			NOT NULL,
	                    ValidCameraTraining	            bit     	NOT NULL,
                        CameraTrainingDateTime          datetime    NOT NULL,
                        ValidSignatureTraining	        bit         NOT NULL,
                        FullSignatureTrainingDateTime   datetime    NOT NULL,
                        HasIndividualSignatureTraining  bit         NOT NULL,
                        IndividualSignatureTrainingDateTime datetime   NOT NULL,

	                    CONSTRAINT PK_DrawerData PRIMARY KEY (DrawerNumber)
                    )",
                        dbConnection);
                }
            }
        }

        // 9.0.0.12 - Inventory 2511719 - Add BadScan columns back to the DrawerData table
        private void Update9_0_0_12(DbConnection dbConnection)
        {
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check DrawerData/BadScan column");
                // BadScan and BadScanDateTime are checked separately; existing DrawerData rows get
                // 0 and 2000-01-01 through the defaults.
                if (DbModificationHelper.DbColumnExists("DrawerData", "BadScan", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "ALTER TABLE DrawerData ADD BadScan bit NOT NULL DEFAULT 0",
                        dbConnection);
                }

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check DrawerData/BadScanDateTime column");
                if (DbModificationHelper.DbColumnExists("DrawerData", "BadScanDateTime", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "ALTER TABLE DrawerData ADD BadScanDateTime datetime NOT NULL DEFAULT '2000-01-01'",
                        dbConnection);
                }
            }
        }

        // 9.0.0.15 - detect and clear duplicate audits from service db
        private void Update9_0_0_15(DbConnection dbConnection)
        {
            // Sessions is created only in service databases, keyed by location and session number
            // and tied to Locations.
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Sessions table");
                if (DbModificationHelper.DbTableExists("Sessions", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + @"[Sessions]
                        (
                            LocationID      int NOT NULL,
                            SessionID       int NOT NULL,
                            SerialNumber	" + DalFactory.CHAR_CI(8) +@" NOT NULL,
                            EndTimeString   " + DalFactory.CHAR_CI(14) +@" NOT NULL,
            
                            CONSTRAINT PK_Sessions PRIMARY KEY (LocationID, SessionID),
                            CONSTRAINT FK_Sessions_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID)
                        )",
                        dbConnection);
                }
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EventLog/SessionID column");
            // The two EventLog columns are added on both database kinds and are nullable without
            // defaults, so existing rows hold NULL in both.
            if (DbModificationHelper.DbColumnExists("EventLog", "SessionID", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE EventLog ADD SessionID int",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EventLog/DeviceID column");
            if (DbModificationHelper.DbColumnExists("EventLog", "DeviceID", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE EventLog ADD DeviceID int",
                    dbConnection);
            }
        }

        // 9.0.0.16 - Only business applications want undefined tool state (not pockets)
        private void Update9_0_0_16(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check StatusTypes/UndefinedState column");
            // Existing status types get UndefinedState 0 through the default.
            if (DbModificationHelper.DbColumnExists("StatusTypes", "UndefinedState", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE StatusTypes ADD UndefinedState bit NOT NULL DEFAULT 0",
                    dbConnection);
            }
        }

        /// <summary>
        /// Creates AuditTypes and its three link tables, each only when absent. AuditTypes is
        /// created first because every link table has a foreign key to it.
        /// </summary>
        private void Update9_0_2_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes table");
            if (DbModificationHelper.DbTableExists("AuditTypes", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // ID is an IDENTITY column only on the service database; on a device database each
                // insert must supply the ID. Names must be unique and non-empty, so inserting an
                // empty name or a second row named X fails.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes]
                        (
	                        ID				    int		" + (this.mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                            Name                " + DalFactory.NVARCHAR_CI(255)+@"	NOT NULL,
                            CustomTextID	    int		NOT NULL,
                            ConfirmationType	int		NOT NULL,
                            ToolType            int		NOT NULL,
                            DualUser            bit     NOT NULL,
            
	                        CONSTRAINT PK_AuditTypes PRIMARY KEY (ID),
                            CONSTRAINT FK_AuditTypes_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID),
	                        CONSTRAINT UQ_AuditTypes_Name	UNIQUE (Name),
                            CONSTRAINT CheckAuditTypesName CHECK (Name <> '')
                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes_Locations table");
            if (DbModificationHelper.DbTableExists("AuditTypes_Locations", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Each link table uses its pair of IDs as primary key, so a given audit type is
                // linked to a given location, status type or maintenance type at most once.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_Locations]
                    (
                        AuditTypeID int		NOT NULL,
                        LocationID  int		NOT NULL,
            
	                    CONSTRAINT PK_AuditTypes_Locations PRIMARY KEY (AuditTypeID, LocationID),
	                    CONSTRAINT FK_AuditTypes_Locations_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	                    CONSTRAINT FK_AuditTypes_Locations_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID)
                    )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes_StatusTypes table");
            if (DbModificationHelper.DbTableExists("AuditTypes_StatusTypes", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_StatusTypes]
                    (
                        AuditTypeID     int		NOT NULL,
                        StatusTypeID    int		NOT NULL,
            
	                    CONSTRAINT PK_AuditTypes_StatusTypes PRIMARY KEY (AuditTypeID, StatusTypeID),
	                    CONSTRAINT FK_AuditTypes_StatusTypes_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	                    CONSTRAINT FK_AuditTypes_StatusTypes_StatusTypes FOREIGN KEY (StatusTypeID) REFERENCES StatusTypes(ID)
                    )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes_MaintenanceTypes table");
            if (DbModificationHelper.DbTableExists("AuditTypes_MaintenanceTypes", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_MaintenanceTypes]
                    (
                        AuditTypeID          int		NOT NULL,
                        MaintenanceTypeID    int		NOT NULL,
            
	                    CONSTRAINT PK_AuditTypes_MaintenanceTypes PRIMARY KEY (AuditTypeID, MaintenanceTypeID),
	                    CONSTRAINT FK_AuditTypes_MaintenanceTypes_AuditTypes FOREIGN KEY (AuditTypeID) REFERENCES AuditTypes(ID),
	                    CONSTRAINT FK_AuditTypes_MaintenanceTypes_MaintenanceTypes FOREIGN KEY (MaintenanceTypeID) REFERENCES MaintenanceTypes(ID)
                    )",
                    dbConnection);
            }
        }

        // 9.0.0.16 - Drop Edit Windows
        private void Update9_0_5_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/RequireEmployeeSignature column");
            // The named default DEF_RequireEmployeeSignature gives every existing Configs row 0.
            if (DbModificationHelper.DbColumnExists("Configs", "RequireEmployeeSignature", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"
ALTER TABLE Configs 
    ADD RequireEmployeeSignature bit NOT NULL
    CONSTRAINT DEF_RequireEmployeeSignature DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.0.0.16 - Sort and validate Parameters
        private void Update9_0_6_0(DbConnectionStringBuilder dbConnectionString)
        {
            // This log line is written before either branch, so it precedes both the SQLite
            // rebuild on device databases and the column check on service databases.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Devices/DetectionTolerance column");

            // On device databases the SQLite rebuild runs first, on its own connection and outside
            // the TransactionScope opened below; it has its own transaction and completion check,
            // and if it throws, the ToolQuantityMonitors check never runs.
            if (!this.mIsServiceDb)
            {
                this.CheckDetectionToleranceUpdateSQLITE(dbConnectionString);
            }

            // Everything after the SQLite rebuild shares one scope and one connection, so the
            // service tolerance changes, the Tokens replacement and the ToolQuantityMonitors table
            // commit or roll back together.
            using (var scope = new TransactionScope())
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();

                    if (this.mIsServiceDb)
                    {
                        // Runs before the Tokens block within the same transaction; both are
                        // service-only.
                        this.CheckDetectionToleranceUpdateSQL(dbConnection);
                    }

                    if (this.mIsServiceDb)
                    {
                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check for obsolete Tokens table");
                        // The Tokens table is dropped whenever present and EmployeeTokens is
                        // created when absent; the two checks are independent, so a database with
                        // neither table only gains EmployeeTokens.
                        if (DbModificationHelper.DbTableExists("Tokens", dbConnection))
                        {
                            this.mLogs.AppendLine("Executing script");
                            DbModificationHelper.ExecuteSqlString(
                                "DROP TABLE " + DalFactory.SCHEMA + "[Tokens]",
                                dbConnection);
                        }

                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EmployeeTokens table");
                        if (DbModificationHelper.DbTableExists("EmployeeTokens", dbConnection) == false)
                        {
                            this.mLogs.AppendLine("Executing script");
                            // One token row per employee, keyed and foreign-keyed by EmployeeID;
                            // the three bigint columns are NOT NULL with no defaults.
                            DbModificationHelper.ExecuteSqlString(
                                @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeTokens]
                        (
	                        EmployeeID			int						NOT NULL,
	                        IssuedAt			bigint					NOT NULL,
	                        NotBefore			bigint					NOT NULL,
	                        Expires 			bigint					NOT NULL,
	
	                        CONSTRAINT PK_EmployeeTokens PRIMARY KEY (EmployeeID),
	                        CONSTRAINT FK_EmployeeTokens_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
                        )",
                                dbConnection);
                        }
                    }

                    this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolQuantityMonitors table");
                    // Created on both database kinds. The key (LocationID, MasterToolID) allows
                    // one set of quantity limits per master tool at each location, and all four
                    // limit columns may be NULL.
                    if (DbModificationHelper.DbTableExists("ToolQuantityMonitors", dbConnection) == false)
                    {
                        this.mLogs.AppendLine(
                            "Adding ToolQuantityMonitors table");
                        DbModificationHelper.ExecuteSqlString(
                            @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolQuantityMonitors]
                    (
	                LocationID	    int	NOT NULL,
	                MasterToolID	int	NOT NULL,
	                Minimum			decimal(9,2),
                    Maximum			decimal(9,2),
                    ReorderPoint	decimal(9,2),
                    ReorderQuantity	decimal(9,2),
	
	                CONSTRAINT PK_ToolQuantityMonitors PRIMARY KEY (LocationID, MasterToolID),
	                CONSTRAINT FK_ToolQuantityMonitors_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                CONSTRAINT FK_ToolQuantityMonitors_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID)
                    )",
                            dbConnection);
                    }
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Service-database path. A missing DetectionTolerance column is the marker for the whole
        /// block, so the column is added last: if any earlier statement fails, the transaction
        /// rolls back and the next run repeats every statement.
        /// </summary>
        private void CheckDetectionToleranceUpdateSQL(DbConnection dbConnection)
        {
            if (DbModificationHelper.DbColumnExists("Devices", "DetectionTolerance", dbConnection) == false)
            {
                this.mLogs.AppendLine("Clearing obsolete pocket tolerance values");
                // Every pocket tolerance is set to NULL before the new constraint is added, and
                // NULL passes it, so no existing row can block the -10 to 10 range; a stored 25 is
                // cleared rather than rejected, and so is every in-range value.
                DbModificationHelper.ExecuteSqlString(
                    "UPDATE Pockets SET Tolerance = NULL",
                    dbConnection);

                this.mLogs.AppendLine("Dropping obsolete pocket tolerance constraint");
                // The old constraint is dropped before a new one with the same name is added,
                // since a constraint name cannot be in use twice.
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE Pockets DROP CONSTRAINT CheckPocketsTolerance",
                    dbConnection);

                this.mLogs.AppendLine("Adding new pocket tolerance constraint");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Pockets ADD CONSTRAINT 
CheckPocketsTolerance CHECK (Tolerance IS NULL OR (Tolerance >= -10 AND Tolerance <= 10))",
                    dbConnection);

                this.mLogs.AppendLine("Clearing obsolete MasterTools tolerance values");
                // Same clearing, drop and re-add as for Pockets, applied to
                // MasterTools.DefaultTolerance.
                DbModificationHelper.ExecuteSqlString(
                    "UPDATE MasterTools SET DefaultTolerance = NULL",
                    dbConnection);

                this.mLogs.AppendLine("Dropping obsolete MasterTools tolerance constraint");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE MasterTools DROP CONSTRAINT CheckMasterToolsDefaultTolerance ",
                    dbConnection);

                this.mLogs.AppendLine("Adding new MasterTools tolerance constraint");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE MasterTools ADD CONSTRAINT 
CheckMasterToolsDefaultTolerance CHECK (DefaultTolerance IS NULL OR (DefaultTolerance >= -10 AND DefaultTolerance <= 10))",
                    dbConnection);

                this.mLogs.AppendLine("Adding devices DetectionTolerance column");
                // DetectionTolerance is NOT NULL with default 0, so existing devices get 0, which
                // lies inside the -10 to 10 check added with it.
                DbModificationHelper.ExecuteSqlString(
                    @"
ALTER TABLE Devices ADD DetectionTolerance int NOT NULL
CONSTRAINT DetectionTolerance DEFAULT 0,
CONSTRAINT CheckDeviceDetectionTolerance 
 CHECK (DetectionTolerance >= -10 AND DetectionTolerance <= 10)",
                    dbConnection);
            }
        }

        /// <summary>
        /// Device-database path of the same change. The completion check is true once Devices has
        /// DetectionTolerance, and then nothing runs. Otherwise, since SQLite's ALTER TABLE cannot
        /// add or drop CHECK constraints, MasterTools and Pockets are rebuilt with the tolerance
        /// range checks, the DefaultTolerance parameter row is deleted and the column is added
        /// last, all in one transaction.
        /// </summary>
        private void CheckDetectionToleranceUpdateSQLITE(DbConnectionStringBuilder dbConnectionString)
        {
            this.ExecuteSqliteWithForeignKeysDisabled(
                dbConnectionString,
                (dbConnection) => DbModificationHelper.DbColumnExists("Devices", "DetectionTolerance", dbConnection),
                (dbConnection) =>
                    {
                        // MasterTools is rebuilt before Pockets; with foreign keys off, dropping
                        // MasterTools does not trip the Pockets references to it.
                        this.UpdateMasterToolsTableWithNewConstraintSQLITE(dbConnection);

                        this.UpdatePocketsTableWithNewConstraintSQLITE(dbConnection);

                        // Deletes only the Parameters row whose Name is exactly DefaultTolerance;
                        // finding no such row is not an error.
                        DbModificationHelper.ExecuteSqlString("DELETE FROM Parameters WHERE Name = 'DefaultTolerance'", dbConnection);

                        this.mLogs.AppendLine("Adding devices DetectionTolerance column");
                        // SQLite accepts a NOT NULL added column here because it carries a
                        // non-null default; existing devices get 0.
                        DbModificationHelper.ExecuteSqlString(
                            @"
                    ALTER TABLE Devices ADD DetectionTolerance int NOT NULL 
                    DEFAULT 0
                    CHECK (DetectionTolerance >= -10 AND DetectionTolerance <= 10)",
                            dbConnection);
                    });
        }

        /// <summary>
        /// Copy-and-swap rebuild: create MasterToolsNEW with the new DefaultTolerance check, copy
        /// every row, drop the old table and rename. SQLite identifiers are case-insensitive, so
        /// MasterToolsNEW and MasterToolsNew name the same table.
        /// </summary>
        private void UpdateMasterToolsTableWithNewConstraintSQLITE(DbConnection dbConnection)
        {
            DbModificationHelper.ExecuteSqlString(
                $@"CREATE TABLE {DalFactory.SCHEMA}[MasterToolsNEW]
                    (
	                ID					int,
	                Deactivated			bit				NOT NULL,
	                PartNumber			{DalFactory.NVARCHAR_CI(255)}	NOT NULL,
	                Description			{DalFactory.NVARCHAR_CI(255)}	NOT NULL,
                    IssueBehavior		int				NOT NULL,
	                ImageUpdated		datetime,
	                IssueUnit			int,
	                ReturnVerify		int,
	                IssueVerify			int,
                    DefaultTolerance    int,
	
	                CONSTRAINT PK_MasterTools PRIMARY KEY (ID),
	                CONSTRAINT FK_MasterTools_Units FOREIGN KEY (IssueUnit) REFERENCES Units(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Return FOREIGN KEY (ReturnVerify) REFERENCES Verifications(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Issue FOREIGN KEY (IssueVerify) REFERENCES Verifications(ID),
                    CONSTRAINT CheckMasterToolsPartNumber CHECK (PartNumber <> ''),
                    CONSTRAINT CheckMasterToolsDescription CHECK (Description <> ''),
                    CONSTRAINT CheckMasterToolsDefaultTolerance CHECK (DefaultTolerance IS NULL OR 
                        (DefaultTolerance >= -10 AND DefaultTolerance <= 10))
                )",
                dbConnection);

            // Tolerance values are not carried over: every master tool ends up with a NULL
            // DefaultTolerance, which always satisfies the new check.
            DbModificationHelper.ExecuteSqlString(
                @"INSERT INTO MasterToolsNew(
                    Id, Deactivated, PartNumber, Description, IssueBehavior,
	                ImageUpdated, IssueUnit, ReturnVerify, IssueVerify, DefaultTolerance)
            SELECT 
                    Id, Deactivated, PartNumber, Description, IssueBehavior,
	                ImageUpdated, IssueUnit, ReturnVerify, IssueVerify, null
            FROM MasterTools",
                dbConnection);

            // The drop must precede the rename because the new table takes the old name.
            DbModificationHelper.ExecuteSqlString("DROP TABLE MasterTools;", dbConnection);
            DbModificationHelper.ExecuteSqlString("ALTER TABLE MasterToolsNew RENAME TO MasterTools;", dbConnection);
        }
        /// <summary>
        /// Same copy-and-swap as for MasterTools, applied to Pockets: Tolerance is reset to NULL
        /// for every row and the other seven columns are copied unchanged.
        /// </summary>
        private void UpdatePocketsTableWithNewConstraintSQLITE(DbConnection dbConnection)
        {
            DbModificationHelper.ExecuteSqlString(
                $@"CREATE TABLE {DalFactory.SCHEMA}[PocketsNEW]
                (
	                ID					int		        NOT NULL,
	                LocationID          int             NOT NULL,
                    Drawer              int             NOT NULL,
                    Tolerance           int,
                    ROIID               int             NOT NULL,
                    MasterToolID        int             NOT NULL,
                    FoamFilePartNumber  {DalFactory.NVARCHAR_CI(255)}   NOT NULL,
                    FoamFileSNumber     int,
	
                    CONSTRAINT PK_Pockets PRIMARY KEY (ID),
                    CONSTRAINT FK_Pockets_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_Pockets_ROIs FOREIGN KEY (ROIID) REFERENCES ROIs(ID),
	                CONSTRAINT FK_Pockets_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
                    CONSTRAINT CheckPocketsTolerance CHECK (Tolerance IS NULL OR 
                        (Tolerance >= -10 AND Tolerance <= 10))
                )",
                dbConnection);

            DbModificationHelper.ExecuteSqlString(
                @"INSERT INTO PocketsNEW(Id, LocationID, Drawer, Tolerance, ROIID, MasterToolID, FoamFilePartNumber, FoamFileSNumber)
            SELECT Id, LocationID, Drawer, null, ROIID, MasterToolID, FoamFilePartNumber, FoamFileSNumber
            FROM Pockets",
                dbConnection);
            DbModificationHelper.ExecuteSqlString("DROP TABLE Pockets;", dbConnection);
            DbModificationHelper.ExecuteSqlString("ALTER TABLE PocketsNew RENAME TO Pockets;", dbConnection);
        }

        private void Update9_1_1_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Verifications/DualUserVerify column");
            // Existing verifications get DualUserVerify 0 through the named default.
            if (DbModificationHelper.DbColumnExists("Verifications", "DualUserVerify", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"
                    ALTER TABLE Verifications 
                    ADD DualUserVerify bit NOT NULL
                    CONSTRAINT DEF_Verifications_DualUserVerify DEFAULT 0",
                    dbConnection);
            }
        }

        // As of Inventory 2851251 and Service 2880 this method is concluded
        // 9.2.0.0 - Remove ToolID PK from IssuedTools table
        // 9.2.0.0 - Generic issues must have referenced tools for reporting purposes
        // 9.2.0.0 - Services - Separate Tag and Tools Primary Keys
        private void Update9_2_0_0(DbConnectionStringBuilder dbConnectionString)
        {
            // The shared changes run in one transaction on both database kinds. Each check guards
            // only its own change, so a partly updated database receives just the parts still
            // missing.
            this.TransactionWrapper(
                dbConnection =>
                    {
                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check IssuedTools/ID column");
                        // The branch runs while IssuedTools still has an ID column; the rebuilt
                        // table has none, so after a successful run this check is false.
                        if (DbModificationHelper.DbColumnExists("IssuedTools", "ID", dbConnection))
                        {
                            this.mLogs.AppendLine("Executing script");
                            this.RemapIssuedToolsTableOneToOne(dbConnection);
                        }

                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check MasterToolsParentChild/LocationGenericsId column");
                        // Both parent-child checks look for LocationGenericsId, the column their
                        // rebuilds add, so each rebuild runs once.
                        if (DbModificationHelper.DbColumnExists("MasterToolsParentChild", "LocationGenericsId", dbConnection) == false)
                        {
                            this.mLogs.AppendLine("Executing script");
                            this.MasterToolsParentChildTableAddLocationGenerics(dbConnection);
                        }

                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolsParentChild/LocationGenericsId column");
                        if (DbModificationHelper.DbColumnExists("ToolsParentChild", "LocationGenericsId", dbConnection) == false)
                        {
                            this.mLogs.AppendLine("Executing script");
                            this.ToolsParentChildTableAddLocationGenerics(dbConnection);
                        }

                        if (this.mIsServiceDb)
                        {
                            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check LocationGenerics/Deactivated column");
                            // Service databases convert LocationGenerics in place: the branch runs
                            // while Deactivated still exists and ends by dropping it.
                            if (DbModificationHelper.DbColumnExists("LocationGenerics", "Deactivated", dbConnection))
                            {
                                this.mLogs.AppendLine("Executing script");
                                // Adding Types with a named default gives every existing row 0
                                // before the UPDATE below sets the active ones.
                                DbModificationHelper.ExecuteSqlString(
                                    @"
                            ALTER TABLE LocationGenerics 
                            ADD Types int NOT NULL
                            CONSTRAINT DEF_LocationGenerics_Types DEFAULT 0;
                            ",
                                    dbConnection);
                                // Sent as a separate statement after the ADD, so the batch that
                                // references Types is compiled once the column exists. Rows with
                                // Deactivated 0 become LocationGenericTypes.All and rows with
                                // Deactivated 1 keep 0; Deactivated is then dropped, so this
                                // branch cannot run twice.
                                DbModificationHelper.ExecuteSqlString(
                                    $@"
                            UPDATE LocationGenerics
                            SET Types = {(int)LocationGenericTypes.All}
                            WHERE Deactivated = 0;

                            ALTER TABLE LocationGenerics DROP COLUMN Deactivated;
                            ",
                                    dbConnection);
                            }
                        }


                        this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Tags/TrackingID column");
                        // TrackingID is the marker for the Tags rebuild, which also gives Tags a
                        // 256-character Tag key.
                        if (DbModificationHelper.DbColumnExists("Tags", "TrackingID", dbConnection) == false)
                        {
                            this.mLogs.AppendLine("Executing script");
                            this.AddTagsColumnTrackingIdAndExpandPrimaryKeyMaxSize(dbConnection);
                        }
                    });

            // The device LocationGenerics rebuild runs after the transaction above has committed,
            // on its own connection with foreign keys off, because IssuedTools and both
            // parent-child tables reference LocationGenerics.
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check LocationGenerics/Deactivated column");
                this.LocationGenericsTableModificationSQLITE(dbConnectionString);
            }
        }

        /// <summary>
        /// Rebuilds IssuedTools keyed by ToolID alone and adds LoggingToolID, after removing every
        /// row whose IssueBehavior is Device. On device databases those rows are read into memory
        /// first and, after the rebuild, re-created one by one against new zero-quantity tools; on
        /// service databases they are deleted outright.
        /// </summary>
        private void RemapIssuedToolsTableOneToOne(DbConnection dbConnection)
        {
            // Stays null on service databases, which makes the re-creation loop at the end skip.
            System.Collections.Generic.List<WcfIssuedTool> maintenanceBorrows = null;
            if (this.mIsServiceDb)
            {
                DbModificationHelper.ExecuteSqlString(
                    $@"DELETE it FROM IssuedTools it WHERE it.IssueBehavior = {(int)IssueBehavior.Device}",
                    dbConnection);

                // Constraint names must be unique within the schema, so each old name is dropped
                // before IssuedToolsNEW defines it again.
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT PK_IssuedTools",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT FK_IssuedTools_Tools",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT FK_IssuedTools_Employees",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT FK_IssuedTools_Locations",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT FK_IssuedTools_LocationGenerics",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT CheckIssueBehavior",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE IssuedTools DROP CONSTRAINT CheckQuantity",
                    dbConnection);
            }
            else
            {
                // The Device-behavior rows are read before the DELETE below removes them; this
                // list is the only copy that reaches the re-creation loop.
                var issuedToolDb = new IssuedToolDb(dbConnection);
                maintenanceBorrows = issuedToolDb.GetListOfByIssueBehavior(IssueBehavior.Device, true);

                DbModificationHelper.ExecuteSqlString(
                    $@"DELETE FROM IssuedTools WHERE IssueBehavior = {(int)IssueBehavior.Device}",
                    dbConnection);
            }

            // The checks reject IssueBehavior 2 outright and allow a Quantity other than 1 only
            // when IssueBehavior is 3 and Quantity is positive: Quantity 2.5 with IssueBehavior 1
            // is rejected, while 2.5 with IssueBehavior 3 passes.
            DbModificationHelper.ExecuteSqlString(
                 $@"CREATE TABLE {DalFactory.SCHEMA}[IssuedToolsNEW]
                    (
	                    ToolID				int				NOT NULL,
                        LoggingToolID       int             NOT NULL,
	                    EmployeeID			int				NOT NULL,
	                    LocationID			int,
	                    GenericID			int,
	                    WorkOrder			{DalFactory.NVARCHAR_CI(50)},
	                    IssuedTime			datetime		NOT NULL,
	                    InTransit			bit				NOT NULL,
	                    Quantity			decimal(9,2)    NOT NULL,
	                    IssueBehavior		int				NOT NULL,
	
                        CONSTRAINT PK_IssuedTools PRIMARY KEY (ToolID),
                        CONSTRAINT FK_IssuedTools_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                        CONSTRAINT FK_IssuedTools_Tools_Log FOREIGN KEY (LoggingToolID) REFERENCES Tools(ID),
	                    CONSTRAINT FK_IssuedTools_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
	                    CONSTRAINT FK_IssuedTools_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                    CONSTRAINT FK_IssuedTools_LocationGenerics FOREIGN KEY (GenericID) REFERENCES LocationGenerics(ID),
                        CONSTRAINT CheckIssueBehavior CHECK (IssueBehavior <> 2),
                        CONSTRAINT CheckQuantity CHECK ((Quantity = 1) 
                                OR ((IssueBehavior = 3) 
                                        AND (Quantity > 0)))
                    );",
                dbConnection);

            // LoggingToolID starts equal to ToolID for every copied row. Because ToolID is now the
            // primary key, the INSERT fails if two remaining rows share a ToolID, and the step
            // rolls back.
            DbModificationHelper.ExecuteSqlString(
                @"INSERT INTO IssuedToolsNEW(ToolID, LoggingToolID, EmployeeID, LocationID, GenericID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                                       SELECT ToolID, ToolID,        EmployeeID, LocationID, GenericID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior
                    FROM IssuedTools",
                dbConnection);

            DbModificationHelper.ExecuteSqlString("DROP TABLE IssuedTools;", dbConnection);
            // RenameTableCommandText supplies the engine's rename syntax, so the same code serves
            // both database kinds.
            DbModificationHelper.ExecuteSqlString(
                DalFactory.RenameTableCommandText("IssuedToolsNEW", "IssuedTools"),
                dbConnection);

            // Convert to separate 'kit' entries for each controlled 'part' entry to allow for 1to1 issues
            if (maintenanceBorrows?.Count > 0)
            {
                // For each saved borrow, the source tool is loaded, a new tool is built from its
                // MasterToolID, DefaultToolID, DeviceLocationID and HomeLocationID with the next
                // local ID and Quantity 0, the saved issue is moved to that tool, both are applied
                // through ToolUpdater and a pending update is queued. Three saved borrows of one
                // tool give three new tools and three issue rows.
                var toolDb = new WcfToolGetter(dbConnection);
                var pendingUpdateDb = new PendingUpdateDb(dbConnection);

                foreach (var issuedTool in maintenanceBorrows)
                {
                    var srcTool = toolDb.GetByPrimaryKey(issuedTool.ToolId);

                    var borrowedTool = new WcfTool(srcTool.MasterToolID, srcTool.DefaultToolID, srcTool.DeviceLocationID,
                        srcTool.HomeLocationID, default, toolDb.GetNextAvailableLocalId())
                    {
                        Quantity = 0m
                    };

                    // The saved issue is re-pointed before it goes into the update, so ToolUpdater
                    // writes it under the new tool's ID instead of the source tool's.
                    issuedTool.ToolId = borrowedTool.ID;

                    var wcfToolUpdate = new WcfToolUpdate()
                    {
                        ToolID = borrowedTool.ID,
                        UpdateIssuedTool = true,
                        IssuedTool = issuedTool,
                        Tool = borrowedTool
                    };

                    // Each change is logged as made by the employee who holds the issue,
                    // timestamped now in UTC.
                    var eventInfo = new ChangeLogging.LogInfo(dbConnection, issuedTool.EmployeeId, DateTime.UtcNow);
                    var updateManager = new UpdateManagers.ToolUpdater(wcfToolUpdate, null, false, false);
                    updateManager.ManageUpdate(eventInfo);

                    // A pending ToolIssue update is queued at the source tool's device
                    // location for each re-created issue.
                    pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                    {
                        LocationId = srcTool.DeviceLocationID,
                        ToolId = wcfToolUpdate.Tool.ID,
                        TimeUpdated = DateTime.UtcNow,
                        UpdateType = PendingUpdateTypes.ToolIssue
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds MasterToolsParentChild with a nullable LocationGenericsId and no primary key,
        /// copying existing rows with that column NULL. Service databases drop the old key and
        /// foreign keys first so the new table can reuse those names. Only on SQL Server does the
        /// table get a UNIQUE constraint over all three ID columns and a clustered index on
        /// ParentId; elsewhere the index is an ordinary one.
        /// </summary>
        private void MasterToolsParentChildTableAddLocationGenerics(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE MasterToolsParentChild DROP CONSTRAINT PK_MasterToolsParentChild",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE MasterToolsParentChild DROP CONSTRAINT FK_MasterToolsParentChild_Parent",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE MasterToolsParentChild DROP CONSTRAINT FK_MasterToolsParentChild_Child",
                    dbConnection);
            }

            // SQL Server treats NULLs as equal in a UNIQUE constraint, so the pair (1, 2) with no
            // generic can appear once, while (1, 2, 7) and (1, 2, 8) can sit beside it.
            DbModificationHelper.ExecuteSqlString(
               $@"CREATE TABLE {DalFactory.SCHEMA}[MasterToolsParentChildNEW]
                (
	                ParentId			int		        NOT NULL,
	                ChildId				int		        NOT NULL,
                    MinQuantity			decimal(9,2)    NOT NULL,
                    ReloadQuantity		decimal(9,2),
			        LocationGenericsId	int,
	
                    {
                        DalFactory.IfSqlServer("CONSTRAINT UQ_MasterToolsParentChild UNIQUE (ParentId, ChildId, LocationGenericsId),")
                    }
	                CONSTRAINT FK_MasterToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_LocationGenericsId FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
                );

                CREATE {DalFactory.IfSqlServer("CLUSTERED")} INDEX IDX_MasterToolsParentChild_ParentId ON MasterToolsParentChildNEW(ParentId);
                ",
                dbConnection);

            // Copied rows get LocationGenericsId NULL because the column is left out of the insert
            // list.
            DbModificationHelper.ExecuteSqlString(
                @"INSERT INTO MasterToolsParentChildNEW(ParentId, ChildId, MinQuantity, ReloadQuantity)
                    SELECT ParentId, ChildId, MinQuantity, ReloadQuantity FROM MasterToolsParentChild",
                dbConnection);

            DbModificationHelper.ExecuteSqlString("DROP TABLE MasterToolsParentChild;", dbConnection);
            DbModificationHelper.ExecuteSqlString(
                DalFactory.RenameTableCommandText("MasterToolsParentChildNEW", "MasterToolsParentChild"),
                dbConnection);
        }

        /// <summary>
        /// Service databases add the column in place together with its foreign key; device
        /// databases rebuild the table by copy, drop and rename. Either way existing rows end up
        /// with LocationGenericsId NULL.
        /// </summary>
        private void ToolsParentChildTableAddLocationGenerics(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                DbModificationHelper.ExecuteSqlString(
                    @"
                    ALTER TABLE ToolsParentChild 
                    ADD LocationGenericsId int
                    CONSTRAINT FK_ToolsParentChild_LocationGenerics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)",
                    dbConnection);
            }
            else
            {
                // ChildId is the primary key, so each tool is the child of at most one parent.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolsParentChildNEW]
                        (
	                        ParentId            int		NOT NULL,
	                        ChildId		        int		NOT NULL,
                            LocationGenericsId  int,
	
	                        CONSTRAINT PK_ToolsParentChild PRIMARY KEY (ChildId),
	                        CONSTRAINT FK_ToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES Tools(ID),
	                        CONSTRAINT FK_ToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolsParentChild_LocationGenerics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
                        );
                ",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                    @"INSERT INTO ToolsParentChildNEW(ParentId, ChildId)
                    SELECT ParentId, ChildId FROM ToolsParentChild",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString("DROP TABLE ToolsParentChild;", dbConnection);
                DbModificationHelper.ExecuteSqlString(
                    DalFactory.RenameTableCommandText("ToolsParentChildNEW", "ToolsParentChild"),
                    dbConnection);
            }
        }

        /// <summary>
        /// On SQL Server every constraint and index on Tags is dropped first through TryExecuteSQL,
        /// so a name that is already gone is logged instead of failing the step, and the new table
        /// can reuse the constraint names. Tags is then rebuilt with TrackingID, rows are copied
        /// with TrackingID NULL, and the three filtered indexes return along with a fourth on
        /// TrackingID.
        /// </summary>
        private void AddTagsColumnTrackingIdAndExpandPrimaryKeyMaxSize(DbConnection dbConnection)
        {
            if (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer)
            {
                this.TryExecuteSQL(
                    @"ALTER TABLE Tags DROP CONSTRAINT CheckTagsOneLink",
                    dbConnection);

                this.TryExecuteSQL(
                    @"ALTER TABLE Tags DROP CONSTRAINT PK_Tags",
                    dbConnection);

                this.TryExecuteSQL(
                    @"ALTER TABLE Tags DROP CONSTRAINT FK_Tags_Tools",
                    dbConnection);

                this.TryExecuteSQL(
                    @"ALTER TABLE Tags DROP CONSTRAINT FK_Tags_Locations",
                    dbConnection);

                this.TryExecuteSQL(
                    @"ALTER TABLE Tags DROP CONSTRAINT FK_Tags_MasterTool",
                    dbConnection);

                this.TryExecuteSQL(
                    "DROP INDEX IDX_Tags_ToolID ON Tags",
                    dbConnection);

                this.TryExecuteSQL(
                    "DROP INDEX IDX_Tags_MasterToolID ON Tags",
                    dbConnection);

                this.TryExecuteSQL(
                    "DROP INDEX IDX_Tags_LocationID ON Tags",
                    dbConnection);
            }

            // CheckTagsOneLink requires exactly one of ToolID, LocationID, MasterToolID and
            // TrackingID to be set: a tag with ToolID 5 and the rest NULL passes, one with ToolID
            // 5 and TrackingID 2 fails, and one with all four NULL fails.
            DbModificationHelper.ExecuteSqlString(
               @"CREATE TABLE " + DalFactory.SCHEMA + $@"[TagsNEW]
                (
	            Tag			{DalFactory.NVARCHAR_CS(256)}	NOT NULL,
	            ToolID		int,
	            LocationID	int,
                MasterToolID int,
                TrackingID  int,
	
	            CONSTRAINT PK_Tags PRIMARY KEY (Tag),
	            CONSTRAINT FK_Tags_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	            CONSTRAINT FK_Tags_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                CONSTRAINT FK_Tags_MasterTool FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	            CONSTRAINT CheckTagsOneLink CHECK
	            (
		            (ToolID IS NOT NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
		            (ToolID IS NULL AND LocationID IS NOT NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
                    (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NOT NULL AND TrackingID IS NULL) OR
                    (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NOT NULL)
	            )
            );",
                dbConnection);

            // Every existing tag is copied with TrackingID NULL, so each copied row must already
            // have exactly one of the other three links set, or the check rejects the insert and
            // the step rolls back.
            DbModificationHelper.ExecuteSqlString(
                @"INSERT INTO TagsNEW(Tag, ToolID, LocationID, MasterToolID)
                    SELECT Tag, ToolID, LocationID, MasterToolID FROM Tags",
                dbConnection);

            DbModificationHelper.ExecuteSqlString("DROP TABLE Tags;", dbConnection);

            DbModificationHelper.ExecuteSqlString(
                DalFactory.RenameTableCommandText("TagsNEW", "Tags"),
                dbConnection);

            // The indexes are created after the rename so they belong to the final Tags table;
            // each filter keeps NULL rows out of its index.
            DbModificationHelper.ExecuteSqlString(
                @"CREATE INDEX IDX_Tags_ToolID ON Tags(ToolID) WHERE ToolID IS NOT NULL;
                CREATE INDEX IDX_Tags_MasterToolID ON Tags(MasterToolID) WHERE MasterToolID IS NOT NULL;
                CREATE INDEX IDX_Tags_LocationID ON Tags(LocationID) WHERE LocationID IS NOT NULL;
                CREATE INDEX IDX_Tags_TrackingID ON Tags(TrackingID) WHERE TrackingID IS NOT NULL;
            ",
                dbConnection);
        }

        /// <summary>
        /// Runs one statement and logs any exception instead of throwing, so the caller goes on
        /// with its next statement.
        /// </summary>
        private void TryExecuteSQL(string sqlString, DbConnection dbConnection)
        {
            try
            {
                DbModificationHelper.ExecuteSqlString(sqlString, dbConnection);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Device-database LocationGenerics rebuild. The completion check is true once Deactivated
        /// is gone; otherwise a new table with a Types column replaces the old one, and each row's
        /// Deactivated flag decides its Types value.
        /// </summary>
        private void LocationGenericsTableModificationSQLITE(DbConnectionStringBuilder dbConnectionString)
        {
            this.ExecuteSqliteWithForeignKeysDisabled(
                dbConnectionString,
                (dbConnection) => DbModificationHelper.DbColumnExists("LocationGenerics", "Deactivated", dbConnection) == false,
                (dbConnection) =>
                    {
                        DbModificationHelper.ExecuteSqlString(
                            @"CREATE TABLE " + DalFactory.SCHEMA + $@"[LocationGenericsNEW]
                        (
	                        ID					int	NOT NULL,
	                        Name				{DalFactory.NVARCHAR_CI(255)}	NOT NULL,
                            Types               int NOT NULL CONSTRAINT DEF_LocationGenerics_Types DEFAULT 0,
	
	                        CONSTRAINT PK_LocationGenerics PRIMARY KEY (ID),
	                        CONSTRAINT UQ_LocationGenerics_Name UNIQUE (Name)
                        );
                        ",
                            dbConnection);

                        // Deactivated rows get type Deactivated and active rows type All. The two
                        // inserts together carry every row whose Deactivated value is 0 or 1.
                        DbModificationHelper.ExecuteSqlString(
                            $@" INSERT INTO LocationGenericsNEW(ID, Name, Types)
                            SELECT ID, Name, {(int)LocationGenericTypes.Deactivated} FROM LocationGenerics
                            WHERE LocationGenerics.Deactivated = 1;

                            INSERT INTO LocationGenericsNEW(ID, Name, Types)
                            SELECT ID, Name, {(int)LocationGenericTypes.All} FROM LocationGenerics
                            WHERE LocationGenerics.Deactivated = 0;
                        ",
                            dbConnection);

                        // With foreign keys off, LocationGenerics can be dropped although
                        // IssuedTools and the parent-child tables reference it.
                        DbModificationHelper.ExecuteSqlString("DROP TABLE LocationGenerics;", dbConnection);
                        DbModificationHelper.ExecuteSqlString(
                            DalFactory.RenameTableCommandText("LocationGenericsNEW", "LocationGenerics"),
                            dbConnection);
                    });
        }

        private void ExecuteSqliteWithForeignKeysDisabled(
            DbConnectionStringBuilder dbConnectionString,
            Func<DbConnection, bool> checkForCompletedCondition,
            Action<DbConnection> dbAction)
        {
            // FK are disabled in this SQLite DB update. Guard dangerous/destructive statements.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                // A true result means the change is already in place; returning here leaves
                // foreign keys as they were.
                if (checkForCompletedCondition(dbConnection))
                {
                    return;
                }

                this.mLogs.AppendLine("Executing script");
                // With foreign keys on, SQLite's DROP TABLE runs an implicit delete checked
                // against referencing tables, which would block dropping a parent such as
                // MasterTools while Pockets rows point at it.
                DbModificationHelper.ExecuteSqlString("PRAGMA foreign_keys=off;", dbConnection);
                this.mLogs.AppendLine("Warning: FK disabled");

                try
                {
                    using (var scope = new TransactionScope())
                    {
                        // The connection was opened before the scope existed, so it is enlisted in
                        // the scope's transaction here; without this the action's statements would
                        // not belong to that transaction.
                        dbConnection.EnlistTransaction(Transaction.Current);
                        dbAction(dbConnection);
                        // Reached only if the action did not throw; otherwise disposing the scope
                        // rolls the whole rebuild back.
                        scope.Complete();
                    }
                }
                finally
                {
                    DbModificationHelper.ExecuteSqlString("PRAGMA foreign_keys=on;", dbConnection);
                    this.mLogs.AppendLine("FK re-enabled");
                }
            }
        }

        // 9.2.1.0 - Security - add Tracking Bags table to service db
        private void Update9_2_1_0(DbConnection dbConnection)
        {
            // Service database only. The foreign key from Tags.TrackingID is added in the same
            // branch as the table, so it is added once, on the run that creates TrackingBags.
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check TrackingBags table");
                if (DbModificationHelper.DbTableExists("TrackingBags", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // DalFactory.IDENTITY and IDENTITY_PK_CONSTRAINT supply the engine's generated
                    // ID column and its key, so the table holds nothing but that ID.
                    DbModificationHelper.ExecuteSqlString(
                        $@"CREATE TABLE {DalFactory.SCHEMA}TrackingBags
                        (
                            ID      {DalFactory.IDENTITY}
                            {DalFactory.IDENTITY_PK_CONSTRAINT("TrackingBags", "ID")})",
                        dbConnection);

                    this.mLogs.AppendLine($"Updating tags table to include FK to TrackingBags");
                    DbModificationHelper.ExecuteSqlString(
                        $"ALTER TABLE Tags ADD CONSTRAINT FK_Tags_TrackingBags FOREIGN KEY(TrackingID) REFERENCES TrackingBags(ID)",
                        dbConnection);
                }
            }
        }

        // 9.2.3.0 - WcfToolUsers/AssociatedEmpId deprecated
        private void Update9_2_3_0(DbConnection dbConnection)
        {
        }

        // KC:940 - The default and master ToolIssueBehaviors must not be allowed to be distinct from Device tool instances
        private void Update9_2_5_0(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                // For example, with two master tools that device tools use, neither yet Device,
                // and three rows in Devices, the CROSS JOIN inserts six MasterTool pending
                // updates, each with ToolID 0 and LocationID taken from
                // Devices.InventoryLocationID.
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Pend updates for changing master/default Issue Behaviors");
                // These pending updates are queued before the UPDATE statements below change the
                // issue behaviors, because the inserts select the tools whose behavior is not yet
                // Device. Existing updates of the same type are deleted first, so each master
                // or default tool on a device gets one fresh row for each device location.
                // GETUTCDATE makes this script specific to SQL Server.
                DbModificationHelper.ExecuteSqlString(
                    $@"
                        DELETE FROM PendingUpdates
                        WHERE PendingUpdates.UpdateType = {(int)PendingUpdateTypes.MasterTool} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        INNER JOIN Tools ON Tools.ID = Devices.ToolID
	                        INNER JOIN MasterTools ON MasterTools.ID = Tools.MasterToolID
	                        WHERE MasterTools.IssueBehavior <> {(int)IssueBehavior.Device} AND Tools.MasterToolID = PendingUpdates.UpdateID
                        );

                        INSERT INTO PendingUpdates (UpdateType, UpdateID, ToolID, LocationID, TimeUpdated)
                        SELECT {(int)PendingUpdateTypes.MasterTool}, ID, 0, Devices.InventoryLocationID, GETUTCDATE()
                        FROM MasterTools
                        CROSS JOIN Devices
                        WHERE MasterTools.IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        INNER JOIN Tools ON Tools.ID = Devices.ToolID
	                        WHERE Tools.MasterToolID = MasterTools.ID
                        );

                        DELETE FROM PendingUpdates
                        WHERE PendingUpdates.UpdateType = {(int)PendingUpdateTypes.DefaultTool} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        INNER JOIN Tools ON Tools.ID = Devices.ToolID
	                        INNER JOIN DefaultTools ON DefaultTools.ID = Tools.DefaultToolID
	                        WHERE DefaultTools.IssueBehavior <> {(int)IssueBehavior.Device} AND Tools.DefaultToolID = PendingUpdates.UpdateID
                        );

                        INSERT INTO PendingUpdates (UpdateType, UpdateID, ToolID, LocationID, TimeUpdated)
                        SELECT {(int)PendingUpdateTypes.DefaultTool}, ID, 0, Devices.InventoryLocationID, GETUTCDATE()
                        FROM DefaultTools
                        CROSS JOIN Devices
                        WHERE DefaultTools.IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        INNER JOIN Tools ON Tools.ID = Devices.ToolID
	                        WHERE Tools.DefaultToolID = DefaultTools.ID
                        );",
                    dbConnection);
            }

            // These updates are unguarded and run on every update; once every device tool's
            // master, default and issue rows are Device, they match nothing, and on service
            // databases neither do the pending-update deletes and inserts above.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Device Tool Issue Behaviors");
            // Any master tool, default tool or issued tool that belongs to a device is forced to
            // Device.
            if (this.mIsServiceDb)
            {
                // The service version uses correlated EXISTS subqueries joining Devices to Tools;
                // each UPDATE touches only rows not already Device.
                DbModificationHelper.ExecuteSqlString(
                    $@" UPDATE MasterTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM Devices 
	                        INNER JOIN Tools ON Devices.ToolID = Tools.ID
	                        WHERE Tools.MasterToolID = MasterTools.ID);

                        UPDATE DefaultTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        INNER JOIN Tools ON Devices.ToolID = Tools.ID
	                        WHERE Tools.DefaultToolID = DefaultTools.ID);

                        UPDATE IssuedTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM Devices
	                        WHERE Devices.ToolID = IssuedTools.ToolID);",
                    dbConnection);
            }
            else
            {
                // The device version snapshots device tool IDs into a temporary table and tests
                // against it. DROP TABLE IF EXISTS runs before the CREATE so a table left by an
                // interrupted earlier run cannot block it, and again at the end to remove the
                // snapshot.
                DbModificationHelper.ExecuteSqlString(
                    $@" 
                        DROP TABLE IF EXISTS temp_device_tools;

                        CREATE TEMPORARY TABLE temp_device_tools AS 
                        SELECT Devices.ToolID, Tools.MasterToolID, Tools.DefaultToolID FROM Devices
                        INNER JOIN Tools ON Devices.ToolID = Tools.ID;

                        UPDATE MasterTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM temp_device_tools 
	                        WHERE temp_device_tools.MasterToolID = MasterTools.ID);

                        UPDATE DefaultTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM temp_device_tools 
	                        WHERE temp_device_tools.DefaultToolID = DefaultTools.ID);

                        UPDATE IssuedTools
                        SET IssueBehavior = {(int)IssueBehavior.Device}
                        WHERE IssueBehavior <> {(int)IssueBehavior.Device} AND EXISTS (
	                        SELECT 1 FROM temp_device_tools 
	                        WHERE temp_device_tools.ToolID = IssuedTools.ToolID);

                        DROP TABLE IF EXISTS temp_device_tools;
                        ",
                    dbConnection);
            }
        }

        /// <summary>
        /// Adds PendingUpdates.SecondaryId on both database kinds and, on service databases, the
        /// PersonalTools and ToolsInProcess tables.
        /// </summary>
        private void Update9_2_9_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check PendingUpdates/SecondaryId column");
            if (DbModificationHelper.DbColumnExists("PendingUpdates", "SecondaryId", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Existing pending updates get SecondaryId 0 through the named default.
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE PendingUpdates ADD SecondaryId int NOT NULL CONSTRAINT DF_PendingUpdates_SecondaryId DEFAULT 0;",
                    dbConnection);
            }

            if (this.mIsServiceDb)
            {
                // 9.2.9.0 - Service - Support Personal Tools
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check PersonalTools table");
                // ToolsInProcess is recreated only on the run that creates PersonalTools, so a
                // database where PersonalTools already exists keeps its ToolsInProcess as it is.
                if (DbModificationHelper.DbTableExists("PersonalTools", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing PersonalTools script");
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + $@"[PersonalTools]
                            (
	                        ID					{DalFactory.IDENTITY},
                            OwnerID             int                             NOT NULL,
	                        PartNumber			{DalFactory.NVARCHAR_CI(255)}	NOT NULL,
	                        Description			{DalFactory.NVARCHAR_CI(255)}	NOT NULL,
	                        Notes			    {DalFactory.NVARCHAR_CI(255)}
	
                            {DalFactory.IDENTITY_PK_CONSTRAINT("PersonalTools", "ID")},
                            CONSTRAINT FK_PersonalTools_Employees_Owner FOREIGN KEY (OwnerID) REFERENCES Employees(ID),
                            CONSTRAINT CheckPersonalToolsPartNumber CHECK (PartNumber <> ''),
                            CONSTRAINT CheckPersonalToolsDescription CHECK (Description <> '')
                        )",
                        dbConnection);
                    // If the PT table did not exist but the ToolsInProcess table does need to drop it
                    // There is no other way to add a FK to a table from 2 versions ago
                    if (DbModificationHelper.DbTableExists("ToolsInProcess", dbConnection))
                    {
                        this.mLogs.AppendLine("Executing Drop ToolsInProcess script");
                        DbModificationHelper.ExecuteSqlString(
                            "DROP TABLE ToolsInProcess",
                            dbConnection);
                    }

                    this.mLogs.AppendLine("Executing Create ToolsInProcess script");
                    // The check makes each row name exactly one of ToolID or PersonalToolID, and
                    // the two filtered unique indexes let each tool or personal tool appear in at
                    // most one row while any number of rows leave that column NULL. TrackingID
                    // refers to TrackingBags, created by Update9_2_1_0.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + $@"[ToolsInProcess]
                            (
                                ID                  {DalFactory.IDENTITY},
	                            ToolID		        int,
	                            PersonalToolID	    int,
                                TrackingID          int,
                                StartTime           datetime    NOT NULL,
                                EstCompletionTime   datetime,
                                OriginatorID        int         NOT NULL,
                                LocationID          int         NOT NULL,
                                RespEmpID           int         NOT NULL
	
                                {DalFactory.IDENTITY_PK_CONSTRAINT("ToolsInProcess", "ID")},
	                            CONSTRAINT FK_ToolsInProcess_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	                            CONSTRAINT FK_ToolsInProcess_PersonalTools FOREIGN KEY (PersonalToolID) REFERENCES PersonalTools(ID),
                                CONSTRAINT FK_ToolsInProcess_Tags FOREIGN KEY (TrackingID) REFERENCES TrackingBags(ID),
                                CONSTRAINT FK_ToolsInProcess_Employees FOREIGN KEY (OriginatorID) REFERENCES Employees(ID),
                                CONSTRAINT FK_ToolsInProcess_Employees_Resp FOREIGN KEY (RespEmpID) REFERENCES Employees(ID),
                                CONSTRAINT FK_ToolsInProcess_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                            CONSTRAINT CheckToolsInProcessOneLink CHECK
	                            (
		                            (ToolID IS NOT NULL AND PersonalToolID IS NULL) OR
		                            (ToolID IS NULL AND PersonalToolID IS NOT NULL)
	                            )
                            );
                            -- Define a unique filtered index to force only non-nulls to be unique
                            CREATE UNIQUE INDEX IDX_ToolsInProcess_ToolID
                            ON ToolsInProcess(ToolID)
                            WHERE ToolID IS NOT NULL;                    

                            CREATE UNIQUE INDEX IDX_ToolsInProcess_PersonalToolID
                            ON ToolsInProcess(PersonalToolID)
                            WHERE PersonalToolID IS NOT NULL;                    
                            ",
                        dbConnection);
                }
            }
        }

        // 9.2.14.0 - Service - Support Personal Tool Availability      
        private void Update9_2_14_0(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check PersonalTools/StatusFlags column");
                // Existing personal tools get StatusFlags 0 through the named default.
                if (DbModificationHelper.DbColumnExists("PersonalTools", "StatusFlags", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "ALTER TABLE PersonalTools ADD StatusFlags bigint NOT NULL CONSTRAINT DF_PersonalTools_StatusFlags DEFAULT 0;",
                        dbConnection);
                }
            }
        }

        /// <summary>
        /// Creates the customization tables on both database kinds. Customizations comes first
        /// because the two default tables reference it; their keys allow one default customization
        /// of each type per employee and per location.
        /// </summary>
        private void Update9_2_15_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Customizations table");
            if (DbModificationHelper.DbTableExists("Customizations", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // ID is generated only on service databases, so device inserts must supply it;
                // Name and SerializedData may not be empty strings.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[Customizations]
                    (
	                ID					int				{(this.mIsServiceDb ? "IDENTITY(1,1)" : string.Empty)} NOT NULL,
                    CustomizationType	int				NOT NULL,
                    Name				{DalFactory.NVARCHAR_CI(255)} NOT NULL,
	                OwnerId             int,
	                SerializedData		{DalFactory.NVARCHAR_MAX()}	NOT NULL,
	
	                CONSTRAINT PK_Customizations PRIMARY KEY (ID),
                    CONSTRAINT FK_Customizations_Employees FOREIGN KEY (OwnerId) REFERENCES Employees(ID),
                    CONSTRAINT CheckCustomizationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckCustomizationsBlankData CHECK (SerializedData <> '')
                    )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EmployeeDefaultCustomizations table");
            if (DbModificationHelper.DbTableExists("EmployeeDefaultCustomizations", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[EmployeeDefaultCustomizations]
                    (
                    EmployeeID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_EmployeeDefaultCustomizations PRIMARY KEY (EmployeeID, CustomizationType),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                    )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check LocationDefaultCustomizations table");
            if (DbModificationHelper.DbTableExists("LocationDefaultCustomizations", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[LocationDefaultCustomizations]
                    (
                    LocationID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_LocationDefaultCustomizations PRIMARY KEY (LocationID, CustomizationType),
                    CONSTRAINT FK_LocationDefaultCustomizations_Employees FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_LocationDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                    )",
                    dbConnection);
            }
        }

        /// <summary>
        /// Service database only. Compartment is the marker for all three columns: when it exists,
        /// DestLocationId and DestEmpId are not checked; when it is missing, all three are added in
        /// this transaction.
        /// </summary>
        private void Update9_2_27_0(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolsInProcess/Compartment column");
                if (DbModificationHelper.DbColumnExists("ToolsInProcess", "Compartment", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        @"
                            ALTER TABLE ToolsInProcess 
                            ADD Compartment int NULL 
                            DEFAULT NULL;",
                        dbConnection);

                    DbModificationHelper.ExecuteSqlString(
                        @"
                            ALTER TABLE ToolsInProcess 
                            ADD DestLocationId int NULL 
                            CONSTRAINT FK_ToolsInProcess_Location_Dest FOREIGN KEY (DestLocationId) REFERENCES Locations(ID)
                            DEFAULT NULL;",
                        dbConnection);

                    DbModificationHelper.ExecuteSqlString(
                        @"
                            ALTER TABLE ToolsInProcess 
                            ADD DestEmpId int NULL 
                            CONSTRAINT FK_ToolsInProcess_Employees_Dest FOREIGN KEY (DestEmpId) REFERENCES Employees(ID)
                            DEFAULT NULL;",
                        dbConnection);
                }
            }
        }

        /// <summary>
        /// RecordChildEvents is the marker for both columns; they are added together, and existing
        /// master tools get 1 in each.
        /// </summary>
        private void Update9_2_29_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check MasterTools/RecordChildEvents column");
            if (DbModificationHelper.DbColumnExists("MasterTools", "RecordChildEvents", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                        @"
                        ALTER TABLE MasterTools 
                        ADD RecordChildEvents bit NOT NULL 
                        DEFAULT 1;",
                        dbConnection);

                DbModificationHelper.ExecuteSqlString(
                        @"
                        ALTER TABLE MasterTools 
                        ADD StatusOnTemplateMismatch bit NOT NULL 
                        DEFAULT 1;",
                        dbConnection);
            }
        }

        /// <summary>
        /// Creates the service-only ToolProcessHistory table and, on both kinds, adds
        /// EventLog.ProcessID with its filtered index and Configs.IssuedToolLockOut.
        /// </summary>
        private void Update9_2_31_0(DbConnection dbConnection)
        {
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolProcessHistory table");
                if (DbModificationHelper.DbTableExists("ToolProcessHistory", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing Create ToolProcessHistory script");
                    // Each history row names exactly one of ToolID or PersonalToolID. ID, the
                    // primary key, is a column of each filtered unique index, so those indexes
                    // never reject a row the key accepts; they only speed up searches.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + $@"[ToolProcessHistory]
                        (
                            ID              int,
	                        ToolID          int,
	                        PersonalToolID  int,
                            StartTime       datetime    NOT NULL,
                            CompletionTime  datetime,
                            OriginatorID    int         NOT NULL,
	
                            CONSTRAINT PK_ID PRIMARY KEY(ID),
	                        CONSTRAINT FK_ToolProcessHistory_Tools FOREIGN KEY(ToolID) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolProcessHistory_Employees FOREIGN KEY(OriginatorID) REFERENCES Employees(ID),
	                        CONSTRAINT CheckToolProcessHistoryOneLink CHECK
                            (
                                (ToolID IS NOT NULL AND PersonalToolID IS NULL) OR
                                (ToolID IS NULL AND PersonalToolID IS NOT NULL)
	                        )
                        );
                        -- Define a unique filtered index to make tool ID and date based searches faster
                        CREATE UNIQUE INDEX IDX_ToolProcessHistory_ToolID
                        ON ToolProcessHistory(ToolID, ID, StartTime, CompletionTime)
                        WHERE ToolID IS NOT NULL;                    

                        -- Define a unique filtered index to make personal tool ID and date based searches faster
                        CREATE UNIQUE INDEX IDX_ToolProcessHistory_PersonalToolID
                        ON ToolProcessHistory(PersonalToolID, ID, StartTime, CompletionTime)
                        WHERE PersonalToolID IS NOT NULL;                
                        ",
                        dbConnection);
                }
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EventLog/ProcessID column");
            if (DbModificationHelper.DbColumnExists("EventLog", "ProcessID", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // The index is created only on the run that adds the column, so ProcessID and
                // IDX_EventLog_ProcessID appear together.
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE EventLog ADD ProcessID int",
                    dbConnection);

                this.mLogs.AppendLine("Adding index");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE INDEX IDX_EventLog_ProcessID
                    ON EventLog(ProcessID)
                    WHERE ProcessID IS NOT NULL;
                    ",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/IssuedToolLockOut column");
            if (DbModificationHelper.DbColumnExists("Configs", "IssuedToolLockOut", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Existing Configs rows get IssuedToolLockOut 0.
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD IssuedToolLockOut int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.3.1.0 - DB not supporting Tool Kits correctly
        // 9.3.1.0 - Service does not update computer information reported by devices
        private void Update9_3_1_0(DbConnection dbConnection)
        {
            // TopParentId is the marker for the ToolsParentChild rebuild: rows go to a temporary
            // table, the real table is dropped and recreated with a NOT NULL TopParentId, and rows
            // come back with each row's top ancestor worked out by the recursive query.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolsParentChild/TopParentId column");
            if (DbModificationHelper.DbColumnExists("ToolsParentChild", "TopParentId", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // DalFactory.CREATE_TEMP_TABLE and TEMP_TABLE_PREFIX supply the engine's
                // temporary-table syntax and name prefix, used the same way in each later
                // reference.
                DbModificationHelper.ExecuteSqlString(
                    $@"{DalFactory.CREATE_TEMP_TABLE}ToolsParentChildTEMP
                        (
	                        ParentId            int		NOT NULL,
	                        ChildId		        int		NOT NULL,
                            LocationGenericsId  int
                        );
                ",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString(
                       $@" INSERT INTO {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP(ParentId, ChildId, LocationGenericsId)
                        SELECT ParentId, ChildId, LocationGenericsId FROM ToolsParentChild",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString("DROP TABLE ToolsParentChild;", dbConnection);

                DbModificationHelper.ExecuteSqlString(
                       @"CREATE TABLE " + DalFactory.SCHEMA + $@"[ToolsParentChild]
                        (
	                        ParentId            int		NOT NULL,
	                        ChildId		        int		NOT NULL,
                            LocationGenericsId  int,
	                        TopParentId         int		NOT NULL,
	
	                        CONSTRAINT PK_ToolsParentChild PRIMARY KEY (ChildId),
	                        CONSTRAINT FK_ToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES Tools(ID),
	                        CONSTRAINT FK_ToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolsParentChild_LocationGenerics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID),
	                        CONSTRAINT FK_ToolsParentChild_TopParent FOREIGN KEY (TopParentId) REFERENCES Tools(ID)
                        );
                ",
                    dbConnection);

                // The anchor takes rows whose ParentId is no row's ChildId and uses that parent as
                // the top; the recursive part gives each child row its parent row's top. Rows
                // (1,2), (2,3), (3,4) yield top 1 for all three. A row whose parent chain never
                // reaches such a top-level row is not produced, so it is not copied back.
                DbModificationHelper.ExecuteSqlString(
                    $@"
                        {DalFactory.RECURSIVE} kit_hierarchy AS (
                          SELECT    tpc.ParentId,
                                    tpc.ChildId,
                                    tpc.LocationGenericsId,
                                    tpc.ParentId AS TopParentId
                          FROM {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP tpc
                          LEFT JOIN {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP prnt ON tpc.ParentId = prnt.ChildId
                          WHERE prnt.ChildId IS NULL
 
                          UNION ALL
   
                          SELECT    tpc.ParentId,
                                    tpc.ChildId,
                                    tpc.LocationGenericsId,
			                        prnt.TopParentId
                          FROM {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP tpc
                          INNER JOIN kit_hierarchy AS prnt ON tpc.ParentId = prnt.ChildId
                        )
                        INSERT INTO ToolsParentChild(ParentId, ChildId, LocationGenericsId, TopParentId) 
                        SELECT ParentId, ChildId, LocationGenericsId, TopParentId
                        FROM kit_hierarchy;
                        ",
                    dbConnection);

                DbModificationHelper.ExecuteSqlString($"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP;", dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Devices/PcInfo column");
            // PcInfo is nullable with no default, so existing devices hold NULL.
            if (DbModificationHelper.DbColumnExists("Devices", "PcInfo", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE Devices ADD PcInfo " + DalFactory.NVARCHAR_CI(255),
                    dbConnection);
            }
        }

        // 9.3.7.0 - Make two distinct SQLITE changes
        private void Update9_3_7_0(DbConnectionStringBuilder dbConnectionString)
        {
            // Service databases swap the Andon check in place inside a transaction; device
            // databases rebuild StatusTypes through the SQLite helper. Both end with
            // CheckStatusTypesAndon2 and without CheckStatusTypesAndon.
            if (this.mIsServiceDb)
            {
                // Add a check constraint to confirm that Andon custom behavior does not denote setting beyond Auto On
                this.TransactionWrapper(
                    dbConnection =>
                        {
                            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check StatusTypes constraint");
                            // The branch runs only while the old constraint exists; dropping it
                            // makes later runs skip.
                            if (DbModificationHelper.DbConstraintExists("StatusTypes", "CheckStatusTypesAndon", dbConnection))
                            {
                                this.mLogs.AppendLine("Executing script");
                                DbModificationHelper.ExecuteSqlString(
                                    @"
                            ALTER TABLE StatusTypes 
                            DROP CONSTRAINT CheckStatusTypesAndon;
                            ",
                                    dbConnection);

                                // The mask 0x7FFFFFFF clears the top bit before the range test, so
                                // the low 31 bits must be 0, 1 or 2 while the top bit may be set:
                                // 2 and 0x80000001 pass, 3 fails.
                                DbModificationHelper.ExecuteSqlString(
                                          @"
                            ALTER TABLE StatusTypes 
                            ADD CONSTRAINT CheckStatusTypesAndon2
                            CHECK ((AndonCustomBehavior & 0x7FFFFFFF) >= 0 AND (AndonCustomBehavior & 0x7FFFFFFF ) <= 2);
                           ",
                                          dbConnection);
                            }
                        });
            }
            else
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check SQLITE StatusTypes constraint");
                // The device rebuild handles its own check, connection and transaction, so nothing
                // here runs inside TransactionWrapper.
                this.StatusTypesTableModificationSQLITE(dbConnectionString);
            }
        }

        // 9.3.8.0 - Add CribSessionTimeoutSeconds to Configs and CompleteCribSessionOnBadgeScan
        // 9.3.8.0 - Add support for RequireKitLocationInspection
        private void Update9_3_8_0(DbConnection dbConnection)
        {
            // Three Configs columns, each checked and added on its own with a default of 0, so
            // existing rows get 0 and a database with some of them only receives the rest.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/CribSessionTimeoutSeconds column");
            if (DbModificationHelper.DbColumnExists("Configs", "CribSessionTimeoutSeconds", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD CribSessionTimeoutSeconds int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/CompleteCribSessionOnBadgeScan column");
            if (DbModificationHelper.DbColumnExists("Configs", "CompleteCribSessionOnBadgeScan", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD CompleteCribSessionOnBadgeScan bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/RequireKitLocationInspection column");
            if (DbModificationHelper.DbColumnExists("Configs", "RequireKitLocationInspection", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD RequireKitLocationInspection bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.3.13.0 - Add AdminSessionTimeoutSeconds to Configs
        private void Update9_3_13_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/AdminSessionTimeoutSeconds column");
            // Existing Configs rows get AdminSessionTimeoutSeconds 0.
            if (DbModificationHelper.DbColumnExists("Configs", "AdminSessionTimeoutSeconds", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD AdminSessionTimeoutSeconds int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.3.19.0 - Add OsVersion
        private void Update9_3_19_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Devices/OsVersion column");
            // OsVersion is nullable with no default, so existing devices hold NULL.
            if (DbModificationHelper.DbColumnExists("Devices", "OsVersion", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE Devices ADD OsVersion " + DalFactory.NVARCHAR_CI(64),
                    dbConnection);
            }
        }

        // 9.4.7.0 - TSG: HwInfo - need a field to track device hardware

        /// <summary>9.4.7.0 - TSG: HwInfo - need a field to track device hardware</summary>
        private void Update9_4_7_0(DbConnection dbConnection)
        {
            // HwInfo and PortalSessionTimeoutSeconds are checked independently; HwInfo starts NULL
            // and the timeout starts at 0 on existing rows.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Devices/HwInfo column");
            if (DbModificationHelper.DbColumnExists("Devices", "HwInfo", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE Devices ADD HwInfo " + DalFactory.NVARCHAR_CI(255),
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/PortalSessionTimeoutSeconds column");
            if (DbModificationHelper.DbColumnExists("Configs", "PortalSessionTimeoutSeconds", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD PortalSessionTimeoutSeconds int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        /// <summary>
        /// The completion check is true once CheckStatusTypesAndon no longer exists. Otherwise
        /// every row is copied to a temporary table, StatusTypes is dropped and recreated with
        /// CheckStatusTypesAndon2, and the rows are copied back; a row whose AndonCustomBehavior
        /// fails the new check makes the copy-back fail, and the whole rebuild rolls back.
        /// </summary>
        private void StatusTypesTableModificationSQLITE(DbConnectionStringBuilder dbConnectionString)
        {
            this.ExecuteSqliteWithForeignKeysDisabled(
                dbConnectionString,
                (dbConnection) => DbModificationHelper.DbConstraintExists("StatusTypes", "CheckStatusTypesAndon", dbConnection) == false,
                (dbConnection) =>
                    {
                        DbModificationHelper.ExecuteSqlString(
                                 $@"{DalFactory.CREATE_TEMP_TABLE}StatusTypesTEMP
                        (
	                        ID					int				NOT NULL,
	                        NameTextID			int				NOT NULL,
	                        AbbrevTextID		int				NOT NULL,
	                        Background			{DalFactory.CHAR_CS(7)}			NOT NULL,
	                        SupportedDevices	int				NOT NULL,
                            Protected		    bit				NOT NULL,	        
                            GenerateWarning	    bit				NOT NULL,
	                        GenerateAlert       bit				NOT NULL,
	                        HideIssuedTool		bit				NOT NULL,
	                        ReturnClearPrompt	bit				NOT NULL,
	                        BlockSetPresent		bit				NOT NULL,
                            AndonCustomBehavior	int				NOT NULL,
                            UndefinedState      bit             NOT NULL
                        );
                ",
                            dbConnection);

                        DbModificationHelper.ExecuteSqlString(
                               $@" INSERT INTO {DalFactory.TEMP_TABLE_PREFIX}StatusTypesTEMP(ID, NameTextID, AbbrevTextID, Background, SupportedDevices, Protected, 
GenerateWarning, GenerateAlert, HideIssuedTool, ReturnClearPrompt, BlockSetPresent, AndonCustomBehavior, UndefinedState)
                        SELECT ID, NameTextID, AbbrevTextID, Background, SupportedDevices, Protected, GenerateWarning, GenerateAlert, 
HideIssuedTool, ReturnClearPrompt, BlockSetPresent, AndonCustomBehavior, UndefinedState FROM StatusTypes",
                            dbConnection);

                        // Foreign keys are off here, so dropping StatusTypes does not trip the
                        // AuditTypes_StatusTypes references to it.
                        DbModificationHelper.ExecuteSqlString("DROP TABLE StatusTypes;", dbConnection);

                        DbModificationHelper.ExecuteSqlString(
                              @"CREATE TABLE " + DalFactory.SCHEMA + $@"[StatusTypes]
                        (
	                        ID					int				NOT NULL,
	                        NameTextID			int				NOT NULL,
	                        AbbrevTextID		int				NOT NULL,
	                        Background			{DalFactory.CHAR_CS(7)}			NOT NULL,
	                        SupportedDevices	int				NOT NULL,
                            Protected		    bit				NOT NULL,	        
                            GenerateWarning	    bit				NOT NULL,
	                        GenerateAlert       bit				NOT NULL,
	                        HideIssuedTool		bit				NOT NULL,
	                        ReturnClearPrompt	bit				NOT NULL,
	                        BlockSetPresent		bit				NOT NULL,
                            AndonCustomBehavior	int				NOT NULL,
                            UndefinedState      bit             NOT NULL,
	
	                        CONSTRAINT PK_StatusTypes PRIMARY KEY (ID),
	                        CONSTRAINT FK_StatusTypes_CustomTextName FOREIGN KEY (NameTextID) REFERENCES CustomText(ID),
	                        CONSTRAINT FK_StatusTypes_CustomTextAbbrev FOREIGN KEY (AbbrevTextID) REFERENCES CustomText(ID),
                            CONSTRAINT CheckStatusTypesAndon2 CHECK ((AndonCustomBehavior & 0x7FFFFFFF) >= 0 AND (AndonCustomBehavior & 0x7FFFFFFF) <= 2)
                        );
                ",
                            dbConnection);

                        DbModificationHelper.ExecuteSqlString(
                              $@"
                        INSERT INTO StatusTypes(ID, NameTextID, AbbrevTextID, Background, SupportedDevices, Protected, GenerateWarning, GenerateAlert, 
HideIssuedTool, ReturnClearPrompt, BlockSetPresent, AndonCustomBehavior, UndefinedState) 
                        SELECT ID, NameTextID, AbbrevTextID, Background, SupportedDevices, Protected, GenerateWarning, GenerateAlert, HideIssuedTool, 
ReturnClearPrompt, BlockSetPresent, AndonCustomBehavior, UndefinedState
                        FROM {DalFactory.TEMP_TABLE_PREFIX}StatusTypesTEMP;
                        ",
                            dbConnection);

                        // The temporary copy is dropped only after the rows are back in
                        // StatusTypes.
                        DbModificationHelper.ExecuteSqlString($"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}StatusTypesTEMP;", dbConnection);
                    });
        }

        // 9.5.4.0 - Add UserDefinedFields table and AuditTypes assumption
        /// <summary>9.5.4.0 - Add UserDefinedFields table and AuditTypes assumption</summary>
        private void Update9_5_4_0(DbConnection dbConnection)
        {
            // UserDefinedFields IDs are generated only on service databases; this check and the
            // AssumeConfirm check are independent.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check UserDefinedFields table");
            if (DbModificationHelper.DbTableExists("UserDefinedFields", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[UserDefinedFields]
                        (
                            ID                  int     " + (this.mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @",                            
                            TargetTable         int     NOT NULL,
                            DataType            int     NOT NULL,
	                        NameTextID	        int     NOT NULL,
	
                            CONSTRAINT PK_UserDefinedFields PRIMARY KEY (ID),
	                        CONSTRAINT FK_UserDefinedFields_CustomText FOREIGN KEY (NameTextID) REFERENCES CustomText(ID)
                        );",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes/AssumeConfirm column");
            if (DbModificationHelper.DbColumnExists("AuditTypes", "AssumeConfirm", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Existing audit types get AssumeConfirm 0.
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE AuditTypes ADD AssumeConfirm bit NOT NULL DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.5.5.0 - Add SuppressWorkLocationsPrompt to Configs
        private void Update9_5_5_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/SuppressWorkLocationsPrompt column");
            // Existing Configs rows get 0; Update9_16_1 later reads this column to set
            // WorkLocationPromptOptions.
            if (DbModificationHelper.DbColumnExists("Configs", "SuppressWorkLocationsPrompt", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD SuppressWorkLocationsPrompt bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.5.8.0 - Add ToolCribNoAttendantSessions to Configs and new table LocationsFavorites
        /// <summary>9.5.8.0 - Add ToolCribNoAttendantSessions to Configs and new table LocationsFavorites</summary>
        private void Update9_5_8_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/ToolCribNoAttendantSessions column");
            // Existing Configs rows get ToolCribNoAttendantSessions 0; the table check below is
            // independent.
            if (DbModificationHelper.DbColumnExists("Configs", "ToolCribNoAttendantSessions", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD ToolCribNoAttendantSessions bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check LocationsFavorites table exists");
            // Both key columns refer to Locations, so each row pairs a location with another
            // location as its favorite, and the key allows each pair once.
            if (DbModificationHelper.DbTableExists("LocationsFavorites", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[LocationsFavorites]
                (
	                LocationID		    int		NOT NULL,
	                FavoriteID	        int		NOT NULL,
	
	                CONSTRAINT PK_LocationsFavorites PRIMARY KEY (LocationID, FavoriteID),
	                CONSTRAINT FK_LocationsFavorites_LocationID FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                CONSTRAINT FK_LocationsFavorites_FavoriteID FOREIGN KEY (FavoriteID) REFERENCES Locations(ID)
                )",
                    dbConnection);
            }
        }

        // 9.6.4.0 - MasterMaintenance/InitialOverdueDays column added
        private void Update9_6_4_0(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check MasterMaintenance/InitialOverdueDays column");
            // InitialOverdueDays is nullable with no default, so existing rows hold NULL.
            if (DbModificationHelper.DbColumnExists("MasterMaintenance", "InitialOverdueDays", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    "ALTER TABLE MasterMaintenance ADD InitialOverdueDays int",
                    dbConnection);
            }
        }

        // 9.6.7.0 - Remove legacy training, add MasterToolsConstants
        private void Update9_6_7_0(DbConnection dbConnection)
        {
            // PocketSignatures.Constants is added only on device databases, the only kind where
            // Update9_0_0_10 creates PocketSignatures; MasterToolsData is created on both.
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check PocketSignatures/Constants column");
                if (DbModificationHelper.DbColumnExists("PocketSignatures", "Constants", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        "ALTER TABLE PocketSignatures ADD Constants " + DalFactory.NVARCHAR_MAX(),
                        dbConnection);
                }
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check if MasterToolsData table exists");
            if (DbModificationHelper.DbTableExists("MasterToolsData", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // MasterToolID is key and foreign key, so each master tool has at most one data
                // row.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[MasterToolsData]
                (
	                MasterToolID	    int				NOT NULL,
	                SignatureConstants	{DalFactory.NVARCHAR_MAX()},
	
	                CONSTRAINT PK_MasterToolID PRIMARY KEY (MasterToolID),
                    CONSTRAINT FK_MasterToolsData_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID)
                )",
                    dbConnection);
            }
        }

        // 9.7.1.0 - Remove invalid BatteriesCheckState constraint
        /// <summary>9.7.1.0 - Remove invalid BatteriesCheckState constraint</summary>
        private void Update9_7_1_0()
        {
            // Logged before the branch, so the line appears whether or not the constraint is
            // found.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/BatteriesCheckState constraint");
            // Service databases drop the constraint in place; device databases cannot drop a CHECK
            // constraint with SQLite's ALTER TABLE, so they rebuild Batteries without it.
            if (this.mIsServiceDb)
            {
                this.TransactionWrapper(
                    dbConnection =>
                        {
                            if (DbModificationHelper.DbConstraintExists("Batteries", "BatteriesCheckState", dbConnection))
                            {
                                this.mLogs.AppendLine("Dropping Batteries/BatteriesCheckState constraint");
                                DbModificationHelper.ExecuteSqlString(
                                    @"ALTER TABLE Batteries DROP CONSTRAINT BatteriesCheckState",
                                    dbConnection);
                            }
                        });
            }
            else
            {
                this.DbStringWrapper(
                    dbConnectionString =>
                        {
                            // The completion check is true once BatteriesCheckState is gone;
                            // otherwise the rebuild copies all ten columns unchanged into a table
                            // that keeps BatteriesCheckSlotUps but not BatteriesCheckState. This
                            // runs before Update9_14_1 adds two more Batteries columns.
                            this.ExecuteSqliteWithForeignKeysDisabled(
                                dbConnectionString,
                                (dbConnection) => DbModificationHelper.DbConstraintExists("Batteries", "BatteriesCheckState", dbConnection) == false,
                                (dbConnection) =>
                                    {
                                        DbModificationHelper.ExecuteSqlString(
                                            @"CREATE TABLE " + DalFactory.SCHEMA + $@"[BatteriesNEW]
                        (
	                        SerialNumber		" + DalFactory.CHAR_CI(15) + $@"	NOT NULL,
	                        Slot				int			NOT NULL,
                            UpsSlot             bit         NOT NULL,
	                        LocationID			int			NOT NULL,
	                        ChargeLevel			int			NOT NULL,
	                        ChargeCapacity		int			NOT NULL,
	                        BatteryState		int			NOT NULL,
	                        LastUpdatedTime		datetime	NOT NULL,
                            ManufacturingDate   datetime    NOT NULL,
                            TemperatureDegF     float       NOT NULL,
	
	                        CONSTRAINT PK_Batteries PRIMARY KEY (SerialNumber),
	                        CONSTRAINT FK_Batteries_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                        CONSTRAINT BatteriesCheckSlotUps CHECK (Slot > 0)
                        )",
                                            dbConnection);

                                        DbModificationHelper.ExecuteSqlString(
                                            @"
                        INSERT INTO BatteriesNEW(
                                SerialNumber, Slot, UpsSlot, LocationID, ChargeLevel,
                                ChargeCapacity, BatteryState, LastUpdatedTime,
                                ManufacturingDate, TemperatureDegF)
                        SELECT 
                                SerialNumber, Slot, UpsSlot, LocationID, ChargeLevel,
                                ChargeCapacity, BatteryState, LastUpdatedTime,
                                ManufacturingDate, TemperatureDegF
                        FROM Batteries",
                                            dbConnection);

                                        DbModificationHelper.ExecuteSqlString("DROP TABLE Batteries;", dbConnection);

                                        DbModificationHelper.ExecuteSqlString(
                                            "ALTER TABLE BatteriesNew RENAME TO Batteries;",
                                            dbConnection);
                                    });
                        });
            }
        }

        // 9.7.12.0 - Support for providing primary key for Compartments

        /// <summary>
        /// 9.7.12.0 - Support for providing primary key for Compartments
        /// As seed keys, 100000 will be used for SQL Server, matching ToolID restriction
        /// for off-line assistance with test data
        /// In the case of Sqlite, given AsIs limitation, starting index cannot currently be affected.
        /// Data rows inserted by Sqlite will have index below 100000
        /// </summary>
        private void Update9_7_12_0(DbConnection dbConnection)
        {
            // On service databases IDs start at 100000 and count up by one, so the first inserted
            // compartment gets 100000 and the next 100001; device databases generate no ID.
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check if Compartments table exists");
            if (DbModificationHelper.DbTableExists("Compartments", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // The UNIQUE pair allows each compartment number once per location, and the
                // filtered unique index puts a tool in at most one compartment while any number of
                // compartments hold no tool.
                DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + $@"[Compartments]
                (
	                ID					int		   " + (this.mIsServiceDb ? "IDENTITY(100000,1)" : string.Empty) + $@"  NOT NULL,
	                LocationID          int             NOT NULL,
                    CompartmentNumber   int             NOT NULL,
                    Type                int             NOT NULL,
                    ToolID              int,
	
                    CONSTRAINT PK_Compartments PRIMARY KEY (ID),
                    CONSTRAINT FK_Compartments_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                CONSTRAINT FK_Compartments_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                    CONSTRAINT UQ_CompartmentNumber_Location UNIQUE (LocationID, CompartmentNumber)
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Compartments_ToolID
                ON Compartments(ToolID)
                WHERE ToolID IS NOT NULL;
                ",
                        dbConnection);
            }
        }

        /// <summary>
        /// Device databases only, on every update. Each ROI returned by FilterByNoPocketReference
        /// is deleted unless the event log still refers to it, and the log line reports both
        /// counts: Deleted 3 of 5 means two of five ROIs were still referenced by events and kept.
        /// </summary>
        private void RemoveOrphanedRoiFromDevices(DbConnection dbConnection)
        {
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check orphaned ROIs");

                var roiGetter = new WcfRoiGetter(dbConnection);

                var orphanedRois = roiGetter.FilterByNoPocketReference();
                var count = orphanedRois.Count;
                // When the filter returns nothing, no event-log or ROI access objects are created
                // and only the No orphaned rois line is written.
                if (count > 0)
                {
                    var eventLogDb = new EventLogDb(dbConnection, this.mIsServiceDb);
                    var roiDb = new RoiDb(dbConnection, this.mIsServiceDb);
                    var deleteCount = 0;

                    foreach (var roi in orphanedRois)
                    {
                        if (!eventLogDb.HasReferenceToRoiID(roi.ID))
                        {
                            // There is no pocket (foreign key) or event nor image log operation referencing the ROI, so it can be deleted
                            roiDb.Delete(roi.ID);
                            deleteCount++;
                        }
                    }

                    this.mLogs.AppendLine($"Deleted {deleteCount} of {count} orphaned roi entries");
                }
                else
                {
                    this.mLogs.AppendLine($"No orphaned rois");
                }
            }
        }



        private void Update9_8_5(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Verifications/Options column");
            // Existing verifications get Options 0 through the named default.
            if (DbModificationHelper.DbColumnExists("Verifications", "Options", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"
                    ALTER TABLE Verifications 
                    ADD Options int NOT NULL
                    CONSTRAINT DEF_Verifications_Options DEFAULT 0",
                    dbConnection);
            }
        }

        private void Update9_9_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check StatusTypes/IssueLockOut column");
            // Existing status types get IssueLockOut 0 through the named default.
            if (DbModificationHelper.DbColumnExists("StatusTypes", "IssueLockOut", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"
                    ALTER TABLE StatusTypes 
                    ADD IssueLockOut int NOT NULL
                    CONSTRAINT DEF_StatusTypes_IssueLockOut DEFAULT 0",
                    dbConnection);
            }
        }

        // 9.9.9.0 - Add LockerHubAllowMultiSelectReturn to Configs
        private void Update9_9_9(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/LockerHubAllowMultiSelectReturn column");
            // Existing Configs rows get LockerHubAllowMultiSelectReturn 0.
            if (DbModificationHelper.DbColumnExists("Configs", "LockerHubAllowMultiSelectReturn", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD LockerHubAllowMultiSelectReturn bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        private void Update9_10_2(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/ToolScanActions column");
            // ToolScanActions and ToolConfirms are checked separately, each starting at 0 on
            // existing rows.
            if (DbModificationHelper.DbColumnExists("Configs", "ToolScanActions", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD ToolScanActions int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/ToolConfirms column");
            if (DbModificationHelper.DbColumnExists("Configs", "ToolConfirms", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD ToolConfirms int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        private void Update9_11_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/RebootDayTimeMinutes column");
            // RebootDayTimeMinutes is added nullable, and only on that same run every existing
            // Configs row is set to WcfConfig.RebootDayTimeMinutesDefault; later runs skip both,
            // so values changed afterwards are not overwritten.
            if (DbModificationHelper.DbColumnExists("Configs", "RebootDayTimeMinutes", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD RebootDayTimeMinutes int NULL",
                    dbConnection);

                this.mLogs.AppendLine("Updating existing configs");
                // Sent separately from the ALTER, so the UPDATE is compiled after the column
                // exists.
                DbModificationHelper.ExecuteSqlString(
                    $"UPDATE Configs SET RebootDayTimeMinutes = {WcfConfig.RebootDayTimeMinutesDefault}",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/WorkOrderUiOption column");
            if (DbModificationHelper.DbColumnExists("Configs", "WorkOrderUiOption", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs ADD WorkOrderUiOption int NOT NULL DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check WorkOrderWhiteList table");
            // WorkOrderWhiteList holds one row per distinct name of up to 50 characters, the name
            // being the key.
            if (DbModificationHelper.DbTableExists("WorkOrderWhiteList", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[WorkOrderWhiteList]
                    (
	                    Name " + DalFactory.NVARCHAR_CI(50) + $@" NOT NULL,
	                    CONSTRAINT PK_WorkOrderWhiteList PRIMARY KEY (Name)
                    )",
                    dbConnection);
            }
        }

        private void Update9_11_3(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check DeviceTokens table");
            // DeviceTokens is the marker for the whole step: the pending updates and the Devices
            // clearing run only on the run that creates the table, and the table is created last,
            // so a failure earlier rolls everything back and the next run repeats it all.
            if (DbModificationHelper.DbTableExists("DeviceTokens", dbConnection) == false)
            {
                if (!this.mIsServiceDb)
                {
                    // This will ensure a device will do a full report of its pending updates on next connection
                    this.mLogs.AppendLine("Generating pending updates for tool maintenances");

                    // Every tool maintenance is read and reduced to distinct tool IDs; with no
                    // maintenances no pending update is queued, but the Devices clearing below
                    // still runs.
                    var toolMaintenances = new WcfToolMaintenanceGetter(dbConnection).GetAll();
                    var toolIdChoices = toolMaintenances.Select(tm => tm.ToolId).Distinct().ToList();
                    if (toolIdChoices.Count > 0)
                    {
                        // The device location comes from the first tool only and is used for every
                        // pending update: for tool IDs 7, 9 and 12, all three updates carry tool
                        // 7's DeviceLocationID.
                        var deviceLocationId =
                            new WcfToolGetter(dbConnection).GetByPrimaryKey(toolIdChoices[0]).DeviceLocationID;

                        var pendingUpdateDb = new PendingUpdateDb(dbConnection);

                        foreach (var toolId in toolIdChoices)
                        {
                            pendingUpdateDb.UpdateForDevice(
                                new WcfPendingUpdate(
                                    PendingUpdateTypes.ToolMaintenanceChange,
                                    toolId,
                                    deviceLocationId,
                                    DateTime.UtcNow));
                        }
                    }


                    this.mLogs.AppendLine("Blanking out stale device table info");
                    // Only Devices rows with no ToolID are cleared; SoftwareVersion becomes an
                    // empty string while the other four columns become NULL.
                    DbModificationHelper.ExecuteSqlString(
                        @"UPDATE Devices
                        SET 
                            SoftwareVersion = '',
                            LastConnect = NULL,
                            PcInfo = NULL,
                            OsVersion = NULL,
                            HwInfo = NULL
                        WHERE ToolID IS NULL
                        ",
                        dbConnection);
                }

                this.mLogs.AppendLine("Executing script");
                // SerialNumber is both key and foreign key to Devices, so each device has at most
                // one token row.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[DeviceTokens]
                    (
	                    SerialNumber		" + DalFactory.CHAR_CI(8) +$@"		NOT NULL,
	                    IssuedAt			bigint						        NOT NULL,
	                    NotBefore			bigint						        NOT NULL,
	                    Expires 			bigint						        NOT NULL,
	
	                    CONSTRAINT PK_DeviceTokens PRIMARY KEY (SerialNumber),
	                    CONSTRAINT FK_DeviceTokens_Devices FOREIGN KEY (SerialNumber) REFERENCES Devices(SerialNumber)
                    )",
                    dbConnection);
            }
        }

        private void Update9_13_7(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/ZoomIdEnabled column");
            // Existing Configs rows get ZoomIdEnabled 1, unlike most added Configs flags, which
            // start at 0.
            if (DbModificationHelper.DbColumnExists("Configs", "ZoomIdEnabled", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD ZoomIdEnabled bit NOT NULL
                                                            DEFAULT 1",
                    dbConnection);
            }
        }

        /// <summary>
        /// Four independent checks: the EmployeePins table and three columns, each added only when
        /// missing.
        /// </summary>
        private void Update9_14_1(DbConnection dbConnection)
        {

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EmployeePins table exists");
            if (DbModificationHelper.DbTableExists("EmployeePins", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // One hash and salt pair per employee, keyed and foreign-keyed by EmployeeId.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[EmployeePins]
                (
	                EmployeeId			int						NOT NULL,
	                Hash			    " + DalFactory.VARCHAR_CS(256) +  $@"    NOT NULL,
	                Salt			    " + DalFactory.VARCHAR_CS(256) +  $@"    NOT NULL,    
	
	                CONSTRAINT PK_EmployeePins PRIMARY KEY (EmployeeId),
	                CONSTRAINT FK_EmployeePins_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
                )",
                    dbConnection);
            }


            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Certifications/PinRequired column");
            // Existing certifications get PinRequired 0.
            if (DbModificationHelper.DbColumnExists("Certifications", "PinRequired", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Certifications 
                                                            ADD PinRequired bit NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/ChargingStatus column");
            // ChargingStatus and SafetyStatus are checked separately, and existing battery rows
            // get 0 in each.
            if (DbModificationHelper.DbColumnExists("Batteries", "ChargingStatus", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Batteries 
                                                            ADD ChargingStatus int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Batteries/SafetyStatus column");
            if (DbModificationHelper.DbColumnExists("Batteries", "SafetyStatus", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Batteries 
                                                            ADD SafetyStatus int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }

        }


        private void Update9_15_2(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/TambourImage column");
            // The default is the integer value of TambourImageModes.Default written into the SQL
            // text, so existing rows get that value.
            if (DbModificationHelper.DbColumnExists("Configs", "TambourImage", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    $@"ALTER TABLE Configs 
                                                            ADD TambourImage int NOT NULL
                                                            DEFAULT {(int)TambourImageModes.Default}",
                    dbConnection);
            }
        }

        /// <summary>
        /// Service databases only, on every update, with no TransactionScope: one DELETE removes
        /// every pending update whose location has a nonzero Deactivated value. Any exception,
        /// including a failure to connect, is logged as an error and swallowed, so DbUpdate carries
        /// on.
        /// </summary>
        private void RemoveDeactivatedDevicePendingUpdates(DbConnectionStringBuilder dbConnectionString)
        {
            if (this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Cleaning up pending updates for deactivated devices");
                try
                {
                    using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        // With locations 4 (Deactivated 1) and 5 (Deactivated 0), pending updates
                        // for location 4 are deleted and those for 5 stay; updates whose
                        // LocationID matches no location are left alone by the inner join.
                        DbModificationHelper.ExecuteSqlString(
                            "DELETE pu FROM PendingUpdates pu\r\n" +
                            "INNER JOIN Locations loc ON loc.ID = pu.LocationID\r\n" +
                            "WHERE loc.Deactivated <> 0",
                            dbConnection);
                    }
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.Error, $"Pending Updates cleanup failed ... moving on: {e}");
                }
            }
        }

        private void Update9_15_6(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/KeylessEntryInactivityTimeoutSeconds column");
            // Existing Configs rows get KeylessEntryInactivityTimeoutSeconds 0.
            if (DbModificationHelper.DbColumnExists("Configs", "KeylessEntryInactivityTimeoutSeconds", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD KeylessEntryInactivityTimeoutSeconds int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);
            }
        }

        /// <summary>
        /// Independent checks for assigned tools, automations, categories, issue rules and the
        /// work-location prompt setting. Categories is created before Categories_MasterTools and
        /// IssueRules, which both reference it.
        /// </summary>
        private void Update9_16_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AssignedTools table");
            if (DbModificationHelper.DbTableExists("AssignedTools", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // The key (ToolId, EmployeeId) allows many employees per tool and many tools per
                // employee, each pair once.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[AssignedTools]
                        (
                            ToolId      int NOT NULL,
                            EmployeeId  int NOT NULL,

                            CONSTRAINT PK_AssignedTools PRIMARY KEY(ToolId, EmployeeId),
                            CONSTRAINT FK_AssignedTools_Tools FOREIGN KEY(ToolId) REFERENCES Tools(ID),
                            CONSTRAINT FK_AssignedTools_Employees FOREIGN KEY(EmployeeId) REFERENCES Employees(ID)
                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Automations table");
            if (DbModificationHelper.DbTableExists("Automations", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Automation IDs are generated only on service databases; the name and both
                // serialized columns may not be empty strings.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[Automations]
                        (
	                        ID				        int " + $"{(this.mIsServiceDb ? "IDENTITY(1,1)" : string.Empty)}  " + $@" NOT NULL,
                            Name				    {DalFactory.NVARCHAR_CI(255)}                          NOT NULL,
                            TriggerAction           int                                                     NOT NULL,
                            ConditionalSerialized   {DalFactory.NVARCHAR_MAX()}                             NOT NULL,
                            ActionSerialized        {DalFactory.NVARCHAR_MAX()}                             NOT NULL,

                            CONSTRAINT PK_Automations PRIMARY KEY (ID),
                            CONSTRAINT CheckAutomationsBlankName CHECK (Name <> ''),
                            CONSTRAINT CheckAutomationsBlankConditional CHECK (ConditionalSerialized <> ''),
                            CONSTRAINT CheckAutomationsBlankAction CHECK (ActionSerialized <> '')

                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check EventLog/AutomationComplete column");
            if (DbModificationHelper.DbColumnExists("EventLog", "AutomationComplete", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Existing event log rows get AutomationComplete 0.
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE EventLog ADD AutomationComplete bit NOT NULL DEFAULT 0",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Categories table");
            if (DbModificationHelper.DbTableExists("Categories", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Category IDs are generated only on service databases, and a category name may
                // not be an empty string.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[Categories]
                        (
	                        ID		int " + $"{(this.mIsServiceDb ? "IDENTITY(1,1)" : string.Empty)}  " + $@"   NOT NULL,
                            Name	{DalFactory.NVARCHAR_CI(255)} NOT NULL,

                            CONSTRAINT PK_Categories PRIMARY KEY (ID),
                            CONSTRAINT CategoriesBlankName CHECK (Name <> '')
                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Categories_MasterTools table");
            if (DbModificationHelper.DbTableExists("Categories_MasterTools", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // Each master tool can belong to several categories and each category can hold
                // several master tools, every pair once.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[Categories_MasterTools]
                        (
	                        CategoryId		int NOT NULL,
                            MasterToolId	int NOT NULL,

                            CONSTRAINT PK_Categories_MasterTools PRIMARY KEY (CategoryId, MasterToolId),
                            CONSTRAINT FK_Categories_MasterTools_Categories FOREIGN KEY (CategoryId) REFERENCES Categories(ID),
                            CONSTRAINT FK_IssueRules_MasterTools_MasterTools FOREIGN KEY (MasterToolId) REFERENCES MasterTools(ID)
                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check prototype IssueRules table");
            // A prototype IssueRules table is recognised by its MasterToolId column and dropped
            // with its rows, so the check below recreates it in the category-keyed layout; a table
            // already in that layout has no MasterToolId and is kept.
            if (DbModificationHelper.DbColumnExists("IssueRules", "MasterToolId", dbConnection))
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"DROP TABLE " + DalFactory.SCHEMA + $@"[IssueRules]",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check IssueRules table");
            if (DbModificationHelper.DbTableExists("IssueRules", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                // CategoryId is the key, so each category has at most one issue rule, and neither
                // its name nor its serialized rule may be empty.
                DbModificationHelper.ExecuteSqlString(
                    @"CREATE TABLE " + DalFactory.SCHEMA + $@"[IssueRules]
                        (
	                        CategoryId	     int    NOT NULL,
                            Name			 {DalFactory.NVARCHAR_CI(255)} NOT NULL,
                            RuleSerialized   {DalFactory.NVARCHAR_MAX()}   NOT NULL,

                            CONSTRAINT PK_IssueRules PRIMARY KEY (CategoryId),
                            CONSTRAINT FK_IssueRules_Categories FOREIGN KEY (CategoryId) REFERENCES Categories(ID),
                            CONSTRAINT IssueRulesBlankName CHECK (Name <> ''),
                            CONSTRAINT IssueRulesBlankRule CHECK (RuleSerialized <> '')
                        )",
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/WorkLocationPromptOptions column");
            // The migration runs only on the run that adds WorkLocationPromptOptions, so later
            // changes to it are never overwritten from the legacy column.
            if (DbModificationHelper.DbColumnExists("Configs", "WorkLocationPromptOptions", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs 
                                                            ADD WorkLocationPromptOptions int NOT NULL
                                                            DEFAULT 0",
                    dbConnection);

                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/SuppressWorkLocationsPrompt column for migration to Configs/WorkLocationPromptOptions column");
                if (DbModificationHelper.DbColumnExists("Configs", "SuppressWorkLocationsPrompt", dbConnection))
                {
                    this.mLogs.AppendLine("Migrating Legacy Config");
                    // Rows with SuppressWorkLocationsPrompt 1 get the integer value of
                    // WorkLocationPromptOptions.NeverPrompt and all other rows get 0; it is a
                    // separate statement from the ADD so the new column exists when the UPDATE is
                    // compiled.
                    DbModificationHelper.ExecuteSqlString(
                        $@"
                            UPDATE Configs 
                            SET WorkLocationPromptOptions = 
                                CASE 
                                    WHEN SuppressWorkLocationsPrompt = 1 THEN {(int)WorkLocationPromptOptions.NeverPrompt}
                                    ELSE 0
                                END",
                        dbConnection);
                }
            }
        }

        private void Update9_17_1(DbConnection dbConnection)
        {
            // Only device databases receive FileTransferRequests.TimeStampTicks.
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check FileTransferRequests/TimeStampTicks column");
                if (DbModificationHelper.DbColumnExists("FileTransferRequests", "TimeStampTicks", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    DbModificationHelper.ExecuteSqlString(
                        @"ALTER TABLE FileTransferRequests ADD TimeStampTicks " + DalFactory.LONG_INT() + " DEFAULT 0",
                        dbConnection);
                }
            }
        }

        /// <summary>
        /// CompartmentEvents is device-only and references Compartments, created earlier by
        /// Update9_7_12_0; the two serialized columns below are added on both kinds.
        /// </summary>
        private void Update9_17_3(DbConnection dbConnection)
        {
            if (!this.mIsServiceDb)
            {
                this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check CompartmentEvents table");
                if (DbModificationHelper.DbTableExists("CompartmentEvents", dbConnection) == false)
                {
                    this.mLogs.AppendLine("Executing script");
                    // One non-empty serialized record per compartment, keyed and foreign-keyed by
                    // CompartmentID.
                    DbModificationHelper.ExecuteSqlString(
                        @"CREATE TABLE " + DalFactory.SCHEMA + $@"[CompartmentEvents]
                             (
	                            CompartmentID     int    NOT NULL,
                                DataSerialized   {DalFactory.NVARCHAR_MAX()}   NOT NULL,

                                CONSTRAINT PK_CompartmentEvents PRIMARY KEY (CompartmentID),
                                CONSTRAINT FK_CompartmentEvents_Compartments FOREIGN KEY (CompartmentID) REFERENCES Compartments(ID),
                                CONSTRAINT DataSerializedBlankRule CHECK (DataSerialized <> '')
                             )",
                        dbConnection);
                }
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check ToolStatus/DataSerialized column");
            // DataSerialized and OptionsSerialized are nullable with no default, so existing rows
            // hold NULL.
            if (DbModificationHelper.DbColumnExists("ToolStatus", "DataSerialized", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE ToolStatus ADD DataSerialized " + DalFactory.NVARCHAR_MAX(),
                    dbConnection);
            }

            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check AuditTypes/OptionsSerialized column");
            if (DbModificationHelper.DbColumnExists("AuditTypes", "OptionsSerialized", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE AuditTypes ADD OptionsSerialized " + DalFactory.NVARCHAR_MAX(),
                    dbConnection);
            }
        }

        private void Update9_18_1(DbConnection dbConnection)
        {
            this.mLogs.AppendLine($"{this.mStopWatch.ElapsedMilliseconds}(ms): Check Configs/OptionsSerialized column");
            // Existing Configs rows hold NULL in OptionsSerialized.
            if (DbModificationHelper.DbColumnExists("Configs", "OptionsSerialized", dbConnection) == false)
            {
                this.mLogs.AppendLine("Executing script");
                DbModificationHelper.ExecuteSqlString(
                    @"ALTER TABLE Configs ADD OptionsSerialized " + DalFactory.NVARCHAR_MAX(),
                    dbConnection);
            }
        }

        /// <summary>
        /// The builder every wrapper and SQLite helper opens its connections from; each step gets a
        /// fresh connection instead of one shared across the run.
        /// </summary>
        private readonly DbConnectionStringBuilder mDbConnectionString;
        /// <summary>
        /// Chooses the service or device branch in most steps and decides where ID columns are
        /// generated; set once at construction.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Shared progress log, created by DbUpdate; steps and fillers append to it and DbUpdate
        /// writes it out once.
        /// </summary>
        private StringBuilder mLogs;
        /// <summary>
        /// Started by DbUpdate; each log line carries the milliseconds elapsed since the run began.
        /// </summary>
        private Stopwatch mStopWatch;

    }
}
