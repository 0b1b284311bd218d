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
    /// <summary>
    /// Column group for the employee, with an option to start from name details instead of the
    /// display name.
    /// </summary>
    [DataContract]
    public class EmployeeTreeNode
        : ReportTreeNode
    {
        /// <summary>
        /// detailedSelection flips the defaults: false selects only the display name, true selects
        /// the name, middle initial, title and customer id columns and leaves the display name off.
        /// </summary>
        public EmployeeTreeNode(
              ReportTreeNode parent
            , bool isSelected
            , ReportFilterInfo filterInfo
            , WcfReportRequestData request
            , bool enableUiFeatures
            , bool detailedSelection = false)

                : base(
                      parent
                    , ReportHeadersEnum.EmployeeObject
                    , isSelected
                    , 0
                    , filterInfo
                    , true)
        {
            var children = new ObservableCollectionRange<ReportTreeNode>();
            // The display name's list filter takes its values through the request, with UI features when
            // enabled.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.DisplayName
                , isSelected: !detailedSelection
                , widthMultiplier: 2.5F
                , filterInfo: new ReportListFilter(ReportHeadersEnum.DisplayName, request, enableUiFeatures)));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.LastName
                , isSelected: detailedSelection
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.FirstName
                , isSelected: detailedSelection
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.MiddleName
                , isSelected: detailedSelection
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.Title
                , isSelected: detailedSelection
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.EmployeeCustomerID
                , isSelected: detailedSelection
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            // Employee ID always starts off whatever detailedSelection is, and is filtered as an
            // integer.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.EmployeeID
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportIntFilter()));
            Children = children;
        }

        /// <summary>
        /// Used only by DataContract deserialization.
        /// </summary>
        private EmployeeTreeNode()
        { }
    }
}
