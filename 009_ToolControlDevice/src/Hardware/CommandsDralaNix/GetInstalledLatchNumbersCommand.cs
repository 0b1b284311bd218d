/*
 * Sends "DSC" and records the latch number from each "<Latch n Present>" reply, handing the list
 * and the result to the callback in Finished. Every line is also passed to the base handling,
 * which decides completion.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class GetInstalledLatchNumbersCommand: AbstractDralaNixCommandProvider
   {
      private readonly Action<CommandResults, List<int>> mCallback;
      private readonly List<int> mReportedLatchNumbers = new List<int>();
      public GetInstalledLatchNumbersCommand(Action<CommandResults, List<int>> callback): base(null, false, true, true, 8000)
      {
         mCallback = callback;
         Payload = "DSC";
      }

      public override void Finished()
      {
         mCallback?.Invoke(mResult, mReportedLatchNumbers);
      }

      protected override bool ProcessResponseInternal(string response)
      {
         var split = response.Split(' ');
         // Only three-word lines are examined. "<Latch 5 Present>" adds 5, while "<Latch x
         // Present>" or "<Latch 5 Removed>" is logged as an error. Lines of any other length are
         // passed on without a log entry.
         if (split.Length == 3)
         {
            if (split[0] == "<Latch" && split[2] == "Present>" && int.TryParse(split[1], out var latchNumber))
            {
               mReportedLatchNumbers.Add(latchNumber);
            }
            else
            {
               Common.Log.Write(Common.Log.Type.Error, $"Cannot parse latch number from response: {response}");
            }
         }
         return base.ProcessResponseInternal(response);
      }
   }
}
