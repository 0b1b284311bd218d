using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using GuiShared.Device.Hardware;
using static GuiShared.Events;
using ToolControlDevice.Audit;
using ToolControlDevice.StateManagers;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    /// <summary>
    /// Runs the toolbox drawer audit, restarts it when a drawer's scan turns bad or an issued tool
    /// changes, and waits for every drawer to close before cleanup.
    /// </summary>
    internal class ToolboxAuditManager
        : AbstractAuditManager
    {
        private ToolboxAuditVM mToolboxAuditVM;

        private readonly ToolboxHardware mHardwareLayer;
        private readonly DrawerStateMonitor mDrawerMonitor;

        private bool mPendingDrawerOpen;

        /// <summary>
        /// After the first pass this is set to false whenever the audit restarts because a scan
        /// went bad, and it is then passed to the next ToolboxAuditVM.
        /// </summary>
        private bool mMarkDrawers = true;

        private Throttler mToolUpdaterThrottler;
        private readonly List<int> mUpdatedToolIds = new List<int>();
        private bool mFirstTimeAudit = true;

        public ToolboxAuditManager(
            IDeviceInfo deviceInfo,
            System.Action onAuditCompleted)
            : base(deviceInfo, onAuditCompleted)
        {
            mDrawerMonitor = ((ToolboxStateManager)HardwareLayer).HardwareMonitor as DrawerStateMonitor;
            mHardwareLayer = (ToolboxHardware)((ToolboxStateManager)HardwareLayer).HardwareInterface;
        }

        protected override void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder)
        {
            mToolboxAuditVM = new ToolboxAuditVM(mDeviceInfo, mMarkDrawers, OnAllDrawersAudited, auditsInExecutionOrder);
            mToolboxAuditVM.Launch();

            // Subscribing only once stops a restarted audit from adding a second OnToolUpdated
            // handler.
            if (mFirstTimeAudit)
            {
                // Handle updating the drawer scan states when an issued tool updates.
                mDeviceInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdated);
                mFirstTimeAudit = false;
            }
        }

        /// <summary>
        /// This method is called when all of the AuditScreenTypes are finished.
        /// </summary>
        private void OnAllDrawersAudited(bool success)
        {
            mToolboxAuditVM.HardCancel(OverlayFinishTypes.Continue);
            mToolboxAuditVM = null;

            if (success)
            {
                // Wait for all drawers to close and all good drawer states to post.
                mHardwareLayer.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
                OnDeviceSpecificAuditSuccess();
            }
            else
            {
                Close(false);
            }
        }

        /// <summary>
        /// This method will become hooked to DrawerStateChangedEvent to
        /// check when the drawer states have turned all-good and all of the
        /// drawers have been closed.
        /// </summary>
        private void OnDrawerStateChanged(DrawerStateChangeData obj)
        {
            // All of the good states have been posted, so check the detailed status.
            if (mDrawerMonitor.DrawerStates.Any(x => !x.IsGoodScan))
            {
                mHardwareLayer.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
                mMarkDrawers = false;
                CallBeginDeviceAudit();
                return;
            }

            // The last good state was for a drawer that was open.
            if (mPendingDrawerOpen)
            {
                // All drawers are closed.
                if (!mDrawerMonitor.DrawerStates.Any(x => x.IsOpen))
                {
                    mPendingDrawerOpen = false;
                    PostConfirmationCleanup();
                }
            }
        }

        /// <summary>
        /// This method will be called when any issued tool is updated. This method
        /// will make all of the drawers that have issued tools become "not good".
        /// </summary>
        /// <param name="updatedTools"> Any tool that has changed state. </param>
        private void OnToolUpdated(List<int> updatedTools)
        {
            // Debounce calls.
            if (mToolUpdaterThrottler == null)
            {
                // The throttler is built only once, so its action reads the tool ids gathered
                // from every call since it last ran.
                mToolUpdaterThrottler = new Throttler(() =>
                {
                    List<int> toolIds;
                    lock (mUpdatedToolIds)
                    {
                        toolIds = mUpdatedToolIds.ToList();
                        mUpdatedToolIds.Clear();
                    }

                    using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                    {
                        conn.Open();
                        var pocketGetter = new WcfPocketGetter(conn);
                        foreach (var toolId in toolIds)
                        {
                            if (pocketGetter.GetByToolId(toolId) is { } pocket)
                            {
                                // Drawer numbers start at 1 and DrawerStates starts at 0, so
                                // drawer 3 maps to index 2.
                                mDrawerMonitor.DrawerStates[pocket.Drawer - 1].IsGoodScan = false;
                                mDrawerMonitor.DrawerStates[pocket.Drawer - 1].Refresh();
                            }
                        }
                    }

                    if (mDrawerMonitor.DrawerStates.Any(x => !x.IsGoodScan))
                    {
                        mHardwareLayer.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
                        mMarkDrawers = false;
                        // Only begin if the drawer auditing is not already running.
                        if (mToolboxAuditVM == null)
                        {
                            CallBeginDeviceAudit();
                        }
                    }
                }, 500);
            }

            lock (mUpdatedToolIds)
            {
                mUpdatedToolIds.AddRange(updatedTools);
            }

            mToolUpdaterThrottler.RequestAction();
        }

        protected override void PostConfirmationCleanup()
        {
            // Possibly wait for last-opened drawer to close
            if (mDrawerMonitor.DrawerStates.Any(x => x.IsOpen))
            {
                mPendingDrawerOpen = true;

                new TimedTextOverlayVM(
                    GUIStrings.Audit,
                    EnumStrings.SoundFiles_CloseDrawer,
                    mDeviceInfo,
                    3).Launch();
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.CloseDrawer));
            }
            else
            {
                // Every subscription and the throttler are released before the base cleanup, so no
                // late tool update or drawer event can restart a finished audit.
                mHardwareLayer.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
                mDeviceInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
                mToolUpdaterThrottler?.Dispose();
                mToolUpdaterThrottler = null;
                base.PostConfirmationCleanup();
            }
        }

        /// <summary>
        /// This method will cancel the device-specific audit.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            // Both handlers are removed first so that cancelling cannot be followed by an
            // automatic restart.
            mDeviceInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            mHardwareLayer.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;

            base.CancelCommandExecute();
        }
    }
}
