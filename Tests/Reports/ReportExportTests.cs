using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Database;
using Database.Update;
using Database.UserDefinedFields;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Tests.Database;
using Xunit;

namespace Tests.Reports
{
    /// <summary>
    /// A report made the way the admin client makes one: the report is built by ReportFactory, the
    /// user picks its columns, the layout travels as XML in the request, and the rows come from
    /// ReportFactory.GetReportData over a database that 002 creates on SQLite. The rows are then
    /// exported through ReportFactory.ExporterFactory.
    /// </summary>
    [Collection("Database")]
    public class ReportExportTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        private readonly TestDatabase mDatabase = new TestDatabase();

        private readonly CultureInfo mUiCulture = Thread.CurrentThread.CurrentUICulture;

        public ReportExportTests()
        {
            // The admin client runs in a language; the request takes it from the UI culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Directory.CreateDirectory(mDirectory);
            var tableCreation = new TableCreation(mDatabase.Connection, TableCreation.DatabaseTargets.Admin);
            tableCreation.CreateDatabaseTablesFromScratch();
            tableCreation.DefaultTableInitialization(false);

            AddEmployee(601, "Ada", "Lovelace", false);
            AddEmployee(602, "Alan", "Turing", false);
            AddEmployee(603, "Gone", "Away", true);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = mUiCulture;
            mDatabase.Dispose();
            Directory.Delete(mDirectory, true);
        }

        private void AddEmployee(int id, string firstName, string lastName, bool deactivated)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO Employees (ID, Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName, HomeLocationID)
                  VALUES (@id, @deactivated, @lastName, @firstName, '', '', @displayName, @home)", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, deactivated));
                command.Parameters.Add(DalFactory.GetDbParameter("@lastName", SqlDbType.NVarChar, lastName));
                command.Parameters.Add(DalFactory.GetDbParameter("@firstName", SqlDbType.NVarChar, firstName));
                command.Parameters.Add(DalFactory.GetDbParameter("@displayName", SqlDbType.NVarChar, firstName + " " + lastName));
                command.Parameters.Add(DalFactory.GetDbParameter("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                command.ExecuteNonQuery();
            }
        }

        private void AddTool(int id, string partNumber, string description, decimal quantity)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO MasterTools (ID, Deactivated, PartNumber, Description, IssueBehavior, RecordChildEvents, StatusOnTemplateMismatch)
                  VALUES (@id, 0, @partNumber, @description, 0, 0, 0);
                  INSERT INTO DefaultTools (ID, PartNumber, Description, MasterIdDefault, IssueBehavior) VALUES (@id, @partNumber, @description, @id, 0);
                  INSERT INTO Tools (ID, Deactivated, MasterToolID, DefaultToolID, HomeLocationID, DeviceLocationID, Quantity)
                  VALUES (@id, 0, @id, @id, @home, @home, @quantity)", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber));
                command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, description));
                command.Parameters.Add(DalFactory.GetDbParameter("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                command.Parameters.Add(DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, quantity));
                command.ExecuteNonQuery();
            }
        }

        private WcfReportRequestData Request(string reportXml) =>
            Request(ReportTypes.Employees, reportXml);

        private WcfReportRequestData Request(ReportTypes type, string reportXml, string timeZone = "Etc/UTC", TestDatabase database = null) =>
            new WcfReportRequestData(type, (database ?? mDatabase).ConnectionString, "en-US", timeZone, EventLog.ROOT_LOCATION_ID, reportXml, 0);

        [Fact]
        public void EmployeeReportRowsExportToExcelTextAndPdf()
        {
            // The layout: the employee report with only the employee's last and first name chosen.
            var report = ReportFactory.CreateReport(Request(null), null, false);
            report.RootNode.Children.OfType<EmployeeTreeNode>().Single().SelectNodeHeaders(new List<ReportHeadersEnum> { ReportHeadersEnum.FirstName, ReportHeadersEnum.LastName });
            var request = Request(report.DataContractSerializeReportNodes());

            var headers = report.GetReportHeaders(false, false, out var headerError);
            Assert.Null(headerError);
            var first = headers.FindIndex(h => h.Name == ReportHeadersEnum.FirstName);
            var last = headers.FindIndex(h => h.Name == ReportHeadersEnum.LastName);
            Assert.Equal(2, headers.Count);

            var rows = ReportFactory.GetReportData(request, null, mDatabase.Connection);

            // The super user that 002 adds and the two active employees; the deactivated one is left out.
            Assert.Equal(new[] { " SuperUser", "Ada Lovelace", "Alan Turing" }, rows.Select(r => r[first] + " " + r[last]).OrderBy(n => n));

            var headerInfo = headers.Select(h => (h.Name, h.DisplayName)).ToList();
            var widths = headers.Select(h => (double?)h.Width * 60).ToList();
            var subTitles = new List<(string, string)> { ("Location", "Root") };

            var xlsx = Path.Combine(mDirectory, "employees.xlsx");
            ReportFactory.ExporterFactory(ReportAttachmentTypes.Xlsx, report.Name, subTitles, headerInfo, rows, widths).Execute(xlsx);
            using (var document = SpreadsheetDocument.Open(xlsx, false))
            {
                var sheetRows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text).ToArray()).ToList();
                Assert.Equal(report.Name, sheetRows[0][0]);
                Assert.Equal("Location: Root", sheetRows[1][0]);
                Assert.Equal(headerInfo.Select(h => h.DisplayName), sheetRows[3]);
                Assert.Equal(rows.Select(r => string.Join("|", r)), sheetRows.Skip(4).Select(r => string.Join("|", r)));
            }

            var text = Path.Combine(mDirectory, "employees.txt");
            ReportFactory.ExporterFactory(ReportAttachmentTypes.Txt, report.Name, subTitles, headerInfo, rows).Execute(text);
            var lines = File.ReadAllLines(text);
            Assert.Equal(report.Name, lines[0]);
            Assert.Equal("Location: Root", lines[1]);
            Assert.Equal(string.Join("\t", headerInfo.Select(h => h.DisplayName)), lines[3]);
            Assert.Equal(rows.Select(r => string.Join("\t", r)), lines.Skip(4));

            var pdf = Path.Combine(mDirectory, "employees.pdf");
            ReportFactory.ExporterFactory(ReportAttachmentTypes.Pdf, report.Name, subTitles, headerInfo, rows, widths).Execute(pdf);
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.ReadOnly))
            {
                Assert.Equal(1, document.PageCount);
                Assert.Equal(report.Name, document.Info.Title);
            }
        }

        [Fact]
        public void ColumnFilterSetByTheUserNarrowsTheRows()
        {
            var report = ReportFactory.CreateReport(Request(null), null, false);
            var employee = report.RootNode.Children.OfType<EmployeeTreeNode>().Single();
            employee.SelectNodeHeaders(new List<ReportHeadersEnum> { ReportHeadersEnum.LastName });
            ((ReportStringFilter)employee.GetHeaderNode(ReportHeadersEnum.LastName).FilterInfo).StringFilter = "tur";

            var rows = ReportFactory.GetReportData(Request(report.DataContractSerializeReportNodes()), null, mDatabase.Connection);

            Assert.Equal(new[] { "Turing" }, rows.Select(r => r.Single()));
        }

        [Fact]
        public void ToolInventoryReportFromItsDefaultColumnsListsTheTools()
        {
            AddTool(701, "PN-701", "Torque wrench", 2m);
            AddTool(702, "PN-702", "Caliper", 1m);

            var report = ReportFactory.CreateReport(Request(ReportTypes.ToolInventory, null), null, false);
            var request = Request(ReportTypes.ToolInventory, report.DataContractSerializeReportNodes());
            var headers = report.GetReportHeaders(false, false, out var headerError);
            Assert.Null(headerError);

            var rows = ReportFactory.GetReportData(request, null, mDatabase.Connection);

            int Column(ReportHeadersEnum header) => headers.FindIndex(h => h.Name == header);
            Assert.Equal(new[] { "PN-701 Torque wrench 2 Top Level", "PN-702 Caliper 1 Top Level" },
                rows.Select(r => $"{r[Column(ReportHeadersEnum.PartNumber)]} {r[Column(ReportHeadersEnum.Description)]} {r[Column(ReportHeadersEnum.TotalQuantity)]} {r[Column(ReportHeadersEnum.Device)]}").OrderBy(r => r));
        }

        [Fact]
        public void EventHistoryReportShowsANewEventWithItsToolAndEmployee()
        {
            AddTool(701, "PN-701", "Torque wrench", 1m);

            // The admin client shows events it is told about through the report's update wrapper,
            // in the user's time zone.
            var report = (EventHistoryReport)ReportFactory.CreateReport(Request(ReportTypes.EventHistory, null), null, false);
            var request = Request(ReportTypes.EventHistory, report.DataContractSerializeReportNodes(), "America/New_York");
            var headers = report.GetReportHeaders(false, false, out var headerError);
            Assert.Null(headerError);
            var eventTime = new DateTime(2026, 12, 13, 18, 6, 48, 763, DateTimeKind.Utc);
            var newEvent = new WcfEventLog { ID = 1, EventTime = eventTime, Action = LogActions.ToolIssued, ToolId = 701, EmployeeId = 601, LocationSourceID = EventLog.ROOT_LOCATION_ID };

            var rows = new List<string[]>();
            report.EventLogUpdateWrapper(new[] { newEvent }, () => rows.AddRange(ReportFactory.GetReportData(request, report, mDatabase.Connection)));

            var row = rows.Single();
            Assert.Equal("PN-701", row[headers.FindIndex(h => h.Name == ReportHeadersEnum.PartNumber)]);
            Assert.Equal("Ada Lovelace", row[headers.FindIndex(h => h.Name == ReportHeadersEnum.DisplayName)]);
            Assert.Equal("Top Level", row[headers.FindIndex(h => h.Name == ReportHeadersEnum.SourceLocation)]);
            Assert.Equal(eventTime.AddHours(-5).ToString(new CultureInfo("en-US")), row[headers.FindIndex(h => h.Name == ReportHeadersEnum.EventTime)]);
        }

        [Fact]
        public void EventHistoryReportRunsOnADeviceDatabase()
        {
            using (var device = new TestDatabase())
            {
                new TableCreation(device.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                new EventLogDb(device.Connection, false).AddEventLog(new WcfEventLog { EventTime = DateTime.UtcNow, Action = LogActions.ToolIssued, EmployeeId = 1, LocationSourceID = EventLog.ROOT_LOCATION_ID });

                var report = ReportFactory.CreateReport(Request(ReportTypes.EventHistory, null, database: device), null, false);
                var headers = report.GetReportHeaders(false, false, out _);

                var rows = ReportFactory.GetReportData(Request(ReportTypes.EventHistory, report.DataContractSerializeReportNodes(), database: device), null, device.Connection);

                Assert.Contains(rows, r => r[headers.FindIndex(h => h.Name == ReportHeadersEnum.EventAction)] == "Tool issued");
            }
        }

        [Fact]
        public void EventHistoryBetweenDatesEndsWithTheWholeEndDay()
        {
            // An end date can carry a time of day, e.g. that of the default range that ends now.
            using (var device = new TestDatabase())
            {
                new TableCreation(device.Connection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup("ZA7AP001");
                var lastDayEvening = new DateTime(2020, 3, 3, 18, 0, 0, DateTimeKind.Local).ToUniversalTime();
                var nextDayMorning = new DateTime(2020, 3, 4, 9, 0, 0, DateTimeKind.Local).ToUniversalTime();
                foreach (var eventTime in new[] { lastDayEvening, nextDayMorning })
                    new EventLogDb(device.Connection, false).AddEventLog(new WcfEventLog { EventTime = eventTime, Action = LogActions.ToolIssued, EmployeeId = 1, LocationSourceID = EventLog.ROOT_LOCATION_ID });

                var report = ReportFactory.CreateReport(Request(ReportTypes.EventHistory, null, database: device), null, false);
                var filter = (ReportDateTimeFilter)report.RootNode.Children.First(c => c.ColumnHeader == ReportHeadersEnum.EventTime).FilterInfo;
                filter.ReportInterval = 0;
                filter.StartDate = new DateTime(2020, 3, 1);
                filter.EndDate = new DateTime(2020, 3, 3, 15, 30, 0);
                var headers = report.GetReportHeaders(false, false, out _);

                var rows = ReportFactory.GetReportData(Request(ReportTypes.EventHistory, report.DataContractSerializeReportNodes(), database: device), null, device.Connection);

                Assert.Equal(new[] { lastDayEvening.ToString(new CultureInfo("en-US")) }, rows.Select(r => r[headers.FindIndex(h => h.Name == ReportHeadersEnum.EventTime)]));
            }
        }

        [Fact]
        public void ToolFieldColumnReadsAndFiltersTheFieldsOwnColumn()
        {
            AddTool(701, "PN-701", "Torque wrench", 1m);
            AddTool(702, "PN-702", "Caliper", 1m);
            var field = new WcfUserDefinedField { ID = 42, TargetTable = UserDefinedFieldTargets.Tool, DataType = UserDefinedFieldDataTypes.Text, NameText = new WcfCustomText(9042, "Lab") };
            new UserDefinedFieldDb(mDatabase.Connection, false).Add(field);
            field.AddColumn(mDatabase.Connection);
            using (var command = DalFactory.GetDbCommand("UPDATE Tools SET User000042 = @lab WHERE ID = @id", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@lab", SqlDbType.NVarChar, "Lab A"));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, 701));
                command.ExecuteNonQuery();
            }

            var report = ReportFactory.CreateReport(Request(ReportTypes.ToolInventory, null), null, false);
            var fieldNode = report.RootNode.Children.OfType<ToolTreeNode>().Single().Children.OfType<UserDefinedFieldDynamicNode>().Single();
            fieldNode.ColumnSelected = true;
            ((ReportStringFilter)fieldNode.FilterInfo).StringFilter = "lab";
            var headers = report.GetReportHeaders(false, false, out _);

            var rows = ReportFactory.GetReportData(Request(ReportTypes.ToolInventory, report.DataContractSerializeReportNodes()), null, mDatabase.Connection);

            Assert.Equal("Lab A", rows.Single()[headers.FindIndex(h => h is ReportHeaderUdf)]);
        }

        // The quantity-monitor reports use SQL that only SQL Server runs; tools in process reads tables
        // that only the service database has; event history has its own tests above.
        public static IEnumerable<object[]> ReportTypesRunOnSQLite() =>
            Enumerable.Range((int)ReportTypes.ToolsIssued, (int)ReportTypes.LocationsDiagnostics + 1).Select(t => (ReportTypes)t)
                .Except(new[] { ReportTypes.ToolQuantityMonitorReOrder, ReportTypes.ToolQuantityMonitorRestock, ReportTypes.EventHistory, ReportTypes.ToolsInProcess })
                .Select(t => new object[] { t });

        [Theory]
        [MemberData(nameof(ReportTypesRunOnSQLite))]
        public void EveryReportRunsFromItsDefaultColumns(ReportTypes type)
        {
            var report = ReportFactory.CreateReport(Request(type, null), null, false);
            var headers = report.GetReportHeaders(false, true, out var headerError);
            Assert.Null(headerError);
            // The PDF exporter and the hot links ask every column these questions.
            Assert.All(headers, h => { h.Name.IsGroupByHeader(); h.Name.IsHotlink(); h.Name.GetColumnDataType(); });

            ReportFactory.GetReportData(Request(type, report.DataContractSerializeReportNodes()), null, mDatabase.Connection);
        }
    }
}
