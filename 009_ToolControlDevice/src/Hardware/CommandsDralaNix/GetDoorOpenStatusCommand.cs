/*
 * Reads door open/closed status with an RDS command in one of two modes. The single-callback
 * constructor sends "RDS" or "RDS n" and finishes on the first DO or DC reply, setting
 * mSingleDoorOpen. The list constructor sends "RDS ALL" and ticks off each expected latch as "RDS
 * n DO/DC" lines arrive. It finishes when none are left and collects the latches reported open.
 * Finished hands the result to whichever callback the constructor stored. Lines starting with "<"
 * are notifications and are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class GetDoorOpenStatusCommand: AbstractDralaNixCommandProvider
   {
      /// <summary>
      /// Latches still awaited. In single mode this starts and stays empty.
      /// </summary>
      private readonly List<int> mAddressesNotResponded;
      private readonly Action<CommandResults, List<int>> mGroupCallback;
      private readonly Action<CommandResults, bool> mSingleCallback;
      private readonly List<int> mReportedOpenLatchNumbers = new List<int>();
      private bool mSingleDoorOpen;
      public bool AllAddresses { get; }
      public int Address { get; }
      public bool IsCombinedResult { get; }
      /// <summary>
      /// When allCombined is true, a bare "RDS" is sent and AllAddresses becomes true, so Finished
      /// also logs the list of reported open latches.
      /// </summary>
      public GetDoorOpenStatusCommand(int address, bool allCombined, Action<CommandResults, bool> callback): base(null, false, true, true, 8000)
      {
         AllAddresses = allCombined;
         Address = address;
         IsCombinedResult = allCombined;
         mAddressesNotResponded = new List<int>();
         mSingleCallback = callback;
         Payload = allCombined ? "RDS" : $"RDS {address}";
      }

      public GetDoorOpenStatusCommand(List<int> expectedAddressResponses, Action<CommandResults, List<int>> callback) : base(null, false, false, true, 8000)
      {
         AllAddresses = true;
         Address = -1;
         IsCombinedResult = false;
         if (expectedAddressResponses == null)
         {
            throw new ArgumentNullException(nameof(expectedAddressResponses));
         }
         // The list is copied, so removing entries does not change the caller's list.
         mAddressesNotResponded = expectedAddressResponses.ToList();
         mGroupCallback = callback;
         Payload = "RDS ALL";
      }

      public override void Finished()
      {
         if (AllAddresses)
         {
            Common.Log.Write($"{mResult} - Reported open doors: {string.Join(", ", mReportedOpenLatchNumbers)}");
         }
         // Each constructor sets only one of the two callbacks, so at most one of these calls
         // runs. The open-latch list itself is passed, not a copy.
         mGroupCallback?.Invoke(mResult, mReportedOpenLatchNumbers);
         mSingleCallback?.Invoke(mResult, mSingleDoorOpen);
      }

      protected override bool ProcessResponseInternal(string response)
      {
         if (response.StartsWith("<"))
         {
            // Log any notifications (door state changed, firmware update, etc) during the processing command response
            Common.Log.Write(response);
         }
         else if (response == "DO" || response == "RDS DO")
         {
            mSingleDoorOpen = true;
            mResult = CommandResults.Success;
            return true;
         }
         else if (response == "DC" || response == "RDS DC")
         {
            mSingleDoorOpen = false;
            mResult = CommandResults.Success;
            return true;
         }
         else
         {
            // Example: with expected [1, 2], "RDS 2 DO" removes 2 and records it as open. "RDS 1
            // DC" then empties the list, so the result is Success with open latches [2] and
            // mSingleDoorOpen true.
            var split = response.Split(' ');
            if (split.Length == 3)
            {
               if (split[0] == "RDS" && int.TryParse(split[1], out var latchNumber))
               {
                  // Removing a latch that is not expected, or one already removed, does nothing. A
                  // DO for it is still recorded. In single mode the list is empty, so the first
                  // well-formed three-word RDS line also completes the command.
                  mAddressesNotResponded.Remove(latchNumber);
                  if (split[2] == "DO")
                  {
                     mReportedOpenLatchNumbers.Add(latchNumber);
                  }
                  if(mAddressesNotResponded.Count == 0)
                  {
                     mSingleDoorOpen = mReportedOpenLatchNumbers.Count > 0;
                     mResult = CommandResults.Success;
                     return true;
                  }
               }
               else
               {
                  Common.Log.Write(Common.Log.Type.Error, $"Cannot parse latch number from response: {response}");
               }
            }
            else
            {
               Common.Log.Write(Common.Log.Type.Error, $"Unexpected response: {response}");
            }
         }
         // Lines that did not complete the command here go on to the base provider's handling.
         return base.ProcessResponseInternal(response);
      }
   }
}
