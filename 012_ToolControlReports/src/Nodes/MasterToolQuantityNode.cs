/*
 * Builds the hidden MasterToolQuantityObject group with four columns: total, available and
 * total-issued quantity, each with a float filter, and the master tag with a string filter. The
 * constructor takes no request data, so none of its children uses a list filter. The children are
 * created with this node as parent, and the finished collection is assigned to Children.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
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
    public class MasterToolQuantityNode : ReportTreeNode
    {
        /// <summary>
        /// This private parameterless constructor builds none of the four quantity columns.
        /// </summary>
        private MasterToolQuantityNode() { }

        public MasterToolQuantityNode(ReportTreeNode parent,
                                      bool isSelected,
                                      ReportFilterInfo filterInfo)
            : base(parent,
                   ReportHeadersEnum.MasterToolQuantityObject,
                   isSelected: isSelected,
                   widthMultiplier: 0F,
                   filterInfo: filterInfo,
                   editableColumn: true,
                   isColumnAvailable: true,
                   completelyHide: true)
        {
            // Only MasterTotalQuantity and MasterTag are explicitly selected. MasterTag is the
            // only child that does not pass isColumnAvailable, and none of the children sets a
            // width.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterTotalQuantity,
                                   isSelected: true,
                                   filterInfo:new ReportFloatFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterAvailableQuantity,
                                   filterInfo:new ReportFloatFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterTotalIssuedQuantity,
                                   filterInfo:new ReportFloatFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterTag,
                                   isSelected: true,
                                   filterInfo: new ReportStringFilter(),
                                   editableColumn: true)
            };

            // The collection is assigned only once all four children exist.
            Children = children;
        }
    }
}
