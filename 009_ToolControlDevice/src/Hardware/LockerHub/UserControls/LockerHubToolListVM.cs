/*
 * Lists a locker hub device's tool inventory together with tools in process that sit in drop-off
 * compartments. A refresh goes through BuildToolsList, which copies the base tool list into
 * ToolInventory and then appends drop-off displays fetched from the service. RefreshSpecialHandler
 * then updates the selected stats and reports whether the list was rebuilt. A service reconnect or
 * a completed tip process transition calls Refresh(true). Single-tool updates replace entries in
 * ToolInventory and Tools together, so both collections hold the same inventory tools.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    public class LockerHubToolListVM : AbstractToolInventoryListVM<IToolDisplay>, ILockerHubToolListVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<bool> mToolListUpdatedCallback;
        /// <summary>
        /// Queried on every list build to decide whether the service is asked for tools in process
        /// at all.
        /// </summary>
        private readonly Func<bool> mContainsDropOffCompartments;
        public ToolDisplayCache ToolDisplayCache => mToolDisplayCache;

        #region PrimaryHeader

        public override string PrimaryHeader => ToolDisplayCache.PrimaryHeaderGetter();

        #endregion

        #region ToolInventory

        public ObservableCollectionRange<ToolDisplay> ToolInventory { get; } = new ObservableCollectionRange<ToolDisplay>();

        #endregion

        #region ToolsInProcess

        /// <summary>
        /// Null until a build assigns it. If the service interface is missing or the call throws,
        /// it keeps its previous value.
        /// </summary>
        public List<(WcfToolInProcess, IDropOffToolDisplay)> ToolsInProcess { get; private set; }

        #endregion

        #region DeviceStatus

        public DeviceStatusVM DeviceStatus { get; }

        #endregion

        public LockerHubToolListVM(IDeviceInfo info, Action<bool> toolListUpdatedCallback, Func<bool> containsDropOffCompartments) : base(info, info.SessionEmployee, info.DeviceLocation.Id, true)
        {
            mDeviceInfo = info;
            mToolListUpdatedCallback = toolListUpdatedCallback;
            mContainsDropOffCompartments = containsDropOffCompartments;

            // Refresh runs before DeviceStatus is assigned. RefreshSpecialHandler reads
            // DeviceStatus through a null-conditional, so it copes with a null DeviceStatus.
            Refresh();


            // The device status view model gets a callback that refreshes this list.
            DeviceStatus = new DeviceStatusVM(mDeviceInfo, () => true, ConditionLocations.Inventory, () => Refresh());
            mDeviceInfo.EventManager.GetEvent<ServiceConnectionStatusUpdatedEvent>().Subscribe(OnServiceConnectionStatusUpdated, ThreadOption.BackgroundThread, true);
            mDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Subscribe(OnTipProcessTransition, ThreadOption.BackgroundThread, true);
        }

        private void OnServiceConnectionStatusUpdated(bool isConnected)
        {
            // Only a reconnect triggers a refresh; a disconnect leaves the list as it is.
            if (isConnected)
                Refresh(true);
        }

        protected override void RefreshSpecialHandler(bool listRebuilt)
        {
            // The needs-verification count is passed as a delegate that counts ToolInventory when
            // invoked. The last argument is true only when DeviceStatus exists and is not alerted;
            // a null DeviceStatus yields false.
            CurrentSelectedStats.Refresh(ToolInventory, () => ToolInventory.GetNeedsVerificationForLockerHub().Count(), ToolsInProcess, DeviceStatus?.IsDeviceStatusAlerted == false);
            mToolListUpdatedCallback?.Invoke(listRebuilt);
            base.RefreshSpecialHandler(listRebuilt);
        }

        private void OnTipProcessTransition(TipProcessTransitions transitionType)
        {
            // Only completed transitions refresh the list; earlier transition steps are ignored.
            if (transitionType.IsComplete())
                Refresh(true);
        }

        #region BuildToolsList

        protected override void BuildToolsList(int filteredLocationId)
        {
            base.BuildToolsList(filteredLocationId);

            // Null entries are skipped. Cast requires every remaining entry of Tools at this point
            // to be a ToolDisplay, otherwise it throws InvalidCastException.
            ToolInventory.ClearAndAddRange(Tools.Cast<ToolDisplay>().Where(t => t != null).ToList());

            if (mInfo?.ServiceInterface != null)
            {
                //build tools in process list
                try
                {
                    // Without drop-off compartments, an empty list is stored instead of calling
                    // the service, so stale in-process entries are cleared.
                    if (mContainsDropOffCompartments())
                    {
                        // Entries without a compartment are dropped, so every stored display is
                        // tied to a compartment.
                        this.ToolsInProcess = mInfo.ServiceInterface.ToolsInProcessWithToolFilterByLocationId(mDeviceInfo.DeviceLocation.Id)
                            .Where(x => x.Item1.Compartment.HasValue)
                            .Select(
                                x =>
                                {
                                    IDropOffToolDisplay toolDisplay;
                                    // A null tool in the second item means the entry is built as a
                                    // personal tool from the third item.
                                    if (x.Item2 == null)
                                        toolDisplay = new DropOffPersonalTool(x.Item3, ToolDisplayCache, x.Item1?.Compartment);
                                    else
                                        toolDisplay = ToolDisplayFactory.CreateDropOffToolDisplay(x.Item2, ToolDisplayCache, x.Item1?.Compartment);

                                    return (x.Item1, toolDisplay);
                                }).ToList();
                    }
                    else
                    {
                        this.ToolsInProcess = new List<(WcfToolInProcess, IDropOffToolDisplay)>();
                    }
                }
                catch (Exception ex)
                {
                    // The error is only logged; the build continues with whatever ToolsInProcess
                    // already held.
                    Log.Write(ex);
                }
            }

            // Drop-off displays go into Tools but never into ToolInventory, so inventory stats and
            // searches see only inventory tools.
            if (ToolsInProcess != null)
                Tools.AddRange(ToolsInProcess.Select(x => x.Item2).Cast<IToolDisplay>().ToList(), false);
        }

        #endregion

        #region ToolsViewFilter

        public override bool FilterTextEnabled => true;

        protected override bool ToolsViewFilter(object item)
        {
            if (!base.ToolsViewFilter(item))
                return false;

            // Choose how to filter based on object type
            switch (item)
            {
                // A DropOffToolDisplay matches this case first and is shown once the base filter
                // passes, so it skips the per-tool filter below.
                case DropOffToolDisplay _:
                    break;

                case AbstractToolDisplay tool:
                    // The current employee's id is passed only when ShowCurrentUser is set;
                    // otherwise null is passed, so the check does not narrow by employee.
                    return AbstractToolDisplayListVM.ToolDisplayViewFilter(tool, ShowCurrentUser ? (int?)Employee.Id : null);
            }

            return true;
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Event unsubscriptions follow base and DeviceStatus disposal, so both handlers stay
            // attached until this object has been disposed.
            base.Dispose();
            DeviceStatus?.Dispose();

            mDeviceInfo.EventManager.GetEvent<ServiceConnectionStatusUpdatedEvent>().Unsubscribe(OnServiceConnectionStatusUpdated);
            mDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Unsubscribe(OnTipProcessTransition);
        }

        #endregion

        #region EditInstanceCommandExecute

        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            // Drop-off entries are not editable and return before the ToolDisplay check.
            if (selectedItem is DropOffToolDisplay)
                return;

            if (selectedItem is ToolDisplay toolDisplay)
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolInventoryEditToolUserDefinedFieldsButton, mInfo, () =>
                    new CommitToolOverlayDeviceVM(mDeviceInfo, mDeviceInfo.SessionEmployee, toolDisplay.ToolInfo.ID).Launch());
            }
        }

        #endregion

        #region VerificationOnDemandCandidates

        protected override IEnumerable<IToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            // An empty list means this device offers no on-demand verification candidates.
            return new List<ToolDisplay>();
        }

        #endregion

        #region HandleOnDemandConfirmVerificationRequest

        /// <summary>
        /// On-demand verification confirmations are accepted with no action on this device.
        /// </summary>
        protected override void HandleOnDemandConfirmVerificationRequest()
        {
        }

        #endregion

        #region GetAllToolDisplays

        protected override List<IToolDisplay> GetAllToolDisplays(DbConnection dbConnection,
            ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            return AbstractToolDisplayListVM.GetAllToolInventory(dbConnection, cache, userDefinedFieldCache, filteredLocationId)
                .Cast<IToolDisplay>().ToList();
        }

        #endregion

        #region LaunchToolSearchVM

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            new ToolSearchAtDeviceVM(ToolInventory, mDeviceInfo, mode,
                ShowCurrentUser && mode.IsCurrentUserFilterable() ? (int?)Employee.Id : null, Employee).Launch();
        }

        #endregion

        #region ToolUpdateHandler

        /// <summary>
        /// For each updated id, the old entry is looked up in ToolInventory and the new one is
        /// reloaded for the current location, then both are passed to the overload with
        /// deferListRefresh set to true.
        /// </summary>
        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            var toolDisplayGetter = new ToolDisplayGetter(dbConnection, mToolDisplayCache, mInfo.UserDefinedFieldCache);
            foreach (var toolId in updates)
            {
                var oldTool = ToolInventory.FirstOrDefault(t => t.Id == toolId);
                var newTool = toolDisplayGetter.GetByToolIdAndLocationId(toolId, mInfo.CurrentLocation.Id);
                ToolUpdateHandler(oldTool, newTool, true, updateWasManuallyForced);
            }
        }

        /// <summary>
        /// Example: old present and new null removes the tool and marks it deactivated. Old and new
        /// both present replaces the entry. Old null and new present adds it. Both null changes
        /// nothing.
        /// </summary>
        protected virtual void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
        {
            if (oldTool != null)
            {
                ToolInventory.Remove(oldTool);
                Tools.Remove(oldTool);
                if (newTool == null)
                {
                    // The deactivation flag is set and the change callbacks run before Dispose, so
                    // listeners still see a live object when told of the removal.
                    oldTool.ToolInfo.Deactivated = true;
                    oldTool.ExecuteChangedCallbacks();
                }

                oldTool.Dispose();
            }

            if (newTool != null)
            {
                ToolInventory.Add(newTool);
                Tools.Add(newTool);
            }
        }

        #endregion

        /// <summary>
        /// A fixed height of 70 for the selected stats area.
        /// </summary>
        public override int CurrentSelectedStatsHeight => 70;

        public override bool AltSelectedStatsCollapsed => true;
    }
}
