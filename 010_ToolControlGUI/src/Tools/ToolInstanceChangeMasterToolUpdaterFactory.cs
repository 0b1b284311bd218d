/*
 * Chooses and runs the updater that moves a tool instance to a new master tool.
 */
using System;
using Database;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools
{
    public static class ToolInstanceChangeMasterToolUpdaterFactory
	{
        public static void ExecuteUpdater(IDisplayManagerInfo info, int toolInstanceId, int newMasterToolId, int deviceLocationId, int? localLocationId = null)
        {
            GetUpdater(info, toolInstanceId, newMasterToolId, deviceLocationId, localLocationId)();
        }

        private static Action GetUpdater(IDisplayManagerInfo info, int toolInstanceId, int newMasterToolId, int deviceLocationId, int? localLocationId = null)
        {
            // If the local location equals the device location, the change goes through the local
            // GUI updater; otherwise it goes through the remote updater. A null localLocationId
            // never equals the int device id, so it always takes the remote path.
            return localLocationId == deviceLocationId ? () => new ToolInstanceMasterToolGuiUpdater(toolInstanceId, newMasterToolId, info.EventInfo, info.UserDefinedFieldCache).Execute(info)
                                                       : (Action)(() => new ToolInstanceChangeMasterToolRemoteUpdater(toolInstanceId, newMasterToolId, deviceLocationId).Execute(info));
        }
	}
}
