/*
 * Builds the hidden MaintenanceObject group, which holds fourteen maintenance columns. They are
 * the maintenance type, the last-maintenance date, the cycle, use and issue counters with their
 * warning and overdue variants, the due date, and the warning and overdue day counts. Like the
 * other object nodes, the group itself has zero width and completelyHide set. Each child is
 * created with this node as parent and its own filter instance, and the finished collection
 * replaces Children in a single assignment.
 */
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
    /// The class adds no DataMember fields, so only inherited members can be serialized through the
    /// data contract.
    /// </summary>
    [DataContract]
    public class MaintenanceNode : ReportTreeNode
    {
        /// <summary>
        /// This private parameterless constructor builds no maintenance columns. Only the public
        /// constructor below adds them.
        /// </summary>
        private MaintenanceNode() { }

        /// <summary>
        /// filterInfo becomes the group's own filter. request and enableUiFeatures reach only the
        /// list filter of the MaintenanceType column.
        /// </summary>
        public MaintenanceNode(ReportTreeNode parent,
            bool isSelected,
            ReportFilterInfo filterInfo,
            WcfReportRequestData request,
            bool enableUiFeatures)
            : base(parent,
                   ReportHeadersEnum.MaintenanceObject,
                   isSelected: isSelected,
                   widthMultiplier: 0F,
                   filterInfo: filterInfo,
                   editableColumn: true,
                   isColumnAvailable: true,
                   completelyHide: true)
        {
            // Five children are explicitly selected: MaintenanceType, DateLastMaintenance,
            // DueDate, WarningDays and OverdueDays. DateLastMaintenance passes isTreeNodeAvailable
            // instead of isColumnAvailable. The nine counter columns (Cycles, Uses and Issues,
            // plus their Warning and Overdue forms) each use an int filter, pass completelyHide
            // false explicitly, and set no isSelected value or width. DueDate's filter starts with
            // the InTheNextXDays interval and Days given as the string "30". WarningDays and
            // OverdueDays pass neither isColumnAvailable nor isTreeNodeAvailable.
            ObservableCollectionRange<ReportTreeNode> children = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(this,
                                   ReportHeadersEnum.MaintenanceType,
                                   isSelected: true,
                                   widthMultiplier: 1.50F,
                                   filterInfo: new ReportListFilter(ReportHeadersEnum.MaintenanceType,
                                                                    request,
                                                                    enableUiFeatures),
                                   editableColumn: true,
                                   isColumnAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.DateLastMaintenance,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo: new ReportDateTimeFilter(false, false),
                                   editableColumn: true,
                                   isTreeNodeAvailable: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.Cycles,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.Uses,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.Issues,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable:true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.WarningMaintCycles,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.WarningUses,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.WarningIssues,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.OverdueMaintCycles,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.OverdueUses,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.OverdueIssues,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true,
                                   isColumnAvailable: true,
                                   completelyHide: false),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.DueDate,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportDateTimeFilter(false, false){ ReportInterval = (int)ReportIntervalOptions.InTheNextXDays, Days = "30"},
                                   editableColumn: true),

                new ReportTreeNode(this,
                                   ReportHeadersEnum.WarningDays,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo: new ReportIntFilter(),
                                   editableColumn: true),
                new ReportTreeNode(this,
                                   ReportHeadersEnum.OverdueDays,
                                   isSelected: true,
                                   widthMultiplier: 1.0F,
                                   filterInfo:new ReportIntFilter(),
                                   editableColumn: true)
            };

            // The collection is assigned only after all fourteen children exist, so it never holds
            // a partial list.
            Children = children;
        }
    }
}
