using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Database;
using Tests.Database;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// The tool states tab rebuilds each sub tab's report with ReportFactory and then takes the
    /// sub tab's sticky filter nodes from it (AbstractReportDisplayVM.RemakeReport and
    /// LoadFilterNodes); a sub tab that asks for headers no report builds throws there. The view model is made without its constructor, which needs a running
    /// GUI; only the report it rebuilt, over an admin database that 002 creates, is set.
    /// </summary>
    [Collection("Database")]
    public class ToolStatesFilterNodesTests : System.IDisposable
    {
        private readonly TestDatabase mDatabase = new TestDatabase();

        public ToolStatesFilterNodesTests()
        {
            var tableCreation = new TableCreation(mDatabase.Connection, TableCreation.DatabaseTargets.Admin);
            tableCreation.CreateDatabaseTablesFromScratch();
            tableCreation.DefaultTableInitialization(false);
        }

        public void Dispose() => mDatabase.Dispose();

        private List<ReportTreeNode> FilterNodesOf<T>(ReportTypes reportType) where T : AbstractReportDisplayVM
        {
            var request = new WcfReportRequestData(reportType, mDatabase.ConnectionString, "en-US", "Etc/UTC", EventLog.ROOT_LOCATION_ID, null, 0);
            var subTab = (T)FormatterServices.GetUninitializedObject(typeof(T));
            typeof(AbstractReportDisplayVM).GetField("mCurrentReport", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(subTab, ReportFactory.CreateReport(request, null, false));
            return (List<ReportTreeNode>)typeof(T).GetMethod("GetFilterNodes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(subTab, null);
        }

        [Fact]
        public void IssuedAndStatusSubTabsFilterTheirReports()
        {
            var issued = FilterNodesOf<ToolIssuedStatesVM>(ReportTypes.ToolsIssued);
            Assert.Equal("DisplayName IssuedTime", string.Join(" ", issued.Select(n => n.ColumnHeader)));
            Assert.IsType<ReportListFilter>(issued[0].FilterInfo);
            Assert.IsType<ReportDateTimeFilter>(issued[1].FilterInfo);

            var status = FilterNodesOf<ToolStatusStatesVM>(ReportTypes.ToolStatus);
            Assert.Equal("StatusName DateApplied", string.Join(" ", status.Select(n => n.ColumnHeader)));
            Assert.IsType<ReportListFilter>(status[0].FilterInfo);
            Assert.IsType<ReportDateTimeFilter>(status[1].FilterInfo);
        }

        [Fact]
        public void InventoryInProcessAndMaintenanceSubTabsFindTheirFilterNodes()
        {
            string FilterHeaders<T>(ReportTypes reportType) where T : AbstractReportDisplayVM
            {
                var nodes = FilterNodesOf<T>(reportType);
                Assert.All(nodes, n => Assert.NotNull(n.FilterInfo));
                return string.Join(" ", nodes.Select(n => n.ColumnHeader));
            }

            Assert.Equal("Device", FilterHeaders<ToolInventoryStatesVM>(ReportTypes.ToolInventory));
            Assert.Equal("TipStatusName TipStartTime Device TipOriginatorDisplayName TipResponsibleDisplayName TipDestEmployeeDisplayName",
                FilterHeaders<InProcessStatesVM>(ReportTypes.ToolsInProcess));
            Assert.Equal("MaintenanceType DueDate", FilterHeaders<MaintenanceStatesVM>(ReportTypes.ToolMaintenance));
        }
    }
}
