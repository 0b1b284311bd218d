/*
 * Builds the MasterToolObject group in one of two ways. The first constructor creates ten
 * master-tool columns, including an IssueBehavior column that uses a list filter and a data
 * converter. The legacy constructor takes existing nodes, keeps those whose header
 * IsLegacyMasterToolColumn accepts, moves them under this node and appends them. The legacy
 * constructor does not pass completelyHide, and it turns EditableColumn off after the base has set
 * it on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// The class adds no DataMember fields, so only inherited members can be serialized through the
    /// data contract.
    /// </summary>
    [DataContract]
    public class MasterToolNode : ReportTreeNode
    {
        /// <summary>
        /// This private parameterless constructor builds no columns. The other two constructors add
        /// them.
        /// </summary>
        private MasterToolNode() { }

        public MasterToolNode(ReportTreeNode parent,
                              bool isSelected,
                              WcfReportRequestData request,
                              ReportFilterInfo filterInfo,
                              bool enableUiFeatures)
            : base(parent,
                   ReportHeadersEnum.MasterToolObject,
                   isSelected,
                   widthMultiplier: 0F,
                   filterInfo: filterInfo,
                   editableColumn: true,
                   isColumnAvailable: true,
                   completelyHide: true)
        {
            // MasterToolID is explicitly unselected and uses an int filter. PartNumber and
            // Description are selected at widths 1.5 and 2.0. IssueBehavior is built with
            // positional isSelected false and width 1.0. MasterRecordChildEvents and
            // MasterStatusOnKitMismatch are the two columns that the legacy check rejects.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterToolID,
                                   isSelected: false,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.PartNumber,
                                   isSelected: true,
                                   widthMultiplier: 1.5F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.Description,
                                   isSelected: true,
                                   widthMultiplier: 2.0F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.IssueBehavior,
                                   false,
                                   1.0F,
                                   new ReportListFilter(ReportHeadersEnum.IssueBehavior, request, enableUiFeatures),
                                   editableColumn: true,
                                   converter: new IssueBehaviorReportDataConverter()),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.ReturnVerificationName,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.IssueVerificationName,
                                   filterInfo: new ReportStringFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.Units,
                                   widthMultiplier: 1.5F,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterTolerance,
                                   widthMultiplier: 1.25F,
                                   filterInfo:new ReportIntFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterRecordChildEvents,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterStatusOnKitMismatch,
                                   filterInfo:new ReportStringFilter(),
                                   editableColumn: true)
            };

            // The complete ten-column collection replaces Children in a single assignment.
            Children = children;
        }

        /// <summary>
        /// Returns true for exactly eight headers: the columns that the first constructor creates,
        /// minus MasterRecordChildEvents and MasterStatusOnKitMismatch. Every other header,
        /// including those of other node types, returns false.
        /// </summary>
        public static bool IsLegacyMasterToolColumn(ReportHeadersEnum col)
        {
            switch (col)
            {
                case ReportHeadersEnum.PartNumber:
                case ReportHeadersEnum.Description:
                case ReportHeadersEnum.IssueBehavior:
                case ReportHeadersEnum.MasterToolID:
                case ReportHeadersEnum.ReturnVerificationName:
                case ReportHeadersEnum.IssueVerificationName:
                case ReportHeadersEnum.Units:
                case ReportHeadersEnum.MasterTolerance:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Here no request or enableUiFeatures reaches any child. The columns are reused nodes, not
        /// new ones, so they keep their existing filters.
        /// </summary>
        public MasterToolNode(IEnumerable<ReportTreeNode> legacyChildren,
                              ReportTreeNode parent,
                              bool isSelected,
                              WcfReportRequestData request,
                              ReportFilterInfo filterInfo)
            : base(parent,
                   ReportHeadersEnum.MasterToolObject,
                   isSelected,
                   widthMultiplier: 0F,
                   filterInfo: filterInfo,
                   editableColumn: true,
                   isColumnAvailable: true)
        {
            // The base call passes editableColumn true, and this line then overrides it to false
            // for the group node itself.
            EditableColumn = false;

            // For example, legacy children PartNumber, MasterRecordChildEvents and Units keep
            // PartNumber and Units, and MasterRecordChildEvents is dropped. ToList fixes the
            // selection before any node is re-parented.
            List<ReportTreeNode> legacyColumns = legacyChildren.Where(child => IsLegacyMasterToolColumn(child.ColumnHeader))
                                                               .ToList();
            // The kept nodes are re-parented before they are added, so each one points at this
            // group when it enters Children.
            legacyColumns.ForEach(child => child.SetNewParent(this));

            // The kept columns are appended to the Children collection that already exists after
            // the base constructor, rather than replacing it with a new one.
            Children.AddRange(legacyColumns, false);
        }
    }
}
