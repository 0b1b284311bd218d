using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using Database;
using Database.Getters;
using Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.Database
{
    [Collection("Database")]
    public class UpdateManagerTests
    {
        [Fact]
        public void StatusTypeUpdaterRefusesAMissingNameAndWritesAndLogsAGoodUpdate()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var logInfo = new LogInfo(db.Connection, -1, DateTime.UtcNow);
                var getter = new WcfStatusTypeGetter(db.Connection);

                var bad = getter.GetByPrimaryKey((int)ToolStatuses.Lost);
                bad.NameText = null;
                var error = Assert.Single(new StatusTypeUpdater(bad).Validate(logInfo));
                Assert.Equal(ValidationErrorTypes.MissingRequired, error.Type);

                var good = getter.GetByPrimaryKey((int)ToolStatuses.Lost);
                good.Background = "#123456";
                var updater = new StatusTypeUpdater(good);
                Assert.Empty(updater.Validate(logInfo));
                updater.ManageUpdate(logInfo);

                Assert.Equal("#123456", getter.GetByPrimaryKey((int)ToolStatuses.Lost).Background);
                var log = Assert.Single(updater.LogChanges(logInfo));
                Assert.Equal(LogActions.StatusTypeBackgroundColorChanged, log.Action);
            }
        }

        [Fact]
        public void OnlyAProtectedStatusTypeMayBeManagedOutOfBox()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var lost = new WcfStatusTypeGetter(db.Connection).GetByPrimaryKey((int)ToolStatuses.Lost);
                Assert.False(lost.Protected);
                lost.Behavior = StatusTypeBehaviors.ManagedOutOfBox;

                var error = Assert.Single(new StatusTypeUpdater(lost).Validate(new LogInfo(db.Connection, -1, DateTime.UtcNow)));
                Assert.Equal(ValidationErrorTypes.OutOfRange, error.Type);
            }
        }

        [Fact]
        public void WorkOrderWhiteListUpdateIsLoggedUnderTheCallersEmployeeAndTime()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var update = new WcfWorkOrderWhiteListUpdate { WhiteList = new[] { "WO-1" } };

            var log = Assert.Single(new WorkOrderWhiteListUpdater(update).LogChanges(new LogInfo((DbConnection)null, 42, time)));
            Assert.Equal(42, log.EmployeeId);
            Assert.Equal(time, log.EventTime);
        }

        [Fact]
        public void PocketUpdateOfADeactivatedToolWithoutAToolChangeIsRefused()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var toolId = new WcfDeviceGetter(db.Connection).GetForCurrentDevice().ToolId.Value;
                using (var command = DalFactory.GetDbCommand("UPDATE Tools SET Deactivated = 1 WHERE ID = @id", db.Connection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, toolId));
                    command.ExecuteNonQuery();
                }
                var update = new WcfToolChangeUpdate(toolId, newPocketId: 1);

                var errors = new ToolChangeUpdater(new List<WcfToolChangeUpdate> { update }, null, null).Validate(new LogInfo(db.Connection, -1, DateTime.UtcNow));
                Assert.Contains(errors, e => e.Field == FieldTypes.PocketId);
            }
        }
    }
}
