/*
 * Opens one latch or all latches with "LON <n|ALL> <seconds>". For one latch, "LON n DO" means
 * Success, "LON n DC" means ClosedFail, and any reply starting with "e" means ClosedNotLocked. For
 * all latches, each "LON n ..." reply crosses n off the expected list, and the command succeeds
 * once the list is empty. Replies never reach the base handler. Finished publishes an LED update
 * request before the base completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.EventAggregator;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;
using static ToolControlDevice.Hardware.LockerHub.FxLocker.DoorOperations;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class OpenLatchCommand: AbstractDralaNixCommandProvider
   {
      private readonly List<int> mAddressesNotResponded;
      public int  Address            { get; }
      public int  TimeoutSeconds     { get; }
      public bool AllAddresses       { get; }
      private readonly IEventAggregator mEventManager;

      /// <summary>
      /// The chained private constructor runs first and validates its arguments. The expected list
      /// is filled only after that.
      /// </summary>
      public OpenLatchCommand(int address, Action<CommandResults> callback, int timeoutSeconds = 4, IEventAggregator eventManager = null): this(address, callback, false, timeoutSeconds, eventManager)
      {
         mAddressesNotResponded = new List<int>{ address };
      }

      public OpenLatchCommand(List<int> expectedAddresses, Action<CommandResults> callback, int timeoutSeconds = 4, IEventAggregator eventManager = null) : this(-1, callback, true, timeoutSeconds, eventManager)
      {
         // The caller's list is copied. A null list throws from ToList.
         mAddressesNotResponded = expectedAddresses.ToList();
      }
      /// <summary>
      /// The command timeout is one second longer than the open time. For example, 4 seconds gives
      /// 5000 ms.
      /// </summary>
      private OpenLatchCommand(int address, Action<CommandResults> callback, bool openAll, int timeoutSeconds, IEventAggregator eventManager = null) : base(callback, true, true, true, (timeoutSeconds + 1) * 1000)
      {
         mEventManager = eventManager;
         ValidateLatchAddress(address, openAll);
         // The open time must be between 1 and 999 seconds.
         if (timeoutSeconds > 999 || timeoutSeconds < 1)
         {
            throw new ArgumentOutOfRangeException(nameof(timeoutSeconds));
         }

         Address = address;
         AllAddresses = openAll;
         TimeoutSeconds = timeoutSeconds;
         // Example: address 3 for 4 seconds gives "LON 3 4", and all latches give "LON ALL 4".
         Payload = $"LON {(openAll ? "ALL" : address.ToString())} {timeoutSeconds}";
      }

      protected override bool ProcessResponseInternal(string response)
      {
         // In single mode any reply other than the three matched here returns false, so the
         // command keeps waiting.
         if (!AllAddresses)
         {
            if (response == $"LON {Address} DO")
            {
               mResult = CommandResults.Success;
               return true;
            }
            if (response== $"LON {Address} DC")
            {
               mResult = CommandResults.ClosedFail;
               return true;
            }
            if (response.StartsWith("e"))
            {
               mResult = CommandResults.ClosedNotLocked;
               return true;
            }
         }
         else
         {
            // The third word is not checked, so DO and DC both count as a response. With expected
            // [1, 2], "LON 2 DC" followed by "LON 1 DO" still gives Success.
            var split = response.Split(' ');
            if (split.Length == 3)
            {
               if (split[0] == "LON" && int.TryParse(split[1], out var latchNumber))
               {
                  mAddressesNotResponded.Remove(latchNumber);
                  if(mAddressesNotResponded.Count == 0)
                  {
                     mResult = CommandResults.Success;
                     return true;
                  }
               }
               else
               {
                  Common.Log.Write(Common.Log.Type.Error, $"Cannot parse latch number from response: {response}");
               }
            }
         }
         // Nothing is passed to the base, so only the replies matched above end the command here.
         return false;
      }
      public override void Finished()
      {
         // The address is null when all latches were opened, otherwise it is the single address.
         // The event is published only when an aggregator was supplied.
         mEventManager?.GetEvent<LedUpdateEvent>().Publish(new LedManager.UpdateRequest(AllAddresses ? (int?)null : Address));
         base.Finished();
      }
   }
}
