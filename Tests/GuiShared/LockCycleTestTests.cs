using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Database;
using GuiShared;
using GuiShared.Device.Hardware.LockDiagnostics;
using Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.GuiShared
{
    /// <summary>
    /// The lock cycle diagnostics view model on a device database, with the sensor read and the
    /// lock move answered by the test.
    /// </summary>
    [Collection("Database")]
    public class LockCycleTestTests
    {
        /// <summary>
        /// Answers the members the view model reads (database, device, GUI type, command factory);
        /// every other member, and every command the factory is asked for, answers null.
        /// </summary>
        private class Proxy : RealProxy
        {
            private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

            public Proxy(Type type, TestDatabase db = null) : base(type)
            {
                if (db != null)
                {
                    mValues["get_DbConnectionString"] = db.ConnectionString;
                    mValues["get_Device"] = new WcfDevice { ToolId = 1 };
                    mValues["get_GuiType"] = GuiTypes.Device;
                    mValues["get_CommandFactory"] = new Proxy(typeof(ICommandFactory)).GetTransparentProxy();
                }
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                mValues.TryGetValue(call.MethodName, out var value);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private static void Execute(LockCycleTestVM vm, string command)
        {
            typeof(LockCycleTestVM).GetMethod(command, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, null);
        }

        [Fact]
        public void StopDuringTheFirstSensorReadEndsTheTestWithoutMovingTheLock()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var info = (IDeviceInfoBase)new Proxy(typeof(IDeviceInfoBase), db).GetTransparentProxy();
                Action<ConditionCodes, bool?> sensorCallback = null;
                int moves = 0;
                var vm = new LockCycleTestVM(info, callback => sensorCallback = callback, (locked, callback) => moves++, null);

                Execute(vm, "StartCommandExecute");
                Execute(vm, "StopCommandExecute");
                sensorCallback(ConditionCodes.Success, true);

                Assert.Equal(0, moves);
                Assert.False(vm.TestActive);
            }
        }
    }
}
