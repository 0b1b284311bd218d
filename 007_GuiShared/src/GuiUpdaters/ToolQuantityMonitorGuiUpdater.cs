/*
 * Applies one tool quantity monitor to the local database by passing it as a one-element array to
 * ToolQuantityMonitorUpdater. It publishes no events, and InternalUpdateToService throws
 * NotSupportedException, so the service path is not supported.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ToolQuantityMonitorGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// This field is readonly, since no service call ever replaces it.
        /// </summary>
        private readonly WcfToolQuantityMonitor mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolQuantityMonitorGuiUpdater;

        public ToolQuantityMonitorGuiUpdater(WcfToolQuantityMonitor update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ToolQuantityMonitorUpdater(new WcfToolQuantityMonitor[] { mUpdate });
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
                //not doing anything here since this update would never be queued.
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
