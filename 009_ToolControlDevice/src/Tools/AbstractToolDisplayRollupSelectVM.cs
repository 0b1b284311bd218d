/*
 * Provides a base for overlay view models that show tool display rollups as a paged, filterable
 * grid of buttons. The non-generic class always passes HelpMenuKey.Undefined and false to the
 * standard device overlay. The generic subclass gets its option list from the abstract
 * BuildOptions and wraps it in a PagedButtonGridVM. That grid is sized for the device's GUI type
 * unless overridden. Every option is disposed when the overlay finishes.
 */
using System.Collections.Generic;
using Common;
using GuiShared;
using GuiShared.Device.Login;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Tools
{
    /// <summary>
    /// generic VM lets user select a roll-up
    /// 
    /// rollups might be BoardRollup or ToolLogisticGroupRollup (GunChest)
    /// </summary>
    public abstract class AbstractToolDisplayRollupSelectVM : AbstractStandardDeviceOverlayVM
    {
        protected AbstractToolDisplayRollupSelectVM(
            string userInstructions, 
            IDeviceInfo deviceInfo, 
            int inactivityTimeoutSeconds)
            :base(userInstructions, deviceInfo, HelpMenuKey.Undefined, false, inactivityTimeoutSeconds)
        {

        }
    }

    /// <summary>
    /// generic VM lets user select a roll-up
    /// 
    /// rollups might be BoardRollup or ToolLogisticGroupRollup (GunChest)
    /// </summary>
    /// <typeparam name="T">type of rollups to create buttons for</typeparam>
    public abstract class AbstractToolDisplayRollupSelectVM<T> : AbstractToolDisplayRollupSelectVM
        where T: ToolDisplayRollup
    {
        protected IDeviceInfo mDeviceInfo;

        protected AbstractToolDisplayRollupSelectVM(
            string userInstructions, 
            List<ToolDisplay> toolDisplays, 
            IDeviceInfo deviceInfo, 
            int inactivityTimeoutSeconds,
            int? numRowsOverride=null, 
            int? numColumnsOverride=null)
            :base(userInstructions, deviceInfo, inactivityTimeoutSeconds)
        {
            mDeviceInfo = deviceInfo;
            // BuildOptions is a virtual call made from this constructor, so an override runs
            // before the subclass constructor body. It must work from the toolDisplays argument
            // alone, not from state set in that body.
            Options = BuildOptions(toolDisplays);

            // Row and column counts fall back to the standard sizes for deviceInfo.GuiType only
            // when the matching override is null. Filtering is delegated to each rollup's own
            // ContainsFilterText.
            PagedGrid = new PagedButtonGridVM<T>(
                Options,
                numRowsOverride ?? ToolDisplayRollup.GetStandardNumRowsForPagedGridDisplay(deviceInfo.GuiType),
                numColumnsOverride ?? ToolDisplayRollup.GetStandardNumColumnsForPagedGridDisplay(deviceInfo.GuiType),
                Info,
                (item, filterText) =>
                {
                    return item.ContainsFilterText(filterText);
                });
        }

        protected override void OnFinished()
        {
            // Options can only be null if BuildOptions returned null. Each rollup is disposed
            // before the base class finishes, so options must not be used after OnFinished.
            if (Options != null)
            {
                foreach (var option in Options)
                {
                    option.Dispose();
                }
            }

            base.OnFinished();
        }

        public List<T> Options { get; }

        public PagedButtonGridVM<T> PagedGrid { get; }

        protected abstract List<T> BuildOptions(List<ToolDisplay> toolDisplays);
    }
}
