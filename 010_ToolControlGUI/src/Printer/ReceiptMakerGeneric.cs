/*
 * Prints a portal receipt of issued and returned tools on a receipt printer that draws through
 * System.Drawing instead of ZPL. PrintPortalReceipt stores the receipt data in instance fields and
 * starts a PrintDocument. Its PrintPage handler reads those fields and draws the receipt via
 * FormatPortalReceipt, and its EndPrint handler detaches both handlers and disposes the document.
 * The fields must be filled before Print is called, and an instance holds one receipt's data at a
 * time. Each drawing step moves a shared rectangle's top edge down, so sections appear in the
 * order they are drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using GuiShared;
using GuiShared.Printers;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Printer
{
    public class ReceiptMakerGeneric
    {
        IDisplayManagerInfo mInfo;
        string mTitleString;
        string mPrimaryColumnHeader;
        List<ToolDisplay> mIssuedTools;
        List<ToolDisplay> mReturnedTools;
        string mEmployeeDisplayString;
        string mLocationDisplayString;
        string mWorkLocationDisplayString;
        /// <summary>
        /// Kept between PrintReceipt and OnDocumentEndPrint so the end handler can unhook and
        /// dispose the same document.
        /// </summary>
        PrintDocument mPrintDocument;

        /// <summary>
        /// Same selection rule as the ZPL helper but requires System.Drawing support; the first
        /// match wins.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = printers.FirstOrDefault(p => p.Type.IsReceipt() && p.Type.SupportsSystemDrawing())?.Name;
            return string.IsNullOrWhiteSpace(printerName) == false;
        }

        public void PrintPortalReceipt(IDisplayManagerInfo info, string titleString, string printerName, string primaryColumnHeader, List<ToolDisplay> issuedTools, List<ToolDisplay> returnedTools, string employeeDisplayString, string locationDisplayString, string workLocationDisplayString)
        {
            mInfo = info;
            mTitleString = titleString;
            mPrimaryColumnHeader = primaryColumnHeader;
            // Null lists become empty so section drawing can read Count without null checks.
            mIssuedTools = issuedTools ?? new List<ToolDisplay>(0);
            mReturnedTools = returnedTools ?? new List<ToolDisplay>(0);
            mEmployeeDisplayString = employeeDisplayString;
            mLocationDisplayString = locationDisplayString;
            mWorkLocationDisplayString = workLocationDisplayString;

            PrintReceipt(printerName);
        }

        /// <summary>
        /// Called by the OnPrintPage event of the <see cref="mPrintDocument"/>
        /// </summary>
        /// <param name="rect">Bounding rect for the receipt</param>
        /// <param name="g">Graphics for the receipt</param>
        void FormatPortalReceipt(RectangleF rect, Graphics g)
        {
            // rect is a struct copy, so the Y advances below act as a vertical cursor local to
            // this call; its height stays fixed, so every block is laid out from the current top
            // within that height.
            var black = new SolidBrush(Color.Black);
            var bigFont = new Font("Calibri", 14);
            var detailFont = new Font("Calibri", 10);
            // Spacing added after every text block and rule: 10 for the title, reduced to 6
            // afterwards.
            var lineSpacing = 10;
            var leftAlignedFormat = new StringFormat() { Alignment = StringAlignment.Near };
            var centerAlignedFormat = new StringFormat() { Alignment = StringAlignment.Center };
            var linePen = new Pen(black, 2);

            Font currentFont = bigFont;

            void drawGreyLine()
            {
                // Draws a 2-unit rule along the current top edge, then moves the cursor down by
                // lineSpacing only, not by the pen width.
                g.DrawLine(linePen, new Point((int)rect.Left, (int)rect.Top), new Point((int)rect.Right, (int)rect.Top));
                rect.Y += lineSpacing;
            }

            void drawText(string text, StringFormat format)
            {
                g.DrawString(text, currentFont, black, rect, format);
                // Advances by the measured height of the text wrapped to the rectangle width, so a
                // string that wraps reserves all its lines.
                rect.Y += g.MeasureString(text, currentFont, rect.Size).Height + lineSpacing;
            }

            void drawToolSection(List<ToolDisplay> tools, string headerText, bool printHeaderIfEmptyList = false)
            {
                // Both calls below use the default, so an empty list prints neither header nor
                // table.
                if (tools.Count > 0 || printHeaderIfEmptyList)
                {
                    currentFont = bigFont;
                    drawText($"{tools.Count} {headerText}", centerAlignedFormat);
                }

                if (tools.Count > 0)
                {
                    currentFont = detailFont;
                    drawGreyLine();
                    drawText(mPrimaryColumnHeader, leftAlignedFormat);
                    drawGreyLine();

                    float computerFirstColWidth(ToolDisplay t) => g.MeasureString(t.PrimaryGridData, currentFont, rect.Size).Width;
                    // The first column is as wide as the wider of the column header and the widest
                    // primary value, capped at 30% of the receipt width; e.g. on a 280-wide
                    // receipt a value measuring 120 still gets 84 and wraps within it. Max is only
                    // reached when Count > 0, so it never sees an empty sequence.
                    var firstColumnWidth = (float)Math.Min(Math.Max(g.MeasureString(mPrimaryColumnHeader, currentFont, rect.Size).Width, tools.Select(computerFirstColWidth).Max()), rect.Width * 0.3);
                    var firstColRect = new RectangleF(rect.X, rect.Y, firstColumnWidth, rect.Height);
                    // The description column starts 4 units past the first column and takes the
                    // remaining width.
                    var secondColRect = new RectangleF(firstColumnWidth + 4, rect.Y, rect.Width - (firstColumnWidth + 4), rect.Height);

                    foreach (var tool in tools)
                    {
                        var drumString = tool.PrimaryGridData;
                        var toolInfoString = tool.ToolDescriptionString;

                        g.DrawString(drumString, currentFont, black, firstColRect, leftAlignedFormat);
                        var firstSizeHeight = g.MeasureString(drumString, currentFont, firstColRect.Size).Height;

                        g.DrawString(toolInfoString, currentFont, black, secondColRect, leftAlignedFormat);
                        var secondSizeHeight = g.MeasureString(toolInfoString, currentFont, secondColRect.Size).Height;

                        // Each row advances by its taller cell so wrapped text in either column
                        // does not overlap the next row; both column rectangles and rect move
                        // together.
                        float usedRowHeight = Math.Max(firstSizeHeight, secondSizeHeight);
                        firstColRect.Y += usedRowHeight + lineSpacing;
                        secondColRect.Y += usedRowHeight + lineSpacing;
                        rect.Y += usedRowHeight + lineSpacing;
                    }

                    drawGreyLine();
                }
            }

            //title
            drawGreyLine();
            drawText(mTitleString, centerAlignedFormat);
            drawGreyLine();

            //employee records
            currentFont = detailFont;
            // Set after the title so only the detail lines and later sections use the tighter
            // spacing.
            lineSpacing = 6; //to reduce header spacing
            drawText(mEmployeeDisplayString, leftAlignedFormat);
            drawText(mLocationDisplayString, leftAlignedFormat);
            // Local time at the moment the page is drawn, in the current culture's format.
            drawText(DateTime.Now.ToString(), leftAlignedFormat);
            if (!string.IsNullOrEmpty(mWorkLocationDisplayString))
            {
                drawText(mWorkLocationDisplayString, leftAlignedFormat);
            }
            drawGreyLine();

            // The header reads count then noun: a count of exactly 1 uses Tool, any other count
            // Tools.
            drawToolSection(mIssuedTools, $"{(mIssuedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Issued}");
            drawToolSection(mReturnedTools, $"{(mReturnedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Returned}");
            drawGreyLine();

            drawGreyLine(); //journal paper receipt issue bugfix where last line isn't printed properly. Now prints a third empty lin
        }

        /// <summary>
        /// This method handles the actual physical printing of the receipt at the thermal printer
        /// It assumes that all the receipt details are properly loaded at this point
        /// </summary>
        /// <param name="printerName">The printer to receive the receipt document</param>
        void PrintReceipt(string printerName)
        {
            // A fresh document per print; handlers are attached before Print so PrintPage draws
            // the receipt and EndPrint cleans up.
            mPrintDocument = new PrintDocument();
            mPrintDocument.PrinterSettings.PrinterName = printerName;
            mPrintDocument.PrintPage += OnDocumentPrintPage;
            mPrintDocument.EndPrint += OnDocumentEndPrint;
            mPrintDocument.Print();
        }

        /// <summary>
        /// Event Handler for every subsequent receipt page.
        /// Formats and prints each receipt page data
        /// </summary>
        void OnDocumentPrintPage(object sender, PrintPageEventArgs e)
        {
            // Drawing errors are routed through ExceptionDisplayHandler with the print-page
            // location.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ReceiptMakerGenericPrintPage, mInfo, () =>
            {
                Graphics g = e.Graphics;

                e.PageSettings.Margins = new Margins(25, 25, 25, 25);
                int bmpWidth = e.PageSettings.PaperSize.Width;

                // The layout rectangle spans the full paper width from 0,0 with a fixed height of
                // 200; HasMorePages is never set, so the receipt is a single page.
                RectangleF rect = new RectangleF(0, 0, bmpWidth, 200);

                FormatPortalReceipt(rect, g);

            }, null);
        }

        /// <summary>
        /// Event Handler after the printing is complete, releasing the document object
        /// </summary>
        void OnDocumentEndPrint(object sender, PrintEventArgs e)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ReceiptMakerGenericEndPrint, mInfo, () =>
            {
                // Handlers are removed before disposing, and the field is cleared so a later call
                // finds null and skips cleanup.
                if (mPrintDocument != null)
                {
                    mPrintDocument.PrintPage -= OnDocumentPrintPage;
                    mPrintDocument.EndPrint -= OnDocumentEndPrint;
                    mPrintDocument.Dispose();
                }
                mPrintDocument = null;

            }, null);
        }
    }
}
