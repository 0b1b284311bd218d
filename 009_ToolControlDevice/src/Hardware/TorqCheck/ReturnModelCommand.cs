/*
 * Sends "rmodel" to ask for the model; LogInfo sends it second.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck
{
    internal class ReturnModelCommand : BaseCommand {
        public ReturnModelCommand(Action<CommandResults, string> callback = null) : base("rmodel", 2000, callback) { }
    }
}
