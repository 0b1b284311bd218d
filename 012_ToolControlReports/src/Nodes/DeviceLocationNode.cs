/*
 * Builds the report tree node for a device location object and fills it with its column children.
 * The constructor hands the node's own settings to the ReportTreeNode base, then creates each
 * child with this node as parent. The request and the UI flag go only to the device list filter
 * and to the nested responsible-employee subtree. Two optional flags decide which of the first
 * four device columns start selected; the later columns start unselected. The finished child list
 * is stored in Children as the constructor's last step.
 */
namespace ToolControlReports.Nodes
{
    using ToolControlSystem.Enums;
    using Reports;
    using ToolControlReports.Reports;
    using ToolControlOperations;
    using ToolControlSystem.Wcf;
    using System.Runtime.Serialization;

    [DataContract]
    public class DeviceLocationNode : ReportTreeNode
    {
        /// <summary>
        /// The node itself passes width 0 and takes its filter from the caller, while its children
        /// get positive widths and fresh filters. Both preselect flags default to false, so a
        /// caller that omits them gets the Device column as the only child that starts selected.
        /// </summary>
        public DeviceLocationNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo filterInfo,
            WcfReportRequestData request,
            bool enableUiFeatures,
            bool preselectDeviceNameColumn = false,
            bool deviceFocusedPreselect = false) : base(
                parent: parent,
                header: ReportHeadersEnum.DeviceLocationObject,
                isSelected: isSelected,
                widthMultiplier: 0,
                filterInfo: filterInfo,
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default,
                converter: null,
                enableSum: true,
                cancelAutoSelect: false)
        {
            // Children are collected in this local list and assigned to Children only after every
            // Add, so the property is set once with the full set.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>();

            // The Device column is always selected and is the only child with isTreeNodeAvailable
            // false. Its list filter is built from the request and enableUiFeatures, the same
            // values forwarded to the responsible-employee subtree.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.Device,
                isSelected: true,
                widthMultiplier: 2.5f,
                filterInfo: new ReportListFilter(ReportHeadersEnum.Device, request, enableUiFeatures),
                isTreeNodeAvailable: false,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Follows deviceFocusedPreselect alone, like the serial number column below; with that
            // flag true, the first four columns all start selected.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceCustomerID,
                isSelected: deviceFocusedPreselect,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Selected when either flag is true. For example, preselectDeviceNameColumn true with
            // deviceFocusedPreselect false selects Device and DeviceName but leaves customer ID
            // and serial number unselected.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceName,
                isSelected: preselectDeviceNameColumn || deviceFocusedPreselect,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceSerialNumber,
                isSelected: deviceFocusedPreselect,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // A nested subtree that starts unselected with no filter info of its own. It receives
            // the same request and UI flag so that its display-name list filter can be built.
            children.Add(new ResponsibleEmployeeNode(
                parent: this,
                isSelected: false,
                reportInfo: null,
                request: request,
                enableUiFeatures: enableUiFeatures));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceNotes,
                isSelected: false,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Unlike the responsible-employee subtree, this child gets neither the request nor the
            // UI flag.
            children.Add(new DeviceParentNode(
                parent: this,
                isSelected: false,
                reportInfo: null));

            // Tolerance is the only column here with an int filter; the rest use string, list or
            // date-time filters.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceTolerance,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceSoftwareVersion,
                isSelected: false,
                widthMultiplier: 1.25f,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DevicePcInfo,
                isSelected: false,
                widthMultiplier: 3,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceOsVersion,
                isSelected: false,
                widthMultiplier: 3,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceHwInfo,
                isSelected: false,
                widthMultiplier: 3,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The last-service-connect column is the only child with a date-time filter.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.DeviceLastServiceConnect,
                isSelected: false,
                widthMultiplier: 1.6f,
                filterInfo: new ReportDateTimeFilter(false, false),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            this.Children = children;
        }

        /// <summary>
        /// A parameterless constructor that only calls base() and assigns no children, so a node
        /// made this way has whatever Children the base leaves.
        /// </summary>
        private DeviceLocationNode() : base() { }
    }
}
