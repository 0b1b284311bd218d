/*
 * Sends "TCP HOST" followed by the given name, and the base provider handles the reply.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetDhcpHostNameCommand: AbstractDralaNixCommandProvider
   {
      public SetDhcpHostNameCommand(string hostName, Action<CommandResults> callback): base(callback, true, true, true, 8000)
      {
         // Names of 1 to 15 characters that are not all whitespace are accepted. A 16-character
         // name or a blank one throws ArgumentException.
         if (hostName.Length > 15 || string.IsNullOrWhiteSpace(hostName))
         {
            throw new ArgumentException("Max length 15 characters, cannot be empty", nameof(hostName));
         }
         Payload = $"TCP HOST {hostName}";
      }
   }
}
