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
    }
}
