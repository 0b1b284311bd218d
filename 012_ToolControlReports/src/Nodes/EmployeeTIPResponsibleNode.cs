/*
 * Builds the report-tree group for the TipResponsibleEmployeeObject header. The group node itself
 * gets zero width and completelyHide, and its six child columns hold the display name, first, last
 * and middle names, title and customer ID. The constructor creates every child with this node as
 * parent and gives each child its own filter instance. Only then does it assign the finished
 * collection to Children.
 */
using System.CodeDom;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using ToolControlOperations;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// The class declares no DataMember fields of its own, so only inherited members can take part
    /// in data-contract serialization.
    /// </summary>
    [DataContract]
    public class EmployeeTIPResponsibleNode : ReportTreeNode
    {
        /// <summary>
        /// This private parameterless constructor builds no child columns, so code outside the
        /// class has to use the full constructor below.
        /// </summary>
        private EmployeeTIPResponsibleNode() { }

        /// <summary>
        /// reportInfo becomes the group's own filter. request and enableUiFeatures are passed only
        /// to the list filter of the display-name column.
        /// </summary>
        public EmployeeTIPResponsibleNode(ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool enableUiFeatures)
            : base(parent,
                   ReportHeadersEnum.TipResponsibleEmployeeObject,
                   isSelected: isSelected,
                   widthMultiplier: 0F,
                   filterInfo: reportInfo,
                   editableColumn: true,
                   isColumnAvailable: true,
                   completelyHide: true)
        {
            // The display-name column is the only child that is explicitly selected, and it is 2.5
            // times the standard width. Its filter is a list built from the request. The other
            // five children use width 1.0 and string filters.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleDisplayName,
                                   isSelected: true,
                                   widthMultiplier: 2.5F,
                                   filterInfo: new ReportListFilter(ReportHeadersEnum.TipResponsibleDisplayName,
                                                                    request,
                                                                    enableUiFeatures),
                                   editableColumn: true,
                                   isColumnAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleFirstName,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),
                
                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleLastName,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleMiddleName,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleTitle,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.TipResponsibleCustomerID,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),
            };

            // A single assignment replaces the whole collection, so all six children appear
            // together in the order listed above.
            Children = children;
        }
    }
}
