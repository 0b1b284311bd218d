/*
 * Builds report objects from a WCF report request, reconciles a supplied node tree against the
 * tree each report type builds for itself, picks an exporter for a requested attachment format,
 * and runs a report's data query under the request's culture. CreateReport is the hub:
 * DeserializeReportRequest feeds it a tree parsed from the request XML. CreateReport then calls
 * ForwardCompatibalizeNodes, which runs CompareNodes to graft missing template branches and
 * UpdateNodes to make hotlink columns required. GetReportData either takes a ready report or
 * builds one this way before querying. ExporterFactory measures column widths with GetTextWidths
 * when the caller's widths are missing or incomplete.
 */
using Common;
using Database;
using Reports;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ToolControlReports.Nodes;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Every member is static and no fields are held, so calls share no state. The only shared
    /// thing they touch is the current thread's culture, which GetReportData changes for the length
    /// of one call.
    /// </summary>
    public static class ReportFactory
    {
        /// <summary>
        /// Use this factory to create all report types
        /// </summary>
        /// <param name="request">WCF object that creates the report request</param>
        /// <param name="rootNode">RootNode of the report (usually local)</param>
        /// <param name="enableUiFeatures">Should invoke UI elements or not (on server set = false)</param>
        /// <returns></returns>
        public static AbstractReport CreateReport(
            WcfReportRequestData request,
            ReportTreeNode rootNode = null,
            bool enableUiFeatures = true)
        {
            // Stays null when the caller passed no tree. Otherwise it holds a second instance of
            // the same report type, built with a null tree so that it carries the default layout
            // that type constructs in code, and it serves as the comparison template.
            AbstractReport forwardCompatibleReport = null;

            // The ReportTypes converter later turns the enum value into the report's Name, using
            // the current UI culture.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ReportTypes));

            // A null rootNode means the report builds its own default tree. A supplied tree, from
            // the client or from request XML, triggers the template comparison and the
            // post-deserialization restore.
            var server = rootNode == null;

            AbstractReport report;

            // Every case follows one pattern: construct the report with the given tree and, when a
            // tree was supplied, also construct a null-tree twin as the template. A new report
            // type needs a case here, or callers get NotImplementedException.
            switch (request.ReportType)
            {
                case ReportTypes.AccessSummary:
                    report = new AccessSummaryReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new AccessSummaryReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.AutomationsDiagnostics:
                    report = new AutomationsDiagnosticsReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new AutomationsDiagnosticsReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.Battery:
                    report = new BatteryReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new BatteryReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.CategoriesDiagnostics:
                    report = new CategoriesDiagnosticReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new CategoriesDiagnosticReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.DefaultToolsDiagnostics:
                    report = new DefaultToolsDiagnosticReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new DefaultToolsDiagnosticReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.Device:
                    report = new DeviceReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new DeviceReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.DeviceAccess:
                    report = new DeviceAccessReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new DeviceAccessReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.DeviceMaintenance:
                    report = new DeviceMaintenanceReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new DeviceMaintenanceReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.Employees:
                    report = new EmployeeReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new EmployeeReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.EventHistory:
                    report = new EventHistoryReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new EventHistoryReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.GroupMembershipDiagnostics:
                    report = new GroupMembershipDiagnosticsReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new GroupMembershipDiagnosticsReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.IssueRulesDiagnostics:
                    report = new IssueRulesDiagnosticsReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new IssueRulesDiagnosticsReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.LocationsDiagnostics:
                    report = new LocationsDiagnosticReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new LocationsDiagnosticReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.MasterToolInventory:
                    report = new MasterToolInventoryReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new MasterToolInventoryReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.NotificationDiagnostics:
                    report = new NotificationsDiagnosticReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new NotificationsDiagnosticReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.PendingUpdate:
                    report = new PendingUpdateReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new PendingUpdateReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.Pocket:
                    report = new PocketReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new PocketReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ReportsDiagnostics:
                    report = new ReportsDiagnosticReports(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ReportsDiagnosticReports(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolInventory:
                    report = new ToolInventoryReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolInventoryReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolMaintenance:
                    report = new ToolMaintenanceReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolMaintenanceReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolStatus:
                    report = new ToolStatusReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolStatusReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolUsage:
                    report = new ToolUsageReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolUsageReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolsIssued:
                    report = new ToolsIssuedReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolsIssuedReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolQuantityMonitorRestock:
                    report = new ToolQuantityMonitorRestockReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolQuantityMonitorRestockReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolQuantityMonitorReOrder:
                    report = new ToolQuantityMonitorReorderReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolQuantityMonitorReorderReport(request, null, enableUiFeatures);
                    }
                    break;
                case ReportTypes.ToolsInProcess:
                    report = new ToolsInProcessReport(request, rootNode, enableUiFeatures);
                    if (!server)
                    {
                        forwardCompatibleReport = new ToolsInProcessReport(request, null, enableUiFeatures);
                    }
                    break;
                default:
                    // Unlisted ReportTypes values fail here, before any naming or node work is
                    // done.
                    throw new NotImplementedException();
            }

            if (report != null)
            {
                // The display name is derived from the enum at creation time, not taken from the
                // request.
                report.Name = converter.ConvertToString(null, CultureInfo.CurrentUICulture, request.ReportType);
                // This also runs when there is no template, so hotlink columns are marked required
                // on default trees too.
                ForwardCompatibalizeNodes(request, report, forwardCompatibleReport);
            }

            // hydrate the colors not serialized
            if (!server)
            {
                // Only supplied trees need this, because some data, such as colors, is not
                // serialized and has to be rebuilt from the request.
                report.RootNode.RestoreDataFromSerialization(request, enableUiFeatures);
            }

            return report;
        }

        /// <summary>
        /// Chooses an exporter by attachment type and shapes the header list for it. Excel gets
        /// text and width, the text-like formats get text only, and PDF, which is also the fallback
        /// for unknown types, gets text, width and a flag. In every case the header text is the
        /// SpanishName element of each tuple.
        /// </summary>
        public static AbstractExporter ExporterFactory(ReportAttachmentTypes exportType,
                                                       string title,
                                                       List<(string, string)> subTitles,
                                                       List<(ReportHeadersEnum Name, string SpanishName)> headerInfo,
                                                       List<string[]> rowData,
                                                       List<double?> columnWidths = null)
        {
            // defaults
            if (rowData.Count == 0)
            {
                // An empty result still yields one row as wide as the header list, so exporters
                // render a table. Its first cell carries the no-data message and the other cells
                // stay null.
                rowData = new List<string[]> { new string[headerInfo.Count()] };
                rowData[0][0] = GUIStrings.ReportHadNoData;
            }

            // Widths are measured only when needed. If no list was given or any entry is null, all
            // supplied widths are ignored and every column is measured.
            double[] GetColumnWidths()
            {
                if (columnWidths == null || !columnWidths.All(w => w.HasValue))
                {
                    // Headers are measured at 12 px and seed the maxima, then each data row,
                    // measured at 10 px, can only widen a column. Example: header widths [40, 55]
                    // and row widths [60, 30] give [60, 55].
                    return GetTextWidths(10, rowData, GetTextWidths(12, headerInfo.Select(h => h.SpanishName).ToArray()));
                }
                // Every entry has a value on this path, so unboxing each one to double succeeds.
                return columnWidths.Cast<double>().ToArray();
            }

            switch (exportType)
            {
                case ReportAttachmentTypes.Xlsx:
                    var columnWidthsXlsx = GetColumnWidths();
                    return new ExcelExporter(
                        title, 
                        subTitles, 
                        headerInfo.Select((ci, idx) => (ci.SpanishName, columnWidthsXlsx[idx])).ToList(), 
                        rowData);

                case ReportAttachmentTypes.Txt:
                case ReportAttachmentTypes.Inline:
                case ReportAttachmentTypes.Html:
                case ReportAttachmentTypes.Tiff:
                    // These formats take no widths, so no measuring is done for them.
                    return new TextExporter(title, subTitles, headerInfo.Select((ci) => ci.SpanishName).ToList(), rowData);
                case ReportAttachmentTypes.Pdf:
                default:
                    var columnWidthsPdf = GetColumnWidths();
                    // The third tuple item is true for group-by headers and for TotalQuantity.
                    // ReportGroupingTotal is passed as the last constructor argument.
                    return new PdfExporter(
                        title,
                        subTitles,
                        headerInfo.Select((ci, idx) => (ci.SpanishName, (float)columnWidthsPdf[idx], ci.Name.IsGroupByHeader() || ci.Name == ReportHeadersEnum.TotalQuantity)).ToList(),
                        rowData,
                        GUIStrings.ReportGroupingTotal);
            }
        }

        /// <summary>
        /// Single-row overload that wraps the array as a one-row list and delegates.
        /// </summary>
        private static double[] GetTextWidths(int fontSize, string[] texts, double[] maxWidths = null)
        {
            return GetTextWidths(fontSize, new List<string[]> { texts }, maxWidths);
        }
        /// <summary>
        /// Returns, for each column, the widest measured text in pixels across all rows, starting
        /// from startingMaxWidths when given. That array is updated in place and returned, not
        /// copied. Without a seed, the column count comes from the first row.
        /// </summary>
        private static double[] GetTextWidths(int fontSize, List<string[]> texts, double[] startingMaxWidths = null)
        {
            // I don't think there is a way to get text proportion for font size without a Control w/ a Graphics instance
            using (var label = new Label())
            using (Graphics g = label.CreateGraphics())
            using (var tahoma = new System.Drawing.Font(new FontFamily("Segoe UI"), fontSize, System.Drawing.FontStyle.Bold, GraphicsUnit.Pixel))
            {
            // Pixel page units keep MeasureString results in the same unit as the pixel-sized
            // font.
            g.PageUnit = GraphicsUnit.Pixel;

            var maxWidths = startingMaxWidths ?? new double[texts[0].Length];

            // Each cell can only raise its column's maximum; a narrower cell leaves the column
            // width unchanged.
            texts.ForEach(row => { for (var c = 0; c < row.Length; c++) maxWidths[c] = Math.Max(maxWidths[c], g.MeasureString(row[c], tahoma).Width); });

            return maxWidths;
            }
        }
        /// <summary>
        /// Rebuilds a report from the XML tree in the request with UI features off. Because a tree
        /// is supplied, CreateReport also builds a template and reconciles the tree against it.
        /// </summary>
        private static AbstractReport DeserializeReportRequest(WcfReportRequestData request)
        {
            var rootNode = AbstractReport.DataContractDeserializeReportNodes(request.ReportXmlString);

            return CreateReport(request, rootNode, false);
        }

        /// <summary>
        /// Produces the row strings for a request, reusing the given report if there is one. It
        /// queries through dbConnection when one is supplied and through the report's own default
        /// otherwise.
        /// </summary>
        public static List<string[]> GetReportData(WcfReportRequestData request,
                                                   AbstractReport report = null,
                                                   DbConnection dbConnection = null)
        {
            // make sure to perform report operations using culture specified.  
            var origCulture = Thread.CurrentThread.CurrentCulture;
            // Only CurrentCulture changes, which governs how numbers and dates are formatted
            // during the query; the UI culture is left as is. This assignment sits before the try,
            // so if it throws, the original culture is still in place.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(request.Culture);
            List<string[]> reportData = null;
            try
            {
                if (report == null)
                {
                    report = DeserializeReportRequest(request);

                    Log.Write($"Built report. {request.ReportType} {request.ReportId}");
                }

                // compatibility with the standard notification reports (no headers selected)
                var headers = report.GetReportHeaders(excludeFilteringOnlyColumns: false, supportHotlinks: request.SupportHotLinks, out var headerError);
                // Any header error aborts with ReportCreationError and the no-headers message. The
                // error value itself is not passed on.
                if (headerError != null)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ReportCreationError, ConditionLocations.Reports, GUIStrings.ReportsNoHeaders));
                }

                reportData = dbConnection == null ? report.GetReportData(headers, request) : report.GetReportData(headers, request, dbConnection);
            }
            finally
            {
                // Restored even when building or querying throws, so later work on this thread
                // keeps its original culture.
                Thread.CurrentThread.CurrentCulture = origCulture;
            }

            return reportData;
        }

        /// <summary>
        /// The order matters: grafting first lets UpdateNodes also visit the branches copied from
        /// the template.
        /// </summary>
        private static void ForwardCompatibalizeNodes(WcfReportRequestData request,
                                                      AbstractReport report,
                                                      AbstractReport template)
        {
            // currently a this only happens in the server scenario. We compare the
            // client side report to the server side report as defined in code
            // anything that is missing is added to match the client.
            if (template != null)
                CompareNodes(report.RootNode, template.RootNode);

            // override any nodes with forwards compatible behaviors.  These should not
            // be displayed to the user.  This assume that's been optimized parsing the report xml
            // string.
            UpdateNodes(request, report.RootNode);
        }

        /// <summary>
        /// Adds to reportNode every template child that has no equivalent among its children, then
        /// descends into branches present in both trees. A stored layout thereby gains columns the
        /// code defines but the layout lacks, and existing report nodes are never removed.
        /// </summary>
        private static void CompareNodes(ReportTreeNode reportNode, ReportTreeNode templateNode)
        {
            var toAdd = new List<ReportTreeNode>();
            var toRecurs = new List<ReportTreeNode>();

            // The snapshot is taken before appending, so matching and recursion see only the
            // children that were already there.
            var reportNodeChildrenList = reportNode.Children.ToList();

            // missing branches (children that exist on the template node but not on the incoming) need to be appended to the current collection
            foreach (var node in templateNode.Children)
            {
                // if node is missing from reportnode, it needs to be added
                if (!reportNodeChildrenList.Any(x => x.IsEquivalentNode(node)))
                {
                    // Grafted columns arrive unselected, so older layouts keep their visible
                    // columns unchanged. The template's node instance is added as is.
                    node.ColumnSelected = false;
                    toAdd.Add(node);
                }
                else if (node.Children.Count > 0)
                {
                    // only child nodes can be missing.  So store node and recurs on it
                    // if it's a branch node
                    toRecurs.Add(node);
                }
            }

            // The appends are made at once, on the UI thread, before the recursion below.
            reportNode.Children.AddRange(toAdd, isAsync: false);
            // The matching report child is found by ColumnHeader, not by IsEquivalentNode, and
            // First throws if no child has that header.
            toRecurs.ForEach(node => CompareNodes(reportNodeChildrenList.First(x => x.ColumnHeader == node.ColumnHeader), node));
        }

        /// <summary>
        /// Walks every descendant of rootNode, but not rootNode itself, and marks hotlink columns
        /// required when the request supports hotlinks. Nothing is ever set back to false here.
        /// </summary>
        private static void UpdateNodes(WcfReportRequestData request,
                                        ReportTreeNode rootNode)
        {
            foreach (var node in rootNode.Children)
            {
                if (request.SupportHotLinks && node.ColumnHeader.IsHotlink())
                {
                    node.ColumnRequired = true;
                }

                if (node.Children.Count > 0)
                {
                    // Recursion happens only for branch nodes; leaves end the walk.
                    UpdateNodes(request, node);
                }
            }
        }
    }
}
