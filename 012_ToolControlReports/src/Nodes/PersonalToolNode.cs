/*
 * Builds the personal-tools object node and its five children: four value columns and a nested
 * owner subtree. The caller's reportInfo becomes this node's own filter, while request and
 * enableUiFeatures are passed only to the owner subtree. basicInfoOnly changes a single selection.
 * Children are gathered locally and assigned to Children at the end.
 */
namespace ToolControlReports.Nodes
{
    using ToolControlSystem.Enums;
    using ToolControlReports.Reports;
    using ToolControlOperations;
    using ToolControlSystem.Wcf;
    using System.Runtime.Serialization;
    using Reports;

    [DataContract]
    public class PersonalToolNode : ReportTreeNode
    {
        /// <summary>
        /// With basicInfoOnly true, the children that start selected are part number, notes and the
        /// owner subtree. With it false, description is selected as well.
        /// </summary>
        public PersonalToolNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool basicInfoOnly,
            bool enableUiFeatures) : base(
                parent: parent,
                header: ReportHeadersEnum.PersonalToolsObject,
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

            // Part number and notes start selected regardless of any argument.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PersonalToolsPartNumber,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The only child whose selection depends on a parameter.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PersonalToolsDescription,
                isSelected: !basicInfoOnly,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PersonalToolsNotes,
                isSelected: true,
                widthMultiplier: 1,
                filterInfo: new ReportStringFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The ID column starts unselected and is the only child here with an int filter.
            children.Add(new ReportTreeNode(
                parent: this,
                header: ReportHeadersEnum.PersonalToolsID,
                isSelected: false,
                widthMultiplier: 1,
                filterInfo: new ReportIntFilter(),
                isTreeNodeAvailable: true,
                isChildrenAvailable: null,
                isColumnAvailable: true,
                isFilterAvailable: null,
                isSortAvailable: default));

            // The owner subtree is always selected. It gets no filter info of its own but takes
            // the request and the UI flag.
            children.Add(new EmployeePersonalToolOwnerNode(
                parent: this,
                isSelected: true,
                reportInfo: null,
                request: request,
                enableUiFeatures: enableUiFeatures));

            this.Children = children;
        }

        /// <summary>
        /// Calls only base() and builds no children.
        /// </summary>
        private PersonalToolNode() : base() { }
    }
}
