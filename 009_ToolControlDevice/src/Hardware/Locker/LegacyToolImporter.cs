/*
 * Converts each legacy tool record into a new consumable tool master plus a tool placed at this
 * device's location. Each pair is wrapped in a tool change update, and the whole batch is applied
 * with one local updater call as the current employee. The method returns a localized summary with
 * the count.
 */
namespace ToolControlDevice.Hardware.Locker
{
    using System.Collections.Generic;
    using GuiShared.GuiUpdaters;
    using MigrationLegacy.LegacyClasses;
    using ToolControlGUI;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public static class LegacyToolImporter
    {
        public static string ImportTrainingData(LegacyData legacyData, IDeviceInfo info)
        {
            var issueBehavior = IssueBehavior.Consumable;
            var toolList = new List<WcfToolChangeUpdate>();
            foreach (var t in legacyData.ToolList)
            {
                // A blank or whitespace-only legacy tool name falls back to the part number as the
                // master's name.
                var newMaster = new WcfNewToolMasterInfo(-1, t.PartNumber, string.IsNullOrWhiteSpace(t.ToolName) ? t.PartNumber : t.ToolName, -1, issueBehavior, null);
                var tool = new WcfTool(-1, false, -1, -1, info.DeviceLocation.Id, info.DeviceLocation.Id, null, null, null, null, t.UserDefined01, t.UserDefined02, 1m, null, null, t.Tag);
                toolList.Add(new WcfToolChangeUpdate(-1, tool, null, null, null, newMaster, null, null, null, null, null, null));
            }
            new ToolChangeLocalUpdater(toolList, info.EventInfo, info.UserDefinedFieldCache).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString, true);
            return string.Format("{0}: {1} {2}", GUIStrings.Import, toolList.Count, GUIStrings.Tools);
        }
    }
}
