/*
 * Wires a ToolDisplay's callbacks to the shared display-manager services, so the tool can trigger
 * verification, overlays, sounds and messages without holding those services itself. Each lambda
 * captures info, and toolGetter or tool where used, and reads them when it is called.
 */
using System;
using System.Data.Common;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Tools
{
    public static class ToolCallbacks
    {
        public static void AddCallbacks(IDisplayManagerInfo info, ToolDisplay tool, Func<int, ToolDisplay> toolGetter = null)
        {
            // Passes on the tool that the callback receives, not the captured one, together with
            // the optional toolGetter lookup.
            tool.IssuedStateChange_VerificationUpdate = (theTool, beingIssued, silentMode) =>
            {
                ToolVerificationExtensionMethods.IssuedStateChange(theTool, beingIssued, info, silentMode, toolGetter);
            };
            tool.StatusOverlayRequest = () =>
            {
                // Opens the overlay for the tool wired here, using whoever is info's current
                // employee at the moment of the call.
                new SessionToolOverlayVM(info, info.CurrentEmployee, tool, true).Launch();
            };
            tool.SoundCallback = (sound, custom) =>
            {
                info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound, custom));
            };
            tool.MessageDisplayCallback = message =>
            {
                new MessageOverlayVM(message, info).Launch();
            };
        }
    }
}
