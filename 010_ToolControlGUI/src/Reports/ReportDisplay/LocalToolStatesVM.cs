/*
 * Builds the tool inventory report for one location and feeds its rows to a data grid view model.
 * UpdateReportData picks a report tree: either a built-in layout shaped by the location type, or
 * the custom report chosen in CustomReportsSelectorManager, deserialized and with Drawer columns
 * removed when the location has neither drawers nor compartments. It then adds or removes the
 * AvailableStatus column to match ShowDeactivated, fetches the data and hands both report and data
 * to DataGridData. Toggling ShowDeactivated or changing the custom selection reruns
 * UpdateReportData with the stored location id and type, and a lock keeps these runs from
 * overlapping because the toggle runs it on a background task.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Common;
using Database;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Printer;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.MassEdit;
using ToolControlOperations;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlReports.Reports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class LocalToolStatesVM : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Location type passed to the previous UpdateReportData call; reruns reuse it, and the
        /// next call compares against it to decide whether the grid must be cleared first.
        /// </summary>
        private LocationTypes mCurrentLocationType = default(LocationTypes);
        /// <summary>
        /// Held for the whole of UpdateReportData so a background rerun and a foreground call
        /// cannot interleave their changes to the tree, the grid and CurrentLocationId.
        /// </summary>
        private readonly object mUpdateReportDataLock = new object();
        private AbstractReport mReport;
        private readonly IDisplayManagerInfo mInfo;

        private string mFilteredBy;
        private bool mShowDeactivated;

        public LocalToolStatesVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            DataGridData = new ReportDataGridVM(info);

            // The command can run only when BarcodeLabelMaker finds a supported printer among the
            // configured printers.
            PrintTagsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PrintTagsCommand)
            {
                CanExecuteDelegate = (_) =>
                    BarcodeLabelMaker.IsPrintSupported(mInfo.Printers, out var _),
                ExecuteDelegate = (_) => PrintTagsCommandExecute()
            };

            // A change of custom report reruns the current location with
            // showDeletedSelectionIfInSelectedReport set to true, so a report that carries the
            // AvailableStatus column switches ShowDeactivated on instead of losing that column.
            CustomReportsSelectorManager = new CustomReportsSelectorManager(info, ReportTypes.ToolInventory, () =>
            {
                UpdateReportData(CurrentLocationId, mCurrentLocationType, true);
            }, true);
        }

        /// <summary>
        /// Once the manager is null, UpdateReportData's null-conditional check treats it as having
        /// no custom selection and uses the built-in layout.
        /// </summary>
        public void Dispose()
        {
            CustomReportsSelectorManager?.Dispose();
            CustomReportsSelectorManager = null;
        }

        public CustomReportsSelectorManager CustomReportsSelectorManager { get; private set; }


        /// <summary>
        /// Builds the built-in tree: a root holding a States node, an optional SubLocation node
        /// with a SubLocationIndex child, and a PartNumber node whose children are Drawer (only
        /// with drawers or compartments), SerialNumber, Description and ToolID. A location type
        /// that is not a valid tool home yields null, which makes UpdateReportData clear the grid
        /// and return false.
        /// </summary>
        private ReportTreeNode ConstructBespokeReport(LocationTypes locationType)
        {
            if (locationType.IsValidToolHome() == false)
                return null;

            var node = new ReportTreeNode(null, ReportHeadersEnum.None, false, 1f, null, false);

            node.Children.Add(new ReportTreeNode(node, ReportHeadersEnum.States, false, 1f, null, false));

            if (locationType.IncludeToolStorageLocationNameInBespokeReport())
            {
                var subLoc = new ReportTreeNode(node, ReportHeadersEnum.SubLocation, true, 1f, null, true);
                subLoc.Children.Add(new ReportTreeNode(subLoc, ReportHeadersEnum.SubLocationIndex, true, 1f, null, true));
                node.Children.Add(subLoc);
            }

            var toolNode = new ReportTreeNode(node, ReportHeadersEnum.PartNumber, true, 1f, null, true);
            if (locationType.HasDrawers() || locationType.HasCompartments())
                toolNode.Children.Add(new ReportTreeNode(toolNode, ReportHeadersEnum.Drawer, true, 1f, null, true));

            toolNode.Children.Add(new ReportTreeNode(toolNode, ReportHeadersEnum.SerialNumber, true, 1f, null, true));
            toolNode.Children.Add(new ReportTreeNode(toolNode, ReportHeadersEnum.Description, true, 1f, null, true));
            toolNode.Children.Add(new ReportTreeNode(toolNode, ReportHeadersEnum.ToolID, true, 1f, null, true));
            node.Children.Add(toolNode);

            return node;
        }

        /// <summary>
        /// Sets -1 as the current location and empties the grid; a later ShowDeactivated toggle
        /// reruns the report with that -1.
        /// </summary>
        public void ClearReportData()
        {
            CurrentLocationId = -1;
            DataGridData.ClearData();
        }

        public int CurrentLocationId { get; private set; }
        /// <summary>
        /// Returns true when a report tree was available and loaded, false when the grid was
        /// cleared instead. The request always uses the invariant culture name and the local time
        /// zone id.
        /// </summary>
        public bool UpdateReportData(int locationId, LocationTypes locationType,
            bool showDeletedSelectionIfInSelectedReport = false)
        {
            lock (mUpdateReportDataLock)
            {
                var request = new WcfReportRequestData(ReportTypes.ToolInventory, mInfo.DbConnectionString,
                    CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id, locationId, null, 0);

                CurrentLocationId = locationId;
                ReportTreeNode rootNode;
                Func<AbstractReport> createFunc = null;
                // With no custom report selected, the built-in layout is used and FilteredBy is
                // cleared.
                if (CustomReportsSelectorManager?.Selector?.SelectedCustom == null)
                {
                    rootNode = ConstructBespokeReport(locationType);
                    FilteredBy = null;
                    if (rootNode != null)
                        createFunc = () => new ToolInventoryReport(request, rootNode, true);
                }
                else
                {
                    rootNode =
                        AbstractReport.DataContractDeserializeReportNodes(CustomReportsSelectorManager.Selector
                            .SelectedCustom.Data);
                    if (rootNode != null)
                    {
                        var removedFilterStrings = new List<string>();

                        // Removes every child carrying the given header at any depth, then
                        // recurses into the children that remain. Each removed node with a
                        // selected filter adds its FilteredByString plus " (Ignored by device
                        // type)" to the list shown in FilteredBy. Both loops run over ToList
                        // copies because Children is modified while iterating.
                        void RemoveReportHeader(ReportTreeNode parent, ReportHeadersEnum headerTypeToRemove)
                        {
                            var toRemove = parent.Children.Where(chld => chld.ColumnHeader == headerTypeToRemove).ToList();
                            removedFilterStrings.AddRange(toRemove.Where(chld => chld.FilterSelected)
                                .Select(chld => chld.FilteredByString + " (Ignored by device type)"));
                            toRemove.ForEach(chld => parent.Children.Remove(chld));
                            parent.Children.ToList().ForEach(chld => RemoveReportHeader(chld, headerTypeToRemove));
                        }

                        if (!locationType.HasDrawers() && !locationType.HasCompartments())
                        {
                            //Remove drawer column as no drawers available
                            RemoveReportHeader(rootNode, ReportHeadersEnum.Drawer);
                        }

                        // FilteredBy is formed from the pruned tree together with the notes about
                        // filters dropped with the Drawer column.
                        FilteredBy = FormatHelper.FilteredByFormattedGetter(rootNode, removedFilterStrings, true);

                        createFunc = () => ReportFactory.CreateReport(request, rootNode, true);
                    }
                }

                if (rootNode != null)
                {
                    // Only direct children of the root are searched, and only the first
                    // AvailableStatus child is taken.
                    var deactivatedNode = rootNode.Children.FirstOrDefault(c => c.ColumnHeader == ReportHeadersEnum.AvailableStatus);

                    // A status column that is present but not selected is removed and then handled
                    // as if it were absent.
                    if (deactivatedNode?.ColumnSelected == false)
                    {
                        rootNode.Children.Remove(deactivatedNode);
                        deactivatedNode = null;
                    }

                    // Cases: toggle on with no column inserts one at index 0, making it the first
                    // column; toggle off with a column either turns the toggle on (selection
                    // change) or drops the column (every other caller).
                    if (ShowDeactivated)
                    {
                        if (deactivatedNode == null)
                            rootNode.Children.Insert(0, new ReportTreeNode(rootNode, ReportHeadersEnum.AvailableStatus, true, 1f, null, true));
                    }
                    else if (deactivatedNode != null)
                    {
                        if (showDeletedSelectionIfInSelectedReport)
                            UpdateShowDeactivated(true);
                        else
                            rootNode.Children.Remove(deactivatedNode);
                    }

                    // Any AvailableStatus child still present here, such as a second one not
                    // reached by FirstOrDefault above, turns ShowDeactivated on so the checkbox
                    // matches the columns.
                    if (!ShowDeactivated)
                    {
                        if (rootNode.Children.Any(c => c.ColumnHeader == ReportHeadersEnum.AvailableStatus))
                            UpdateShowDeactivated(true);
                    }

                    // Condition columns come from the final tree, after the status and drawer
                    // columns have been settled.
                    DataGridData.InsertConditionColumns(rootNode);

                    mReport = createFunc?.Invoke();
                    var data = ReportFactory.GetReportData(request, mReport);

                    if (mCurrentLocationType != locationType)
                        DataGridData.ClearData(); //Only reset the grid view when the location type has changed

                    DataGridData.HandleReportData(data, mReport);
                }
                else
                {
                    DataGridData.ClearData();
                }

                OnPropertyChanged(nameof(DataGridData));
                // Stored only after the grid handling above, so the comparison there sees the
                // previous call's type.
                mCurrentLocationType = locationType;
                return rootNode != null;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text is stored as null.
        /// </summary>
        public string FilteredBy
        {
            get => mFilteredBy;
            set
            {
                if (mFilteredBy != value)
                {
                    if (string.IsNullOrWhiteSpace(value))
                        mFilteredBy = null;
                    else
                        mFilteredBy = value;

                    OnPropertyChanged(nameof(FilteredBy));
                }
            }
        }

        /// <summary>
        /// The setter notifies at once, then reruns the report on a background task with
        /// showDeletedSelectionIfInSelectedReport false, so the column follows the checkbox rather
        /// than the checkbox following the report.
        /// </summary>
        public bool ShowDeactivated
        {
            get => mShowDeactivated;
            set
            {
                if (mShowDeactivated != value)
                {
                    UpdateShowDeactivated(value);
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ExcelConversion, mInfo,
                        () => UpdateReportData(CurrentLocationId, mCurrentLocationType, false));
                }
            }
        }

        /// <summary>
        /// Sets the flag and notifies without rerunning the report, which lets UpdateReportData
        /// change it from inside a run without starting another one.
        /// </summary>
        private void UpdateShowDeactivated(bool value)
        {
            mShowDeactivated = value;
            OnPropertyChanged(nameof(ShowDeactivated));
        }

        public ReportDataGridVM DataGridData { get; }

        public ICommand PrintTagsCommand { get; }

        /// <summary>
        /// Reads the ToolID column values from the grid and parses each with int.Parse, which
        /// throws on empty or non-numeric text; the overlay is launched before Execute is called.
        /// </summary>
        private void PrintTagsCommandExecute()
        {
            var ids = DataGridData.GetColumnData(ReportHeadersEnum.ToolID).Select(id => int.Parse(id)).ToList();

            var overlay = new MassToolPrintTagsVM(ids, mInfo);
            overlay.Launch();
            overlay.Execute();
        }

    }
}
