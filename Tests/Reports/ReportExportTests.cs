using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Database;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ToolControlReports;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.Reports
{
    /// <summary>
    /// A report made the way the admin client makes one: the report is built by ReportFactory, the
    /// user picks its columns, the layout travels as XML in the request, and the rows come from
    /// ReportFactory.GetReportData over a database that 002 creates on SQLite. The rows are then
    /// exported through ReportFactory.ExporterFactory.
    /// </summary>
    public class ReportExportTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        private readonly SQLiteConnectionStringBuilder mConnectionString;
        private readonly SQLiteConnection mConnection;

        public ReportExportTests()
        {
            Directory.CreateDirectory(mDirectory);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnectionString = new SQLiteConnectionStringBuilder { DataSource = Path.Combine(mDirectory, "admin.db") };
            mConnection = new SQLiteConnection(mConnectionString.ToString());
            mConnection.Open();
            var tableCreation = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tableCreation.CreateDatabaseTablesFromScratch();
            tableCreation.DefaultTableInitialization(false);

            AddEmployee(601, "Ada", "Lovelace", false);
            AddEmployee(602, "Alan", "Turing", false);
            AddEmployee(603, "Gone", "Away", true);
        }

        public void Dispose()
        {
            mConnection.Dispose();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(mDirectory, true);
        }

        private void AddEmployee(int id, string firstName, string lastName, bool deactivated)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO Employees (ID, Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName, HomeLocationID)
                  VALUES (@id, @deactivated, @lastName, @firstName, '', '', @displayName, @home)", mConnection))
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
            new WcfReportRequestData(ReportTypes.Employees, mConnectionString, "en-US", TimeZoneInfo.Utc.Id, EventLog.ROOT_LOCATION_ID, reportXml, 0);

        [Fact]
        public void EmployeeReportRowsExportToExcelTextAndPdf()
        {
            // The layout: the employee report with only the first and last name columns chosen.
            var report = ReportFactory.CreateReport(Request(null), null, false);
            report.RootNode.SelectNodeHeaders(new List<ReportHeadersEnum> { ReportHeadersEnum.EmployeeFirstName, ReportHeadersEnum.EmployeeLastName });
            var request = Request(report.DataContractSerializeReportNodes());

            var headers = report.GetReportHeaders(false, false, out var headerError);
            Assert.Null(headerError);
            var first = headers.FindIndex(h => h.Name == ReportHeadersEnum.EmployeeFirstName);
            var last = headers.FindIndex(h => h.Name == ReportHeadersEnum.EmployeeLastName);
            Assert.Equal(2, headers.Count);

            var rows = ReportFactory.GetReportData(request, null, mConnection);

            // The deactivated employee is left out.
            Assert.Equal(new[] { "Ada Lovelace", "Alan Turing" }, rows.Select(r => r[first] + " " + r[last]).OrderBy(n => n));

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
    }
}
