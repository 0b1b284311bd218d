using System;
using System.Collections.Generic;
using System.Linq;
using Database;
using Database.ChangeLogging;
using Database.Update;
using Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.Database
{
    public class ToolChangePendingUpdateTests
    {
        [Fact]
        public void NewToolAtDeviceQueuesItsDefaultToolAheadOfTheToolUnderTheNamesTheSyncReads()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var deviceLocationId = EventLog.ROOT_LOCATION_ID + 1;
                var update = new WcfToolChangeUpdate(-1, new WcfTool(-1, -1, deviceLocationId))
                {
                    NewToolMasterInfo = new WcfNewToolMasterInfo { PartNumber = "P-100", Description = "Wrench", IssueBehavior = IssueBehavior.Durable }
                };

                new ToolChangeUpdater(new List<WcfToolChangeUpdate> { update }, new EventLogInfo { DeviceLocationId = deviceLocationId }, null)
                    .ManageUpdate(new LogInfo(db.Connection, -1, DateTime.UtcNow));

                var pending = new PendingUpdateDb(db.Connection);
                Assert.Equal(PendingUpdateTypes.DefaultTool, pending.GetTopPriority().UpdateType);
                Assert.Contains(pending.GetListOfAll(), p => p.UpdateType == PendingUpdateTypes.Tool && p.ToolId == update.ToolChange.ID && p.ToolId > 0);
            }
        }

        [Fact]
        public void FirstIssueOfAReturnableConsumableAndANewToolInOneBatchGetDifferentIds()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var deviceLocationId = EventLog.ROOT_LOCATION_ID + 1;
                var eventLogInfo = new EventLogInfo { DeviceLocationId = deviceLocationId };
                var logInfo = new LogInfo(db.Connection, -1, DateTime.UtcNow);
                var gloves = new WcfToolChangeUpdate(-1, new WcfTool(-1, -1, deviceLocationId))
                {
                    NewToolMasterInfo = new WcfNewToolMasterInfo { PartNumber = "P-200", Description = "Gloves", IssueBehavior = IssueBehavior.ReturnableConsumable }
                };
                new ToolChangeUpdater(new List<WcfToolChangeUpdate> { gloves }, eventLogInfo, null).ManageUpdate(logInfo);

                // The first issue puts the gloves on a new stand-in tool.
                var issuedTool = new WcfIssuedTool { EmployeeId = 1, ToolId = gloves.Id, LoggingToolId = gloves.Id, IssueBehavior = IssueBehavior.ReturnableConsumable };
                var issue = new WcfToolChangeUpdate(gloves.Id, issuedTool: new WcfIssuedToolUpdate(issuedTool, 1, 1));
                var wrench = new WcfToolChangeUpdate(-1, new WcfTool(-1, -1, deviceLocationId))
                {
                    NewToolMasterInfo = new WcfNewToolMasterInfo { PartNumber = "P-100", Description = "Wrench", IssueBehavior = IssueBehavior.Durable }
                };
                new ToolChangeUpdater(new List<WcfToolChangeUpdate> { issue, wrench }, eventLogInfo, null).ManageUpdate(logInfo);

                Assert.NotEqual(issuedTool.ToolId, wrench.Id);
            }
        }
    }
}
