/*
 * Builds the tip destination location object node with three string-filtered columns: name,
 * customer ID and notes. Only the name column starts selected. The caller's reportInfo becomes the
 * node's own filter, and Children gets the filled local list at the end.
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
    public class TipDestLocationNode : ReportTreeNode
    {
        /// <summary>
        /// Takes no enableUiFeatures flag, and none of its columns uses a list filter.
        /// </summary>
        public TipDestLocationNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request) : base(
                parent: parent,
                header: ReportHeadersEnum.TipDestLocationObject,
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

            // Name starts selected with width 2, the same width as notes; customer ID is narrower
            // at 1.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipDestLocationName,
                isSelected: true,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Customer ID and notes start unselected.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipDestLocationCustomerID,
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
                header: ReportHeadersEnum.TipDestLocationNotes,
                isSelected: false,
                widthMultiplier: 2,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            this.Children = children;
        }

        /// <summary>
        /// Calls only base() and builds no children.
        /// </summary>
        private TipDestLocationNode() : base() { }
    }
}
