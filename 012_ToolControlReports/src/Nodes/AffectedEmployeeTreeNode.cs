/*
 * Builds the affected-employee column group of a report tree. The constructor gives the base node
 * the AffectedEmployeeObject header with the caller's selection and filter. It then attaches six
 * column children, each pointing back to this node as its parent. Only the display-name column
 * starts selected, and only it gets a list filter, which draws on the request. The other five
 * columns take plain string filters.
 */
using System.Data.Common;
using System.Runtime.Serialization;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

using Reports;

using Database;
using Database.Getters;
using Database.Update;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class AffectedEmployeeTreeNode
        : ReportTreeNode
    {
        /// <summary>
        /// request and enableUiFeatures only feed the display-name list filter.
        /// </summary>
        public AffectedEmployeeTreeNode(
              ReportTreeNode parent
            , bool isSelected
            , ReportFilterInfo filterInfo
            , WcfReportRequestData request
            , bool enableUiFeatures)

                : base(
                      parent
                    , ReportHeadersEnum.AffectedEmployeeObject
                    , isSelected
                    , 0
                    , filterInfo
                    , true)
        {
            // Children are gathered in a local collection and assigned in one step once it is
            // complete; the order of the Add calls is the order of the columns under this group.
            var children = new ObservableCollectionRange<ReportTreeNode>();
            // Only the display name starts selected; its list filter draws its values through the
            // request, with UI features when enabled.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedDisplayName
                , isSelected: true
                , widthMultiplier: 2.5F
                , filterInfo: new ReportListFilter(ReportHeadersEnum.AffectedDisplayName, request, enableUiFeatures)));
            // The remaining name, middle initial, title and customer id columns use plain text filters and
            // start off.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedLastName
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            // The name, title and customer id columns each take width multiplier 1, so the display
            // name's 2.5 is two and a half times theirs.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedFirstName
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedMiddleName
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedTitle
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.AffectedEmployeeCustomerID
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            Children = children;
        }

        /// <summary>
        /// Builds no children and passes nothing to the base, so a node made this way holds only
        /// what is set on it afterwards.
        /// </summary>
        private AffectedEmployeeTreeNode()
        { }
    }
}
