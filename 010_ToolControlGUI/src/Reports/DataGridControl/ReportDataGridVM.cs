/*
 * Turns raw report rows (string arrays) into a typed DataTable whose DataView, or a grouping
 * ListCollectionView over it, is exposed to a data grid through ReportViewBinding.
 * HandleReportData is the main path: GetReportHeaderInfo splits the report headers into display
 * and group-by sets, CreateDataView builds typed columns with matching converters,
 * CopyDataViewSorts carries the previous sort over, and LoadDataView fills the rows and builds the
 * grouping path. mActiveHeaders keeps the display headers in the same order as the table columns,
 * and the lookups, GetRowValue and Export all rely on that order. mReportDataLock is shared by the
 * rebuild, the export and the table snapshot so they never see a half-built view.
 */
using Common;
using ExcelDataReader.Exceptions;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.DataGridControl
{
    public class ReportDataGridVM : AbstractFilteredDataGridColumns
    {
        /// <summary>
        /// Supplies extra hot-link options, which GetHotLinkOptions appends after the built-in ones
        /// for the same rows; may be null.
        /// </summary>
        private readonly Func<List<DataRowView>, bool, IEnumerable<HotLinkOption>> mAdditionalHotLinkCallback;

        private DataView mReportDataView;
        private ICollectionView mReportCollectionView;
        private DataRowView mCurrentSelection;
        private int mFrozenColumnCount;

        public Func<IEnumerable<DataRowView>, (DataRowView startingSelection, IEnumerable<DataRowView> startingSelections, bool focus)> PreRefreshInfoCallback;

        /// <summary>
        /// Held by HandleReportData, the export callback and TableGetter, so a rebuild and a read
        /// of the view or headers never interleave.
        /// </summary>
        private readonly object mReportDataLock = new object();
        /// <summary>
        /// Display headers in table column order (the Grouping column excluded), so a position in
        /// this list is also a column index in the table.
        /// </summary>
        private List<ReportHeader> mActiveHeaders;
        private const int TOOL_CONDITION_INDEX = 0;
        /// <summary>
        /// Set by InsertConditionColumns; GetReportHeaderInfo marks these headers NotForDisplay on
        /// later calls while still keeping their columns in the table.
        /// </summary>
        private List<ReportHeadersEnum> mHiddenConditionHeaders;

        public ReportDataGridVM(IDisplayManagerInfo info,
                                Func<List<DataRowView>, bool, IEnumerable<HotLinkOption>> additionalHotLinkCallback = null,
                                Func<IEnumerable<DataRowView>, (DataRowView startingSelection, IEnumerable<DataRowView> startingSelections, bool focus)> preRefreshInfoCallback = null) : base(info)
        {
            mAdditionalHotLinkCallback = additionalHotLinkCallback;
            PreRefreshInfoCallback = preRefreshInfoCallback;
        }

        public DataView ReportDataView
        {
            get => mReportDataView;
            private set
            {
                mReportDataView = value;
                OnPropertyChanged(nameof(ReportDataView));
                OnPropertyChanged(nameof(ReportViewBinding));
            }
        }

        public ICollectionView ReportCollectionView
        {
            get => mReportCollectionView;
            private set
            {
                mReportCollectionView = value;
                OnPropertyChanged(nameof(ReportCollectionView));
                OnPropertyChanged(nameof(ReportViewBinding));
            }
        }

        /// <summary>
        /// When grouping is active the grid binds to the grouping collection view, otherwise to the
        /// plain DataView.
        /// </summary>
        public object ReportViewBinding => ReportCollectionView ?? (object) ReportDataView;

        public DataRowView CurrentSelection
        {
            get => mCurrentSelection;
            set
            {
                mCurrentSelection = value;
                // The handler runs on a background task and reads the field when it runs, not the
                // value assigned here, so if the selection is set again quickly the event may
                // carry the later value; handlers run off the UI thread.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                                                     {
                                                                         CurrentSelectionChanged?.Invoke(mCurrentSelection);
                                                                     });
                OnPropertyChanged(nameof(CurrentSelection));
            }
        }

        public event Action<DataRowView> CurrentSelectionChanged;

        public IEnumerable<DataRowView> CurrentSelections {
            get;
            set;
        }

        public bool IsFocused
        {
            get;
            set;
        }

        public int FrozenColumnCount
        {
            get => mFrozenColumnCount;
            set
            {
                // Raises PropertyChanged only on an actual change, so setting the same count again
                // causes no rebinding.
                if(mFrozenColumnCount != value)
                {
                    mFrozenColumnCount = value;
                    OnPropertyChanged(nameof(FrozenColumnCount));
                }
            }
        }

        public void ClearData()
        {
            ReportDataView = null;
        }

        public AbstractReport CurrentReport { get; private set; }

        public void HandleReportData(List<string[]> reportData, AbstractReport currentReport, int numSortColumns = 3, List<ReportHeadersEnum> descendingDefaultSorts = null)
        {
            // The whole rebuild, including the UI-thread steps, runs under the lock so Export and
            // TableGetter cannot read a view whose rows or headers are half replaced.
            lock (mReportDataLock)
            {
                CurrentReport = currentReport;
                // Item1 holds display headers paired with their position in the full header list,
                // Item2 the same headers alone, and Item3 the group-by headers with their
                // full-list positions.
                var forDisplayColumns = GetReportHeaderInfo(currentReport);
                var forDisplayHeaders = forDisplayColumns.Item1;
                var activeHeaders = forDisplayColumns.Item2;
                var groupByHeadersWithIndex = forDisplayColumns.Item3;
                mActiveHeaders = activeHeaders;
                ReportPostProcessing.SpecialColumnsPostProcessing(reportData, mActiveHeaders, null, mInfo.DbConnectionString);

                var dt = CreateDataView(forDisplayHeaders, out var converters, groupByHeadersWithIndex.Count > 0);
                var dv = dt.DefaultView;

                List<int> descendingDefaultSortIndexes = null;
                if (descendingDefaultSorts != null)
                    descendingDefaultSortIndexes = forDisplayHeaders.Where(ahwi => descendingDefaultSorts.Contains(ahwi.header.Name)).Select(ahwi => ahwi.index).ToList();

                // ReportDataView still refers to the previous view at this point, because the
                // field is only replaced further down, so a user's sort survives a refresh when
                // the column layout is unchanged.
                CopyDataViewSorts(ReportDataView, dv, activeHeaders, numSortColumns, descendingDefaultSortIndexes, groupByHeadersWithIndex.Count > 0);
                ClearInactiveFilterColumns(activeHeaders.Select(h => h.Name.ToString()).ToList());
                // The filter is set on the UI thread before any rows are added.
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => dv.RowFilter = RowFilter);
                LoadDataView(dt, reportData, forDisplayHeaders,  converters, groupByHeadersWithIndex);

                // The backing fields are written directly rather than through the properties, so a
                // single ReportViewBinding notification below tells the grid about both the new
                // view and the new grouping state.
                mReportDataView = dv;
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                                                                           {
                                                                               if (groupByHeadersWithIndex.Count > 0)
                                                                               {
                                                                                   // The ListCollectionView is created on the UI thread
                                                                                   // and groups on the extra Grouping column that
                                                                                   // CreateDataView appends when group-by headers
                                                                                   // exist.
                                                                                   mReportCollectionView = new ListCollectionView(ReportDataView);
                                                                                   mReportCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(ReportHeadersEnum.Grouping.ToString()));
                                                                               }
                                                                               else
                                                                               {
                                                                                   mReportCollectionView = null;
                                                                               }
                                                                           });
                OnPropertyChanged(nameof(ReportViewBinding));
            }
        }

        public (List<(ReportHeader header,int index)>,List<ReportHeader>, List<(ReportHeader,int)>) GetReportHeaderInfo(AbstractReport report)
        {
            // Each header is paired with its position in the full list, including group-by
            // headers, so that position still indexes the raw row arrays after filtering.
            var allHeaders = report.GetReportHeaders(true, true, out _).Select((hdr, idx) => (header: hdr, index: idx));
            var forDisplayHeaders = allHeaders.Where(x => !x.header.Name.IsGroupByHeader()).ToList();
            if(mHiddenConditionHeaders != null)
                forDisplayHeaders.Where(hwi => mHiddenConditionHeaders.Contains(hwi.header.Name)).ToList().ForEach(hwi => hwi.header.NotForDisplay = true);
            return (forDisplayHeaders, forDisplayHeaders.Select(hwi=>hwi.header).ToList(), allHeaders.Where(x => x.header.Name.IsGroupByHeader()).ToList());
        }

        private DataTable CreateDataView(List<(ReportHeader header,int idx)> nonGroupingHeadersWithIndices, out TypeConverter[] converters, bool isGroupingActive = false)
        {
            DataTable dt = new DataTable();
            converters = new TypeConverter[nonGroupingHeadersWithIndices.Count];

            // Columns are added in list order, so converters[i] always belongs to column i and to
            // nonGroupingHeadersWithIndices[i].
            foreach (var ahi in nonGroupingHeadersWithIndices)
            {
                var ah = ahi.header;
                dt.Columns.Add(ah.Name.ToString());
                var colType = ah.Name.GetColumnDataType();            // Make sure all data wrapper types are handled in ReportsHeadersExtensionMethods.GetColumnDataType !!!
                // A header with no known data type gets a string column and a null converter;
                // LoadDataView writes GUIStrings.Error into every cell of such a column.
                converters[dt.Columns.Count - 1] = colType == null ? null : TypeDescriptor.GetConverter(colType);
                dt.Columns[dt.Columns.Count - 1].DataType = colType ?? typeof(string);
            }

            if (isGroupingActive)
            {
                // The Grouping column is always last, at index equal to the number of non-grouping
                // headers, which LoadDataView relies on when it writes the group path.
                dt.Columns.Add(ReportHeadersEnum.Grouping.ToString(), typeof(string));
            }

            return dt;
        }

        private void LoadDataView(DataTable dt, List<string[]> reportData, List<(ReportHeader header,int index)> nonGroupingHeadersWithIndices, TypeConverter[] converters, List<(ReportHeader header,int index)> groupingHeadersWithIndices = null)
        {
            var groupingCount = groupingHeadersWithIndices?.Count ?? 0;
            // Reused for every row; each slot is overwritten before it is read.
            List<string> groupingArr = new List<string>(groupingCount);
            for (int i = 0; i < groupingCount; i++)
            {
                groupingArr.Add(null);
            }

            foreach (var reportRow in reportData)
            {
                DataRow dr = dt.NewRow();

                for (int i = 0; i < nonGroupingHeadersWithIndices.Count; i++)
                {
                    // The header's full-list position picks the cell from the raw row, so raw rows
                    // must be laid out like the full header list.
                    var arrayItem = reportRow[nonGroupingHeadersWithIndices[i].index];

                    try
                    {
                        // Null or empty strings are not converted and leave the cell DBNull, which
                        // GetRowValue turns into default(T).
                        if (converters[i] == null)
                        {
                            dr[i] = GUIStrings.Error;
                        }
                        else if (!String.IsNullOrEmpty(arrayItem))
                        {
                            if (converters[i] is DateTimeConverter) // Make sure all data wrapper types are handled in ReportsHeadersExtensionMethods.GetColumnDataType !!!
                                dr[i] = converters[i].ConvertFromString(null, CurrentReport?.Culture ?? CultureInfo.InvariantCulture, arrayItem);
                            else
                                dr[i] = converters[i].ConvertFromString(arrayItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A conversion failure is logged and leaves that cell DBNull; the rest of
                        // the row still loads.
                        Log.Write(ex);
                    }
                }
                if (groupingCount > 0)
                {
                    //Assign the grouping into the last spot of the dataset
                    for (int i = 0; i < groupingCount; i++)
                    {
                        groupingArr[i] = reportRow[groupingHeadersWithIndices[i].index];
                    }

                    // Grouping is realized by having '\' separated element in the datatable rows
                    // We want the last of all the non-empty elements
                    int end = groupingCount;
                    string grouping;
                    // Walks back from the last group-by value to the last non-empty one, stopping
                    // at index 0. For example, with values ["A", "", "C", ""], end goes 3 then 2
                    // and stops on "C".
                    do
                    {
                        grouping = groupingArr[--end];
                    } while (end > 0 && String.IsNullOrEmpty(grouping));
                    if (end >= 0)
                    {
                        // Trailing empty levels are dropped and inner empty ones become the Empty
                        // text in braces: ["A", "", "C", ""] gives "A\{Empty}\C", and values that
                        // are all empty give "{Empty}".
                        dr[nonGroupingHeadersWithIndices.Count] = string.Join("\\", groupingArr.Take(end + 1).Select(t => String.IsNullOrEmpty(t) ? $"{{{GUIStrings.Empty}}}" : t));
                    }
                    else
                        dr[nonGroupingHeadersWithIndices.Count] = $"{{{GUIStrings.Empty}}}";
                }

                dt.Rows.Add(dr);
            }
        }

        private void CopyDataViewSorts(DataView source, DataView destination, List<ReportHeader> activeHeaders, int numSortColumns, List<int> descendingDefaultSortIndexes, bool isGroupingActive)
        {
            // Default sort: Grouping ascending when grouping is active, then the first
            // numSortColumns active headers, each descending when its position among activeHeaders
            // is in descendingDefaultSortIndexes. For headers A, B, C, D with grouping, three sort
            // columns and indexes {1}, this gives "[Grouping] ASC, [A] ASC, [B] DESC, [C] ASC".
            string createDefaultSort()
            {
                List<string> sorts = new List<string>();
                if (isGroupingActive)
                {
                    sorts.Add(($"[{ReportHeadersEnum.Grouping}] ASC"));
                }
                sorts.AddRange(activeHeaders.Take(numSortColumns).Select((h, idx) => (descendingDefaultSortIndexes?.Contains(idx) ?? false) ? $"[{h.Name}] DESC" : $"[{h.Name}] ASC"));
                return string.Join(", ", sorts);
            }

            try
            {
                if (destination?.Table?.Columns == null)
                    return;

                // The previous sort is reused only when both tables have the same columns with the
                // same names in the same order; otherwise a sort expression could name columns
                // that no longer exist.
                if (source?.Table?.Columns == null || (source.Table.Columns.Count != destination.Table.Columns.Count))
                {
                    destination.Sort = createDefaultSort();
                }
                else
                {
                    for (int i = 0; i < source.Table.Columns.Count; ++i)
                    {
                        if (source.Table.Columns[i].ColumnName != destination.Table.Columns[i].ColumnName)
                        {
                            destination.Sort = createDefaultSort();
                            return;
                        }
                    }
                    destination.Sort = source.Sort ?? createDefaultSort();
                }
            }
            catch(Exception ex)
            {
                // A sort that cannot be applied is logged and the new view keeps whatever sort it
                // had.
                Log.Write(ex);
            }            
        }

        public bool IsFiltered => ColumnFilterActive;
        public void ClearFilters()
        {
            ClearDataGridColumnFilters();
        }

        /// <summary>
        /// Indexes are positions in mActiveHeaders, which match table column positions; returns
        /// null before any data is loaded or when the index is past the end.
        /// </summary>
        public ReportHeader GetReportHeader(int index) => mActiveHeaders != null && index < mActiveHeaders.Count ? mActiveHeaders[index] : null;
        public ReportHeader GetReportHeader(string headerName) => mActiveHeaders?.FirstOrDefault(h => h.Name.ToString() == headerName);
        public T GetRowValue<T>(DataRowView drv, ReportHeadersEnum header, out int? index)
        {
            // This isn't particularly efficient, but it should be fine
            index = mActiveHeaders?.Select((hdr, idx) => (header: hdr, index: (int?) idx)).FirstOrDefault(x => x.header.Name == header).index;
            if (index != null)
            {
                var x = drv?.Row.ItemArray?[index.Value];
                // The cast unboxes the cell, so T must match the column's data type as chosen by
                // GetColumnDataType.
                return Convert.IsDBNull(x) ? default(T) : (T)x;
            }
            return default(T);
        }

        public Func<List<double>> ColumnWidthsGetter { get; set; }

        protected override void OnFilterRefresh()
        {
            OnPropertyChanged(nameof(ReportDataView));
            // The filter is applied on the UI thread, and the grouping view, when present, is
            // refreshed so its groups follow the filtered rows.
            ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
                                                                   {
                                                                       ReportDataView.RowFilter = RowFilter;
                                                                       ReportCollectionView?.Refresh();
                                                                   });
        }

        /// <summary>
        /// Shows a single string in a one-column, one-row table with no grouping; passing an empty
        /// list clears the filters on every column.
        /// </summary>
        public void CreateSingleElementDataGrid(string header, string data, AbstractReport report = null)
        {
            DataTable dt = new DataTable();
            CurrentReport = report;
            ClearInactiveFilterColumns(new List<string>());
            var newHeader = new ReportHeader(header);
            mActiveHeaders = new List<ReportHeader>() { newHeader };
            dt.Columns.Add(newHeader.Name.ToString());
            var row = dt.NewRow();
            row[0] = data;
            dt.Rows.Add(row);
            mReportCollectionView = null;
            // Assigning through the property raises both view notifications, so the earlier null
            // on the collection view also reaches the grid.
            ReportDataView = dt.DefaultView;
        }

        public void Export(string title, ReportAttachmentTypes exportType)
        {
            // The title falls back to the report name, and the subtitles are built now, before the
            // picker opens, from the current location, employee and filters.
            title = title ?? CurrentReport.Name;
            var subTitles = FormatHelper.ExportSubTitlesGetter(CurrentReport, mInfo.CurrentLocation, mInfo.CurrentEmployee, FilterDisplaysGetter());
            switch (exportType)
            {
                case ReportAttachmentTypes.Xlsx:
                    ExportToFile(FilePickerTypes.Spreadsheet);
                    break;
                case ReportAttachmentTypes.Pdf:
                    ExportToFile(FilePickerTypes.Pdf);
                    break;
                case ReportAttachmentTypes.Txt:
                    ExportToFile(FilePickerTypes.Txt);
                    break;
                default:
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.UnknownValue, ConditionLocations.ReportDataGridVM, exportType.ToString()), mInfo).Launch();
                    return;
            }

            void ExportToFile(FilePickerTypes fileType)
            {
                new FilePickerOverlayVM(GUIStrings.FileSavePrompt, fileType, false, filepath =>
                {
                    mInfo.ErrorHandlerFactory.Invoke(() =>
                    {
                        // A null path means no file was chosen, so nothing is written and no
                        // completion message is shown.
                        if (filepath != null)
                        {
                            lock (mReportDataLock)
                            {
                                // The width getter supplies one width per display column in table
                                // order; a negative width marks a hidden column, which is left out
                                // of the export.
                                var visibleColumns = ColumnWidthsGetter().Select((Width, Idx) => (Width: Width, Idx: Idx)).Where(x => x.Width >= 0).Select(cw =>
                                {
                                    var sr = mActiveHeaders[cw.Idx];
                                    return (Idx: cw.Idx, Width: cw.Width, Name: sr.Name, LocalizedName: sr.DisplayName);
                                }).ToList();
    
                                //Possibly add a column for grouping
                                var data = ReportDataView.ToTable();
                                var columnList = data.Columns.Cast<DataColumn>().ToList();
                                var groupColumn = columnList.FirstOrDefault(col => col.ColumnName == ReportHeadersEnum.Grouping.ToString());
                                if (groupColumn != null)
                                {
                                    int idxOfGroupColumn = columnList.IndexOf(groupColumn);
                                    // The group column width is ten times the longest group path,
                                    // or of the Grouping label if that is longer or there are no
                                    // rows. For example, a longest path of 14 characters against
                                    // an 8-character label gives a width of 140.
                                    var maxGroupDisplayLength = Math.Max(data.Rows.Cast<DataRow>().Select(row => row[idxOfGroupColumn].ToString().Length).DefaultIfEmpty(GUIStrings.Grouping.Length).Max(), GUIStrings.Grouping.Length);
                                    // The group column is put first in the export even though it
                                    // is last in the table; Idx still points at its real table
                                    // position.
                                    visibleColumns.Insert(0, (idxOfGroupColumn, 10 * maxGroupDisplayLength, ReportHeadersEnum.Grouping, GUIStrings.Grouping));
                                }
    
                                var rowData = data.Rows.Cast<DataRow>().Select(row => visibleColumns.Select(vc => row[vc.Idx].ToString()).ToArray()).ToList();
    
                                // Each row's values are exported as strings in visibleColumns
                                // order, and every width is scaled by 0.75 before it is passed to
                                // the exporter.
                                ReportFactory.ExporterFactory(exportType, title, subTitles, visibleColumns.Select(vc => (vc.Name, vc.LocalizedName)).ToList(), rowData, visibleColumns.Select(vc => (double?) vc.Width * 0.75).ToList()).Execute(filepath);
                            }
    
                            new MessageOverlayVM(GUIStrings.ExportComplete, mInfo).Launch();
                        }
                    }, ConditionLocations.ReportDataGridVM, null);
                }, mInfo, FormatHelper.ExportDefaultFilenameGetter(title)).Launch();
            }
        }
        /// <summary>
        /// Returns a filtered, sorted copy taken under the lock, so the caller holds a snapshot
        /// that a later rebuild does not change.
        /// </summary>
        private DataTable TableGetter()
        {
            lock (mReportDataLock)
            {
                return ReportDataView.ToTable();
            }
        }

        public List<string> GetColumnData(ReportHeadersEnum headerType)
        {
            // Returns null when the header is not among the active columns, so callers can tell an
            // absent column from an empty one.
            var header = mActiveHeaders.FirstOrDefault(h => h.Name == headerType);
            if (header == null)
            {
                return null;
            }

            var rowLookup = headerType.ToString();
            // Columns are named by the header's string form, so the enum's string form finds the
            // column.
            return TableGetter().Rows.Cast<DataRow>().Select(row => row[rowLookup].ToString()).ToList();
        }

        public void InsertConditionColumns(ReportTreeNode rootNode)
        {
            // ValueMatch goes to the front of the tree and the other two are appended; only the
            // appended two are hidden, through mHiddenConditionHeaders on the next
            // GetReportHeaderInfo call.
            rootNode.Children.Insert(TOOL_CONDITION_INDEX, new ReportTreeNode(rootNode, ReportHeadersEnum.ValueMatch));
            rootNode.Children.Add(new ReportTreeNode(rootNode, ReportHeadersEnum.ValueThresh));
            rootNode.Children.Add(new ReportTreeNode(rootNode, ReportHeadersEnum.DPParameterCustomStatus));

            mHiddenConditionHeaders = new List<ReportHeadersEnum>() { ReportHeadersEnum.ValueThresh, ReportHeadersEnum.DPParameterCustomStatus };
        }

        public List<HotLinkOption> GetHotLinkOptions(List<DataRowView> dataRows, bool isSingleSelection)
        {
            var listProvider = new ReportRowDataHotLinkListProvider(dataRows);
            var options = listProvider.GetHotLinkOptions(isSingleSelection);
            if (mAdditionalHotLinkCallback != null)
                options.AddRange(mAdditionalHotLinkCallback(dataRows, isSingleSelection));
            return options;
        }
    }
}
