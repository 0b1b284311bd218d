/*
 * Sends "LOF n" or "LOF ALL" to release the lock on one latch or on all latches.
 * ValidateLatchAddress first checks the address for the chosen mode, and the base command provider
 * handles all replies.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class ReleaseLatchLockCommand: AbstractDralaNixCommandProvider
   {
      public bool AllAddresses { get; }
      
      public int Address { get; }
      
      public ReleaseLatchLockCommand(int address,
                                     Action<CommandResults> callback,
                                     bool releaseAll = false) : base(callback, true, true, true, 8000)
      {
         ValidateLatchAddress(address, releaseAll);
         AllAddresses = releaseAll;
         Address = address;
         Payload = $"LOF {(releaseAll ? "ALL" : address.ToString())}";
      }
   }
}
