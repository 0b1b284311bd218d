namespace ToolControlDevice.Tools
{
    using Common;
    using ToolControlGUI.Tools;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.Filters;
    using System.Collections.Generic;

    /// <summary>
    /// A specialized implementation of <see cref="ToolSearchFilteredSelect"/> used for issuing tools.
    /// </summary>
    internal class ToolIssueFilteredSelectVM : ToolSearchFilteredSelect
    {
        #region Initializers

        /// <summary>
        /// Initializes a new <see cref="ToolIssueFilteredSelectVM"/>. 
        /// </summary>
        /// <param name="tools">All tools that were found in the tool locator hit, and optional second step.</param>
        /// <param name="info">Device information used by all members of the stack..</param>
        /// <param name="selectedToolsCallback">Callback executed when the tools to assign to the employee are selected.</param>
        public ToolIssueFilteredSelectVM(
            ICollection<ToolDisplay> tools,
            IDeviceInfo info,
            System.Action<List<ToolDisplay>> selectedToolsCallback) :
            base(tools, info, selectedToolsCallback, "*Select tools to issue with filters")
        {
        }

        #endregion

        #region ToolSearchFilteredSelect Overrides

        /// <summary>
        /// Gets available filters for issuing tools.
        /// </summary>
        /// <returns>All available filters to present.</returns>
        protected override List<AbstractFilterCandidate> GetAvailableFilters(FilterInventoryPreActivateModes mode, int? initialEmployeeId)
        {
            // Issue offers no issued-employee filter, because tools being issued are not yet tied
            // to an issuing employee.
            List<AbstractFilterCandidate> filters = new List<AbstractFilterCandidate>
            {
                new ToolDisplayAlertsFilter(this.UserFilterManager, this.Info, false),
                new ToolDisplayManagedOutOfBoxFilter(this.UserFilterManager, this.Info, false),
                new ToolDisplayStatusFilter(this.UserFilterManager, this.Info, null, false, false),
                new ToolDisplayAssignedEmployeeFilter(this.UserFilterManager, this.Info, null), //Tools assigned specifically to particular employees
            };
            return filters;
        }

        /// <summary>
        /// Filters out tools which are displayed to the user for selection, but aren't valid to the user.
        /// </summary>
        /// <param name="item">Tool display object being evaluated.</param>
        /// <returns>If the tool display should be filtered out of the candidate array.</returns>
        protected override bool PreFilter(object item)
        {
            // Only tools with stock left can be issued, so anything that is not a ToolDisplay or
            // has zero or negative availability is dropped before filters apply.
            return
                item is ToolDisplay tool &&
                tool.QuantityAvailable > 0; //Filter tools which are 0 quantity
        }

        #endregion
    }
}
