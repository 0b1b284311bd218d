using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
    /// The report grid as the reports, history and tool states tabs fill it: ReportDataGridVM with
    /// the tool inventory report that ReportFactory runs on an admin database, a durable and a
    /// consumable tool, and an employee (the super user) who has the durable tool issued and whose
    /// profile at the root may see tools, locations and employees. WPF doesn't run under Mono, so the
    /// grid has no view: the header's converter and the row's menu converter are followed by their
    /// parts.
    /// </summary>
    [Collection("Database")]
    public class ReportGridTests : IDisposable
    {
        private readonly TestDatabase mDatabase = new TestDatabase();
        private readonly CultureInfo mUiCulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// The display manager members the grid, its commands and the menu converter read; every
        /// other member answers null.
        /// </summary>
        private class AdminInfo : RealProxy
        {
            private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

            public AdminInfo(TestDatabase db, GuiTypes guiType) : base(typeof(IDisplayManagerInfo))
            {
                mValues["get_DbConnectionString"] = db.ConnectionString;
                mValues["get_GuiType"] = guiType;
                mValues["get_CurrentEmployee"] = new WcfEmployee { Id = 1 };
                mValues["get_ErrorHandlerFactory"] = new CommandHandler().GetTransparentProxy();
            }

            public IDisplayManagerInfo Info => (IDisplayManagerInfo)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                mValues.TryGetValue(call.MethodName, out var value);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Runs a command's action at once, as the programs' handler does for these commands. The
        /// command ends by asking WPF's CommandManager to requery, which Mono lacks (PresentationCore):
        /// that is the one failure let pass.
        /// </summary>
        private class CommandHandler : RealProxy
        {
            public CommandHandler() : base(typeof(IErrorHandlerFactory))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    ((Action)call.Args[0])();
                }
                catch (FileNotFoundException e) when (e.FileName.StartsWith("PresentationCore"))
                {
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        public ReportGridTests()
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
            AddTool(701, "PN-701", IssueBehavior.Durable);
            AddTool(702, "PN-702", IssueBehavior.Consumable);
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                  VALUES (801, 801, 1, 'WO-1', @now, 0, 1, 0)", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@now", SqlDbType.DateTime, DateTime.UtcNow));
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = mUiCulture;
            mDatabase.Dispose();
        }

        private void AddTool(int id, string partNumber, IssueBehavior behavior)
        {
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO MasterTools (ID, Deactivated, PartNumber, Description, IssueBehavior, RecordChildEvents, StatusOnTemplateMismatch)
                  VALUES (@id, 0, @partNumber, 'Wrench', @behavior, 0, 0);
                  INSERT INTO DefaultTools (ID, PartNumber, Description, MasterIdDefault, IssueBehavior) VALUES (@id, @partNumber, 'Wrench', @id, @behavior);
                  INSERT INTO Tools (ID, Deactivated, MasterToolID, DefaultToolID, HomeLocationID, DeviceLocationID, Quantity)
                  VALUES (@id + 100, 0, @id, @id, @home, @home, 5)", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber));
                command.Parameters.Add(DalFactory.GetDbParameter("@behavior", SqlDbType.Int, (int)behavior));
                command.Parameters.Add(DalFactory.GetDbParameter("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The report's default columns, with the hot-link columns where the request asks for them
        /// (as a dashboard's report widget does), run as the grid's tab runs it.
        /// </summary>
        private ReportDataGridVM LoadedGrid(ReportTypes type = ReportTypes.ToolInventory, bool supportHotLinks = false)
        {
            var grid = new ReportDataGridVM(new AdminInfo(mDatabase, GuiTypes.AdminClient).Info);
            WcfReportRequestData Request(string reportXml) =>
                new WcfReportRequestData(type, mDatabase.ConnectionString, "en-US", "Etc/UTC", EventLog.ROOT_LOCATION_ID, reportXml, 0, supportHotLinks);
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
        public void ColumnFilterTypedInAHeaderNarrowsTheGridsRowsAndClearRunsTheHeadersCallback()
        {
            var grid = LoadedGrid();
            Assert.Equal(2, grid.ReportDataView.Count);
            var cleared = false;

            // What the header's ColumnFilterCloneConverter builds: the text, the column's property
            // name (the generated column's sort path, the name of the report header) and a callback
            // that clears the box.
            grid.FilterTextChangeCommand.Execute(new object[] { "702", nameof(ReportHeadersEnum.PartNumber), (Action)(() => cleared = true) });

            Assert.True(SpinWait.SpinUntil(() => grid.ReportDataView.Count == 1, 30000));
            Assert.Equal("PN-702", grid.ReportDataView[0][nameof(ReportHeadersEnum.PartNumber)]);
            Assert.True(grid.ColumnFilterActive);

            grid.ClearAllColumnFiltersCommand.Execute(null);
            Assert.True(cleared);
            Assert.False(grid.ColumnFilterActive);
        }

        [Fact]
        public void ToolRowsMenuOffersDeclaredTargetsAndTheToolCribKeepsTheOneItsMediatorOpens()
        {
            var grid = LoadedGrid();
            var row = grid.ReportDataView.Cast<DataRowView>().Single(r => (string)r[nameof(ReportHeadersEnum.PartNumber)] == "PN-702");
            var options = grid.GetHotLinkOptions(new List<DataRowView> { row }, true);

            List<HotLinkNavigationInfo> Targets(GuiTypes guiType)
            {
                IEnumerable<HotLinkMenuItemVM> Flatten(IEnumerable<HotLinkMenuItemVM> items) =>
                    items.SelectMany(i => new[] { i }.Concat(Flatten(i.SubMenuItems ?? new List<HotLinkMenuItemVM>())));
                var menu = HotLinkOptionToMenuItemConverter.Convert(options, 1, new AdminInfo(mDatabase, guiType).Info);
                return Flatten(menu).Select(i => i.CommandData?.NavigationOperation).Where(n => n != null).ToList();
            }

            // The admin client: the tool's master tool (702; the tool is 802) and its maintenance on
            // the tools tab, which lists master tools, the tool's history and, for a consumable, its
            // quantity ledger; each one sorted as a tab or an overlay.
            string Show(List<HotLinkNavigationInfo> targets) => string.Join(" ", targets.Select(t => $"{t.Type}:{t.Id}:{t.Type.IsTabTarget()}"));
            Assert.Equal("ToolsTab:702:True ToolsTabMaintenanceSubTab:702:True HistoryTabForensics:802:True ToolQuantityUpdate:802:False",
                Show(Targets(GuiTypes.AdminClient)));

            // The tool crib has no tabs: it keeps the ledger.
            Assert.Equal(HotLinkTargetTypes.ToolQuantityUpdate, Assert.Single(Targets(GuiTypes.ToolCrib)).Type);

            // A tools tab item (a master tool) and a tool maintenance row link to their master tool.
            options = new WcfMasterTool { Id = 702 }.GetHotLinkOptions(true);
            Assert.Equal("ToolsTabMaintenanceSubTab:702:True", Show(Targets(GuiTypes.AdminClient)));
            options = new ToolMaintenanceDisplay(new WcfToolMaintenance(), new WcfMasterMaintenance { MasterToolId = 702 }, null, null).GetHotLinkOptions(true);
            Assert.Equal("ToolsTab:702:True", Show(Targets(GuiTypes.AdminClient)));
        }

        [Fact]
        public void ToolsIssuedReportFillsTheGridWithTheIssuedTool()
        {
            var row = Assert.Single(LoadedGrid(ReportTypes.ToolsIssued, true).ReportDataView.Cast<DataRowView>());

            Assert.Equal("PN-701", row[nameof(ReportHeadersEnum.PartNumber)]);
            Assert.Equal("WO-1", row[nameof(ReportHeadersEnum.WorkOrder)]);
            Assert.Equal("0", row[nameof(ReportHeadersEnum.ManagedOutOfBox)]);
            Assert.Equal(EventLog.ROOT_LOCATION_ID, row[nameof(ReportHeadersEnum.ToolDeviceID)]);
        }

        [Fact]
        public void EmployeeRowsMenuJumpsToTheEmployeesTab()
        {
            var info = new AdminInfo(mDatabase, GuiTypes.AdminClient).Info;
            var grid = LoadedGrid(ReportTypes.Employees, true);
            var row = grid.ReportDataView.Cast<DataRowView>().Single(r => (int)r[nameof(ReportHeadersEnum.EmployeeID)] == 1);

            var menu = HotLinkOptionToMenuItemConverter.Convert(grid.GetHotLinkOptions(new List<DataRowView> { row }, true), 1, info);

            var targets = menu.SelectMany(i => i.SubMenuItems ?? new List<HotLinkMenuItemVM>()).Select(i => i.CommandData?.NavigationOperation);
            Assert.Contains(targets, t => t?.Type == HotLinkTargetTypes.EmployeesTab && t.Id == 1);
        }
    }
}
