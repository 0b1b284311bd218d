/*
 * Sends "FMW" and collects every reply line beginning with "<" under a "CBI Firmware Versions:"
 * heading. The text and the result go to the callback in Finished. When the command ends is
 * decided by the base response handling, which sees every line.
 */
using System;
using System.Text;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class GetFirmwareVersionsCommand: AbstractDralaNixCommandProvider
   {
      private readonly Action<CommandResults, string> mCallback;
      private readonly StringBuilder mInfo = new StringBuilder($"CBI Firmware Versions:\n");
      /// <summary>
      /// The timeout is 8000 ms unless the caller passes another value.
      /// </summary>
      public GetFirmwareVersionsCommand(Action<CommandResults, string> callback, int timeoutMillisecs = 8000) : base(null, false, true, true, timeoutMillisecs)
      {
         mCallback = callback;
         Payload = "FMW";
      }

      public override void Finished()
      {
         mCallback?.Invoke(mResult, mInfo.ToString());
      }

      protected override bool ProcessResponseInternal(string response)
      {
         if (response.StartsWith("<"))
         {
            mInfo.AppendLine(response);
         }
         
         return base.ProcessResponseInternal(response);
      }
   }
}
