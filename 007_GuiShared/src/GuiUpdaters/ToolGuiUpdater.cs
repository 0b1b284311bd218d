/*
 * Applies one tool update to the local database through a ToolUpdater with useDbIdentity off, then
 * announces the affected tools, master tool and maintenance. InternalUpdateToService throws, so
 * the service path is not supported. The event logic is a public static method, so code without an
 * updater instance can publish the same events for a WcfToolUpdate.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ToolGuiUpdater : AbstractGuiUpdater
    {
        private IUserDefinedFieldCacheProvider mUdfCache;
        public WcfToolUpdate Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolGuiUpdater;

        public ToolGuiUpdater(WcfToolUpdate update, IUserDefinedFieldCacheProvider udfCache)
        {
            mUdfCache = udfCache;
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ToolUpdater(Update, mUdfCache, useDbIdentity: false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            FireEvents(eventAggregator, Update);
        }

        public static void FireEvents(IEventAggregator eventAggregator, WcfToolUpdate update)
        {
            if (update.KitTools != null)
            {
                // For a kit, every child id plus the kit's own ToolID go out in one event; for
                // example, children 3 and 4 of tool 10 publish [3, 4, 10]. Each kit tool must
                // carry a ChildId, or Value throws.
                var ids = update.KitTools.Select(kt => kt.ChildId.Value).ToList();
                ids.Add(update.ToolID);
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(ids);
            }
            else
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int> { update.ToolID });

            if (update.Tool != null)
            {
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish((new List<int> { update.Tool.MasterToolID }, null));
            }

            if (update.ToolMaintenances != null)
                eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(update.ToolID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
