using ToolControlReports;
using ToolControlReports.Nodes;
using Xunit;

namespace Tests.Reports
{
    public class EventHistoryTimeFilterTests
    {
        [Fact]
        public void EventHistoryStartsWithTheLastDayAsItsTimeWindow()
        {
            // The event time column's filter, made from the report's default as EventHistoryReport makes it.
            var (option, length) = EventHistoryReport.EventTimeFilterDefault;
            var filter = new ReportDateTimeFilter(false, true) { ReportInterval = (int)option, TimeLength = length };

            Assert.Equal("el.EventTime >= @tStartDate", filter.GetSqlFilterString("el.EventTime", "t", null));
        }
    }
}
