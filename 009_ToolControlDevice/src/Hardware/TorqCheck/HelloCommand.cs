/*
 * Sends the "hello" command and reports the outcome to the optional callback.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class HelloCommand : BaseCommand {
        public HelloCommand(Action<CommandResults, string> callback = null) : base("hello", 2000, callback) { }
    }
}
