/*
 * Builds the hidden GroupByObject node, with one plain child column for each header passed in.
 * Before building anything, it checks that every header is a group-by header. The child nodes are
 * created on the calling thread, and only the assignment to Children goes through the UI-thread
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class GroupByNode : ReportTreeNode
    {
        private GroupByNode() { }

        public GroupByNode(ReportTreeNode parent,
                           List<ReportHeadersEnum> headers,
                           bool isSelected,
                           ReportFilterInfo filterInfo)
            : base(parent,
                   ReportHeadersEnum.GroupByObject,
                   isSelected,
                   0F,
                   filterInfo,
                   false,
                   false,
                   true,
                   false,
                   false,
                   completelyHide: true)
        {
            // Every header that fails the check is listed in the exception message. An empty list
            // passes the check and leaves the node with no children.
            if (headers.Any(h => !h.IsGroupByHeader()))
            {
                throw new NotImplementedException(string.Join(", ", headers.Where(h => !h.IsGroupByHeader())));
            }

            // Each child gets width 1.0 and a null filter, and the same positional flags.
            var children = headers.Select(h => new ReportTreeNode(this,
                                                                   h,
                                                                   false,
                                                                   1.0F,
                                                                   null,
                                                                   true,
                                                                   true,
                                                                   false,
                                                                   false,
                                                                   false)).ToList();

            // The helper's name says exceptions from the assignment surface on the calling thread.
            // Because of that, the constructor does not return before Children is set.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Children = new ObservableCollectionRange<ReportTreeNode>(children);
            });
        }
    }
}
