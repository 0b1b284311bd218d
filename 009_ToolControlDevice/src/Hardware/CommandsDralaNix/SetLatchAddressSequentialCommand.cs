/*
 * Sends "ADD SEQ n" and passes every reply to the optional status callback. When
 * useInProcessCallbackForTermination is false, the callback only observes and the base handling
 * decides completion. When it is true, the callback's return value ends the command, and a true
 * return sets Success.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetLatchAddressSequentialCommand: AbstractDralaNixCommandProvider
   {
      private readonly Func<string, bool> mInProcessStatusCallback;
      private readonly bool mExternalProcessing;
      public int StartingAddress { get; }
      
      public SetLatchAddressSequentialCommand(int startingAddress, Func<string, bool> inProcessStatusCallback, Action<CommandResults> callback, bool useInProcessCallbackForTermination = false) : base(callback, true, true, true, 12000)
      {
         ValidateLatchAddress(startingAddress, false);
         mExternalProcessing = useInProcessCallbackForTermination;
         mInProcessStatusCallback = inProcessStatusCallback;
         StartingAddress = startingAddress;
         Payload = $"ADD SEQ {startingAddress}";
      }
      protected override bool ProcessResponseInternal(string response)
      {
         // With no callback, done is always false, so in external mode no reply can end the
         // command.
         var done = mInProcessStatusCallback?.Invoke(response) ?? false;
         if (done && mExternalProcessing)
         {
            mResult = CommandResults.Success;
         }

         if (!mExternalProcessing)
         {
            return base.ProcessResponseInternal(response);
         }
         else
         {
            return done;
         }
      }
   }
}
