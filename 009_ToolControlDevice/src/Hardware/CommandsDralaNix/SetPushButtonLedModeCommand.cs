using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   /// <summary>
   /// Sets the Led mode for the push button of one or both LEDs on a given Latch address, or all addresses.
   /// </summary>
   public class SetPushButtonLedModeCommand : AbstractDralaNixCommandProvider
   {
      /// <summary>
      /// Unlike SetLedStateCommand, this accepts allLeds and NoChange. For example, "PBL 2 1 GON".
      /// </summary>
      public SetPushButtonLedModeCommand(int address, int ledNumber, LedStatesDralaNix state, Action<CommandResults> callback, bool allAddresses = false, bool allLeds = false) : base(callback, true, true, true, 8000)
      {
         if (!allLeds && ledNumber != 1 && ledNumber != 2)
         {
            throw new ArgumentOutOfRangeException("ledNumber must be 1 or 2 if allLeds is false");
         }
         ValidateLatchAddress(address, allAddresses);
         Payload = $"PBL {(allAddresses ? "ALL" : address.ToString())} {(allLeds ? "ALL" : ledNumber.ToString())} {SetLedStateCommand.LedStateToCommandString(state)}";
      }
   }
}
