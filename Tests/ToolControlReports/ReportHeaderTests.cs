using System;
using System.Collections.Generic;
using System.Linq;
using Database;
using Tests.Database;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlReports
{
    [Collection("Database")]
    public class ReportHeaderTests
    {
        /// <summary>
        /// The grid names its table's columns by header, so a report whose tree holds one header
        /// twice (ticked or not) can't fill it once both are shown.
        /// </summary>
        [Fact]
        public void EveryReportTypesColumnsCarryEachHeaderOnce()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Admin).CreateDatabaseTablesFromScratch();
                IEnumerable<ReportHeadersEnum> Leaves(ReportTreeNode node) =>
                    node.Children.SelectMany(c => c.Children.Count > 0 ? Leaves(c) : new[] { c.ColumnHeader });

                var repeated = Enum.GetValues(typeof(ReportTypes)).Cast<ReportTypes>().SelectMany(type =>
                {
                    var request = new WcfReportRequestData(type, db.ConnectionString, "en-US", "Etc/UTC", EventLog.ROOT_LOCATION_ID, null, 0, true);
                    return Leaves(ReportFactory.CreateReport(request, null, false).RootNode)
                        .GroupBy(h => h).Where(g => g.Count() > 1).Select(g => $"{type} {g.Key}");
                });

                Assert.Empty(repeated);
            }
        }
    }
}
