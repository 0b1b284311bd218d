/*
 * Sends "rserial" for the serial number; LogInfo sends it last and logs the reply.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck
{
    internal class ReturnSerialNumberCommand : BaseCommand {
        public ReturnSerialNumberCommand(Action<CommandResults, string> callback = null) : base("rserial", 2000, callback) { }
    }
}
