/*
 * Writes a report as a single-sheet Excel workbook using the Open XML SDK. ExportData creates the
 * package, then SetupSheet builds the style part, worksheet, column widths and sheet entry, and
 * returns the SheetData that the row builders append to in a fixed order: title, subtitles,
 * spacer, header and data. Each cell carries a StyleIndex that points into the CellFormats list
 * from GetStyleSheet, so the order of those formats is what ties the builders to the stylesheet.
 * Columns with negative widths are left out of both the width list and the header row.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Reports
{
    public class ExcelExporter : AbstractExporter
    {
        /// <summary>
        /// This is the row limit of an Excel worksheet, and the check in ExportData counts every
        /// row, not only data rows.
        /// </summary>
        private const int MAX_ROWS = 1048576;

        /// <summary>
        /// Holds one entry per column, in display order; a negative width hides the column from the
        /// header and the width definitions.
        /// </summary>
        private readonly List<(string fieldName, double Width)> mColumnInfo;

        public ExcelExporter(string title, List<(string field, string value)> subTitles, List<(string fieldName, double Width)> columnInfo, List<string[]> rowData) : base(title, subTitles, rowData)
        {
            mColumnInfo = columnInfo;
        }

        /// <summary>
        /// The using disposes the document when the method ends, which also closes it if the size
        /// check throws, though the file has already been created by that point.
        /// </summary>
        protected override void ExportData(string filenameClean)
        {
            using SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(filenameClean, SpreadsheetDocumentType.Workbook);
            SheetData sheetData = SetupSheet(spreadsheetDocument);
            AddTitleRows(sheetData);
            AddSubTitleRows(sheetData);
            AddSpacerRow(sheetData);
            AddHeaderRow(sheetData);
            // This counts the rows already added ahead of the data. With two subtitles that is 1
            // title + 2 subtitles + 1 spacer + 1 header = 5 rows, so at most 1,048,571 data rows
            // fit.
            if (sheetData.ChildElements.Count + mRowData.Count > MAX_ROWS)
            {
                throw new ArgumentException("Exceeds maximum spreadsheet export size (1,048,576 rows)");
            }
            else
            {
                AddRowData(sheetData);
            }
        }

        private SheetData SetupSheet(SpreadsheetDocument workbook)
        {
            // The stylesheet is saved into its own part, and the StyleIndex values set by the row
            // builders refer to its CellFormats by position.
            WorkbookStylesPart sPart = workbook.AddWorkbookPart().AddNewPart<WorkbookStylesPart>();
            sPart.Stylesheet = GetStyleSheet();
            sPart.Stylesheet.Save();

            workbook.WorkbookPart.Workbook = new()
            {
                Sheets = new Sheets()
            };

            // create a Sheet (where this data will be stored)
            WorksheetPart worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
            SheetData sheetData = new();
            worksheetPart.Worksheet = new(sheetData);

            SetColumnWidths(worksheetPart);

            Sheets sheets = workbook.WorkbookPart.Workbook.GetFirstChild<Sheets>();
            string relationshipId = workbook.WorkbookPart.GetIdOfPart(worksheetPart);
            // A freshly created workbook has no sheets, so this stays 1; otherwise it becomes one
            // above the highest existing SheetId.
            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Count() > 0)
            {
                sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            string sheetName = "Sheet 1";
            if (!string.IsNullOrWhiteSpace(mTitle))
            {
                // The title is split on characters Excel forbids in sheet names, plus space, and
                // the pieces are rejoined with single spaces. So "Q1/Q2 Report: Sales" becomes "Q1
                // Q2 Report Sales", and runs of blanks collapse.
                char[] cInvalidSheetNameChars = new char[] { '\\', '/', '?', '*', '[', ']', ':', ' ' };
                string title = string.Join(" ", mTitle.Split(cInvalidSheetNameChars, StringSplitOptions.RemoveEmptyEntries));
                // Sheet names are capped at 31 characters, and trimming after the cut removes a
                // space left at the end. A title reduced to nothing falls back to "Sheet 1".
                title = title.Substring(0, Math.Min(31, title.Length)).Trim();
                if (!string.IsNullOrWhiteSpace(title))
                {
                    sheetName = title;
                }
            }

            Sheet sheet = new() { Id = relationshipId, SheetId = sheetId, Name = sheetName };
            sheets.Append(sheet);

            return sheetData;
        }

        /// <summary>
        /// Each kept column gets a one-column range, numbered from 1 with negative widths skipped,
        /// so the Nth kept column matches the Nth header cell. A width of 100 becomes 20 in Excel's
        /// units.
        /// </summary>
        private void SetColumnWidths(WorksheetPart sheetPart)
        {
            Columns cols = sheetPart.Worksheet.GetFirstChild<Columns>();
            cols = new Columns();

            UInt32Value columnIndex = 1;
            foreach (double Width in mColumnInfo.Where(c => c.Width >= 0).Select(c => c.Width))
            {
                cols.Append(
                    new Column
                    {
                        Min = columnIndex,
                        Max = columnIndex,
                        BestFit = true,
                        CustomWidth = true,
                        Width = Width / 5
                    });
                columnIndex++;
            }

            // Inserted as the first child so the Columns element comes before SheetData, as the
            // worksheet schema requires.
            sheetPart.Worksheet.InsertAt(cols, 0);
        }

        /// <summary>
        /// Writes a single cell in column A using CellFormat 2, which is bold 14-point with no
        /// border.
        /// </summary>
        private void AddTitleRows(SheetData sheetData)
        {
            Row row = new();
            Cell cell = new()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(mTitle),
                StyleIndex = 2
            };
            row.AppendChild(cell);
            sheetData.AppendChild(row);
        }

        private void AddSubTitleRows(SheetData sheetData)
        {
            // A null subtitle list adds no rows. Each pair becomes one row reading "field: value"
            // in CellFormat 4, which is italic 13-point.
            mSubTitles?.ForEach(st =>
            {
                Row row = new();
                Cell cell = new()
                {
                    DataType = CellValues.String,
                    CellValue = new CellValue(st.field + ": " + st.value),
                    StyleIndex = 4
                };
                row.AppendChild(cell);
                sheetData.AppendChild(row);
            });
        }

        /// <summary>
        /// Adds an empty cell in CellFormat 4 to separate the subtitles from the header row.
        /// </summary>
        private void AddSpacerRow(SheetData sheetData)
        {
            Row row = new();
            Cell cell = new()
            {
                DataType = CellValues.String,
                CellValue = new CellValue(string.Empty),
                StyleIndex = 4
            };
            row.AppendChild(cell);
            sheetData.AppendChild(row);
        }

        /// <summary>
        /// Header cells use CellFormat 1, which is bold 12-point with thin borders, and are written
        /// only for columns whose width is not negative.
        /// </summary>
        private void AddHeaderRow(SheetData sheetData)
        {
            Row row = new();
            List<string> columnNames = new();
            foreach ((string fieldName, double Width) in mColumnInfo)
            {
                if (Width >= 0)
                {
                    columnNames.Add(fieldName);

                    Cell cell = new()
                    {
                        DataType = CellValues.String,
                        CellValue = new CellValue(fieldName),
                        StyleIndex = 1
                    };
                    row.AppendChild(cell);
                }
            }

            sheetData.AppendChild(row);
        }

        /// <summary>
        /// Each row array is written in full, one text cell per element starting at column A, all
        /// in CellFormat 3 (10-point with thin borders).
        /// </summary>
        private void AddRowData(SheetData sheetData)
        {
            foreach (string[] samples in mRowData)
            {
                Row dataRow = new();

                for (int i = 0; i < samples.Length; i++)
                {
                    Cell dataCell = new()
                    {
                        DataType = new EnumValue<CellValues>(CellValues.String),
                        CellValue = new CellValue(samples[i]),
                        StyleIndex = 3
                    };
                    dataRow.AppendChild(dataCell);
                }

                sheetData.AppendChild(dataRow);
            }
        }

        /// <summary>
        /// The order within each collection matters. Cells refer to CellFormats by position (0
        /// default, 1 header, 2 title, 3 data, 4 subtitle), and each format names its font and
        /// border by position in the lists above it.
        /// </summary>
        private static Stylesheet GetStyleSheet()
        {
            return new Stylesheet(
                new Fonts(
                    new Font( // Default
                        new FontSize() { Val = 10 }),
                    new Font( // Header
                        new Bold(),
                        new FontSize() { Val = 12 }),
                    new Font( // Title
                        new Bold(),
                        new FontSize() { Val = 14 }),
                    new Font(new FontSize() { Val = 10 }), // Data
                    new Font( // Subtitle
                        new Italic(),
                        new FontSize() { Val = 13 })
                ),
                new Fills(
                    new Fill(new PatternFill() { PatternType = PatternValues.None })
                ),
                new Borders(
                    new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()), // Default (none)
                    new Border(new LeftBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                               new RightBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                               new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                               new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                               new DiagonalBorder())
                ),
                new CellFormats(
                    new CellFormat // Default
                    {
                        FontId = 0,
                        FillId = 0,
                        BorderId = 1,
                        ApplyFont = true,
                        ApplyBorder = true
                    }, 
                    new CellFormat // Header
                    {
                        FontId = 1,
                        FillId = 0,
                        BorderId = 1,
                        ApplyFont = true,
                        ApplyBorder = true
                    }, 
                    new CellFormat // Title
                    {
                        FontId = 2,
                        FillId = 0,
                        BorderId = 0,
                        ApplyFont = true
                    }, 
                    new CellFormat // Data
                    {
                        FontId = 3,
                        FillId = 0,
                        BorderId = 1,
                        ApplyFont = true,
                        ApplyBorder = true
                    }, 
                    new CellFormat // Subtitle
                    {
                        FontId = 4,
                        FillId = 0,
                        BorderId = 0,
                        ApplyFont = true
                    }
                )
            );
        }
    }
}
