using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Database;
using Database.Update;
using GuiShared;
using Tests.Database;
using ToolControlGUI;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// Report rows in the grid the reports and tool states tabs fill, on an admin database whose
    /// super user may see tools, locations and employees at the root and has tool 701 issued.
    /// </summary>
    [Collection("Database")]
    public class ReportRowHotLinkTests : IDisposable
    {
        private readonly TestDatabase mDatabase = new TestDatabase();
        private readonly CultureInfo mUiCulture = Thread.CurrentThread.CurrentUICulture;

        public ReportRowHotLinkTests()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            var tableCreation = new TableCreation(mDatabase.Connection, TableCreation.DatabaseTargets.Admin);
            tableCreation.CreateDatabaseTablesFromScratch();
            tableCreation.DefaultTableInitialization(false);
            new ProfileDb(mDatabase.Connection, false).Add(new WcfProfile { Id = 50, Name = "Viewer", Permissions = new[]
            {
                new WcfPermission(Permissions.Conditions_tool, true), new WcfPermission(Permissions.Conditions_location, true),
                new WcfPermission(Permissions.Conditions_employee, true)
            } });
            new EmployeeLocationProfilesDb(mDatabase.Connection).Add(new WcfProfileToLocation { OwnerID = 1, ProfileID = 50, LocationID = EventLog.ROOT_LOCATION_ID });
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO MasterTools (ID, Deactivated, PartNumber, Description, IssueBehavior, RecordChildEvents, StatusOnTemplateMismatch)
                  VALUES (701, 0, 'PN-701', 'Wrench', 0, 0, 0);
                  INSERT INTO DefaultTools (ID, PartNumber, Description, MasterIdDefault, IssueBehavior) VALUES (701, 'PN-701', 'Wrench', 701, 0);
                  INSERT INTO Tools (ID, Deactivated, MasterToolID, DefaultToolID, HomeLocationID, DeviceLocationID, Quantity)
                  VALUES (701, 0, 701, 701, @root, @root, 1);
                  INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                  VALUES (701, 701, 1, 'WO-1', @now, 0, 1, 0)", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@root", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                command.Parameters.Add(DalFactory.GetDbParameter("@now", SqlDbType.DateTime, DateTime.UtcNow));
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = mUiCulture;
            mDatabase.Dispose();
        }

        /// <summary>
        /// The report's default columns with the hot-link columns the grid asks for, run as the
        /// grid's tab runs it; the grid shows the rows.
        /// </summary>
        private ReportDataGridVM LoadedGrid(ReportTypes type)
        {
            var grid = new ReportDataGridVM(new ReportGridTests.AdminInfo(mDatabase, GuiTypes.AdminClient).Info);
            WcfReportRequestData Request(string reportXml) =>
                new WcfReportRequestData(type, mDatabase.ConnectionString, "en-US", "Etc/UTC", EventLog.ROOT_LOCATION_ID, reportXml, 0, true);
            var report = ReportFactory.CreateReport(Request(null), null, false);
            var rows = ReportFactory.GetReportData(Request(report.DataContractSerializeReportNodes()), null, mDatabase.Connection);
            try
            {
                grid.HandleReportData(rows, report);
            }
            catch (FileNotFoundException e) when (e.FileName.StartsWith("PresentationFramework"))
            {
                // The grouping view HandleReportData makes last is WPF's; the rows are in the grid by then.
            }
            return grid;
        }

        [Fact]
        public void ToolsIssuedReportFillsTheGridWithTheIssuedTool()
        {
            var row = Assert.Single(LoadedGrid(ReportTypes.ToolsIssued).ReportDataView.Cast<DataRowView>());

            Assert.Equal("PN-701", row[nameof(ReportHeadersEnum.PartNumber)]);
            Assert.Equal("WO-1", row[nameof(ReportHeadersEnum.WorkOrder)]);
            Assert.Equal("0", row[nameof(ReportHeadersEnum.ManagedOutOfBox)]);
            Assert.Equal(EventLog.ROOT_LOCATION_ID, row[nameof(ReportHeadersEnum.ToolDeviceID)]);
        }

        [Fact]
        public void EmployeeRowsMenuJumpsToTheEmployeesTab()
        {
            var info = new ReportGridTests.AdminInfo(mDatabase, GuiTypes.AdminClient).Info;
            var grid = LoadedGrid(ReportTypes.Employees);
            var row = grid.ReportDataView.Cast<DataRowView>().Single(r => (int)r[nameof(ReportHeadersEnum.EmployeeID)] == 1);

            var menu = HotLinkOptionToMenuItemConverter.Convert(grid.GetHotLinkOptions(new List<DataRowView> { row }, true), 1, info);

            var targets = menu.SelectMany(i => i.SubMenuItems ?? new List<HotLinkMenuItemVM>()).Select(i => i.CommandData?.NavigationOperation);
            Assert.Contains(targets, t => t?.Type == HotLinkTargetTypes.EmployeesTab && t.Id == 1);
        }
    }
}
