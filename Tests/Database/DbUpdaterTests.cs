using Database;
using Xunit;

namespace Tests.Database
{
    [Collection("Database")]
    public class DbUpdaterTests
    {
        [Fact]
        public void DbUpdateBringsAnOlderDeviceDatabaseToTheCurrentSchema()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                // An older release lacked the work order white list, the event-log actions and the
                // tambour image option.
                DbModificationHelper.ExecuteSqlString("DROP TABLE WorkOrderWhiteList", db.Connection);
                DbModificationHelper.ExecuteSqlString("DROP TABLE EventLogActions", db.Connection);
                DbModificationHelper.ExecuteSqlString("ALTER TABLE Configs DROP COLUMN TambourImage", db.Connection);

                new DbUpdater(db.ConnectionString, false).DbUpdate();

                Assert.True(DbModificationHelper.DbTableExists("WorkOrderWhiteList", db.Connection));
                Assert.True(DbModificationHelper.DbTableExists("EventLogActions", db.Connection));
                Assert.True(DbModificationHelper.DbColumnExists("Configs", "TambourImage", db.Connection));
            }
        }
    }
}
