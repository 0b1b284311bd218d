/*
 * Builds the report tree group for a personal tool owner. The base constructor creates the group
 * node under the PersonalToolOwnerObject header, and the constructor then fills Children with six
 * column nodes that name this node as their parent. Only the display name column passes true in
 * the selection slot, and only it gets a list filter fed by the request. The other five columns
 * get string filters. The class is a [DataContract] and keeps a private parameterless constructor
 * for WCF.
 */
namespace ToolControlReports.Nodes
{
    using System.Runtime.Serialization;
    using ToolControlOperations;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Report node for Employee personal tool owner data fields.
    /// </summary>
    [DataContract]
    public class EmployeePersonalToolOwnerNode : ReportTreeNode
    {
        /// <summary>
        /// The group node passes 0f in the numeric slot, where its children pass 1f to 2.5f, and
        /// forwards isSelected and reportInfo to the base unchanged. The request and
        /// enableUiFeatures are not stored here; they are only handed to the display name list
        /// filter.
        /// </summary>
        public EmployeePersonalToolOwnerNode(
            ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo reportInfo,
            WcfReportRequestData request,
            bool enableUiFeatures)
        : base(
             parent,
             ReportHeadersEnum.PersonalToolOwnerObject,
             isSelected,
             0f,
             reportInfo,
             true)
        {
            // Each child gets its own new filter instance, so no two columns share a filter, and
            // the order of entries in this initializer is the order of the children.
            this.Children = new ObservableCollectionRange<ReportTreeNode>
                {
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerDisplayName,
                        true,
                        2.5f,
                        new ReportListFilter(
                            ReportHeadersEnum.PersonalToolOwnerDisplayName,
                            request,
                            enableUiFeatures),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerFirstName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerLastName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerMiddleName,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerCustomerID,
                        false,
                        1f,
                        new ReportStringFilter(),
                        true),
                    new ReportTreeNode(
                        this,
                        ReportHeadersEnum.PersonalToolOwnerTitle,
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
        private EmployeePersonalToolOwnerNode()
        {
        }
    }
}
