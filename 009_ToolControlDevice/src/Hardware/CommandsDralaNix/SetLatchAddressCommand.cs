/*
 * Sends "ADD SET n" and needs two replies starting with "OK" to succeed. The first OK cuts the
 * timeout from 11000 ms to 500 ms and keeps waiting. A reply starting with "e" ends the command at
 * once with ClosedFail and logs it.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   public class SetLatchAddressCommand: AbstractDralaNixCommandProvider
   {
      private int mOkCount = 0;
      public int Address { get; }
      
      public SetLatchAddressCommand(int address, Action<CommandResults> callback) : base(callback, true, true, true, 11000)
      {
         ValidateLatchAddress(address, false);
         Address = address;
         Payload = $"ADD SET {address}";
      }
      protected override bool ProcessResponseInternal(string response)
      {
         if (response.StartsWith("OK"))
         {
            if (mOkCount == 0)
            {
               mOkCount++;
               // After the first OK, the second must arrive within 500 ms. Lines that are neither
               // OK nor "e" return false and are not counted.
               TimeoutMillisecs = 500;
               return false;
            }
            mOkCount++;
            mResult = CommandResults.Success;
            return true;
         }
         if (response.StartsWith("e"))
         {
            mResult = CommandResults.ClosedFail;
            Common.Log.Write(Common.Log.Type.Error, Payload + " " + DeviceID + ": " + response);
            return true;
         }
         return false;
      }
   }
}
