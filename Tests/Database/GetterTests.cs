using System.Data;
using System.Linq;
using Database;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.Database
{
    [Collection("Database")]
    public class GetterTests
    {
        [Fact]
        public void GettersReadTheRowsOfANewDevice()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var device = new WcfDeviceGetter(db.Connection).GetForCurrentDevice();

                var statusType = new WcfStatusTypeGetter(db.Connection).GetByPrimaryKey((int)ToolStatuses.DeviceOffline);
                Assert.Equal("#", statusType.Background.Substring(0, 1));
                Assert.Equal(LocationTypes.LockerHub, new WcfLocationGetter(db.Connection).GetByPrimaryKey(device.InventoryLocationId).LocationType);
                Assert.NotEmpty(new WcfEmployeeGetter(db.Connection).GetAll());
                Assert.Contains(new WcfToolGetter(db.Connection).GetAll(), t => t.ID == device.ToolId);
            }
        }

        [Fact]
        public void DeviceParametersLoadWhenTheLockoutAttemptsRowHoldsNoNumber()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var parameters = new DeviceParametersDb(db.Connection);
                parameters.UpdateSingleParameter(ParameterNamesDevice.ServiceLockOutFailedAttempts);

                Assert.Equal(0, parameters.GetDeviceParameters().ServiceLockoutFailedAttempts);
            }
        }

        [Fact]
        public void ServiceParametersUpdateReportsASettingWithNoRowToWrite()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var parameters = new ServiceParametersDb(db.Connection);
                parameters.ValidateServiceParameters();
                using (var command = DalFactory.GetDbCommand("DELETE FROM Parameters WHERE Name = @name", db.Connection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.VarChar, ParameterNamesService.UserDefinedFieldTitleTool01.ToString()));
                    command.ExecuteNonQuery();
                }

                Assert.False(parameters.UpdateServiceParameters(new WcfServiceParameters { UserDefinedFieldTitleTool01 = "Cal date" }));
            }
        }

        [Fact]
        public void AVerificationKeepsItsImageCaptureSetting()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                new VerificationDb(db.Connection, false).Add(new WcfVerification { Id = 7, Name = "Photo", Description = "Photo", CustomText = new WcfCustomText { Id = 70 }, ImageCapture = true });

                Assert.True(new WcfVerificationGetter(db.Connection).GetByPrimaryKey(7).ImageCapture);
            }
        }
    }
}
