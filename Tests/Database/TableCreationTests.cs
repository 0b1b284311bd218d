using Database;
using Database.Getters;
using ToolControlSystem.EventLog;
using Xunit;

namespace Tests.Database
{
    [Collection("Database")]
    public class TableCreationTests
    {
        [Fact]
        public void AdminAndDeviceSchemasAreCreatedFromScratchWithDefaultRows()
        {
            using (var admin = new TestDatabase())
            {
                var creation = new TableCreation(admin.Connection, TableCreation.DatabaseTargets.Admin);
                creation.CreateDatabaseTablesFromScratch();
                creation.DefaultTableInitialization(false);

                Assert.NotNull(new WcfLocationGetter(admin.Connection).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID));
                Assert.NotEmpty(new WcfStatusTypeGetter(admin.Connection).GetAll());
            }

            using (var device = new TestDatabase())
            {
                new TableCreation(device.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");

                Assert.Equal("ZA7AP001", new WcfDeviceGetter(device.Connection).GetForCurrentDevice()?.SerialNumber);
                Assert.NotEmpty(new WcfStatusTypeGetter(device.Connection).GetAll());
            }
        }
    }
}
