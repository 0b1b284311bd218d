namespace ToolControlDevice.Tools
{
    using ToolControlGUI;
    using ToolControlGUI.Tools;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.Filters;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;
    using System.Collections.Generic;

    /// <summary>
    /// Derivation of the base implementations of the Tool Search VM for the client-only-device.
    /// </summary>
    public class ToolSearchAtDeviceVM : ToolSearchVM
    {
        private readonly IDeviceInfo mDeviceInfo;

        /// <summary>
        /// Initializes a new <see cref="ToolSearchAtDeviceVM"/>.
        /// </summary>
        /// <param name="tools">List of tools to be present in the View Model.</param>
        /// <param name="info">Device information object.</param>
        /// <param name="mode">Mode of the view, either assigned or cabinet</param>
        /// <param name="initialEmployeeId">Initial employee that the tools will be issues / assigned to.</param>
        /// <param name="sessionEmployee">Session employee.</param>
        public ToolSearchAtDeviceVM(
            ICollection<ToolDisplay> tools,
            IDeviceInfo info,
            FilterInventoryPreActivateModes mode,
            int? initialEmployeeId,
            WcfEmployee sessionEmployee)
            : base(tools, info, mode, initialEmployeeId, sessionEmployee)
        {
            this.mDeviceInfo = info;
            // A drawer filter is added only where the location has drawers, since otherwise it
            // would have nothing to narrow.
            if (this.mDeviceInfo.DeviceLocation.LocationType.HasDrawers())
            {
                this.UserFilterManager.AvailableFilters.Add(new ToolDisplayDrawerFilter(this.UserFilterManager, this.mDeviceInfo, null));
            }

            // The assigned-employee filter is added only where the location type supports assigned
            // tools.
            if (this.mDeviceInfo.DeviceLocation.LocationType.SupportsAssignedTools())
            {
                this.UserFilterManager.AvailableFilters.Add(new ToolDisplayAssignedEmployeeFilter(this.UserFilterManager, this.Info, null));
            }
        }

        protected override void LaunchEditInstanceOverlay()
        {
            // The overlay gets the grid's filtered view, so editing covers only the tools
            // currently visible after filtering.
            new CommitToolOverlayDeviceVM(this.mDeviceInfo, this.SessionEmployee, this.ToolGrid.FilteredView, false).Launch();
        }

        protected override void EditInstanceStatusCommandExecute(object selectedItem)
        {
            // Any selection that is not a single ToolDisplay, including null, is ignored.
            if (!(selectedItem is ToolDisplay tool))
            {
                return;
            }
            tool.LaunchQuickStatusEditor(this.Info);
        }

        /// <summary>
        /// Status editing needs a logged-in employee, so the command stays disabled until someone
        /// logs in.
        /// </summary>
        protected override bool EditInstanceStatusCommandCanExecute => this.Info.IsEmployeeLoggedIn;
    }
}
