using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;

namespace Reports
{
    /// <summary>
    /// Writes the report as a landscape PDF table: the title and subtitles on the first page, the
    /// header row on every page, cells cut to their column. Column widths are relative and are
    /// scaled to the page width. Columns flagged for totals get the sum of their numeric cells in
    /// a last row, labelled with the total text.
    /// </summary>
    public class PdfExporter : AbstractExporter
    {
        private const double MARGIN = 36;
        private const double ROW_HEIGHT = 14;
        private const double CELL_PADDING = 2;
        private const string FONT_FAMILY = "Segoe WP";

        private readonly List<(string name, float width, bool total)> mColumns;
        private readonly string mTotalText;

        public PdfExporter(string title, List<(string field, string value)> subTitles, List<(string name, float width, bool total)> columns, List<string[]> rowData, string totalText) : base(title, subTitles, rowData)
        {
            mColumns = columns;
            mTotalText = totalText;
        }

        protected override void ExportData(string filenameClean)
        {
            // Outside Windows no system fonts are found; the fonts shipped with PDFsharp are used.
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
            {
                GlobalFontSettings.FallbackFontResolver = new EmbeddedFontResolver();
            }

            var titleFont = new XFont(FONT_FAMILY, 14, XFontStyleEx.Bold);
            var headerFont = new XFont(FONT_FAMILY, 8, XFontStyleEx.Bold);
            var cellFont = new XFont(FONT_FAMILY, 8, XFontStyleEx.Regular);

            using (var document = new PdfDocument())
            {
                document.Info.Title = mTitle ?? string.Empty;

                var rows = mRowData.ToList();
                var totalRow = GetTotalRow();
                if (totalRow != null)
                {
                    rows.Add(totalRow);
                }

                PdfPage page = null;
                XGraphics graphics = null;
                double y = 0;
                double[] widths = null;

                void NewPage(bool first)
                {
                    graphics?.Dispose();
                    page = document.AddPage();
                    page.Orientation = PdfSharp.PageOrientation.Landscape;
                    graphics = XGraphics.FromPdfPage(page);
                    var usable = page.Width.Point - 2 * MARGIN;
                    var sum = mColumns.Sum(c => Math.Max(c.width, 0.01f));
                    widths = mColumns.Select(c => usable * Math.Max(c.width, 0.01f) / sum).ToArray();
                    y = MARGIN;
                    if (first)
                    {
                        graphics.DrawString(mTitle ?? string.Empty, titleFont, XBrushes.Black, new XRect(MARGIN, y, usable, 20), XStringFormats.TopLeft);
                        y += 22;
                        foreach (var (field, value) in mSubTitles ?? new List<(string field, string value)>())
                        {
                            graphics.DrawString($"{field}: {value}", cellFont, XBrushes.Black, new XRect(MARGIN, y, usable, ROW_HEIGHT), XStringFormats.TopLeft);
                            y += ROW_HEIGHT;
                        }
                        y += ROW_HEIGHT;
                    }
                    DrawRow(graphics, mColumns.Select(c => c.name).ToArray(), widths, y, headerFont);
                    y += ROW_HEIGHT;
                    graphics.DrawLine(XPens.Black, MARGIN, y, page.Width.Point - MARGIN, y);
                }

                NewPage(true);
                foreach (var row in rows)
                {
                    if (y + ROW_HEIGHT > page.Height.Point - MARGIN)
                    {
                        NewPage(false);
                    }
                    DrawRow(graphics, row, widths, y, row == totalRow ? headerFont : cellFont);
                    y += ROW_HEIGHT;
                }
                graphics.Dispose();

                document.Save(filenameClean);
            }
        }

        private static void DrawRow(XGraphics graphics, string[] cells, double[] widths, double y, XFont font)
        {
            var x = MARGIN;
            for (var i = 0; i < widths.Length; i++)
            {
                var text = i < cells.Length ? cells[i] ?? string.Empty : string.Empty;
                var cellWidth = widths[i] - 2 * CELL_PADDING;
                // Text too wide for the column is cut and ends with "..".
                if (graphics.MeasureString(text, font).Width > cellWidth)
                {
                    while (text.Length > 0 && graphics.MeasureString(text + "..", font).Width > cellWidth)
                    {
                        text = text.Substring(0, text.Length - 1);
                    }
                    text += "..";
                }
                graphics.DrawString(text, font, XBrushes.Black, new XRect(x + CELL_PADDING, y, cellWidth, ROW_HEIGHT), XStringFormats.CenterLeft);
                x += widths[i];
            }
        }

        /// <summary>
        /// Null when no column asks for a total.
        /// </summary>
        private string[] GetTotalRow()
        {
            if (!mColumns.Any(c => c.total))
            {
                return null;
            }
            var totalRow = new string[mColumns.Count];
            totalRow[0] = mTotalText;
            for (var c = 0; c < mColumns.Count; c++)
            {
                if (!mColumns[c].total)
                {
                    continue;
                }
                double sum = 0;
                var any = false;
                foreach (var row in mRowData)
                {
                    if (c < row.Length && double.TryParse(row[c], NumberStyles.Any, CultureInfo.CurrentCulture, out var value))
                    {
                        sum += value;
                        any = true;
                    }
                }
                if (any)
                {
                    totalRow[c] = sum.ToString(CultureInfo.CurrentCulture);
                }
            }
            return totalRow;
        }

        /// <summary>
        /// Serves the Segoe WP fonts that come with PDFsharp for every family asked for.
        /// </summary>
        private class EmbeddedFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(bold ? "SegoeWP-Bold" : "SegoeWP", false, italic);
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
            }
        }
    }
}
