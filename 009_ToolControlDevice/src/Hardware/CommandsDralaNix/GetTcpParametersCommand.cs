/*
 * Sends "TCP GET" and collects every reply line beginning with "<" under a "CBI TCP Parameters:"
 * heading. The text and the result go to the callback in Finished. The base handling decides when
 * the command ends.
 */
using System;
using System.Text;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class GetTcpParametersCommand: AbstractDralaNixCommandProvider
   {
      private readonly Action<CommandResults, string> mCallback;
      private readonly StringBuilder mInfo = new StringBuilder($"CBI TCP Parameters:\n");
      public GetTcpParametersCommand(Action<CommandResults, string> callback) : base(null, false, true, true, 8000)
      {
         mCallback = callback;
         Payload = "TCP GET";
      }

      public override void Finished()
      {
         mCallback?.Invoke(mResult, mInfo.ToString());
      }

      protected override bool ProcessResponseInternal(string response)
      {
         // Lines without "<" are not recorded, only handed to the base.
         if (response.StartsWith("<"))
         {
            mInfo.AppendLine(response);
         }
         
         return base.ProcessResponseInternal(response);
      }
   }
}
