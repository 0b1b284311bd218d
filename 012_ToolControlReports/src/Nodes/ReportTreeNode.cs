using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Input;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// One node of a report's column tree. Leaves are columns (selected or not, with a width
    /// multiplier, a filter and a value converter); branches group them. The tree is serialized with
    /// the report; the parent links and the filter callbacks are rebuilt after deserialization.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AffectedEmployeeTreeNode))]
    [KnownType(typeof(DeviceLocationNode))]
    [KnownType(typeof(DeviceParentNode))]
    [KnownType(typeof(EmployeePersonalToolOwnerNode))]
    [KnownType(typeof(EmployeeTIPOriginatorNode))]
    [KnownType(typeof(EmployeeTIPResponsibleNode))]
    [KnownType(typeof(EmployeeTreeNode))]
    [KnownType(typeof(EventForensicsNode))]
    [KnownType(typeof(GroupByNode))]
    [KnownType(typeof(MaintenanceNode))]
    [KnownType(typeof(MasterToolNode))]
    [KnownType(typeof(MasterToolQuantityNode))]
    [KnownType(typeof(PersonalToolNode))]
    [KnownType(typeof(PocketNode))]
    [KnownType(typeof(ResponsibleEmployeeNode))]
    [KnownType(typeof(TipDestEmployeeNode))]
    [KnownType(typeof(TipDestLocationNode))]
    [KnownType(typeof(TipLocationNode))]
    [KnownType(typeof(ToolLocationNode))]
    [KnownType(typeof(ToolParentNode))]
    [KnownType(typeof(ToolQuantityNode))]
    [KnownType(typeof(ToolTreeNode))]
    [KnownType(typeof(UserDefinedFieldDynamicNode))]
    [KnownType(typeof(UserDefinedFieldNode))]
    [KnownType(typeof(AutomationActionReportDataConverter))]
    [KnownType(typeof(AutomationConditionalReportDataConverter))]
    [KnownType(typeof(BatteryStateReportDataConverter))]
    [KnownType(typeof(HexStringReportDataConverter))]
    [KnownType(typeof(IssueBehaviorReportDataConverter))]
    [KnownType(typeof(IssueRulesRuleReportDataConverter))]
    [KnownType(typeof(LocationTypesReportDataConverter))]
    [KnownType(typeof(LogActionsReportDataConverter))]
    [KnownType(typeof(PendingUpdateTypeReportDataConverter))]
    [KnownType(typeof(ReportsTypeReportDataConverter))]
    [KnownType(typeof(SNumberReportDataConverter))]
    [KnownType(typeof(ToolStatusNotesReportDataConverter))]
    public class ReportTreeNode : INotifyPropertyChanged
    {
        #region Members
        private ObservableCollectionRange<ReportTreeNode> mChildren = new ObservableCollectionRange<ReportTreeNode>();
        private ReportFilterInfo mFilterInfo;
        private bool mColumnSelected;
        private bool mFilterSelected;
        private bool mIsExpanded;
        private string mEditorDisplayName;
        private Action<bool> mIsChangedCallback;
        #endregion

        #region Constructors
        public ReportTreeNode(ReportTreeNode parent,
                              ReportHeadersEnum header,
                              bool isSelected = false,
                              float widthMultiplier = 1f,
                              ReportFilterInfo filterInfo = null,
                              bool isTreeNodeAvailable = true,
                              bool? isChildrenAvailable = null,
                              bool isColumnAvailable = true,
                              bool? isFilterAvailable = null,
                              bool? isSortAvailable = null,
                              IReportDataConverter converter = null,
                              bool enableSum = false,
                              bool cancelAutoSelect = false,
                              bool completelyHide = false,
                              bool editableColumn = false)
        {
            Parent = parent;
            ColumnHeader = header;
            mColumnSelected = isSelected;
            Width = widthMultiplier;
            IsTreeNodeAvailable = isTreeNodeAvailable;
            IsChildrenAvailable = isChildrenAvailable ?? true;
            UsableInReport = isColumnAvailable;
            IsFilterAvailable = isFilterAvailable ?? filterInfo != null;
            IsSortAvailable = isSortAvailable ?? true;
            DbDataConverter = converter;
            EnableSum = enableSum;
            CancelAutoSelect = cancelAutoSelect;
            CompletelyHide = completelyHide;
            EditableColumn = editableColumn;
            FilterInfo = filterInfo;
        }

        /// <summary>
        /// For data contract serialization; members are filled in by the serializer.
        /// </summary>
        protected ReportTreeNode()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Not serialized (the tree would be circular); rebuilt from the children after
        /// deserialization.
        /// </summary>
        public ReportTreeNode Parent { get; private set; }

        [DataMember]
        public ReportHeadersEnum ColumnHeader { get; set; }

        [DataMember]
        public ObservableCollectionRange<ReportTreeNode> Children
        {
            get => mChildren;
            set
            {
                if (value != mChildren)
                {
                    mChildren = value;
                    OnPropertyChanged();
                }
            }
        }

        [DataMember]
        public bool ColumnSelected
        {
            get => mColumnSelected;
            set
            {
                if (value != mColumnSelected)
                {
                    mColumnSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Forced on for hot-link columns when the client asks for hot links; never serialized.
        /// </summary>
        public bool ColumnRequired { get; set; }

        /// <summary>
        /// Multiplier of the standard column width.
        /// </summary>
        [DataMember]
        public float Width { get; set; }

        [DataMember]
        public ReportFilterInfo FilterInfo
        {
            get => mFilterInfo;
            set
            {
                if (mFilterInfo != null)
                {
                    mFilterInfo.OnIsChangedCallback = null;
                }
                mFilterInfo = value;
                HookFilter();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the filter holds a value; only then does it add its condition to the query.
        /// </summary>
        [DataMember]
        public bool FilterSelected
        {
            get => mFilterSelected;
            set
            {
                if (value != mFilterSelected)
                {
                    mFilterSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Readable text of the set filter, or null.
        /// </summary>
        public string FilteredByString => FilterSelected ? FilterInfo?.GetFilterByString(DisplayName) : null;

        /// <summary>
        /// Shown in the column chooser.
        /// </summary>
        [DataMember]
        public bool IsTreeNodeAvailable { get; set; }

        [DataMember]
        public bool IsChildrenAvailable { get; set; }

        /// <summary>
        /// False for columns that only filter: with excludeFilteringOnlyColumns they give no header.
        /// </summary>
        [DataMember]
        public bool UsableInReport { get; set; }

        [DataMember]
        public bool IsFilterAvailable { get; set; }

        [DataMember]
        public bool IsSortAvailable { get; set; }

        [DataMember]
        public bool EnableSum { get; set; }

        [DataMember]
        public bool CancelAutoSelect { get; set; }

        /// <summary>
        /// Hidden from the column chooser together with its children.
        /// </summary>
        [DataMember]
        public bool CompletelyHide { get; set; }

        [DataMember]
        public bool EditableColumn { get; set; }

        /// <summary>
        /// Turns the column's values into cell text; null for the default text.
        /// </summary>
        [DataMember]
        public IReportDataConverter DbDataConverter { get; protected set; }

        /// <summary>
        /// Replaces clearing the filter, e.g. to reset it to a default window; not serialized.
        /// </summary>
        public Action<ReportFilterInfo> ClearFilterDefaultOverride { get; set; }

        /// <summary>
        /// Clears the filter (or applies ClearFilterDefaultOverride) and unsets FilterSelected.
        /// </summary>
        public ICommand ClearFilterCommand => new SimpleCommand
        {
            CanExecuteDelegate = _ => FilterInfo != null,
            ExecuteDelegate = _ =>
            {
                if (ClearFilterDefaultOverride != null)
                {
                    ClearFilterDefaultOverride(FilterInfo);
                }
                else
                {
                    FilterInfo.ClearFilter();
                    FilterSelected = false;
                }
            }
        };

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                if (value != mIsExpanded)
                {
                    mIsExpanded = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The column title: an override if one was given, else the localized header name.
        /// </summary>
        public virtual string DisplayName => mEditorDisplayName ??
            TypeDescriptor.GetConverter(typeof(ReportHeadersEnum)).ConvertToString(null, CultureInfo.CurrentUICulture, ColumnHeader);
        #endregion

        #region Methods
        public void OverrideEditorDisplayName(string displayName)
        {
            mEditorDisplayName = displayName;
            OnPropertyChanged(nameof(DisplayName));
        }

        /// <summary>
        /// Also told, after FilterSelected, each time the filter changes.
        /// </summary>
        public void SetIsChangedCallback(Action<bool> isChangedCallback)
        {
            mIsChangedCallback = isChangedCallback;
        }

        public void SetNewParent(ReportTreeNode parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The header of this column for a report run, with the condition and parameters of its
        /// filter when the filter is set.
        /// </summary>
        public virtual ReportHeader GetReportHeader(bool supportHotLinks, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            var reportHeader = new ReportHeader(ColumnHeader, DisplayName, Width, DbDataConverter);
            AddFilterInfoToReportHeader(reportHeader, supportHotLinks, columnStringsDictionary);
            return reportHeader;
        }

        /// <summary>
        /// A column that is not usable in the report only filters; one that is not selected is only
        /// there as a required hot-link column and is hidden.
        /// </summary>
        protected void AddFilterInfoToReportHeader(ReportHeader reportHeader, bool supportHotLinks, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            reportHeader.NotForDisplay = !UsableInReport;
            reportHeader.ReportHideColumn = !ColumnSelected;
            if (FilterInfo == null || !FilterSelected)
            {
                return;
            }
            var paramBaseName = "filter_" + ColumnHeader;
            columnStringsDictionary.TryGetValue(ColumnHeader, out var sqlColumnName);
            reportHeader.Filter = FilterInfo.GetSqlFilterString(sqlColumnName, paramBaseName, columnStringsDictionary);
            reportHeader.FilterByString = FilterInfo.GetFilterByString(DisplayName);
            reportHeader.FilterParameters = FilterInfo.GetFilterParameters(paramBaseName) ?? new List<System.Data.Common.DbParameter>();
        }

        /// <summary>
        /// The WHERE condition of this column's set filter, with the parameter names its header
        /// gets, for reports that put the condition elsewhere than in the WHERE list; else null.
        /// </summary>
        public string GetSqlFilterStringDirectly(Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            if (FilterInfo == null || !FilterSelected)
            {
                return null;
            }
            columnStringsDictionary.TryGetValue(ColumnHeader, out var sqlColumnName);
            var filter = FilterInfo.GetSqlFilterString(sqlColumnName, "filter_" + ColumnHeader, columnStringsDictionary);
            return string.IsNullOrWhiteSpace(filter) ? null : filter;
        }

        /// <summary>
        /// Whether a column with this header is selected or filtered anywhere below this node.
        /// </summary>
        public bool ContainsHeader(ReportHeadersEnum header)
        {
            return Children.Any(c => c.ColumnHeader == header && (c.ColumnSelected || c.FilterSelected) || c.ContainsHeader(header));
        }

        /// <summary>
        /// The first node with this header below this node, or null.
        /// </summary>
        public ReportTreeNode GetHeaderNode(ReportHeadersEnum header)
        {
            foreach (var child in Children.ToList())
            {
                var found = child.ColumnHeader == header ? child : child.GetHeaderNode(header);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects exactly the listed columns below this node.
        /// </summary>
        public void SelectNodeHeaders(List<ReportHeadersEnum> headers)
        {
            foreach (var child in Children.ToList())
            {
                if (child.Children.Count > 0)
                {
                    child.SelectNodeHeaders(headers);
                }
                else
                {
                    child.ColumnSelected = headers.Contains(child.ColumnHeader);
                }
            }
        }

        /// <summary>
        /// Removes the columns with the listed headers below this node.
        /// </summary>
        public void RemoveNodeHeaders(List<ReportHeadersEnum> headers)
        {
            foreach (var child in Children.ToList())
            {
                if (headers.Contains(child.ColumnHeader))
                {
                    Children.Remove(child);
                }
                else
                {
                    child.RemoveNodeHeaders(headers);
                }
            }
        }

        /// <summary>
        /// Same kind of column: used to find the columns a stored layout lacks.
        /// </summary>
        public virtual bool IsEquivalentNode(ReportTreeNode otherNode)
        {
            return otherNode.ColumnHeader == ColumnHeader;
        }

        /// <summary>
        /// Rebuilds what serialization leaves out, down the whole tree: parent links, and the
        /// pick lists of list filters when there is a user interface.
        /// </summary>
        public virtual void RestoreDataFromSerialization(WcfReportRequestData request, bool enableUiElements = true)
        {
            if (enableUiElements && FilterInfo is ReportListFilter listFilter)
            {
                listFilter.RefreshSelectedItemsList(request.DbConnectionString);
            }
            foreach (var child in Children.ToList())
            {
                child.Parent = this;
                child.RestoreDataFromSerialization(request, enableUiElements);
            }
        }

        private void HookFilter()
        {
            if (mFilterInfo != null)
            {
                mFilterInfo.OnIsChangedCallback = isSet =>
                {
                    FilterSelected = isSet;
                    mIsChangedCallback?.Invoke(isSet);
                };
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            HookFilter();
            if (mChildren == null)
            {
                mChildren = new ObservableCollectionRange<ReportTreeNode>();
            }
            foreach (var child in mChildren.ToList())
            {
                child.Parent = this;
            }
        }
        #endregion

        #region INotifyPropertyChanged
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
