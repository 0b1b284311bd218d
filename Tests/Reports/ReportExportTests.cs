using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Database;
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

        private WcfReportRequestData Request(string reportXml) =>
            new WcfReportRequestData(ReportTypes.Employees, mDatabase.ConnectionString, "en-US", TimeZoneInfo.Utc.Id, EventLog.ROOT_LOCATION_ID, reportXml, 0);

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
    }
}
