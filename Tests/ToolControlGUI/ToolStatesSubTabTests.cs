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
    /// The inventory, in-process and maintenance sub tabs of the tool states tab take their sticky
    /// filter nodes from the report ReportFactory builds (as AbstractReportDisplayVM.RemakeReport
    /// does); each used to throw because it asked for headers no report builds.
    /// </summary>
    [Collection("Database")]
    public class ToolStatesSubTabTests
    {
        [Fact]
        public void InventoryInProcessAndMaintenanceSubTabsFindTheirFilterNodes()
        {
            using (var database = new TestDatabase())
            {
                var tableCreation = new TableCreation(database.Connection, TableCreation.DatabaseTargets.Admin);
                tableCreation.CreateDatabaseTablesFromScratch();
                tableCreation.DefaultTableInitialization(false);

                string FilterHeaders<T>(ReportTypes reportType) where T : AbstractReportDisplayVM
                {
                    var request = new WcfReportRequestData(reportType, database.ConnectionString, "en-US", "Etc/UTC", EventLog.ROOT_LOCATION_ID, null, 0);
                    var subTab = (T)FormatterServices.GetUninitializedObject(typeof(T));
                    typeof(AbstractReportDisplayVM).GetField("mCurrentReport", BindingFlags.Instance | BindingFlags.NonPublic)
                        .SetValue(subTab, ReportFactory.CreateReport(request, null, false));
                    var nodes = (List<ReportTreeNode>)typeof(T).GetMethod("GetFilterNodes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(subTab, null);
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
}
