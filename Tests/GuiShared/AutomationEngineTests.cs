using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Common.EventAggregator;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.Automations;
using Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.GuiShared
{
    /// <summary>
    /// An automation with declared condition and action types, run by the device's AutomationEngine
    /// on a pending event of a device database.
    /// </summary>
    [Collection("Database")]
    public class AutomationEngineTests
    {
        /// <summary>
        /// The device info members the engine reads (location, database, events, field cache);
        /// every other member answers null.
        /// </summary>
        private class DeviceInfo : RealProxy
        {
            private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

            public DeviceInfo(TestDatabase db) : base(typeof(IDeviceInfoBase))
            {
                mValues["get_DbConnectionString"] = db.ConnectionString;
                mValues["get_DeviceLocation"] = new WcfLocation { Id = EventLog.ROOT_LOCATION_ID, LocationType = LocationTypes.RfidCabinet };
                mValues["get_EventManager"] = new EventAggregator(null);
                mValues["get_UserDefinedFieldCache"] = new UserDefinedFieldCacheManager(Info);
            }

            public IDeviceInfoBase Info => (IDeviceInfoBase)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                mValues.TryGetValue(call.MethodName, out var value);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void MasterToolConditionOnAnIssueSetsTheStatus()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var info = new DeviceInfo(db).Info;
                const int masterToolId = 5, toolId = 100001;
                new MasterToolDb(db.Connection, false, info.UserDefinedFieldCache).Add(new WcfMasterTool { Id = masterToolId, PartNumber = "P5", Description = "Wrench" });
                new ToolsDb(db.Connection, false).Add(new WcfTool(masterToolId, masterToolId, EventLog.ROOT_LOCATION_ID, id: toolId));
                new AutomationDb(db.Connection, false).Add(new WcfAutomation("lost on issue", LogActions.ToolIssued,
                    new AutomationConditional(AutomationConditionalType.MasterToolId, masterToolId),
                    new AutomationAction(AutomationActionType.SetStatus, (int)ToolStatuses.Lost)));
                new EventLogDb(db.Connection, false).AddEventLog(new WcfEventLog { EventTime = DateTime.UtcNow, Action = LogActions.ToolIssued, ToolId = toolId });

                new AutomationEngine(info).ProcessPendingEventLogs();

                Assert.Contains(new WcfToolStatusGetter(db.Connection).FilterByToolId(toolId), s => s.StatusID == (int)ToolStatuses.Lost);
            }
        }
    }
}
