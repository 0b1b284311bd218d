using System.CodeDom;
using System.Runtime.Serialization;
using System.Windows;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Maintenance column group; the parent node is hidden and only its child columns show.
    /// </summary>
    [DataContract]
    public class MaintenanceNode : ReportTreeNode
    {
        private MaintenanceNode() { }

        public MaintenanceNode(ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo filterInfo,
            WcfReportRequestData request,
            bool enableUiFeatures)
            : base(parent,
                   ReportHeadersEnum.Maintenance,
                   isSelected: isSelected,
                   widthMultiplier: 0F,
                   filterInfo: filterInfo,
                   editableColumn: true,
                   isColumnAvailable: true,
                   completelyHide: true)
        {
            // Order here is the default column order in the tree.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MasterToolName,
                                   isSelected: true,
                                   widthMultiplier: 1.50F,
                                   filterInfo: new ReportListFilter(ReportHeadersEnum.MasterToolName,
                                                                    request,
                                                                    enableUiFeatures),
                                   editableColumn: true,
                                   isColumnAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.LastPMDate,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo: new ReportDateTimeFilter(false, false),
                                   editableColumn: true,
                                   isTreeNodeAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.LastPMDateMonth,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.LastPMDateDay,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.LastPMDateYear,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.NextPMDateMonth,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.NextPMDateDay,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.NextPMDateYear,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.PMintervalMonth,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.PMintervalDay,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.PMIntervalYear,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MaintenanceAlert,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportDateTimeFilter(false, false){ ReportInterval = (int)ReportIntervalOptions.InTheNextXDays, Days = "30"},
                                   editableColumn: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.MaintenanceCheck,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MaintenanceCheckImage,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportIntFilter(),
                                   editableColumn: true)
            };

            // Assigned only after the full list is built so bindings get one complete collection.
            Children = children;
        }
    }
}
