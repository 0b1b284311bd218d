namespace ToolControlDevice.Tools
{
    using ToolControlGUI.Tools;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.Filters;
    using System.Collections.Generic;

    /// <summary>
    /// Specialized View that allows to to filter the candidate tools prior to final selection.
    /// </summary>
    public class ToolReturnFilteredSelectVM : ToolSearchFilteredSelect
    {
        /// <summary>
        /// Read once in Setup; both the filter list and PreFilter depend on it, so Setup must run
        /// before either is used.
        /// </summary>
        private bool mUserHasPermissionToReturnOtherUsersTools = false;
        #region Initializers 

        /// <summary>
        /// Initializes a new <see cref="ToolReturnFilteredSelectVM"/> based on a list of candidate tools for a return operation.
        /// </summary>
        /// <param name="tools">All tools that were found in the tool locator hit, and optional second step.</param>
        /// <param name="info">Device information used by all members of the stack..</param>
        /// <param name="selectedToolsCallback">Callback executed when the tools to assign to the employee are selected.</param>
        public ToolReturnFilteredSelectVM(
            ICollection<ToolDisplay> tools,
            IDeviceInfo info,
            System.Action<List<ToolDisplay>> selectedToolsCallback)
            : base(tools, info, selectedToolsCallback,"*Select tools to return with filters")
        {
        }
        #endregion

        #region ToolSearchFilteredSelect overrides
        protected override void Setup()
        {
            IDeviceInfo info = Info as IDeviceInfo;
            // A missing permission array counts as no permission, so only the session employee's
            // own issued tools are offered.
            this.mUserHasPermissionToReturnOtherUsersTools = info.CurrentEmployeePermissionsAtDevice?[782] ?? false;  //df12_CanReturnToolAssignedToAnotherEmployee
        }
        protected override List<AbstractFilterCandidate> GetAvailableFilters(FilterInventoryPreActivateModes mode, int? initialEmployeeId)
        {
            List<AbstractFilterCandidate> filters = new List<AbstractFilterCandidate>
            {
                new ToolDisplayAlertsFilter(this.UserFilterManager, this.Info, false),
                new ToolDisplayManagedOutOfBoxFilter(this.UserFilterManager, this.Info, false),
                new ToolDisplayStatusFilter(this.UserFilterManager, this.Info, null, false, false),
                new ToolDisplayAssignedEmployeeFilter(this.UserFilterManager, this.Info, null), //Tools assigned specifically to particular employees
            };

            // The issued-employee filter is only useful when tools issued to other employees can
            // appear in the list.
            if (this.mUserHasPermissionToReturnOtherUsersTools)
            {
                filters.Add(new ToolDisplayIssuedEmployeeFilter(this.UserFilterManager, this.Info, null));
            }
            return filters;
        }

        protected override bool PreFilter(object item)
        {
            // Only issued tools can be returned; without the permission, a tool must be issued to
            // the session employee.
            return 
                item is ToolDisplay tool && 
                tool.IsIssued && 
                (
                    this.mUserHasPermissionToReturnOtherUsersTools || 
                    tool.IssuedTool.Employee.Id == this.Info.CurrentEmployee.Id
                ); //Only list tools that match the session employee.
        }

        #endregion
    }
}
