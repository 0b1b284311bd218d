/*
 * Builds the tip location object node with four columns: name, customer ID, notes and compartment.
 * The first three match TipDestLocationNode's columns in widths, filters and starting selection,
 * and compartment is added only here. Name and compartment start selected. The caller's reportInfo
 * is this node's own filter, and Children is set after the local list is complete.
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
    public class TipLocationNode : ReportTreeNode
    {
        /// <summary>
        /// Like TipDestLocationNode, this takes no enableUiFeatures flag and builds no list filter.
        /// </summary>
        public TipLocationNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request) : base(
                parent: parent,
                header: ReportHeadersEnum.TipLocationObject,
                isSelected: isSelected,
                widthMultiplier: 0,
                filterInfo: reportInfo,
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

            // Selected at width 2; together with compartment, it is one of the two columns that
            // start selected.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipLocationName,
                isSelected: true,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Customer ID and notes start unselected, as in the destination node.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipLocationCustomerID,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipLocationNotes,
                isSelected: false,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The compartment column holds a number, so it uses an int filter.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipCompartment,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Assigned once, after all four Adds.
            this.Children = children;
        }

        /// <summary>
        /// Calls only base() and builds no children.
        /// </summary>
        private TipLocationNode() : base() { }
    }
}
