/*
 * Tool selection screen for choosing which tools to take out of a compartment, titled from the
 * localized Remove and Tools strings; the only thing it adds is a confirmation sound when a scan
 * is about to select a tool.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using static GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    class RemoveToolsFromCompartmentSelectVM : AbstractLockerHubToolSelectVM
    {        public RemoveToolsFromCompartmentSelectVM(IDeviceInfo info, List<ToolDisplay> tools, Action<List<ToolDisplay>> acceptCallback, bool selectAllEnabled,
            int inactivityTimeoutSeconds)
            : base(info, $"{GUIStrings.Remove}: {GUIStrings.Tools}", tools, null, acceptCallback, selectAllEnabled, true, true, inactivityTimeoutSeconds)
        {
        }


        protected override void OnProcessedScanWillSelect()
        {
            // Publishes a sound request through the event manager instead of playing audio itself.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.confirmation01, "Selected"));
        }
    }
}
