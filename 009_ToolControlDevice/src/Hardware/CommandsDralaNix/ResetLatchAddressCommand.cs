/*
 * Sends "ADD RST n" or "ADD RST ALL". Without an existing-address list, the base provider handles
 * every reply. With a list, the command first waits for the base to report success and then for a
 * follow-up notification. That is "<Latch 127 Added>" when UNASSIGNED_LATCH_ADDRESS was not in the
 * list. Otherwise it is "<Latch m Removed>", where m is the reset address, or the highest assigned
 * one when resetting all. If the list holds only the unassigned address, base success ends the
 * command at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class ResetLatchAddressCommand: AbstractDralaNixCommandProvider
   {
      private readonly List<int> mExistingAddresses;
      /// <summary>
      /// True whenever an existing-address list was given. It does not change after construction.
      /// </summary>
      private bool mConfirmAddressesToFinish;
      /// <summary>
      /// Set once the base reports success. From then on, each reply is only checked against the
      /// expected notification.
      /// </summary>
      private bool mInitialSuccessReceived;
      public int Address { get; }
      
      public bool IsAllAddresses { get; }
      
      public ResetLatchAddressCommand(int addressToReset, Action<CommandResults> callback, bool resetAll = false, List<int> existingAddresses = null) : base(callback, true, true, true, 8000)
      {
         ValidateLatchAddress(addressToReset, resetAll);
         Address = addressToReset;
         IsAllAddresses = resetAll;
         mExistingAddresses = existingAddresses;
         mConfirmAddressesToFinish = (mExistingAddresses != null);
         mInitialSuccessReceived = false;
         Payload = $"ADD RST {(resetAll ? "ALL" : addressToReset.ToString())}";
      }

      protected override bool ProcessResponseInternal(string response)
      {
         if (mConfirmAddressesToFinish)
         {
            if (mInitialSuccessReceived)
            {
               // In this phase mResult is not touched, since Success was already recorded.
               if (!mExistingAddresses.Contains(UNASSIGNED_LATCH_ADDRESS))
               {
                  if (response == "<Latch 127 Added>") // 127 Added. Cabinet should automatically assign this number to internal MCU
                  {
                     return true;
                  }
               }
               else
               {
                  // Example: with existing [U, 3, 8], where U is UNASSIGNED_LATCH_ADDRESS,
                  // resetting all waits for "<Latch 8 Removed>". Resetting address 3 alone waits
                  // for "<Latch 3 Removed>".
                  var removedAddress = IsAllAddresses ? mExistingAddresses.Where(a => a != UNASSIGNED_LATCH_ADDRESS).Max() : Address;
                  if (response == $"<Latch {removedAddress} Removed>")
                  {
                     return true;
                  }
               }

               // Any other line is ignored while the command waits for the notification.
               return false;
            }

            if (base.ProcessResponseInternal(response))
            {
               if (mResult == CommandResults.Success)
               {
                  mInitialSuccessReceived = true;
                  if(mExistingAddresses.Count == 1 && mExistingAddresses.Contains(UNASSIGNED_LATCH_ADDRESS))
                  {
                     // we should only see the <Latch XX Added> response if we only have address 127, so we are done
                     return true;
                  }
                  else
                  {
                     // we need to wait for the confirmation of when the internal cabinet assigns the number
                     return false;
                  }
               }
               // A completion that is not a success ends the command without waiting for a
               // notification.
               return true;
            }
            return false;
         }
         else
         {
            return base.ProcessResponseInternal(response);
         }
      }
   }
}
