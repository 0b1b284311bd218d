using System.Collections.Generic;
using Common;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ThreadHelper = ToolControlGUI.ThreadHelper;
using ToolControlGUI.Tools.Filters;
using ExceptionHelper = GuiShared.ExceptionHelper;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using ToolControlDevice.Tools;
using System.Windows.Controls;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Displays current inventory of tools, vehicles or kits. In Attendant mode it supports token taking and
    /// depositing for the employee for whom confirm / starts is enabled.
    /// 
    /// Search defaults to include only the logged in user, further searches reset to default and allows
    /// the class deriving this base to handle user id translation in PreLaunchFilterChangeMode
    /// </summary>
    public class ToolListAttendantVM : AbstractToolDisplayListVM
    {
        #region fields

        private readonly IDeviceInfo mDeviceInfo;

        #endregion

        #region constructor

        /// <summary>
        /// Tied to a device
        /// </summary>
        /// <param name="info">A device</param>
        public ToolListAttendantVM(IDeviceInfo info)
            : base(info, info.CurrentEmployee, info.DeviceLocation.Id, false)
        {
            // The field must be set before Refresh, since the overrides that Refresh may reach
            // read mDeviceInfo.
            mDeviceInfo = info;
            Refresh();
        }

        #endregion

        #region middle layer

        /// <summary>
        /// On-demand verification is requested only at lockers; the attendant list has none.
        /// </summary>
        protected override void HandleOnDemandConfirmVerificationRequest()
        {
        }

        /// <summary>
        /// Requires returning a list with all items set for IsVerified or IsEmployeeConfirmationPending where
        /// the verification activator should be withheld for the given employee id.  This request is done
        /// while verifying that the employee is for that operation is in the confirmee or starter list.
        /// Should return only those items which are in the default filtered (unchanged) search (collected items for
        /// an attendant, anything for admin client) and that this users is allowed to see.
        /// </summary>
        /// <param name="employeeId">Relative to the user requesting verification</param>
        /// <returns>May be empty.  Should never be null.  All items will be selected and verification
        /// results ignored, though may be used for statistics / counting on the DB or device itself.</returns>
        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            // This list is always empty, so verification on demand offers no candidates on this
            // device, which satisfies the never-null contract.
            return new List<ToolDisplay>(); 
        }

        /// <summary>
        /// In some overriden contexts we need to check a PIN for ownership, in others not.
        /// </summary>
        /// <param name="selectedItem"></param>
        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            // The selection is moved on the UI thread before the overlay is built, because
            // CommitToolOverlayVM reads its current item from ToolsView.
            ThreadHelper.MoveCurrentToOnUIThread(ToolsView, selectedItem);
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.TOOL_LIST_EDIT_INSTANCE_MENU,
                mInfo,
                () =>
                {
                    // Any exception thrown while the overlay is built is routed to the
                    // edit-instance condition location for display and does not reach the caller.
                    new CommitToolOverlayVM(mInfo, mDeviceInfo.SessionEmployee, ToolsView).Launch();
                });
        }

        /// <summary>
        /// Launch Tool Search VM for tool / consumable points distinctions
        /// </summary>
        /// <param name="mode">Pre-filter for tools or consumables, limit mode change options accordingly</param>
        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            // The search is limited to the current employee only when ShowCurrentUser is set and a
            // specific mode is chosen, and NoFilter always searches every user. For example, Alerts
            // mode with ShowCurrentUser set passes Employee.Id, but NoFilter passes null.
            new ToolSearchAtDeviceVM(
                Tools,
                mDeviceInfo,
                mode,
                ShowCurrentUser && mode != FilterInventoryPreActivateModes.NoFilter ? (int?)Employee.Id : null,
                Employee).Launch();
        }

        /// <summary>
        /// Launch the status overlay for the device's own tool
        /// </summary>
        protected override void LaunchDeviceStatus()
        {
            // This acts on the tool assigned to the device itself, not on a list selection, and so
            // it needs no MoveCurrentToOnUIThread first.
            new CommitToolOverlayVM(mInfo, mDeviceInfo.CurrentEmployee, mDeviceInfo.Device.ToolId, false, true).Launch(); 
        }

        #endregion
    }
}
