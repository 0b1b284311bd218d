using System;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class EventLogBuilderTests
    {
        [Fact]
        public void MasterToolChangeGivesEventLogWithActionAndDataFields()
        {
            var time = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

            WcfEventLog log = MasterToolLogBuilder.DefaultToleranceChanged(time, 7, 42, "0.5", "0.75");

            Assert.Equal(LogActions.MasterToolDefaultToleranceChanged, log.Action);
            Assert.Equal(time, log.EventTime);
            Assert.Equal(7, log.EmployeeId);
            Assert.Equal(EventLogDataTypes.MasterTools, log.DataType);
            Assert.Equal(42, log.DataIDIs);
            Assert.Equal(global::ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, log.ParentSourceID);
            Assert.Equal("0.5" + global::ToolControlSystem.EventLog.EventLog.CHANGE_SYMBOL + "0.75", log.Data);
        }

        [Fact]
        public void MissingOldValueIsWrittenAsEmptySymbolAndLongDataIsCutToTheColumn()
        {
            WcfEventLog log = MasterToolLogBuilder.DefaultToleranceChanged(null, 7, 42, null, new string('x', 1000));

            Assert.StartsWith(global::ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL + global::ToolControlSystem.EventLog.EventLog.CHANGE_SYMBOL, log.Data);
            Assert.Equal(global::ToolControlSystem.EventLog.EventLog.DATA_FIELD_MAX_LENGTH, log.Data.Length);
        }

        [Fact]
        public void EmployeeAddedToGroupEntryRecordsTheAddedEmployee()
        {
            WcfEventLog log = Employee_GroupLogBuilder.Added(null, 7, 15, 3, 20, 21);

            Assert.Equal(LogActions.EmployeeGroupAdded, log.Action);
            Assert.Equal(7, log.EmployeeId);
            Assert.Equal(15, log.AffectedEmployeeId);
            Assert.Equal(3, log.GroupID);
        }

        [Fact]
        public void ReaderSettingsChangeIsLoggedUnderTheReaderSettingsAction()
        {
            var device = new global::ToolControlSystem.EventLogInfo { DeviceLocationId = 12, CurrentEmployeeId = 7 };

            WcfEventLog log = ParameterLogBuilder.RFIDReaderSettingsChanged(device, "[{\"Power\":30}]");

            Assert.Equal(LogActions.RfidReaderSettingsChanged, log.Action);
            Assert.Equal(12, log.DeviceID);
            Assert.Equal("[{\"Power\":30}]", log.Data);
        }
    }
}
