/*
 * Sends "TCP IP" followed by the address text exactly as given, with no checking here. The base
 * provider handles the reply.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetIpAddressCommand: AbstractDralaNixCommandProvider
   {
      public SetIpAddressCommand(string newIpAddress, Action<CommandResults> callback): base(callback, true, true, true, 8000)
      {
         Payload = $"TCP IP {newIpAddress}";
      }
   }
}
