/*
 * Builds the tip destination employee object node with six columns in the same layout as the
 * responsible-employee node: display name, title, customer ID and the last, first and middle name
 * parts. Only the display-name column starts selected, and it alone takes a list filter built from
 * the request and enableUiFeatures. The caller's reportInfo is the node's own filter, and Children
 * is set once the local list is filled.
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
    public class TipDestEmployeeNode : ReportTreeNode
    {
        /// <summary>
        /// isSelected affects only this node; each child's starting selection is fixed in the Adds
        /// below.
        /// </summary>
        public TipDestEmployeeNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool enableUiFeatures) : base(
                parent: parent,
                header: ReportHeadersEnum.TipDestEmployeeObject,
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

            // Starts selected, unlike its counterpart in ResponsibleEmployeeNode. It gets a list
            // filter keyed by its own header from the request and the UI flag, and a width of 2.5
            // against 1 for the other columns.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipDestEmployeeDisplayName,
                isSelected: true,
                widthMultiplier: 2.5f,
                filterInfo: new ReportListFilter(ReportHeadersEnum.TipDestEmployeeDisplayName, request, enableUiFeatures),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The remaining five columns start unselected, and each gets its own new string
            // filter.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.TipDestEmployeeTitle,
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
                header: ReportHeadersEnum.TipDestEmployeeCustomerID,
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
                header: ReportHeadersEnum.TipDestEmployeeLastName,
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
                header: ReportHeadersEnum.TipDestEmployeeFirstName,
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
                header: ReportHeadersEnum.TipDestEmployeeMiddleName,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Children is assigned one complete list after the six Adds.
            this.Children = children;
        }

        /// <summary>
        /// Calls only base(); no children are built.
        /// </summary>
        private TipDestEmployeeNode() : base() { }
    }
}
