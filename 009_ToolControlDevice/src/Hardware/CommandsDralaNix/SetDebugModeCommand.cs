/*
 * Sends "DBG ON" or "DBG OFF", with a 10000 ms default timeout the caller may change. Replies are
 * handled by the base provider.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetDebugModeCommand: AbstractDralaNixCommandProvider
   {
      public bool IsDebugMode { get; }
      public SetDebugModeCommand(bool isDebugMode, Action<CommandResults> callback, int timeoutMillisecs = 10000)
         : base(callback, true, true, true, timeoutMillisecs)
      {
         IsDebugMode = isDebugMode;
         Payload = $"DBG {(isDebugMode ? "ON" : "OFF")}";
      }
   }
}
