/*
 * Builds the responsible-employee object node with six name and ID columns, each of which starts
 * unselected. The display-name column gets a list filter built from the request and
 * enableUiFeatures; the rest take plain string filters. The caller's reportInfo becomes this
 * node's own filter, and Children is assigned once the local list is complete. DeviceLocationNode
 * creates this node unselected and with null reportInfo.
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
    public class ResponsibleEmployeeNode : ReportTreeNode
    {
        /// <summary>
        /// isSelected sets only this node's own flag here; the children's flags are fixed to false
        /// whatever is passed.
        /// </summary>
        public ResponsibleEmployeeNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool enableUiFeatures) : base(
                parent: parent,
                header: ReportHeadersEnum.ResponsibleEmployeeObject,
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

            // The only child with a list filter. The filter is keyed by this column's own header,
            // and it is the only place the request and enableUiFeatures are used in this node.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.ResponsibleDisplayName,
                isSelected: false,
                widthMultiplier: 2.5f,
                filterInfo: new ReportListFilter(ReportHeadersEnum.ResponsibleDisplayName, request, enableUiFeatures),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Title, customer ID and the three name parts each take a new string filter with width
            // 1, against 2.5 for the display name.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.ResponsibleTitle,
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
                header: ReportHeadersEnum.ResponsibleEmployeeCustomerID,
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
                header: ReportHeadersEnum.ResponsibleLastName,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Last, first and middle name are separate columns, each with its own filter instance.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.ResponsibleFirstName,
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
                header: ReportHeadersEnum.ResponsibleMiddleName,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // Assigned after all six Adds, so Children gets the complete list at once.
            this.Children = children;
        }

        /// <summary>
        /// Parameterless; calls only base() and builds no children.
        /// </summary>
        private ResponsibleEmployeeNode() : base() { }
    }
}
