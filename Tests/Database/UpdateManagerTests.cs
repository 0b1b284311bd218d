using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using Database;
using Database.Getters;
using Database.Update;
using Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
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
        public void AWorkOrderEditOfAnIssuedKitLogsOnlyTheWorkOrderChangeForItsChild()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var deviceLocationId = EventLog.ROOT_LOCATION_ID + 1;
                var eventLogInfo = new EventLogInfo { DeviceLocationId = deviceLocationId };
                var issueTime = new DateTime(2024, 5, 6, 7, 0, 0, DateTimeKind.Utc);
                var kit = new WcfToolChangeUpdate(-1, new WcfTool(-1, -1, deviceLocationId))
                {
                    NewToolMasterInfo = new WcfNewToolMasterInfo { PartNumber = "K-100", Description = "Kit", IssueBehavior = IssueBehavior.Kit }
                };
                var wrench = new WcfToolChangeUpdate(-1, new WcfTool(-1, -1, deviceLocationId))
                {
                    NewToolMasterInfo = new WcfNewToolMasterInfo { PartNumber = "P-100", Description = "Wrench", IssueBehavior = IssueBehavior.Durable }
                };
                new ToolChangeUpdater(new List<WcfToolChangeUpdate> { kit, wrench }, eventLogInfo, null).ManageUpdate(new LogInfo(db.Connection, -1, issueTime));
                using (var command = DalFactory.GetDbCommand("UPDATE MasterTools SET RecordChildEvents = 1 WHERE ID = (SELECT MasterToolID FROM Tools WHERE ID = @id)", db.Connection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, kit.Id));
                    command.ExecuteNonQuery();
                }
                new ToolsParentChildDb(db.Connection).Add(new WcfToolsParentChild(kit.Id, wrench.Id, null, kit.Id));
                var issued = new WcfIssuedTool { EmployeeId = 1, ToolId = kit.Id, LoggingToolId = kit.Id, IssueBehavior = IssueBehavior.Kit, IssuedTime = issueTime, LocationId = deviceLocationId, WorkOrder = "WO-1", Quantity = 1m };
                new ToolChangeUpdater(new List<WcfToolChangeUpdate> { new WcfToolChangeUpdate(kit.Id, issuedTool: new WcfIssuedToolUpdate(issued, 1, 1m)) }, eventLogInfo, null)
                    .ManageUpdate(new LogInfo(db.Connection, -1, issueTime));

                var edited = issued.Copy();
                edited.WorkOrder = "WO-2";
                var updater = new ToolChangeUpdater(new List<WcfToolChangeUpdate> { new WcfToolChangeUpdate(kit.Id, issuedTool: new WcfIssuedToolUpdate(edited, 1)) }, eventLogInfo, null);
                var editInfo = new LogInfo(db.Connection, -1, issueTime.AddHours(1));
                updater.ManageUpdate(editInfo);

                var childLog = Assert.Single(updater.LogChanges(editInfo), l => l.ToolId == wrench.Id);
                Assert.Equal(LogActions.IssuedToolWorkOrderChanged, childLog.Action);
            }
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
