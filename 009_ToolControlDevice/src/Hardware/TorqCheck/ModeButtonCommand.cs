/*
 * Sends "bmode"; ModeSelector repeats it until the status reports the wanted mode.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck
{
    internal class ModeButtonCommand : BaseCommand {
        public ModeButtonCommand(Action<CommandResults, string> callback = null) : base("bmode", 2000, callback) {
            
        }
    }
}
