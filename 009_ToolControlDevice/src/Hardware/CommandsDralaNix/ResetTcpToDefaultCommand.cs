/*
 * Sends "TCP RST". All result handling and completion are left to the base command provider.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class ResetTcpToDefaultCommand: AbstractDralaNixCommandProvider
   {
      public ResetTcpToDefaultCommand(Action<CommandResults> callback): base(callback, true, true, true, 8000)
      {
         Payload = "TCP RST";
      }
   }
}
