using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Column group of a tool's quantities; none is selected at first.
    /// </summary>
    [DataContract]
    public class ToolQuantityNode : ReportTreeNode
    {
        private ToolQuantityNode() { }

        public ToolQuantityNode(ReportTreeNode parent)
            : base(parent, ReportHeadersEnum.ToolQuantityObject, false, 0f, null)
        {
            Children = new ObservableCollectionRange<ReportTreeNode>(new List<ReportTreeNode>
            {
                new ReportTreeNode(this, ReportHeadersEnum.TotalQuantity, false, 1f, new ReportFloatFilter()),
                new ReportTreeNode(this, ReportHeadersEnum.AvailableQuantity, false, 1f, new ReportFloatFilter()),
                new ReportTreeNode(this, ReportHeadersEnum.TotalIssuedQuantity, false, 1f, new ReportFloatFilter()),
            });
        }
    }
}
