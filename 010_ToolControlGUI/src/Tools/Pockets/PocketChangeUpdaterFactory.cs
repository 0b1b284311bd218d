/*
 * Picks how a pocket change is applied and returns it as a deferred action. A local database
 * update is used when the caller's location matches the device's, otherwise a service call.
 * Nothing runs until the action is invoked.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    public static class PocketChangeUpdaterFactory
    {
        public static Action GetUpdater(IDisplayManagerInfo info, WcfPocket update, int deviceLocationId, int? localLocationId = null)
        {
            // A null localLocationId never equals an int, so leaving it out always selects the
            // remote path.
            if (localLocationId == deviceLocationId)
            {
                return () => { new PocketChangeLocalUpdater(update).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString); };
            }
            else
            {
                return () => { new PocketChangeRemoteUpdater(update, deviceLocationId).Execute(info); };
            }
        }
    }
}
