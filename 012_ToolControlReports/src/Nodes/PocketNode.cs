/*
 * Builds the pocket object node with seven children, six value columns and a nested master-tool
 * subtree, all of which start selected. The caller's filterInfo becomes the node's own filter, and
 * request and enableUiFeatures reach only the master-tool subtree. Children are collected locally
 * and assigned to Children once all are added.
 */
namespace ToolControlReports.Nodes
{
    using ToolControlSystem.Enums;
    using Reports;
    using ToolControlOperations;
    using ToolControlReports.Reports;
    using ToolControlSystem.Wcf;
    using System.Runtime.Serialization;

    [DataContract]
    public class PocketNode : ReportTreeNode
    {
        /// <summary>
        /// The parameter order differs from the other nodes in these files: request comes before
        /// filterInfo, so positional callers must match this order.
        /// </summary>
        public PocketNode(
            ReportTreeNode parent,
            bool isSelected,
            WcfReportRequestData request,
            ReportFilterInfo filterInfo,
            bool enableUiFeatures) : base(
                parent: parent,
                header: ReportHeadersEnum.PocketObject,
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
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>();

            // The S-number column is the only child that sets a converter. It also has no filter
            // and passes isColumnAvailable false, so it differs from every other pocket column in
            // all three settings.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketSNumber,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: null,
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: false,
                isFilterAvailable: null,
                isSortAvailable: default,
                converter: new SNumberReportDataConverter()));

            // ID, drawer, ROI ID and tolerance all use int filters, while the foam file part
            // number is the one string-filtered value column.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketID,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketDrawer,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketRoiID,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketTolerance,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PocketFoamFilePartNumber,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The master-tool subtree starts selected, gets no filter info and receives the
            // request and the UI flag.
            children.Add(new MasterToolNode(
                parent: this,
                isSelected: true,
                request: request,
                filterInfo: null,
                enableUiFeatures: enableUiFeatures));

            // Set after all seven Adds, so Children is assigned one complete list.
            this.Children = children;
        }

        /// <summary>
        /// Calls only base() and adds no children.
        /// </summary>
        private PocketNode() : base() { }
    }
}
