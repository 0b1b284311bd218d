/*
 * Builds the report tree group for a TIP originator employee. The base constructor creates the
 * group node under TipOriginatorEmployeeObject, and the constructor then attaches six child
 * columns that reference this node as their parent. The display name column is the only one
 * passing true in the selection slot and the only one given a list filter, which receives the
 * request and the UI flag. First, last and middle name, title and customer ID use string filters.
 * The class is a [DataContract] and keeps a private parameterless constructor for WCF.
 */
namespace ToolControlReports.Nodes
{
    using System.Runtime.Serialization;
    using ToolControlOperations;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Report node for employee TIP originator data fields.
    /// </summary>
    [DataContract]
    public class EmployeeTIPOriginatorNode : ReportTreeNode
    {
        /// <summary>
        /// Only the display name filter consumes request and enableUiFeatures. The group node
        /// itself passes 0f in the numeric slot and forwards isSelected and reportInfo to the base
        /// unchanged.
        /// </summary>
        public EmployeeTIPOriginatorNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool enableUiFeatures)
        : base(
             parent,
             ReportHeadersEnum.TipOriginatorEmployeeObject,
             isSelected,
             0f,
             reportInfo,
             true)
        {
            // The children match the personal tool owner group except for their headers and their
            // order, with title placed before customer ID here. The list order is the child order.
            this.Children = new ObservableCollectionRange<ReportTreeNode>
                {
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorDisplayName,
                        true,
                        2.5f,
                        new ReportListFilter(
                            ReportHeadersEnum.TipOriginatorDisplayName,
                            request,
                            enableUiFeatures),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorFirstName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorLastName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorMiddleName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorTitle,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.TipOriginatorCustomerID,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                };
        }

        /// <summary>
        /// This constructor is needed for WCF.  No other use is authorized.
        /// </summary>
        //// Do not delete this private constructor.
        private EmployeeTIPOriginatorNode()
        {
        }
    }
}
