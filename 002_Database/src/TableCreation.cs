/*
 * Builds a fresh relational schema for one database target and seeds its first rows. The
 * constructor turns a DatabaseTargets value into three flags. The CREATE TABLE script properties
 * read those flags to choose identity columns, foreign keys and unique constraints, while the
 * readonly string fields hold scripts that are the same for every target.
 * CreateDatabaseTablesFromScratch runs the scripts so that each table's references already exist,
 * and DropAllTables removes the tables in the reverse dependency order. DefaultTableInitialization
 * and DeviceSetup then insert the root location, super user, status types and device rows, and
 * NewDeviceTableSetup chains all four steps on the constructor's connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Common;
using ToolControlSystem;
using Database.Update;
using Database.TableFillers;
using ToolControlSystem.Wcf;
using Database.UpdateManagers;
using Database.ChangeLogging;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace Database
{
    /// <summary>
    /// Each instance is tied to one connection and one target for its whole life. The flags set in
    /// the constructor never change, so a different target needs a new instance.
    /// </summary>
    public class TableCreation
    {
        /// <summary>
        /// Values are single bits: Service 1, Admin 2 and Device 4, so All is 7 and SQLite is 6.
        /// The constructor tests Device and Admin with ==, not with a bit test, so a combined value
        /// such as SQLite or All leaves both mIsDeviceDb and mIsAdminDb false.
        /// </summary>
        [Flags]
        public enum DatabaseTargets
        {
            Service = 0x1, 
            /// <summary>
            /// Admin on its own sets mIsAdminDb, which in this class only removes the Pockets
            /// foreign key to ROIs.
            /// </summary>
            Admin = 0x2, 
            /// <summary>
            /// Device on its own is the only value that creates the device-only tables
            /// FileTransferRequests, PocketSignatures, DrawerData and CompartmentEvents and lets
            /// DeviceSetup run.
            /// </summary>
            Device = 0x4, 

            // In general we'll use the Service DB to determine if the target is a Service DB
            //  But for any where Admin and Service are both considered service DBs, 
            //  we can use DatabaseTargetsExtensionMethods.IsServiceDb() to include both

            // All is just useful for conveniently getting a mask that spans all types
            All      = Service | Admin | Device,

            // Especially when testing, we often use SQLite, which is managed differently
            SQLite = Admin | Device
        }

        /// <summary>
        /// Shared by every script, filler and data-access object in this class. The caller supplies
        /// it, and this class neither opens nor closes it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Comes from the IsServiceDb extension on the target. When true, the scripts add IDENTITY
        /// clauses to many ID columns and create service-only tables and constraints. When false,
        /// those same ID columns have no generator, and the inserting code must supply the ID.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// True only for exactly DatabaseTargets.Device; it guards DeviceSetup and the device-only
        /// CREATE calls.
        /// </summary>
        private readonly bool mIsDeviceDb;
        /// <summary>
        /// True only for exactly DatabaseTargets.Admin; only the Pockets script reads it.
        /// </summary>
        private readonly bool mIsAdminDb;

        /// <summary>
        /// Stores the connection and derives the three flags; no SQL runs here. The readonly script
        /// fields further down are built during this construction, so the DalFactory values they
        /// embed are read now, not when the scripts run.
        /// </summary>
        public TableCreation(DbConnection dbConnection, DatabaseTargets target)
        {
            mDbConnection = dbConnection;
            mIsServiceDb = target.IsServiceDb();
            mIsDeviceDb = target == DatabaseTargets.Device;
            mIsAdminDb = target == DatabaseTargets.Admin;
        }

        /// <summary>
        /// Also the lower bound of the filtered unique index on DefaultTools. A row with ID 99999
        /// is outside that index, while two rows with IDs 100000 and 100001 must differ in
        /// PartNumber or IssueBehavior.
        /// </summary>
        public const int LOCAL_RESERVED_ID_LIMIT = 100000;       // Local databases will assign IDs from 1, service databases will assign from 100,000
        /// <summary>
        /// Used on service databases for the IDs of DefaultTools, MasterTools, ROIs, Tools, Pockets
        /// and Compartments, so the first generated ID in each is 100000, then 100001. Its start
        /// value and LOCAL_RESERVED_ID_LIMIT are separate literals that hold the same number;
        /// changing one leaves the other as it is.
        /// </summary>
        public const string IDENTITY_LOCAL_RESERVED_CLAUSE = "IDENTITY(100000,1)";
        
        /// <summary>
        /// Full rebuild for a device: drop everything, create the schema, insert default rows
        /// including the super user, then seed the device row and its parameters. The target check
        /// lives in DeviceSetup, so on a non-device target the first three steps have already
        /// replaced the schema before InvalidOperationException is thrown.
        /// </summary>
        public void NewDeviceTableSetup(string serialNumber)
        {
            // Dropping first means no CREATE TABLE below meets an existing table of the same name,
            // which would make it fail.
            DropAllTables();
            CreateDatabaseTablesFromScratch();
            // The true argument only matters on service databases; other targets insert the super
            // user either way.
            DefaultTableInitialization(true);
            // Runs last because the device row is placed under the root location that
            // DefaultTableInitialization inserts.
            DeviceSetup(serialNumber);
        }

        /// <summary>
        /// Creates the schema by passing each script to ExecuteSqlString in a fixed order, where
        /// every table comes after the tables its foreign keys reference; moving a call earlier can
        /// make its CREATE fail. There is no error handling, so an exception stops the run and
        /// leaves the tables created so far in place. On a database that already holds these tables
        /// the first CREATE fails, so DropAllTables has to run first.
        /// </summary>
        public void CreateDatabaseTablesFromScratch()
        {
            Log.Write("Creating database tables");

            // Categories and Automations reference nothing. Categories must exist before
            // Categories_MasterTools and IssueRules near the end.
            ExecuteSqlString(CategoriesTableCreateScript);
            ExecuteSqlString(AutomationsTableCreateScript);

            // CustomText comes early because Certifications, MaintenanceTypes, Units,
            // Verifications, UserDefinedFields, StatusTypes and AuditTypes reference it through
            // CustomTextID, NameTextID or AbbrevTextID columns.
            ExecuteSqlString(CustomTextTableCreateScript);
            // Configs, created after Locations, references LocalFileServers.
            ExecuteSqlString(LocalFileServersTableCreateScript);
            // LocationGenerics is referenced later by MasterToolsParentChild, IssuedTools,
            // LocationTemplates_Generics, ToolsParentChild and EventLog.
            ExecuteSqlString(LocationGenericsTableCreateScript);
            // Locations references LocationTemplates through TemplateID, so the templates come
            // first.
            ExecuteSqlString(LocationTemplatesTableCreateScript);
            ExecuteSqlString(ParametersTableCreateScript);
            // Profiles must come before ProfilesGranting on the next line, before
            // Groups_Locations_Profiles and Employees_Locations_Profiles, and before the profiles
            // filler below.
            ExecuteSqlString(ProfilesTableCreateScript);
            ExecuteSqlString(ProfilesGrantingTableCreateScript);
            ExecuteSqlString(WorkOrderWhiteListTableCreateScript);

            // Every database runs the event history report, which joins EventLogActions.
            ExecuteSqlString(EventLogActionsTableCreateScript);
            // The filler writes its rows right after the table is created, so EventLogActions is
            // already filled if a later script in this method throws.
            EventLogActionsTableFiller.FillInEventLogActions(mDbConnection);

            // Only service databases get TrackingBags. It is created this early because, on a
            // service database, the Tags script adds a foreign key to it, and ToolsInProcess
            // refers to it as well.
            if (mIsServiceDb)
            {
                // TrackingBags has only an identity ID column, so it references nothing and can be
                // created this early.
                ExecuteSqlString(TrackingBagTableCreateScript);
            }

            // Called once Profiles and ProfilesGranting exist; it receives the service flag, with
            // null as its third argument.
            ProfilesTableFiller.FillProfilesTableWithMissingTasks(mDbConnection, mIsServiceDb, null);
            // ROIs comes before EventLog and before Pockets, which references it on every target
            // except exactly Admin.
            ExecuteSqlString(ROIsTableCreateScript);
            // Shifts comes before Employees, whose ShiftID references it.
            ExecuteSqlString(ShiftsTableCreateScript);
            // MaintenanceTypes comes before MasterMaintenance and AuditTypes_MaintenanceTypes,
            // which reference it.
            ExecuteSqlString(MaintenanceTypesTableCreateScript);
            // StatusTypes is created empty here and filled in DefaultTableInitialization.
            // Notifications, ToolStatus and AuditTypes_StatusTypes reference it.
            ExecuteSqlString(StatusTypesTableCreateScript);
            // Certifications comes before EmployeeCertifications and MasterTools_Certifications.
            ExecuteSqlString(CertificationsTableCreateScript);
            // Units and Verifications must exist before MasterTools, whose IssueUnit, ReturnVerify
            // and IssueVerify columns reference them.
            ExecuteSqlString(UnitsTableCreateScript);
            ExecuteSqlString(VerificationsTableCreateScript);
            ExecuteSqlString(UserDefinedFieldsTableCreateScript);

            // Locations needs LocationTemplates, and many of the tables after it reference it, so
            // it sits between the lookup tables and the rest.
            ExecuteSqlString(LocationsTableCreateScript);

            // Configs needs both Locations and LocalFileServers; InsertRootLocation later adds the
            // root's Config row.
            ExecuteSqlString(ConfigsTableCreateScript);
            
            // Groups references Locations through HomeLocationID.
            ExecuteSqlString(GroupsTableCreateScript);

            // Batteries, LocationsClosure and LocationsFavorites reference only Locations.
            ExecuteSqlString(BatteriesTableCreateScript);
            ExecuteSqlString(LocationsClosureTableCreateScript);
            ExecuteSqlString(LocationsFavoritesTableCreateScript);
            // MasterTools needs Units and Verifications. DefaultTools, MasterMaintenance, Pockets,
            // Tools, Tags and others reference it.
            ExecuteSqlString(MasterToolsTableCreateScript);
            
            // Both tables are still created here and dropped in DropAllTables. Each references
            // MasterTools, and the parent-child table also references LocationGenerics.
            ExecuteSqlString(MasterToolsDataTableCreateScript);     //legacy
            ExecuteSqlString(MasterToolsParentChildCreateScript);   //legacy

            // DefaultTools needs MasterTools and must exist before Tools.
            ExecuteSqlString(DefaultToolsTableCreateScript);
            // MasterMaintenance needs MasterTools and MaintenanceTypes; ToolMaintenance references
            // it later.
            ExecuteSqlString(MasterMaintenanceTableCreateScript);

            // Employees needs Locations and Shifts; many tables from here on reference Employees.
            ExecuteSqlString(EmployeesTableCreateScript);
            // Badges and EmployeePins reference only Employees.
            ExecuteSqlString(BadgesTableCreateScript);
            ExecuteSqlString(EmployeePinsTableCreateScript);
            // Pockets needs Locations, MasterTools and, except on an Admin target, ROIs.
            ExecuteSqlString(PocketsTableCreateScript);
            // Pallets references Pockets twice and Locations once.
            ExecuteSqlString(PalletsTableCreateScript);
            // Tools needs Pockets, MasterTools, DefaultTools and Locations, so it follows all
            // four.
            ExecuteSqlString(ToolsTableCreateScript);
            // ToolsParentChild references Tools three times and LocationGenerics once.
            ExecuteSqlString(ToolsParentChildCreateScript);
            // Devices needs Tools and Locations. DeviceTokens, created later on service DBs,
            // references Devices.
            ExecuteSqlString(DevicesTableCreateScript);
            ExecuteSqlString(EmployeeCertificationsTableCreateScript);
            // Both profile-assignment tables need Locations and Profiles, plus Groups or
            // Employees.
            ExecuteSqlString(Groups_Locations_ProfilesTableCreateScript);
            ExecuteSqlString(Employees_Locations_ProfilesTableCreateScript);
            // IssuedTools references Tools, Employees, Locations and LocationGenerics.
            ExecuteSqlString(IssuedToolsTableCreateScript);
            // LocationsContacts needs Locations and Employees.
            ExecuteSqlString(LocationsContactsTableCreateScript);
            ExecuteSqlString(Employees_GroupsTableCreateScript);
            ExecuteSqlString(LocationTemplates_GenericsTableCreateScript);
            // Tags references Tools, Locations, MasterTools and, on service DBs, TrackingBags, all
            // created above.
            ExecuteSqlString(TagsTableCreateScript);
            // ToolStatus needs Tools, StatusTypes and Employees.
            ExecuteSqlString(ToolStatusTableCreateScript);
            ExecuteSqlString(MasterTools_CertificationsTableCreateScript);
            // Notifications needs Locations, Employees, Groups and StatusTypes.
            ExecuteSqlString(NotificationsTableCreateScript);
            // ToolMaintenance needs Tools and MasterMaintenance.
            ExecuteSqlString(ToolMaintenanceTableCreateScript);
            // PendingUpdates references only Locations.
            ExecuteSqlString(PendingUpdatesTableCreateScript);
            ExecuteSqlString(UserDomainsTableCreateScript);
            // Reports references Employees and must come before ScheduledReports, which references
            // Reports, Groups, Employees and Locations.
            ExecuteSqlString(ReportsTableCreateScript);
            ExecuteSqlString(ScheduledReportsTableCreateScript);

            // Service-only tables. LegacyTools needs Tools, the access and token tables need
            // Employees, DeviceTokens needs Devices, and Sessions needs Locations.
            if (mIsServiceDb)
            {
                ExecuteSqlString(LegacyToolsTableCreateScript);

                ExecuteSqlString(EmployeeAccessTableCreateScript);
                ExecuteSqlString(EmployeeTokensTableCreateScript);
                ExecuteSqlString(DeviceTokensTableCreateScript);
                ExecuteSqlString(SessionsTableCreateScript);
            }

            // Device-only tables. PocketSignatures needs Pockets, while FileTransferRequests and
            // DrawerData reference nothing.
            if (mIsDeviceDb)
            {
                ExecuteSqlString(FileTransferRequestsTableCreateScript);
                ExecuteSqlString(PocketSignaturesTableCreateScript);
                ExecuteSqlString(DrawerDataTableCreateScript);
            }

            // EventLog references Tools, ROIs, Locations, LocationGenerics, Employees and Groups,
            // so it comes after all of them.
            ExecuteSqlString(EventLogTableCreateScript);
            // AuditTypes needs CustomText and must come before its three junction tables, which
            // also need Locations, StatusTypes and MaintenanceTypes.
            ExecuteSqlString(AuditTypesTableCreateScript);
            ExecuteSqlString(AuditTypes_LocationsTableCreateScript);
            ExecuteSqlString(AuditTypes_StatusTypesTableCreateScript);
            ExecuteSqlString(AuditTypes_MaintenanceTypesTableCreateScript);

            // ToolQuantityMonitors needs Locations and MasterTools.
            ExecuteSqlString(ToolQuantityMonitorsTableCreateScript);

            if (mIsServiceDb)
            {
                // PersonalTools references Employees as its owner.
                ExecuteSqlString(PersonalToolsTableCreateScript);

                ExecuteSqlString(ToolsInProcessTableCreateScript);  // Has to go after two created above
                // ToolProcessHistory references Tools and Employees.
                ExecuteSqlString(ToolProcessHistoryTableCreateScript);
            }

            // Compartments needs Locations and Tools and must come before CompartmentEvents at the
            // end.
            ExecuteSqlString(CompartmentsTableCreateScript);

            // Customizations references Employees and must come before the two
            // default-customization tables that reference it.
            ExecuteSqlString(CustomizationsTableCreateScript);
            ExecuteSqlString(EmployeeDefaultCustomizationsTableCreateScript);
            ExecuteSqlString(LocationDefaultCustomizationsTableCreateScript);

            // AssignedTools needs Tools and Employees.
            ExecuteSqlString(AssignedToolsTableCreateScript);

            // Both need Categories, created first; Categories_MasterTools also needs MasterTools.
            ExecuteSqlString(CategoriesMasterToolsTableCreateScript);
            ExecuteSqlString(IssueRulesTableCreateScript);

            if(mIsDeviceDb)
            {
                // CompartmentEvents references Compartments, which is created above for every
                // target.
                ExecuteSqlString(CompartmentEventsTableCreateScript);
            }

            Log.Write("Creating database tables FINISHED");
        }

        /// <summary>
        /// Inserts the starting rows into a schema that CreateDatabaseTablesFromScratch has just
        /// built. Both branches insert the root location before the super user, because the super
        /// user's home location is the root and Employees.HomeLocationID references Locations. On a
        /// service DB, passing false skips both the default profiles and the super user; other
        /// targets ignore the argument. Status types are created last on every target.
        /// </summary>
        public void DefaultTableInitialization(bool setupSuperUserForService = true)
        {
            Log.Write("Default table Initialization Starting");
            if (mIsServiceDb)
            {
                // First on service DBs as well, because the root's Config row and later the super
                // user both depend on this location.
                InsertRootLocation();
                InsertBackwardsCompatibleEntries();
                // Parameter validation runs here on service DBs only; device parameters are
                // validated in DeviceSetup.
                new ServiceParametersDb(mDbConnection).ValidateServiceParameters();

                if (setupSuperUserForService)
                {
                    // Profiles must be in place before InsertSuperUser, which looks up the
                    // SuperUser profile by name and links it at the root location. The
                    // StringBuilder is created inline and not kept, so anything the filler writes
                    // to it is discarded.
                    ProfilesTableFiller.InitializeDefaultProfiles(mDbConnection, true, new StringBuilder());
                    InsertSuperUser(true);
                }
            }
            else
            {
                // Non-service targets skip the backward-compatible rows, service parameter
                // validation and the default profile setup.
                InsertRootLocation();
                // With false, only the Employees row is added; no access record or profile link is
                // written.
                InsertSuperUser(false);
            }

            // Runs for every target after either branch, with the service flag passed through.
            StatusTypesTableFiller.CreateDefaultStatusTypes(mDbConnection, mIsServiceDb);
            Log.Write("Default table Initialization FINISHED");        
        }

        /// <summary>
        /// Adds this device's own row and seeds its parameters. It needs a device target and the
        /// root location inserted by DefaultTableInitialization. The device's InventoryLocationId
        /// is the root ID plus one and its parent is the root: with a root ID of r, the update
        /// carries location r + 1 under parent r. Parameters are validated before three of them are
        /// written explicitly.
        /// </summary>
        public void DeviceSetup(string serialNumber)
        {
            // Checked before any write, so a call on another target changes nothing.
            if (!mIsDeviceDb) throw new InvalidOperationException("Not a device database");

            var device = new WcfDevice
            {
                SerialNumber = serialNumber,
                SoftwareVersion = "9.18.1.0403",    // We need to seed some version number in the DB to get passed a particular schema migration script
                InventoryLocationId = EventLog.ROOT_LOCATION_ID+1,             
                ToolId = 1  ,
                DetectionTolerance = 0
            };

            // The parsed serial parts are only used further down, to seed the RechargeableHardwareConfig
            // parameter.
            var parts = SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber);

            // ParentLocationId is the root, the same ID that the device's InventoryLocationId adds
            // one to.
            var deviceInfo = new WcfDeviceUpdate
            {
                Device = device,
                ParentLocationId = EventLog.ROOT_LOCATION_ID
            };

            // The second LogInfo argument is -1 here, whereas InsertSuperUser passes the super
            // user's ID; both use UTC times.
            new DeviceUpdater(deviceInfo, serialNumber, null).ManageUpdate(new LogInfo(mDbConnection, -1, DateTime.UtcNow));

            // UpdateSingleParameter takes its values by position after the name. Below, the serial
            // goes in the first value slot, the battery config as an int in the third and false in
            // the fifth. This matches the order of the Parameters columns ValueText,
            // ValueDateTime, ValueLong, ValueDouble and ValueBoolean.
            var pd = new DeviceParametersDb(mDbConnection);
            // Validation runs before the three single updates, so those updates are the last
            // writes to their parameters in this method.
            pd.ValidateDeviceParameters();

            // Use some placeholders that can be adjusted as needed.
            //  Ensure the serial is in place
            pd.UpdateSingleParameter(ParameterNamesDevice.SerialNumber, serialNumber);

            // Ensure battery config is updated (for test DBs on the dev PC, the values in the HW may be different)
            pd.UpdateSingleParameter(ParameterNamesDevice.RechargeableHardwareConfig, null, null, (int)parts.BatteryConfig);

            // A good default for testing scenarios 
            pd.UpdateSingleParameter(ParameterNamesDevice.SecurityCamerasEnabled, null, null, null, null, false);
        }

        /// <summary>
        /// Drops every table that CreateDatabaseTablesFromScratch can create, each before the
        /// tables it references, so no DROP meets a foreign key still pointing at its table. Each
        /// name goes into a running log before its drop. On failure that log, whose last line is
        /// the table that failed, is written out and the exception is rethrown. Both engine
        /// branches skip missing tables, so partly built or target-specific schemas are handled the
        /// same way.
        /// </summary>
        public void DropAllTables()
        {
            Log.Write("Dropping all database tables");

            var runningLog = new StringBuilder();
            try
            {
                // Just drop them in the right order
                DropTable("Categories_MasterTools", runningLog);
                // IssueRules and Categories_MasterTools reference Categories, so both go before
                // it.
                DropTable("IssueRules", runningLog);
                DropTable("Categories", runningLog);
                DropTable("Automations", runningLog);
                // AssignedTools goes before Tools and Employees, which it references.
                DropTable("AssignedTools", runningLog);
                DropTable("WorkOrderWhiteList", runningLog);
                // DeviceTokens goes well before Devices, which it references.
                DropTable("DeviceTokens", runningLog);
                DropTable("UserDefinedFields", runningLog);
                DropTable("EmployeeDefaultCustomizations", runningLog);
                DropTable("LocationDefaultCustomizations", runningLog);
                DropTable("Customizations", runningLog);
                DropTable("CompartmentEvents", runningLog);
                // Compartments goes after CompartmentEvents, which references it, and before
                // Tools.
                DropTable("Compartments", runningLog);
                DropTable("ToolProcessHistory", runningLog);
                // ToolsInProcess goes before PersonalTools, TrackingBags, Tools, Employees and
                // Locations, all of which it references.
                DropTable("ToolsInProcess", runningLog);
                DropTable("ToolQuantityMonitors", runningLog);
                DropTable("DrawerData", runningLog);
                // EventLog goes before Tools, ROIs, Locations, LocationGenerics, Employees and
                // Groups.
                DropTable("EventLog", runningLog);
                // EventLogActions has no foreign keys in either direction, so its position here is
                // free.
                DropTable("EventLogActions", runningLog);
                DropTable("ScheduledReports", runningLog);
                DropTable("AuditTypes_Locations", runningLog);
                DropTable("AuditTypes_StatusTypes", runningLog);
                DropTable("AuditTypes_MaintenanceTypes", runningLog);
                // AuditTypes follows its three junction tables.
                DropTable("AuditTypes", runningLog);
                DropTable("Employees_Locations_Profiles", runningLog);
                DropTable("Groups_Locations_Profiles", runningLog);
                DropTable("Employees_Groups", runningLog);
                DropTable("EmployeeCertifications", runningLog);
                DropTable("Batteries", runningLog);
                DropTable("LocationsContacts", runningLog);
                DropTable("LocationTemplates_Generics", runningLog);
                DropTable("MasterTools_Certifications", runningLog);
                DropTable("Notifications", runningLog);
                DropTable("Parameters", runningLog);
                DropTable("PendingUpdates", runningLog);
                DropTable("ProfilesGranting", runningLog);
                DropTable("ToolsParentChild", runningLog);
                DropTable("UserDomains", runningLog);
                // Profiles follows ProfilesGranting and both Locations_Profiles tables, which
                // reference it.
                DropTable("Profiles", runningLog);
                DropTable("IssuedTools", runningLog);
                DropTable("EmployeePins", runningLog);
                DropTable("Badges", runningLog);
                // Tags goes before TrackingBags, which it references on service DBs.
                DropTable("Tags", runningLog);
                DropTable("TrackingBags", runningLog);
                DropTable("Reports", runningLog);
                DropTable("ToolStatus", runningLog);
                DropTable("ToolMaintenance", runningLog);
                DropTable("MasterMaintenance", runningLog);
                DropTable("MaintenanceTypes", runningLog);
                // Groups follows every table that references it: ScheduledReports, EventLog, the
                // group junction tables and Notifications.
                DropTable("Groups", runningLog);
                DropTable("EmployeeAccess", runningLog);
                DropTable("EmployeeTokens", runningLog);
                DropTable("PersonalTools", runningLog);
                // Employees follows every table that references it, and Shifts, which Employees
                // references, goes right after.
                DropTable("Employees", runningLog);
                DropTable("Shifts", runningLog);
                DropTable("StatusTypes", runningLog);
                DropTable("Certifications", runningLog);
                DropTable("LocationsFavorites", runningLog);
                DropTable("LocationsClosure", runningLog);
                // Devices goes after DeviceTokens and before Tools, which Devices references.
                DropTable("Devices", runningLog);
                DropTable("LegacyTools", runningLog);
                // Tools follows everything that references it and comes before Pockets,
                // MasterTools, DefaultTools and Locations, which it references.
                DropTable("Tools", runningLog);
                DropTable("Pallets", runningLog);
                DropTable("PocketSignatures", runningLog);
                // Pockets follows Pallets, PocketSignatures and Tools, and comes before ROIs and
                // MasterTools.
                DropTable("Pockets", runningLog);
                DropTable("FileTransferRequests", runningLog);
                DropTable("DefaultTools", runningLog);
                DropTable("MasterToolsParentChild", runningLog);      // old
                DropTable("MasterToolsData", runningLog);             // old
                // MasterTools goes after DefaultTools and the two older tables that reference it,
                // and before Units and Verifications.
                DropTable("MasterTools", runningLog);
                DropTable("ROIs", runningLog);
                DropTable("Units", runningLog);
                DropTable("Verifications", runningLog);
                DropTable("Configs", runningLog);
                DropTable("Sessions", runningLog);
                // Locations is dropped near the end, after all tables with location columns; the
                // only tables left after it are ones it references or ones that reference nothing.
                DropTable("Locations", runningLog);
                DropTable("LocationTemplates", runningLog);
                DropTable("LocationGenerics", runningLog);
                DropTable("LocalFileServers", runningLog);
                // CustomText goes last because many lookup tables reference it and it references
                // nothing.
                DropTable("CustomText", runningLog);
            }
            catch (Exception)
            {
                // Only the failure path writes the list of names; on success just the two status
                // lines are logged.
                Log.Write(runningLog.ToString());
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }

            Log.Write("Dropping all database tables FINISHED");
        }

        /// <summary>
        /// Hands one script to DbModificationHelper on the shared connection. Several scripts hold
        /// more than one statement, a CREATE TABLE followed by CREATE INDEX lines, so the helper
        /// has to accept a multi-statement batch.
        /// </summary>
        private void ExecuteSqlString(string commandText)
        {
            DbModificationHelper.ExecuteSqlString(commandText, mDbConnection);
        }

        /// <summary>
        /// Adds the employee with the fixed ID 1 and the root as home location. On a service DB it
        /// also stores an access record with a salted hash and a forced password change, and links
        /// the SuperUser profile at the root location through EmployeeUpdater. The profile lookup
        /// runs on every target, before the insert.
        /// </summary>
        private void InsertSuperUser(bool isService)
        {
            // Looked up before the employee exists. On service DBs, DefaultTableInitialization
            // calls InitializeDefaultProfiles first so that profile rows are in place.
            int superUserProfileId = new ProfileDb(mDbConnection, true).GetActiveIdByName("SuperUser");

            var superUser = new WcfEmployee
            {
                Id = 1,
                LastName = "SuperUser",
                Badge = "14231142",
                UserName = "superuser",
                HomeLocationId = EventLog.ROOT_LOCATION_ID
            };
            // Employees.DisplayName is NOT NULL, and this call runs before the Add below.
            superUser.DisplayNameRefresh();

            // The row goes in first. The updater below works on this same employee object, which
            // is why its Id is set explicitly.
            new EmployeeDb(mDbConnection, isService).Add(superUser);

            if (isService)
            {
                // Service-only, because EmployeeAccess exists only in service schemas. The profile
                // ID found above is linked with the root location as its TargetID.
                var employeeUpdate = new WcfEmployeeUpdate
                {
                    Employee = superUser,
                    EmployeeAccess = new WcfEmployeeAccess
                    {
                        PwHash = SaltedHasher.GetHash("superuser", "sodiumchlorine16"),
                        ForcePwChange = true
                    },
                    LocationProfiles = new List<WcfProfileRelation>(1)
                    {
                        new WcfProfileRelation
                        {
                            ProfileID = superUserProfileId,
                            TargetID = EventLog.ROOT_LOCATION_ID
                        }
                    }
                };

                // Logged as the super user itself (Id 1), with a UTC time.
                new EmployeeUpdater(employeeUpdate, true).ManageUpdate(new LogInfo(mDbConnection, superUser.Id, DateTime.UtcNow));
            }
        }

        /// <summary>
        /// Records the name, then drops the table only if it exists, using engine-specific SQL. An
        /// engine other than SQL Server or SQLite matches neither case, so the method returns
        /// without dropping anything.
        /// </summary>
        private void DropTable(string tableName, StringBuilder runningLog)
        {
            // Appended before any SQL runs so that, if the drop throws, the log in DropAllTables
            // ends with this name.
            runningLog.AppendLine(tableName);

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    // The existence test passes the name as a parameter, but DROP TABLE cannot
                    // take a parameter for an identifier. The name is therefore bracket-quoted
                    // with any ] doubled: a]b becomes [a]]b].
                    using (var command = DalFactory.GetDbCommand(@"IF EXISTS
                        (select * from INFORMATION_SCHEMA.TABLES where TABLE_NAME = @tableName)
                        DROP TABLE [" + (tableName ?? string.Empty).Replace("]", "]]") + "];", mDbConnection))
                    {
                        var tableNameParameter = command.CreateParameter();
                        tableNameParameter.ParameterName = "@tableName";
                        // A null name becomes DBNull. TABLE_NAME = NULL is never true, so IF
                        // EXISTS fails and nothing is dropped.
                        tableNameParameter.Value = (object)tableName ?? DBNull.Value;
                        command.Parameters.Add(tableNameParameter);

                        command.ExecuteNonQuery();
                    }
                    break;

                case DalFactory.SQLEngineType.SQLite:
                    // SQLite's own IF EXISTS does the existence check. The name is wrapped in
                    // double quotes, with any embedded quote doubled.
                    using (var command = DalFactory.GetDbCommand("DROP TABLE IF EXISTS \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"", mDbConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates the root location, its row in the location tree and its default Config, in that
        /// order, because LocationsClosure and Configs both reference Locations.
        /// </summary>
        private void InsertRootLocation()
        {
            var locationDb = new LocationDb(mDbConnection, mIsServiceDb);
            locationDb.Add(new WcfLocation(LocationTypes.OrgLocation)
            {
                Id = EventLog.ROOT_LOCATION_ID,
                Name = "Top Level",
                Deactivated = false
            });

            // The tree row pairs the root with itself: Id1 and Id2 are both the root ID.
            new LocationTreeDb(mDbConnection).Add(new WcfIdRelation
            {
                Id1 = EventLog.ROOT_LOCATION_ID,
                Id2 = EventLog.ROOT_LOCATION_ID
            });

            // Configs.LocationID references Locations, so this insert goes after the location
            // insert.
            new ConfigDb(mDbConnection).Add(WcfConfig.GetDefault(EventLog.ROOT_LOCATION_ID));
        }

        /// <summary>
        /// Service-only. Adds verification 1 and maintenance types 1 and 2, with their text taken
        /// from GUIStrings resources. Verifications.Name must be unique and non-empty, and here it
        /// gets the same resource string as Description.
        /// </summary>
        private void InsertBackwardsCompatibleEntries()
        {
            var verificationDb = new VerificationDb(mDbConnection, mIsServiceDb);
            verificationDb.Add(new WcfVerification
            {
                Id = 1,
                Name = GUIStrings.VerificationRequired,
                Description = GUIStrings.VerificationRequired,
                CustomText = new WcfCustomText(GUIStrings.ResourceManager, "VerificationRequired")
            });

            // Two fixed maintenance types, IDs 1 and 2, each with text from a GUIStrings resource
            // key.
            var maintenanceTypeDb = new MaintenanceTypeDb(mDbConnection, mIsServiceDb);
            maintenanceTypeDb.Add(new WcfMaintenanceType
            {
                Id = 1,
                CustomText = new WcfCustomText(GUIStrings.ResourceManager, "MaintenanceCalibration")
            });
            maintenanceTypeDb.Add(new WcfMaintenanceType
            {
                Id = 2,
                CustomText = new WcfCustomText(GUIStrings.ResourceManager, "MaintenanceInspection")
            });
        }

        #region Query Strings

            /// <summary>
            /// Scripts that depend on the target flags are properties rather than fields, because a
            /// field initializer cannot read mIsServiceDb; they are rebuilt on each get. Here, as
            /// in many scripts below, ID has IDENTITY(1,1) only on service DBs and no generator
            /// elsewhere. PinRequired defaults to 0 when an insert omits it.
            /// </summary>
            private string CertificationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Certifications]
                (
	                ID				int		" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int		NOT NULL,
	                PinRequired     bit		NOT NULL DEFAULT 0,
	
	                CONSTRAINT PK_Certifications PRIMARY KEY (ID),
	                CONSTRAINT FK_Certifications_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )"; } }

            /// <summary>
            /// Format slots: {0} is the schema prefix, {1} is the OptionsSerialized type from
            /// NVARCHAR_MAX with no NOT NULL, so that column is nullable, and {2} is the
            /// TambourImage default of 3. LocationID is both key and foreign key, so each location
            /// has at most one Config. AudioAlertLevel must be 0, 1 or 2, and ArchiveImageQuality 1
            /// to 100, so 0 or 101 is rejected.
            /// </summary>
            private string ConfigsTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[Configs]
            (
	            LocationID				int     NOT NULL,
                OptionsSerialized       {1},
	            LocalFileServerId		int,
	            ArchiveImageOpenSaved	bit     NOT NULL,
	            ArchiveImageCloseSaved	bit	    NOT NULL,
	            DualAuditForce			bit	    NOT NULL,
	            ReturnOthersToolPrompt	bit		NOT NULL,
	            InactivityTimeoutSeconds int    NOT NULL,
                DrawerOpenTimeoutSeconds int    NOT NULL,
                LockAtDrawerOpenTimeout bit     NOT NULL,
	            CompleteDrawerOpenForce	bit		NOT NULL,
	            Language				int		NOT NULL,
	            WorkOrderEntryEnabled	bit		NOT NULL,
	            VerifyRequires2ndBadge	bit		NOT NULL,
	            AuditDrawerConfirm		bit		NOT NULL,
	            AuditToolConfirm		bit		NOT NULL,
	            ArchiveImageQuality		int		NOT NULL,
	            LogOutAlertWarning		int		NOT NULL,
	            AudioAlertLevel			int		NOT NULL,
	            RequireEmployeeSignature bit	NOT NULL CONSTRAINT DEF_RequireEmployeeSignature DEFAULT 0,
                IssuedToolLockOut       int     NOT NULL DEFAULT 0,
                CribSessionTimeoutSeconds int    NOT NULL,
	            CompleteCribSessionOnBadgeScan	bit		NOT NULL,
	            RequireKitLocationInspection	bit		NOT NULL,
                AdminSessionTimeoutSeconds int    NOT NULL,
                PortalSessionTimeoutSeconds int    NOT NULL,
	            SuppressWorkLocationsPrompt bit	NOT NULL,
                WorkLocationPromptOptions   int     NOT NULL DEFAULT 0,
                ToolCribNoAttendantSessions bit NOT NULL,
	            LockerHubAllowMultiSelectReturn bit NOT NULL,
                ToolScanActions         int     NOT NULL DEFAULT 0,
                ToolConfirms            int     NOT NULL DEFAULT 0,
                RebootDayTimeMinutes    int,
                WorkOrderUiOption       int     NOT NULL DEFAULT 0,
                ZoomIdEnabled           bit     NOT NULL DEFAULT 1,
                TambourImage            int     NOT NULL DEFAULT {2},
                KeylessEntryInactivityTimeoutSeconds int NOT NULL DEFAULT 0,

	            CONSTRAINT PK_Configs PRIMARY KEY (LocationID),
                CONSTRAINT FK_Configs_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	            CONSTRAINT CheckConfigAudioAlertLevel CHECK
	            (
		            AudioAlertLevel >= 0 AND AudioAlertLevel <= 2
	            ),
	            CONSTRAINT CheckConfigArchiveImageQuality CHECK
	            (
		            ArchiveImageQuality > 0 AND ArchiveImageQuality <= 100
	            ),
	            CONSTRAINT FK_Configs_LocalFileServers FOREIGN KEY (LocalFileServerId) REFERENCES LocalFileServers(ID)
                
            )", DalFactory.SCHEMA, DalFactory.NVARCHAR_MAX(), 3); } }

            /// <summary>
            /// Nine nullable language columns of 255 characters each from NVARCHAR_CI, plus the
            /// Localized flag. Many tables reference rows here by ID, so this table is created
            /// early and dropped last.
            /// </summary>
            private string CustomTextTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[CustomText]
                (
	                ID	int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @"   NOT NULL,
	                Localized bit NOT NULL,

	                en	" + DalFactory.NVARCHAR_CI(255) + @",
	                fr	" + DalFactory.NVARCHAR_CI(255) + @",
	                de	" + DalFactory.NVARCHAR_CI(255) + @",
	                it	" + DalFactory.NVARCHAR_CI(255) + @",
	                pt	" + DalFactory.NVARCHAR_CI(255) + @",
	                es	" + DalFactory.NVARCHAR_CI(255) + @",
	                ja	" + DalFactory.NVARCHAR_CI(255) + @",
	                ko	" + DalFactory.NVARCHAR_CI(255) + @",
	                zh	" + DalFactory.NVARCHAR_CI(255) + @",
	
	                CONSTRAINT PK_CustomText PRIMARY KEY (ID)
                )"; } }

            /// <summary>
            /// Format slots: {1} is IDENTITY(100000,1) on service DBs and empty elsewhere, and {4}
            /// is LOCAL_RESERVED_ID_LIMIT. The unique index covers only rows with an ID of 100000
            /// or more, so rows with IDs 5 and 6 may share PartNumber and IssueBehavior, while rows
            /// 100000 and 100001 may not.
            /// </summary>
            private string DefaultToolsTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[DefaultTools]
            (
	            ID					    int			    {1} NOT NULL,
	            PartNumber			    {2}	NOT NULL,
	            Description			    {3}	NOT NULL,
	            MasterIdDefault		    int				NOT NULL,
                IssueBehavior		    int				NOT NULL,
	
	            CONSTRAINT PK_DefaultTools PRIMARY KEY (ID),
	            CONSTRAINT FK_DefaultTools_MasterTools FOREIGN KEY (MasterIdDefault) REFERENCES MasterTools(ID)
            );
            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_DefaultTools_PartNumber_IB
            ON DefaultTools(PartNumber, IssueBehavior)
            WHERE ID >= {4};", DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty, DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(255), LOCAL_RESERVED_ID_LIMIT); } }

            /// <summary>
            /// SerialNumber is an eight-character key, the same width as in DeviceTokens and
            /// Sessions. On service DBs, {3} makes ToolID NOT NULL and {8} adds a unique ToolID
            /// constraint; elsewhere ToolID is nullable and not unique. InventoryLocationID is
            /// unique on every target, so an inventory location has at most one device. {4} sets
            /// the DetectionTolerance default to 0.
            /// </summary>
            private string DevicesTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[Devices]
        (
	        SerialNumber		{1}		NOT NULL,
	        SoftwareVersion		{2} NOT NULL,
	        LastConnect			datetime,
	        InventoryLocationID	int			NOT NULL,
	        ToolID				int			{3},
            DetectionTolerance  int         NOT NULL DEFAULT {4},
            PcInfo              {5},
            OsVersion           {6},
            HwInfo              {7},
	
	        CONSTRAINT PK_Devices PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_Devices_Locations FOREIGN KEY (InventoryLocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_Devices_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
            {8}
	        CONSTRAINT UQ_Devices_Locations UNIQUE (InventoryLocationID)
        )", DalFactory.SCHEMA, DalFactory.CHAR_CI(8), DalFactory.NVARCHAR_CI(32), mIsServiceDb ? "NOT NULL" : "NULL", 0, DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(64), DalFactory.NVARCHAR_CI(255), mIsServiceDb ? "CONSTRAINT UQ_Devices_Tools UNIQUE (ToolID)," : string.Empty); } }

            /// <summary>
            /// The CHECKs reject empty strings, but a NULL CustomerID or UserName passes, because a
            /// CHECK fails only on false, not on unknown. The filtered unique indexes then make
            /// each non-null CustomerID and UserName unique while allowing any number of NULLs.
            /// </summary>
            private string EmployeesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees]
            (
	            ID					    int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            Deactivated			    bit				NOT NULL,
	            LastName			    " + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            FirstName			    " + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            MiddleInitial		    " + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	            Title				    " + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
                DisplayName         " + DalFactory.NVARCHAR_CI(250) + @"   NOT NULL,
	            CustomerID			    " + DalFactory.NVARCHAR_CI(255) + @",
	            UserName			    " + DalFactory.NVARCHAR_CI(55) + @",
	            HomeLocationID		    int				NOT NULL,
	            ShiftID				    int,
	            ImageUpdated		    datetime,
	            Email				    " + DalFactory.NVARCHAR_CI(55) + @",
	            CellPhone			    " + DalFactory.NVARCHAR_CI(55) + @",
	            Carrier				    int,
                Language            int,
	
	            CONSTRAINT PK_Employees PRIMARY KEY (ID),
	            CONSTRAINT FK_Employees_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
	            CONSTRAINT FK_Employees_Shifts FOREIGN KEY (ShiftID) REFERENCES Shifts(ID),
                CONSTRAINT CheckEmployeesCustomerId CHECK (CustomerID <> ''),
                CONSTRAINT CheckEmployeesUserName CHECK (UserName <> '')
            );

            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_Employees_CustomerID
            ON Employees(CustomerID)
            WHERE CustomerID IS NOT NULL;

            CREATE UNIQUE INDEX IDX_Employees_UserName
            ON Employees(Username)
            WHERE UserName IS NOT NULL"; } }

            /// <summary>
            /// Group names must be non-empty and unique across all groups, deactivated ones
            /// included.
            /// </summary>
            private string GroupsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Groups]
            (
	            ID					int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            Deactivated		    bit					NOT NULL,
	            Name				" + DalFactory.NVARCHAR_CI(50) + @"		NOT NULL,
	            HomeLocationID		int					NOT NULL,
	
	            CONSTRAINT PK_Groups PRIMARY KEY (ID),
	            CONSTRAINT FK_Groups_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
	            CONSTRAINT UQ_Groups_Name UNIQUE (Name),
                CONSTRAINT CheckGroupsBlankName CHECK (Name <> '')
            )"; } }

            /// <summary>
            /// Format slots {2} and {3} are the literals 2 and 3, so IssueBehavior may never be 2.
            /// Quantity must be exactly 1 unless IssueBehavior is 3, in which case any positive
            /// value is allowed: behavior 3 with quantity 2.5 passes, behavior 1 with quantity 2
            /// fails, and behavior 3 with 0 fails. ToolID is the key, so a tool appears here at
            /// most once.
            /// </summary>
            private string IssuedToolsTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[IssuedTools]
                    (
	                    ToolID				    int				NOT NULL,
                        LoggingToolID           int             NOT NULL,
	                    EmployeeID			    int				NOT NULL,
	                    LocationID			    int,
	                    GenericID			    int,
	                    WorkOrder			    {1},
	                    IssuedTime			    datetime		NOT NULL,
	                    InTransit			    bit				NOT NULL,
	                    Quantity			    decimal(9,2)    NOT NULL,
	                    IssueBehavior		    int				NOT NULL,
	
                        CONSTRAINT PK_IssuedTools PRIMARY KEY (ToolID),
                        CONSTRAINT FK_IssuedTools_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                        CONSTRAINT FK_IssuedTools_Tools_Log FOREIGN KEY (LoggingToolID) REFERENCES Tools(ID),
	                    CONSTRAINT FK_IssuedTools_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
	                    CONSTRAINT FK_IssuedTools_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                    CONSTRAINT FK_IssuedTools_LocationGenerics FOREIGN KEY (GenericID) REFERENCES LocationGenerics(ID),
                        CONSTRAINT CheckIssueBehavior CHECK (IssueBehavior <> {2}),
                        CONSTRAINT CheckQuantity CHECK ((Quantity = 1) 
                                OR ((IssueBehavior = {3}) 
                                        AND (Quantity > 0)))
                    );", DalFactory.SCHEMA, DalFactory.NVARCHAR_CI(50), 2, 3); } }

            /// <summary>
            /// ServerPath and Notes are both required; Configs.LocalFileServerId references this
            /// ID.
            /// </summary>
            private string LocalFileServersTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocalFileServers]
            (
	            ID				int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	            ServerPath		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Notes			" + DalFactory.NVARCHAR_CI(255) + @"   NOT NULL,
	
	            CONSTRAINT PK_LocalFileServers PRIMARY KEY (ID)
            )"; } }

            /// <summary>
            /// Generic names are unique, and Types defaults to 0 through a named default
            /// constraint.
            /// </summary>
            private string LocationGenericsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationGenerics]
                (
	                ID					int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
                    Types               int NOT NULL CONSTRAINT DEF_LocationGenerics_Types DEFAULT 0,
	
	                CONSTRAINT PK_LocationGenerics PRIMARY KEY (ID),
	                CONSTRAINT UQ_LocationGenerics_Name UNIQUE (Name)
                )"; } }

            /// <summary>
            /// Name must be non-empty. CustomerID is optional, but when present it must be
            /// non-empty and unique; NULLs pass both the CHECK and the filtered index.
            /// </summary>
            private string LocationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Locations]
                (
	                ID					int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Deactivated			bit				NOT NULL,
	                CustomerID			" + DalFactory.NVARCHAR_CI(255) + @",
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                TemplateID			int,
	                LocationType		int				NOT NULL,
	                Notes				" + DalFactory.NVARCHAR_CI(255) + @",
	
	                CONSTRAINT PK_Locations PRIMARY KEY (ID),
	                CONSTRAINT FK_Locations_LocationTemplates FOREIGN KEY (TemplateID) REFERENCES LocationTemplates(ID),
                    CONSTRAINT CheckLocationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckLocationsBlankCustomerId CHECK (CustomerId <> '')
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Locations_CustomerID
                ON Locations(CustomerID)
                WHERE CustomerID IS NOT NULL"; } }

            /// <summary>
            /// Template names must be unique.
            /// </summary>
            private string LocationTemplatesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationTemplates]
                (
	                ID	 int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name " + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	
	                CONSTRAINT PK_LocationTemplates PRIMARY KEY (ID),
	                CONSTRAINT UQ_LocationTemplates_Name UNIQUE (Name)
                )"; } }
            
            /// <summary>
            /// Holds only an ID and its text. InsertBackwardsCompatibleEntries adds IDs 1 and 2 on
            /// service DBs.
            /// </summary>
            private string MaintenanceTypesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[MaintenanceTypes]
                (
	                ID				int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int	NOT NULL,
	
	                CONSTRAINT PK_MaintenanceTypes PRIMARY KEY (ID),
	                CONSTRAINT FK_MaintenanceTypes_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )"; } }

            /// <summary>
            /// Pairs a master tool with a maintenance type. Every Overdue and Warning threshold is
            /// nullable, so a row may set any subset of them.
            /// </summary>
            private string MasterMaintenanceTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterMaintenance]
                (
	                ID					            int				" + (mIsServiceDb ? "IDENTITY(1, 1)" : string.Empty) + @" NOT NULL,

                    MasterToolID		            int				NOT NULL,
	                MaintenanceTypeID	            int				NOT NULL,
	                OverdueDays			            int,
	                OverdueMaintCycles	            int,
	                OverdueUses			            int,
	                OverdueIssues		            int,
	                WarningDays			            int,
	                WarningMaintCycles	            int,
	                WarningUses			            int,
	                WarningIssues		            int,
                    InitialOverdueDays              int,
	
	                CONSTRAINT PK_MasterMaintenance PRIMARY KEY (ID),
	                CONSTRAINT FK_MasterMaintenance_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterMaintenance_MaintenanceTypes FOREIGN KEY (MaintenanceTypeID) REFERENCES MaintenanceTypes(ID)
                )"; } }
            
            /// <summary>
            /// {1} is IDENTITY(100000,1) on service DBs and empty elsewhere. {4} and {5} bound
            /// DefaultTolerance to -10 through 10 when it is set, so 10 passes and 11 fails.
            /// PartNumber and Description must be non-empty.
            /// </summary>
            private string MasterToolsTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[MasterTools]
                (
	                ID					        int				{1},
	                Deactivated			        bit				NOT NULL,
	                PartNumber			        {2}	NOT NULL,
	                Description			        {3}	NOT NULL,
                    IssueBehavior		        int				NOT NULL,
	                ImageUpdated		        datetime,
	                IssueUnit			        int,
	                ReturnVerify		        int,
	                IssueVerify			        int,
                    DefaultTolerance            int,
                    RecordChildEvents           bit             NOT NULL,
                    StatusOnTemplateMismatch    bit             NOT NULL,
	
	                CONSTRAINT PK_MasterTools PRIMARY KEY (ID),
	                CONSTRAINT FK_MasterTools_Units FOREIGN KEY (IssueUnit) REFERENCES Units(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Return FOREIGN KEY (ReturnVerify) REFERENCES Verifications(ID),
	                CONSTRAINT FK_MasterTools_Verifications_Issue FOREIGN KEY (IssueVerify) REFERENCES Verifications(ID),
                    CONSTRAINT CheckMasterToolsPartNumber CHECK (PartNumber <> ''),
                    CONSTRAINT CheckMasterToolsDescription CHECK (Description <> ''),
                    CONSTRAINT CheckMasterToolsDefaultTolerance CHECK (DefaultTolerance IS NULL OR 
                        (DefaultTolerance >= {4} AND DefaultTolerance <= {5}))
                )", DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty, DalFactory.NVARCHAR_CI(255), DalFactory.NVARCHAR_CI(255), -10, 10); } }
            
            /// <summary>
            /// ID uses DalFactory.IDENTITY whatever the target. The script puts no comma before
            /// IDENTITY_PK_CONSTRAINT, so any separator must come from the text that helper
            /// returns. Each CHECK demands exactly one choice: StatusID, AllStatuses or Alerts as
            /// the source; one employee or one group as the destination; email or text, not both.
            /// For example, StatusID 4 with AllStatuses 1 is rejected.
            /// </summary>
            private string NotificationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Notifications]
        (
	        ID					            " + DalFactory.IDENTITY + @",
	        SourceLocationID	            int             NOT NULL,
	        DestEmployeeID		            int,
	        DestGroupID			            int,
	        StatusID			            int,
            AllStatuses                     bit				NOT NULL,
            Alerts                          bit				NOT NULL,
	        SendEmail			            bit				NOT NULL,
	        SendText			            bit				NOT NULL
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("Notifications", "ID") + @",
	        CONSTRAINT FK_Notifications_Source_Locations FOREIGN KEY (SourceLocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_Notifications_Dest_Employees FOREIGN KEY (DestEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_Notifications_Dest_Groups FOREIGN KEY (DestGroupID) REFERENCES Groups(ID),
	        CONSTRAINT FK_Notifications_Status_StatusTypes FOREIGN KEY (StatusID) REFERENCES StatusTypes(ID),
	        CONSTRAINT CheckNotificationsSource CHECK
	        (
		        (StatusID IS NOT NULL AND AllStatuses = 0 AND Alerts = 0) OR
		        (StatusID IS NULL AND AllStatuses = 1 AND Alerts = 0) OR
		        (StatusID IS NULL AND AllStatuses = 0 AND Alerts = 1)
	        ),
	        CONSTRAINT CheckNotificationsDest CHECK
	        (
		        (DestEmployeeID IS NULL AND DestGroupID IS NOT NULL) OR
		        (DestEmployeeID IS NOT NULL AND DestGroupID IS NULL)
	        ),
	        CONSTRAINT CheckNotificationsSendType CHECK
	        (
		        (SendEmail = 1 AND SendText = 0) OR
                (SendEmail = 0 AND SendText = 1)
	        )
        )"; } }
            
            /// <summary>
            /// A protected profile must have no replacement. Names must be non-empty, and the
            /// filtered index makes them unique only among rows with no ReplacementProfileId, so a
            /// replaced profile can keep the name of its active successor. The table references
            /// itself through ReplacementProfileId.
            /// </summary>
            private string ProfilesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"Profiles
                (
	                ID				int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                    Protected       bit NOT NULL,
	                Name			" + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
	                ReplacementProfileId	int,
                    
	                CONSTRAINT PK_Profiles PRIMARY KEY (ID),
                    CONSTRAINT FK_Profiles_Profiles FOREIGN KEY (ReplacementProfileId) REFERENCES Profiles(ID),
                    CONSTRAINT CheckProfilesProtected CHECK
	                (
		                (Protected <> 0 AND ReplacementProfileId IS NULL) OR (Protected = 0)
	                ),
                    CONSTRAINT CheckProfilesBlankName CHECK (Name <> '')
                );

                -- Define a unique filtered index to force active profile names to be unique
                CREATE UNIQUE INDEX IDX_Profiles_Active_Name
                ON Profiles(Name)
                WHERE ReplacementProfileId IS NULL"; } }

            /// <summary>
            /// X, Y, Width and Height are required integers with no range checks. Pockets and
            /// EventLog reference this ID, which gets the reserved-range identity on service DBs.
            /// </summary>
            private string ROIsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ROIs]
                (
	                ID			int " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @",
	                X			int		NOT NULL,
	                Y			int		NOT NULL,
	                Width		int		NOT NULL,
	                Height		int		NOT NULL,

                    CONSTRAINT PK_ROIs PRIMARY KEY (ID)
                )"; } }
            
            /// <summary>
            /// Each CHECK keeps one choice: a standard or a custom report, an employee or a group
            /// as destination, and a day of week or a day of month. TimeOfDayMinutes runs from 0 to
            /// 1439, so 23:59 is 1439 and 1440 fails. DayOfMonth may be -1 or 1 to 31, and
            /// DayOfWeek 1 to 255, the nonzero values of eight bits. Only ReportCustomID has a
            /// foreign key.
            /// </summary>
            private string ScheduledReportsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ScheduledReports]
        (
	        ID						int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
            LocationID              int                 NOT NULL,
	        Description				" + DalFactory.NVARCHAR_CI(255) + @"		NOT NULL,
	        ReportStandardID		int,
	        ReportCustomID			int,
	        AttachmentType			int					NOT NULL,
	        DestEmployeeID			int,
	        DestGroupID				int,
	        Language				int					NOT NULL,
	        DateTimeFormat			" + DalFactory.NVARCHAR_CS(12) + @"		NOT NULL,
	        TimeZoneID				" + DalFactory.NVARCHAR_CS(255) + @"		NOT NULL,
	        TimeOfDayMinutes		int					NOT NULL,
	        DayOfWeek				int,
	        DayOfMonth				int,
	
	        CONSTRAINT PK_ScheduledReports PRIMARY KEY (ID),
	        CONSTRAINT FK_ScheduledReports_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_ScheduledReports_Reports FOREIGN KEY (ReportCustomID) REFERENCES Reports(ID),
	        CONSTRAINT FK_ScheduledReports_Dest_Groups FOREIGN KEY (DestGroupID) REFERENCES Groups(ID),
	        CONSTRAINT FK_ScheduledReports_Dest_Employees FOREIGN KEY (DestEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT CheckScheduledReportsRunType CHECK
	        (
		        (ReportStandardID IS NULL AND ReportCustomID IS NOT NULL) OR
		        (ReportStandardID IS NOT NULL AND ReportCustomID IS NULL)
	        ),
	        CONSTRAINT CheckScheduledReportsDest CHECK
	        (
		        (DestEmployeeID IS NULL AND DestGroupID IS NOT NULL) OR
		        (DestEmployeeID IS NOT NULL AND DestGroupID IS NULL)
	        ),
	        CONSTRAINT CheckScheduledExecutionDays CHECK
	        (
		        (DayOfWeek IS NULL AND DayOfMonth IS NOT NULL) OR
		        (DayOfWeek IS NOT NULL AND DayOfMonth IS NULL)
	        ),
            CONSTRAINT CheckScheduledReportsTimeofDayMinutes CHECK
	        (
		        TimeOfDayMinutes >= 0 AND TimeOfDayMinutes < 1440
	        ),
            CONSTRAINT CheckScheduledExecutionDayOfMonth CHECK
	        (
		        (DayOfMonth IS NULL OR DayOfMonth = -1 OR (DayOfMonth > 0 AND DayOfMonth < 32))
	        ),
            CONSTRAINT CheckScheduledExecutionDayOfWeek CHECK
	        (
		        (DayOfWeek IS NULL OR (DayOfWeek > 0 AND DayOfWeek < 256))
	        )
        )"; } }
            
            /// <summary>
            /// Shift names are unique and non-empty; StartTime, EndTime and DayCode are plain
            /// integers without checks.
            /// </summary>
            private string ShiftsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Shifts]
                (
	                ID					int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                StartTime			int				NOT NULL,
	                EndTime				int				NOT NULL,
	                DayCode				int				NOT NULL,
	
	                CONSTRAINT PK_Shifts PRIMARY KEY (ID),
	                CONSTRAINT UQ_Shifts_Name UNIQUE (Name),
                    CONSTRAINT CheckShiftsBlankName CHECK (Name <> '')
                )"; } }
            
            /// <summary>
            /// On service DBs IDs start at 1000. The filtered index makes names unique only among
            /// rows with no Owner, so owned reports may repeat a name. Name, Description and Data
            /// must all be non-empty.
            /// </summary>
            private string ReportsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Reports]
                (
	                ID					int			" + (mIsServiceDb ? "IDENTITY(1000,1)" : string.Empty) + @" NOT NULL,
	                Name				" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                Description			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                ReportType			int				NOT NULL,
	                Owner				int,
	                Data				" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	
	                CONSTRAINT PK_Reports PRIMARY KEY (ID),
                    CONSTRAINT FK_Reports_Employees FOREIGN KEY (Owner) REFERENCES Employees(ID),
                    CONSTRAINT CheckReportsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckReportsBlankDescription CHECK (Description <> ''),
                    CONSTRAINT CheckReportsBlankData CHECK (Data <> '')
                );

            -- Define a unique filtered index to force only non-nulls to be unique
            CREATE UNIQUE INDEX IDX_Reports_Name
            ON Reports(Name)
            WHERE Owner IS NULL"; } }

            /// <summary>
            /// Tag is a case-sensitive key of up to 256 characters. CheckTagsOneLink requires
            /// exactly one of ToolID, LocationID, MasterToolID and TrackingID to be set, so a tag
            /// with both ToolID and LocationID, or with none, is rejected. The TrackingBags foreign
            /// key appears only on service DBs, though the TrackingID column exists on every
            /// target. Each filtered index covers only rows where its column is set.
            /// </summary>
            private string TagsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Tags]
        (
	        Tag			" + DalFactory.NVARCHAR_CS(256) + @"	NOT NULL,
	        ToolID		int,
	        LocationID	int,
            MasterToolID int,
            TrackingID  int,
	
	        CONSTRAINT PK_Tags PRIMARY KEY (Tag),
	        CONSTRAINT FK_Tags_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_Tags_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
            CONSTRAINT FK_Tags_MasterTool FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
            " + (mIsServiceDb ? "CONSTRAINT FK_Tags_TrackingBags FOREIGN KEY (TrackingID) REFERENCES TrackingBags(ID)," : string.Empty) + @"
	        CONSTRAINT CheckTagsOneLink CHECK
	        (
		        (ToolID IS NOT NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
		        (ToolID IS NULL AND LocationID IS NOT NULL AND MasterToolID IS NULL AND TrackingID IS NULL) OR
                (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NOT NULL AND TrackingID IS NULL) OR
                (ToolID IS NULL AND LocationID IS NULL AND MasterToolID IS NULL AND TrackingID IS NOT NULL)
	        )
        );
            -- Define filtered indeces to improve performance
            CREATE INDEX IDX_Tags_ToolID ON Tags(ToolID) WHERE ToolID IS NOT NULL;
            CREATE INDEX IDX_Tags_MasterToolID ON Tags(MasterToolID) WHERE MasterToolID IS NOT NULL;
            CREATE INDEX IDX_Tags_LocationID ON Tags(LocationID) WHERE LocationID IS NOT NULL;
            CREATE INDEX IDX_Tags_TrackingID ON Tags(TrackingID) WHERE TrackingID IS NOT NULL;
        "; } }
                     
            /// <summary>
            /// On service DBs IDs start at 100000. PocketID is optional and every other reference
            /// is required. CustomerID and ColorTag are each unique among non-null values, with any
            /// number of NULLs allowed.
            /// </summary>
            private string ToolsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Tools]
                (
	                ID					    int		   " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @"  NOT NULL,
	                Deactivated			    bit				NOT NULL,
	                PocketID                int,
                    MasterToolID		    int				NOT NULL,
	                DefaultToolID		    int				NOT NULL,
	                HomeLocationID		    int				NOT NULL,
                    DeviceLocationID        int             NOT NULL,
	                
	                CustomerID			    " + DalFactory.NVARCHAR_CI(255) + @",
	                SerialNumber		    " + DalFactory.NVARCHAR_CI(255) + @",
	                User01				    " + DalFactory.NVARCHAR_CI(255) + @",
	                User02				    " + DalFactory.NVARCHAR_CI(255) + @",
	                Quantity			    decimal(9,2)    NOT NULL,
                    QuantityThreshold       decimal(9,2),
                    ColorTag                int,
	
	                CONSTRAINT PK_Tools PRIMARY KEY (ID),
                    CONSTRAINT FK_Tools_Pockets FOREIGN KEY (PocketID) REFERENCES Pockets(ID),
	                CONSTRAINT FK_Tools_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_Tools_DefaultTools FOREIGN KEY (DefaultToolID) REFERENCES DefaultTools(ID),
	                CONSTRAINT FK_Tools_Locations FOREIGN KEY (HomeLocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_Tools_Locations2 FOREIGN KEY (DeviceLocationID) REFERENCES Locations(ID)
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Tools_CustomerID
                ON Tools(CustomerID)
                WHERE CustomerID IS NOT NULL;

                CREATE UNIQUE INDEX IDX_Tools_ColorTag
                ON Tools(ColorTag)
                WHERE ColorTag IS NOT NULL"; } }

            /// <summary>
            /// AllowDecimals is required for every unit; MasterTools.IssueUnit references this ID.
            /// </summary>
            private string UnitsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Units]
                (
	                ID				int	" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                CustomTextID	int NOT NULL,
                    AllowDecimals   bit NOT NULL,
	
	                CONSTRAINT PK_Units PRIMARY KEY (ID),
	                CONSTRAINT FK_Units_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID)
                )"; } }
            
            /// <summary>
            /// Name must be unique and non-empty. DualUserVerify and Options default to 0 through
            /// named constraints.
            /// </summary>
            private string VerificationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Verifications]
                (
	                ID				int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
	                Name			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                Description		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	                CustomTextID	int				NOT NULL,
	                ImageUpdated	datetime,
	                SoundUpdated	datetime,
                    DualUserVerify  bit             NOT NULL CONSTRAINT DEF_Verifications_DualUserVerify DEFAULT 0,
                    Options         int             NOT NULL CONSTRAINT DEF_Verifications_Options DEFAULT 0,
	
	                CONSTRAINT PK_Verifications PRIMARY KEY (ID),
	                CONSTRAINT FK_Verifications_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID),
	                CONSTRAINT UQ_Verifications_Name	UNIQUE (Name),
                    CONSTRAINT CheckVerificationsName CHECK (Name <> '')
                )"; } }
            
            /// <summary>
            /// {1} is the reserved-range identity on service DBs. {3} adds the ROI foreign key on
            /// every target except exactly Admin, so an admin DB accepts any ROIID without a
            /// matching ROIs row. Tolerance, when set, is bounded by {4} and {5} to -10 through 10,
            /// the same bounds as MasterTools.DefaultTolerance.
            /// </summary>
            private string PocketsTableCreateScript { get { return string.Format(@"CREATE TABLE {0}[Pockets]
                (
	                ID					    int		   {1}  NOT NULL,
	                LocationID              int             NOT NULL,
                    Drawer                  int             NOT NULL,
                    Tolerance               int,
                    ROIID                   int             NOT NULL,
                    MasterToolID            int             NOT NULL,
                    FoamFilePartNumber      {2}   NOT NULL,
                    FoamFileSNumber         int,
	
                    CONSTRAINT PK_Pockets PRIMARY KEY (ID),
                    CONSTRAINT FK_Pockets_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    {3}
	                CONSTRAINT FK_Pockets_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
                    CONSTRAINT CheckPocketsTolerance CHECK (Tolerance IS NULL OR 
                        (Tolerance >= {4} AND Tolerance <= {5}))
                )", DalFactory.SCHEMA, mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty, DalFactory.NVARCHAR_CI(255), mIsAdminDb ? string.Empty : "CONSTRAINT FK_Pockets_ROIs FOREIGN KEY (ROIID) REFERENCES ROIs(ID),", -10, 10); } }
            
            /// <summary>
            /// The key is the pair of pallet pocket and tool pocket, both referencing Pockets. The
            /// same tool pocket can sit under several pallet pockets, but each pair appears only
            /// once.
            /// </summary>
            private string PalletsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"Pallets
                (
                    LocationID      int NOT NULL,
                    PalletPocketID  int NOT NULL,
                    ToolPocketID    int NOT NULL,
                    
                    CONSTRAINT PK_Pallets PRIMARY KEY (PalletPocketID, ToolPocketID),
                    CONSTRAINT FK_Pallets_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_Pallets_Pockets1 FOREIGN KEY (PalletPocketID) REFERENCES Pockets(ID),
                    CONSTRAINT FK_Pallets_Pockets2 FOREIGN KEY (ToolPocketID) REFERENCES Pockets(ID)
                )"; } }

            /// <summary>
            /// Audit type names must be unique and non-empty; OptionsSerialized is nullable.
            /// </summary>
            private string AuditTypesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes]
                (
	                ID				    int		" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                    Name                " + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
                    CustomTextID	    int		NOT NULL,
                    ConfirmationType	int		NOT NULL,
                    ToolType            int		NOT NULL,
                    DualUser            bit     NOT NULL,
                    AssumeConfirm       bit     NOT NULL,
                    OptionsSerialized   " + DalFactory.NVARCHAR_MAX() + (@",
            
	                CONSTRAINT PK_AuditTypes PRIMARY KEY (ID),
                    CONSTRAINT FK_AuditTypes_CustomText FOREIGN KEY (CustomTextID) REFERENCES CustomText(ID),
	                CONSTRAINT UQ_AuditTypes_Name	UNIQUE (Name),
                    CONSTRAINT CheckAuditTypesName CHECK (Name <> '')
                )"); } }

            /// <summary>
            /// Service-only. CheckToolsInProcessOneLink requires exactly one of ToolID and
            /// PersonalToolID, and the two filtered unique indexes then let each tool or personal
            /// tool be in process at most once. TrackingID references TrackingBags, which exists
            /// only on service DBs.
            /// </summary>
            private string ToolsInProcessTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolsInProcess]
                        (
                            ID                  " + DalFactory.IDENTITY + @",
	                        ToolID		        int,
	                        PersonalToolID	    int,
                            TrackingID          int,
                            StartTime           datetime    NOT NULL,
                            EstCompletionTime   datetime,
                            OriginatorID        int         NOT NULL,
                            LocationID          int         NOT NULL,
                            RespEmpID           int         NOT NULL,
                            Compartment         int,
                            DestLocationId      int,
                            DestEmpId           int
	
                            " + DalFactory.IDENTITY_PK_CONSTRAINT("ToolsInProcess", "ID") + @",
	                        CONSTRAINT FK_ToolsInProcess_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	                        CONSTRAINT FK_ToolsInProcess_PersonalTools FOREIGN KEY (PersonalToolID) REFERENCES PersonalTools(ID),
                            CONSTRAINT FK_ToolsInProcess_Tags FOREIGN KEY (TrackingID) REFERENCES TrackingBags(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees FOREIGN KEY (OriginatorID) REFERENCES Employees(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees_Resp FOREIGN KEY (RespEmpID) REFERENCES Employees(ID),
                            CONSTRAINT FK_ToolsInProcess_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                        CONSTRAINT FK_ToolsInProcess_Location_Dest FOREIGN KEY (DestLocationId) REFERENCES Locations(ID),
                            CONSTRAINT FK_ToolsInProcess_Employees_Dest FOREIGN KEY (DestEmpId) REFERENCES Employees(ID),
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
                    "; } }

            /// <summary>
            /// Name and SerializedData must be non-empty; OwnerId is optional.
            /// </summary>
            private string CustomizationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Customizations]
                (
	                ID					int				" + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @" NOT NULL,
                    CustomizationType	int				NOT NULL,
                    Name				" + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
	                OwnerId             int,
	                SerializedData		" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	
	                CONSTRAINT PK_Customizations PRIMARY KEY (ID),
                    CONSTRAINT FK_Customizations_Employees FOREIGN KEY (OwnerId) REFERENCES Employees(ID),
                    CONSTRAINT CheckCustomizationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckCustomizationsBlankData CHECK (SerializedData <> '')
                )"; } }
            /// <summary>
            /// The composite key allows one default per employee per customization type.
            /// </summary>
            private string EmployeeDefaultCustomizationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeDefaultCustomizations]
                (
                    EmployeeID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_EmployeeDefaultCustomizations PRIMARY KEY (EmployeeID, CustomizationType),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
                    CONSTRAINT FK_EmployeeDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                )"; } }
            /// <summary>
            /// The composite key allows one default per location per customization type.
            /// </summary>
            private string LocationDefaultCustomizationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationDefaultCustomizations]
                (
                    LocationID  		int		NOT NULL,
                    CustomizationType   int     NOT NULL,
	                CustomizationID		int		NOT NULL,
	
	                CONSTRAINT PK_LocationDefaultCustomizations PRIMARY KEY (LocationID, CustomizationType),
                    CONSTRAINT FK_LocationDefaultCustomizations_Employees FOREIGN KEY (LocationID) REFERENCES Locations(ID),
                    CONSTRAINT FK_LocationDefaultCustomizations_Customizations FOREIGN KEY (CustomizationID) REFERENCES Customizations(ID)
                )"; } }

            /// <summary>
            /// Service-only. ID is a plain int key with no generator on any target, so callers must
            /// supply it. Exactly one of ToolID and PersonalToolID is set. Both unique indexes
            /// include ID, which is already unique, so they never reject a row on their own.
            /// </summary>
            private string ToolProcessHistoryTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolProcessHistory]
                        (
                            ID                  int,
	                        ToolID		        int,
	                        PersonalToolID	    int,
                            StartTime           datetime    NOT NULL,
                            CompletionTime      datetime,
                            OriginatorID        int         NOT NULL,
	
                            CONSTRAINT PK_ID PRIMARY KEY (ID),
	                        CONSTRAINT FK_ToolProcessHistory_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                            CONSTRAINT FK_ToolProcessHistory_Employees FOREIGN KEY (OriginatorID) REFERENCES Employees(ID),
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
                        "; } }

            /// <summary>
            /// ID has IDENTITY(1,1) on service DBs. TargetTable and DataType are plain integers,
            /// and the field's name text is stored in CustomText.
            /// </summary>
            private string UserDefinedFieldsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[UserDefinedFields]
                        (
                            ID                  int     " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @",                            
                            TargetTable         int     NOT NULL,
                            DataType            int     NOT NULL,
	                        NameTextID	        int     NOT NULL,
	
                            CONSTRAINT PK_UserDefinedFields PRIMARY KEY (ID),
	                        CONSTRAINT FK_UserDefinedFields_CustomText FOREIGN KEY (NameTextID) REFERENCES CustomText(ID)
                        );"; } }

            /// <summary>
            /// Uses the reserved-range identity on service DBs. Each compartment number is unique
            /// within its location. The filtered index puts a tool in at most one compartment while
            /// allowing any number of empty ones.
            /// </summary>
            private string CompartmentsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Compartments]
                (
	                ID					    int		       " + (mIsServiceDb ? IDENTITY_LOCAL_RESERVED_CLAUSE : string.Empty) + @"  NOT NULL,
	                LocationID              int             NOT NULL,
                    CompartmentNumber       int             NOT NULL,
                    Type                    int             NOT NULL,
                    ToolID                  int,
	
                    CONSTRAINT PK_Compartments PRIMARY KEY (ID),
                    CONSTRAINT FK_Compartments_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	                CONSTRAINT FK_Compartments_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
                    CONSTRAINT UQ_CompartmentNumber_Location UNIQUE (LocationID, CompartmentNumber)
                );

                -- Define a unique filtered index to force only non-nulls to be unique
                CREATE UNIQUE INDEX IDX_Compartments_ToolID
                ON Compartments(ToolID)
                WHERE ToolID IS NOT NULL;                    
                "; } }

            /// <summary>
            /// Name, ConditionalSerialized and ActionSerialized must all be non-empty.
            /// </summary>
            private string AutomationsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Automations]
                (
	                ID				        int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @"   NOT NULL,
                    Name				    " + DalFactory.NVARCHAR_CI(255) + @"                           NOT NULL,
                    TriggerAction           int                                                     NOT NULL,
                    ConditionalSerialized   " + DalFactory.NVARCHAR_MAX() + @"                             NOT NULL,
                    ActionSerialized        " + DalFactory.NVARCHAR_MAX() + @"                             NOT NULL,

                    CONSTRAINT PK_Automations PRIMARY KEY (ID),
                    CONSTRAINT CheckAutomationsBlankName CHECK (Name <> ''),
                    CONSTRAINT CheckAutomationsBlankConditional CHECK (ConditionalSerialized <> ''),
                    CONSTRAINT CheckAutomationsBlankAction CHECK (ActionSerialized <> '')
                )"; } }

            /// <summary>
            /// Category names must be non-empty but need not be unique.
            /// </summary>
            private string CategoriesTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Categories]
                (
	                ID		int " + (mIsServiceDb ? "IDENTITY(1,1)" : string.Empty) + @"   NOT NULL,
                    Name	" + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,

                    CONSTRAINT PK_Categories PRIMARY KEY (ID),
                    CONSTRAINT CategoriesBlankName CHECK (Name <> '')
                )"; } }

            /// <summary>
            /// The composite key links a master tool to a given category at most once.
            /// </summary>
            private string CategoriesMasterToolsTableCreateScript { get { return @"CREATE TABLE " + DalFactory.SCHEMA + @"[Categories_MasterTools]
                (
	                CategoryId		int NOT NULL,
                    MasterToolId	int NOT NULL,

                    CONSTRAINT PK_Categories_MasterTools PRIMARY KEY (CategoryId, MasterToolId),
                    CONSTRAINT FK_Categories_MasterTools_Categories FOREIGN KEY (CategoryId) REFERENCES Categories(ID),
                    CONSTRAINT FK_IssueRules_MasterTools_MasterTools FOREIGN KEY (MasterToolId) REFERENCES MasterTools(ID)
                )"; } }
        #endregion

        /// <summary>
        /// The scripts from here on are readonly fields, built once per instance during
        /// construction. A field initializer cannot read the target flags, so these scripts are the
        /// same on every target. In Badges, the key of employee plus Temporary allows at most one
        /// temporary and one permanent badge per employee. Each badge string is unique across all
        /// employees and must pass the NOTEMPTY check.
        /// </summary>
        private readonly string BadgesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Badges]
        (
	        EmployeeId				int						NOT NULL,
	        Temporary				bit						NOT NULL,
	        Badge		            " + DalFactory.NVARCHAR_CI(50) + @"	NOT NULL,
	        EndTime					datetime,
	
	        CONSTRAINT PK_Badges PRIMARY KEY (EmployeeId, Temporary),
	        CONSTRAINT UQ_Badges UNIQUE (Badge),
            CONSTRAINT BadgesNotEmptyString CHECK (Badge" + DalFactory.NOTEMPTY + @"),
	        CONSTRAINT FK_Badges_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
        )";

        
        /// <summary>
        /// The battery serial is a 15-character key. Slot must be above 0, and UpsSlot is a
        /// separate required flag.
        /// </summary>
        private readonly string BatteriesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Batteries]
        (
	        SerialNumber		" + DalFactory.CHAR_CI(15) + @"	NOT NULL,
	        Slot				int			NOT NULL,
            UpsSlot             bit         NOT NULL,
	        LocationID			int			NOT NULL,
	        ChargeLevel			int			NOT NULL,
	        ChargeCapacity		int			NOT NULL,
	        BatteryState		int			NOT NULL,
	        LastUpdatedTime		datetime	NOT NULL,
            ManufacturingDate   datetime    NOT NULL,
            TemperatureDegF     float       NOT NULL,
	        ChargingStatus		int			NOT NULL,
	        SafetyStatus		int			NOT NULL,
	
	        CONSTRAINT PK_Batteries PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_Batteries_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT BatteriesCheckSlotUps CHECK (Slot > 0)
        )";

        /// <summary>
        /// Whether the unique constraint and the CLUSTERED keyword appear depends on
        /// DalFactory.IfSqlServer; the index on ParentId is created either way.
        /// </summary>
        private readonly string MasterToolsParentChildCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterToolsParentChild]
                (
	                ParentId			int		        NOT NULL,
	                ChildId				int		        NOT NULL,
                    MinQuantity			decimal(9,2)    NOT NULL,
                    ReloadQuantity		decimal(9,2),
			        LocationGenericsId	int,
	
                    " + DalFactory.IfSqlServer("CONSTRAINT UQ_MasterToolsParentChild UNIQUE (ParentId, ChildId, LocationGenericsId),") + @"
	                CONSTRAINT FK_MasterToolsParentChild_Parent FOREIGN KEY (ParentId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_Child FOREIGN KEY (ChildId) REFERENCES MasterTools(ID),
	                CONSTRAINT FK_MasterToolsParentChild_LocationGenericsId FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
                );

                CREATE " + DalFactory.IfSqlServer("CLUSTERED") + @" INDEX IDX_MasterToolsParentChild_ParentId ON MasterToolsParentChild(ParentId);
                ";

        /// <summary>
        /// Service-only; one access record per employee. Password hash and salt are case-sensitive
        /// strings of up to 256 characters.
        /// </summary>
        private readonly string EmployeeAccessTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeAccess]
        (
	        EmployeeID				int					NOT NULL,
	        PwHash					" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,
	        PwSalt					" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,    
	        NumFailedLogins			int					NOT NULL,
	        LastLogin				datetime,
	        LastPwChange			datetime,
	        ForcePwChange			bit					NOT NULL,
	
	        CONSTRAINT PK_EmployeeAccess PRIMARY KEY (EmployeeID),
	        CONSTRAINT FK_EmployeeAccess_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// One PIN hash and salt per employee, on every target.
        /// </summary>
        private readonly string EmployeePinsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeePins]
            (
	            EmployeeId			int					NOT NULL,
	            Hash				" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,
	            Salt				" + DalFactory.VARCHAR_CS(256) + @"    NOT NULL,    
	
	            CONSTRAINT PK_EmployeePins PRIMARY KEY (EmployeeId),
	            CONSTRAINT FK_EmployeePins_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
            )";

        /// <summary>
        /// Service-only; one token row per employee, with IssuedAt, NotBefore and Expires stored as
        /// bigint values.
        /// </summary>
        private readonly string EmployeeTokensTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeTokens]
        (
	        EmployeeID			int					                NOT NULL,
	        IssuedAt			bigint				                NOT NULL,
	        NotBefore			bigint				                NOT NULL,
	        Expires 			bigint				                NOT NULL,
	
	        CONSTRAINT PK_EmployeeTokens PRIMARY KEY (EmployeeID),
	        CONSTRAINT FK_EmployeeTokens_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// Service-only; one token row per device, keyed by the same eight-character serial as
        /// Devices.
        /// </summary>
        private readonly string DeviceTokensTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[DeviceTokens]
        (
	        SerialNumber		" + DalFactory.CHAR_CI(8) + @"		NOT NULL,
	        IssuedAt			bigint				                NOT NULL,
	        NotBefore			bigint				                NOT NULL,
	        Expires 			bigint				                NOT NULL,
	
	        CONSTRAINT PK_DeviceTokens PRIMARY KEY (SerialNumber),
	        CONSTRAINT FK_DeviceTokens_Devices FOREIGN KEY (SerialNumber) REFERENCES Devices(SerialNumber)
        )";

        /// <summary>
        /// The composite key lets an employee hold a given certification at most once.
        /// </summary>
        private readonly string EmployeeCertificationsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EmployeeCertifications]
        (
	        EmployeeId			int	NOT NULL,
	        CertificationId		int	NOT NULL,
	
	        CONSTRAINT PK_EmployeeCertifications PRIMARY KEY (EmployeeId, CertificationId),
	        CONSTRAINT FK_EmployeeCertifications_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_EmployeeCertifications_Certifications FOREIGN KEY (CertificationId) REFERENCES Certifications(ID)
        )";

        /// <summary>
        /// The key is group and location only, so a group has exactly one profile per location. A
        /// second profile at the same location needs an update, not an insert.
        /// </summary>
        private readonly string Groups_Locations_ProfilesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Groups_Locations_Profiles]
        (
	        GroupId	    int	NOT NULL,
	        LocationId	int	NOT NULL,
	        ProfileId	int NOT NULL,
	
	        CONSTRAINT PK_GLP PRIMARY KEY (GroupId, LocationId),
	        CONSTRAINT FK_GLP_Groups FOREIGN KEY (GroupId) REFERENCES Groups(ID),
	        CONSTRAINT FK_GLP_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID),
	        CONSTRAINT FK_GLP_Profiles FOREIGN KEY (ProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// Same shape for employees: one profile per employee per location.
        /// </summary>
        private readonly string Employees_Locations_ProfilesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees_Locations_Profiles]
        (
	        EmployeeId	int	NOT NULL,
	        LocationId	int	NOT NULL,
	        ProfileId	int NOT NULL,
	
	        CONSTRAINT PK_ELP PRIMARY KEY (EmployeeId, LocationId),
	        CONSTRAINT FK_ELP_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_ELP_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID),
	        CONSTRAINT FK_ELP_Profiles FOREIGN KEY (ProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// ID uses DalFactory.IDENTITY on every target. CheckOneParentNotNull needs at least one of
        /// the four Parent columns set, so an event with all four NULL is rejected. The filtered
        /// index covers only rows that have a ProcessID.
        /// </summary>
        private readonly string EventLogTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EventLog]
        (
	        ID			        " + DalFactory.IDENTITY + @",
	        EventTime			datetime		NOT NULL,
	        ActionID			int				NOT NULL,
	        ToolID				int,
	        Drawer				int,
	        RoiID				int,
	        LocationSourceID	int,
	        LocationDestID		int,
	        LocationGenericID	int,
            ParentAffEmpID      int,
            ParentSourceID      int,
            ParentDestID        int,
            ParentGroupID       int,
	        WorkOrder			" + DalFactory.NVARCHAR_CI(50) + @",
	        EmployeeID			int,
	        AffectedEmployeeID	int,
	        GroupID				int,
            Quantity            decimal(9,2),
	        DataType			int				NOT NULL,
	        DataIdWas			int,
	        DataIdIs			int,
	        Data				" + DalFactory.NVARCHAR_CI(550) + @",
            SessionID           int,
            ProcessID           int,
            DeviceID            int,
            AutomationComplete  bit             NOT NULL DEFAULT 0
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("EventLog", "ID") + @",
	        CONSTRAINT FK_EventLog_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_EventLog_Roi FOREIGN KEY (RoiID) REFERENCES ROIs(ID),
	        CONSTRAINT FK_EventLog_Source_Locations FOREIGN KEY (LocationSourceID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Dest_Locations FOREIGN KEY (LocationDestID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Generics FOREIGN KEY (LocationGenericID) REFERENCES LocationGenerics(ID),
            CONSTRAINT FK_EventLog_ParentAffEmp FOREIGN KEY (ParentAffEmpID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentSourceID FOREIGN KEY (ParentSourceID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentDestID FOREIGN KEY (ParentDestID) REFERENCES Locations(ID),
            CONSTRAINT FK_EventLog_ParentGroupID FOREIGN KEY (ParentGroupID) REFERENCES Locations(ID),
	        CONSTRAINT FK_EventLog_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_EventLog_Affected_Employees FOREIGN KEY (AffectedEmployeeID) REFERENCES Employees(ID),
	        CONSTRAINT FK_EventLog_Groups FOREIGN KEY (GroupID) REFERENCES Groups(ID),
	        CONSTRAINT CheckOneParentNotNull CHECK
	        (
		        ParentAffEmpID IS NOT NULL OR
		        ParentSourceID IS NOT NULL OR
		        ParentDestID IS NOT NULL OR
		        ParentGroupID IS NOT NULL
	        )
        );

        -- Create index to make ProcessID lookups faster
            CREATE INDEX IDX_EventLogs_ProcessID
            ON EventLog(ProcessID)
            WHERE ProcessID IS NOT NULL;";

        /// <summary>
        /// Internal rather than private, so other code in the assembly can read this script.
        /// ActionID is a plain int key, with one text column per language code and no foreign keys.
        /// </summary>
        internal readonly string EventLogActionsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[EventLogActions]
        (
	        ActionID	int NOT NULL,
	        EN			" + DalFactory.NVARCHAR_CI(255) + @",
            ES			" + DalFactory.NVARCHAR_CI(255) + @",
            FR			" + DalFactory.NVARCHAR_CI(255) + @",
            IT			" + DalFactory.NVARCHAR_CI(255) + @",
            PT			" + DalFactory.NVARCHAR_CI(255) + @",
            DE			" + DalFactory.NVARCHAR_CI(255) + @",
            JA			" + DalFactory.NVARCHAR_CI(255) + @",
            KO			" + DalFactory.NVARCHAR_CI(255) + @",
            ZH			" + DalFactory.NVARCHAR_CI(255) + @"
	
	        " + DalFactory.IDENTITY_PK_CONSTRAINT("EventLogActions", "ActionID") + @"
        )";

        /// <summary>
        /// The composite key lets an employee join a given group at most once.
        /// </summary>
        private readonly string Employees_GroupsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Employees_Groups]
        (
	        EmployeeId	int	NOT NULL,
	        GroupId		int	NOT NULL,
	
	        CONSTRAINT PK_Employees_Groups PRIMARY KEY (EmployeeId, GroupId),
	        CONSTRAINT FK_LG_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID),
	        CONSTRAINT FK_LG_Groups FOREIGN KEY (GroupId) REFERENCES Groups(ID)
        )";

        /// <summary>
        /// Closure table for the location tree, with one row per ancestor-descendant pair and its
        /// depth. InsertRootLocation adds the root paired with itself.
        /// </summary>
        private readonly string LocationsClosureTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsClosure]
        (
	        Ancestor		int		NOT NULL,
	        Descendant		int		NOT NULL,
	        Depth			int		NOT NULL,
	
	        CONSTRAINT PK_LocationsClosure PRIMARY KEY (Ancestor, Descendant),
	        CONSTRAINT FK_LocationsClosure_Ancestor FOREIGN KEY (Ancestor) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsClosure_Descendant FOREIGN KEY (Descendant) REFERENCES Locations(ID)
        )";
        
        /// <summary>
        /// LocationID alone is the key, so each location has at most one contact employee.
        /// </summary>
        private readonly string LocationsContactsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsContacts]
        (
	        LocationID		int		NOT NULL,
	        EmployeeID		int		NOT NULL,
	
	        CONSTRAINT PK_LocationsContacts PRIMARY KEY (LocationID),
	        CONSTRAINT FK_LocationsContacts_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsContacts_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// Both columns reference Locations, and the pair is the key.
        /// </summary>
        private readonly string LocationsFavoritesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationsFavorites]
        (
	        LocationID		int		NOT NULL,
	        FavoriteID		int		NOT NULL,
	
	        CONSTRAINT PK_LocationsFavorites PRIMARY KEY (LocationID, FavoriteID),
	        CONSTRAINT FK_LocationsFavorites_LocationID FOREIGN KEY (LocationID) REFERENCES Locations(ID),
	        CONSTRAINT FK_LocationsFavorites_FavoriteID FOREIGN KEY (FavoriteID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// Links templates to generics, with a WorkOrderEnabled flag for each link.
        /// </summary>
        private readonly string LocationTemplates_GenericsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[LocationTemplates_Generics]
        (
	        LocationTemplatesId	int	NOT NULL,
	        LocationGenericsId	int	NOT NULL,
	        WorkOrderEnabled	bit	NOT NULL,
	
	        CONSTRAINT FK_LocationTemplates_Generics_Templates FOREIGN KEY (LocationTemplatesId) REFERENCES LocationTemplates(ID),
	        CONSTRAINT FK_LocationTemplates_Generics_Generics FOREIGN KEY (LocationGenericsId) REFERENCES LocationGenerics(ID)
        )";
        
        /// <summary>
        /// The composite key links a certification to a given master tool at most once.
        /// </summary>
        private readonly string MasterTools_CertificationsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterTools_Certifications]
        (
	        MasterToolID		int	NOT NULL,
	        CertificationID	int	NOT NULL,
	
	        CONSTRAINT PK_MasterTools_Certifications PRIMARY KEY (MasterToolID, CertificationId),
	        CONSTRAINT FK_MasterTools_Certifications_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID),
	        CONSTRAINT FK_MasterTools_Certifications_ToolCertifications FOREIGN KEY (CertificationId) REFERENCES Certifications(ID)
        )";

        /// <summary>
        /// Keyed by a case-sensitive name of up to 50 characters, so names that differ only in case
        /// are separate rows. Each value type has its own nullable column, in the order that the
        /// UpdateSingleParameter calls in DeviceSetup use.
        /// </summary>
        private readonly string ParametersTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Parameters]
        (
	        Name			" + DalFactory.VARCHAR_CS(50) + @" NOT NULL,
	        ValueText		" + DalFactory.NVARCHAR_CI(4000) + @",
	        ValueDateTime	datetime,
	        ValueLong		int,
	        ValueDouble		float,
	        ValueBoolean	bit,
	
	        CONSTRAINT PK_Parameters PRIMARY KEY (Name)
        )";

        /// <summary>
        /// ID uses DalFactory.IDENTITY on every target. SecondaryId defaults to 0, and only
        /// LocationID has a foreign key.
        /// </summary>
        private readonly string PendingUpdatesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[PendingUpdates]
        (
	        ID						" + DalFactory.IDENTITY + @",
	        UpdateType				int			NOT NULL,
	        UpdateID				int			NOT NULL,
            SecondaryId             int         NOT NULL CONSTRAINT DF_PendingUpdates_SecondaryId DEFAULT 0,
            ToolID    			    int			NOT NULL,
	        LocationID				int			NOT NULL,
	        TimeUpdated				datetime	NOT NULL
	
            " + DalFactory.IDENTITY_PK_CONSTRAINT("PendingUpdates", "ID") + @",
	        CONSTRAINT FK_PendingUpdates_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// ID has no generator on any target, so every status type row needs an explicit ID.
        /// Masking with 0x7FFFFFFF clears the sign bit before the range check, so
        /// AndonCustomBehavior passes when its low 31 bits hold 0, 1 or 2. For example,
        /// -2147483647, which is 0x80000001, passes as 1, while 3 fails.
        /// </summary>
        private readonly string StatusTypesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[StatusTypes]
        (
	        ID					int				NOT NULL,
	        NameTextID			int				NOT NULL,
	        AbbrevTextID		int				NOT NULL,
	        Background			" + DalFactory.CHAR_CS(7) + @"			NOT NULL,
	        SupportedDevices	int				NOT NULL,
            Protected		    bit				NOT NULL,	        
            GenerateWarning	    bit				NOT NULL,
	        GenerateAlert       bit				NOT NULL,
	        HideIssuedTool		bit				NOT NULL,
	        ReturnClearPrompt	bit				NOT NULL,
	        BlockSetPresent		bit				NOT NULL,
            AndonCustomBehavior	int				NOT NULL,
            UndefinedState      bit             NOT NULL,
            IssueLockOut        int             NOT NULL,
	
	        CONSTRAINT PK_StatusTypes PRIMARY KEY (ID),
	        CONSTRAINT FK_StatusTypes_CustomTextName FOREIGN KEY (NameTextID) REFERENCES CustomText(ID),
	        CONSTRAINT FK_StatusTypes_CustomTextAbbrev FOREIGN KEY (AbbrevTextID) REFERENCES CustomText(ID),
            CONSTRAINT CheckStatusTypesAndon2 CHECK ((AndonCustomBehavior & 0x7FFFFFFF) >= 0 AND (AndonCustomBehavior & 0x7FFFFFFF) <= 2)
        )";

        /// <summary>
        /// One row per tool per master maintenance rule.
        /// </summary>
        private readonly string ToolMaintenanceTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolMaintenance]
        (
	        ToolID					int				NOT NULL,
	        MasterMaintenanceID		int				NOT NULL,
	        DateLastMaintenance		datetime,
	        Cycles					int,
	        Uses					int,
	        Issues					int,
	        DueDate					datetime,
            WarningDate             datetime,
	
	        CONSTRAINT PK_ToolMaintenance PRIMARY KEY (ToolID, MasterMaintenanceID),
	        CONSTRAINT FK_ToolMaintenance_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_ToolMaintenance_MasterMaintenance FOREIGN KEY (MasterMaintenanceID) REFERENCES MasterMaintenance(ID)
        )";

        /// <summary>
        /// ChildId is the key, so a tool has at most one parent row; TopParentId is required as
        /// well.
        /// </summary>
        private readonly string ToolsParentChildCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolsParentChild]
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
                        )";

        /// <summary>
        /// One row per tool per status type; Info, EmployeeID and DataSerialized are optional.
        /// </summary>
        private readonly string ToolStatusTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolStatus]
        (
	        ToolID				int				NOT NULL,
	        StatusID			int				NOT NULL,
            Info                int,
	        EmployeeID			int,
	        DateApplied			datetime		NOT NULL,
            DataSerialized      " + DalFactory.NVARCHAR_MAX() + @",
	
	        CONSTRAINT PK_ToolStatus PRIMARY KEY (ToolID, StatusID),
	        CONSTRAINT FK_ToolStatus_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID),
	        CONSTRAINT FK_ToolStatus_StatusTypes FOREIGN KEY (StatusID) REFERENCES StatusTypes(ID),
	        CONSTRAINT FK_ToolStatus_Employees FOREIGN KEY (EmployeeID) REFERENCES Employees(ID)
        )";
        
        /// <summary>
        /// A single-column list of unique domain names.
        /// </summary>
        private readonly string UserDomainsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[UserDomains]
        (
	        Domain		" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	
	        CONSTRAINT PK_UserDomains PRIMARY KEY (Domain)
        )";

        /// <summary>
        /// Service-only; keyed by legacy ID together with an eight-character case-sensitive serial.
        /// </summary>
        private readonly string LegacyToolsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[LegacyTools]
        (
            LegacyID        int       NOT NULL,
            SerialNumber    " + DalFactory.CHAR_CS(8) + @"   NOT NULL,
            ToolID          int       NOT NULL,

   	        CONSTRAINT PK_LegacyTools PRIMARY KEY (LegacyID, SerialNumber),
            CONSTRAINT FK_LegacyTools_Tools FOREIGN KEY (ToolID) REFERENCES Tools(ID)
        )";

        /// <summary>
        /// Each row lets one profile grant another. Both sides reference Profiles, and each pair
        /// appears only once.
        /// </summary>
        private readonly string ProfilesGrantingTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"ProfilesGranting
        (
            GrantingProfileId int NOT NULL,
            TargetProfileId int NOT NULL,
                    
	        CONSTRAINT PK_ProfilesGranting PRIMARY KEY (GrantingProfileId, TargetProfileId),
            CONSTRAINT FK_ProfilesGranting_GrantingProfileId FOREIGN KEY (GrantingProfileId) REFERENCES Profiles(ID),
            CONSTRAINT FK_ProfilesGranting_TargetProfileId FOREIGN KEY (TargetProfileId) REFERENCES Profiles(ID)
        )";

        /// <summary>
        /// Device-only; one signature row per pocket, with Signature required and Constants
        /// optional.
        /// </summary>
        private readonly string PocketSignaturesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[PocketSignatures]
        (
	        PocketID	    int				NOT NULL,
	        TimeUpdated	    datetime		NOT NULL,
            TrainingType    int             NOT NULL,
	        Signature		" + DalFactory.NVARCHAR_MAX() + @"	NOT NULL,
	        Constants		" + DalFactory.NVARCHAR_MAX() + @",
	
	        CONSTRAINT PK_PocketID PRIMARY KEY (PocketID),
            CONSTRAINT FK_PocketSignatures_Pockets FOREIGN KEY (PocketID) REFERENCES Pockets(ID)
        )";

        /// <summary>
        /// Device-only. ID uses DalFactory.IDENTITY, and TimeStampTicks uses DalFactory.LONG_INT
        /// with a default of 0. As in the other IDENTITY scripts, no comma comes before the primary
        /// key clause.
        /// </summary>
        private readonly string FileTransferRequestsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"FileTransferRequests
        (
            ID			            " + DalFactory.IDENTITY + @",
            Type                    int NOT NULL,
            TypeIndex               int NOT NULL,
            DownloadFromService     int NOT NULL,
            FileName                " + DalFactory.NVARCHAR_CI(256) + @",
            StartTime   DateTime,
            EndTime     DateTime,
            TimeStampTicks " + DalFactory.LONG_INT() + @" DEFAULT 0
            
            " + DalFactory.IDENTITY_PK_CONSTRAINT("FileTransferRequests", "ID") + @"
        )";

        /// <summary>
        /// Device-only; one row per drawer number, with every column required.
        /// </summary>
        private readonly string DrawerDataTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[DrawerData]
        (
	        DrawerNumber                    int			NOT NULL,
	        ValidCameraTraining	            bit     	NOT NULL,
            CameraTrainingDateTime          datetime    NOT NULL,
            ValidSignatureTraining	        bit         NOT NULL,
            FullSignatureTrainingDateTime   datetime    NOT NULL,
            HasIndividualSignatureTraining  bit         NOT NULL,
            IndividualSignatureTrainingDateTime datetime   NOT NULL,
            BadScan                         bit         NOT NULL,
            BadScanDateTime                 datetime    NOT NULL,
	        
	        CONSTRAINT PK_DrawerData PRIMARY KEY (DrawerNumber)
        )";

        /// <summary>
        /// Service-only; keyed by location and session number, with an eight-character serial and a
        /// 14-character end-time string.
        /// </summary>
        private readonly string SessionsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[Sessions]
        (
            LocationID      int NOT NULL,
            SessionID       int NOT NULL,
            SerialNumber	" + DalFactory.CHAR_CI(8) + @" NOT NULL,
            EndTimeString   " + DalFactory.CHAR_CI(14) + @" NOT NULL,
            
            CONSTRAINT PK_Sessions PRIMARY KEY (LocationID, SessionID),
            CONSTRAINT FK_Sessions_Locations FOREIGN KEY (LocationID) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// The composite key of audit type and location allows each pair once.
        /// </summary>
        private readonly string AuditTypes_LocationsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_Locations]
        (
            AuditTypeID int		NOT NULL,
            LocationID  int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_Locations PRIMARY KEY (AuditTypeID, LocationID),
	        CONSTRAINT FK_AuditTypes_Locations_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_Locations_Locations FOREIGN KEY (LocationId) REFERENCES Locations(ID)
        )";

        /// <summary>
        /// The composite key of audit type and status type allows each pair once.
        /// </summary>
        private readonly string AuditTypes_StatusTypesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_StatusTypes]
        (
            AuditTypeID     int		NOT NULL,
            StatusTypeID    int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_StatusTypes PRIMARY KEY (AuditTypeID, StatusTypeID),
	        CONSTRAINT FK_AuditTypes_StatusTypes_AuditTypes FOREIGN KEY (AuditTypeId) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_StatusTypes_StatusTypes FOREIGN KEY (StatusTypeID) REFERENCES StatusTypes(ID)
        )";

        /// <summary>
        /// The composite key of audit type and maintenance type allows each pair once.
        /// </summary>
        private readonly string AuditTypes_MaintenanceTypesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[AuditTypes_MaintenanceTypes]
        (
            AuditTypeID          int		NOT NULL,
            MaintenanceTypeID    int		NOT NULL,
            
	        CONSTRAINT PK_AuditTypes_MaintenanceTypes PRIMARY KEY (AuditTypeID, MaintenanceTypeID),
	        CONSTRAINT FK_AuditTypes_MaintenanceTypes_AuditTypes FOREIGN KEY (AuditTypeID) REFERENCES AuditTypes(ID),
	        CONSTRAINT FK_AuditTypes_MaintenanceTypes_MaintenanceTypes FOREIGN KEY (MaintenanceTypeID) REFERENCES MaintenanceTypes(ID)
        )";

	    /// <summary>
	    /// One row per location and master tool. All four quantity thresholds are optional
	    /// decimal(9,2) values with no checks between them.
	    /// </summary>
	    private readonly string ToolQuantityMonitorsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[ToolQuantityMonitors]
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
        )";

        /// <summary>
        /// Service-only. PartNumber and Description must be non-empty, and StatusFlags is a bigint
        /// that defaults to 0.
        /// </summary>
        private readonly string PersonalToolsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[PersonalTools]
                (
	            ID					" + DalFactory.IDENTITY + @",
                OwnerID             int                             NOT NULL,
	            PartNumber			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Description			" + DalFactory.NVARCHAR_CI(255) + @"	NOT NULL,
	            Notes			    " + DalFactory.NVARCHAR_CI(255) + @",
                StatusFlags         bigint                          NOT NULL    CONSTRAINT DF_PersonalTools_StatusFlags DEFAULT 0
	
                " + DalFactory.IDENTITY_PK_CONSTRAINT("PersonalTools", "ID") + @",
                CONSTRAINT FK_PersonalTools_Employees_Owner FOREIGN KEY (OwnerID) REFERENCES Employees(ID),
                CONSTRAINT CheckPersonalToolsPartNumber CHECK (PartNumber <> ''),
                CONSTRAINT CheckPersonalToolsDescription CHECK (Description <> '')
            )";

        /// <summary>
        /// Service-only and created early. Its only column is the identity ID, which Tags and
        /// ToolsInProcess reference.
        /// </summary>
        private readonly string TrackingBagTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"TrackingBags
        (
            ID			            " + DalFactory.IDENTITY + @"
            
            " + DalFactory.IDENTITY_PK_CONSTRAINT("TrackingBags", "ID") + @"
        )";

        /// <summary>
        /// One row per master tool, with optional signature constants.
        /// </summary>
        private readonly string MasterToolsDataTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[MasterToolsData]
                (
	                MasterToolID	    int				NOT NULL,
	                SignatureConstants	" + DalFactory.NVARCHAR_MAX() + @",
	
	                CONSTRAINT PK_MasterToolID PRIMARY KEY (MasterToolID),
                    CONSTRAINT FK_MasterToolsData_MasterTools FOREIGN KEY (MasterToolID) REFERENCES MasterTools(ID)
                )";

        /// <summary>
        /// A single-column list of unique names of up to 50 characters.
        /// </summary>
        private readonly string WorkOrderWhiteListTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[WorkOrderWhiteList]
        (
	        Name " + DalFactory.NVARCHAR_CI(50) + @" NOT NULL,
	
	        CONSTRAINT PK_WorkOrderWhiteList PRIMARY KEY (Name)
        )";
        
        /// <summary>
        /// The composite key assigns a tool to a given employee at most once, though the same tool
        /// can be assigned to several employees.
        /// </summary>
        private readonly string AssignedToolsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[AssignedTools]
        (
	        ToolId      int	NOT NULL,
	        EmployeeId	int	NOT NULL,
	
	        CONSTRAINT PK_AssignedTools PRIMARY KEY (ToolId, EmployeeId),
	        CONSTRAINT FK_AssignedTools_Tools FOREIGN KEY (ToolId) REFERENCES Tools(ID),
	        CONSTRAINT FK_AssignedTools_Employees FOREIGN KEY (EmployeeId) REFERENCES Employees(ID)
        )";

        /// <summary>
        /// CategoryId is the key, so each category has at most one rule. Name and RuleSerialized
        /// must be non-empty.
        /// </summary>
        private readonly string IssueRulesTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[IssueRules]
        (
	        CategoryId	     int    NOT NULL,
            Name			 " + DalFactory.NVARCHAR_CI(255) + @" NOT NULL,
            RuleSerialized   " + DalFactory.NVARCHAR_MAX() + @"   NOT NULL,

            CONSTRAINT PK_IssueRules PRIMARY KEY (CategoryId),
            CONSTRAINT FK_IssueRules_Categories FOREIGN KEY (CategoryId) REFERENCES Categories(ID),
            CONSTRAINT IssueRulesBlankName CHECK (Name <> ''),
            CONSTRAINT IssueRulesBlankRule CHECK (RuleSerialized <> '')
        )";

        /// <summary>
        /// Device-only; one row per compartment, with non-empty serialized data.
        /// </summary>
        private readonly string CompartmentEventsTableCreateScript = @"CREATE TABLE " + DalFactory.SCHEMA + @"[CompartmentEvents]
        (
	        CompartmentID     int    NOT NULL,
            DataSerialized   " + DalFactory.NVARCHAR_MAX() + @"   NOT NULL,

            CONSTRAINT PK_CompartmentEvents PRIMARY KEY (CompartmentID),
            CONSTRAINT FK_CompartmentEvents_Compartments FOREIGN KEY (CompartmentID) REFERENCES Compartments(ID),
            CONSTRAINT DataSerializedBlankRule CHECK (DataSerialized <> '')
        )";
    }
}
