using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Reports
{
    /// <summary>
    /// Writes the report as tab-separated text: the title, one "field: value" line per subtitle, an
    /// empty line, the header row and the data rows. Tabs and line breaks inside cells become
    /// spaces so every row stays on one line.
    /// </summary>
    public class TextExporter : AbstractExporter
    {
        private const string SEPARATOR = "\t";

        private readonly List<string> mHeaders;

        public TextExporter(string title, List<(string field, string value)> subTitles, List<string> headers, List<string[]> rowData) : base(title, subTitles, rowData)
        {
            mHeaders = headers;
        }

        protected override void ExportData(string filenameClean)
        {
            using (var writer = new StreamWriter(filenameClean, false, new UTF8Encoding(false)))
            {
                writer.WriteLine(mTitle);
                foreach (var (field, value) in mSubTitles ?? new List<(string field, string value)>())
                {
                    writer.WriteLine($"{field}: {value}");
                }
                writer.WriteLine();
                writer.WriteLine(string.Join(SEPARATOR, mHeaders.Select(Clean)));
                foreach (var row in mRowData)
                {
                    writer.WriteLine(string.Join(SEPARATOR, row.Select(Clean)));
                }
            }
        }

        private static string Clean(string cell)
        {
            return cell?.Replace("\t", " ").Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ") ?? string.Empty;
        }
    }
}
