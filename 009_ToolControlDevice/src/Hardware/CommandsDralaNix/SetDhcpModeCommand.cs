/*
 * Sends "TCP DHCP ON" or "TCP DHCP OFF", and the base provider handles the reply.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetDhcpModeCommand: AbstractDralaNixCommandProvider
   {
      public SetDhcpModeCommand(bool useDhcp, Action<CommandResults> callback): base(callback, true, true, true, 8000)
      {
         Payload = $"TCP DHCP {(useDhcp ? "ON" : "OFF")}";
      }
   }
}
