/*
 * Builds "LED <n|ALL> <1|2> <code>" to set one LED on a latch or on all latches, using the
 * three-letter state codes from LedStateToCommandString. The constructor rejects all-LED mode, LED
 * numbers other than 1 or 2, and the NoChange state before building the payload.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CbiBoard;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
   /// <summary>
   /// Sets the LED state of one or both LEDs on a given Latch address, or all addresses.
   /// </summary>
   public class SetLedStateCommand: AbstractDralaNixCommandProvider
   {
      /// <summary>
      /// SetPushButtonLedModeCommand uses this as well. NoChange maps to "NOP", and any value
      /// without a case throws NotImplementedException.
      /// </summary>
      public static string LedStateToCommandString(LedStatesDralaNix ledState)
      {
         switch (ledState)
         {
            case LedStatesDralaNix.NoChange:
               return "NOP";
            case LedStatesDralaNix.Off:
               return "OFF";
            case LedStatesDralaNix.GreenSolid:
               return "GON";
            case LedStatesDralaNix.RedSolid:
               return "RON";
            case LedStatesDralaNix.AmberSolid:
               return "AON";
            case LedStatesDralaNix.GreenFastBlink:
               return "GFB";
            case LedStatesDralaNix.RedFastBlink:
               return "RFB";
            case LedStatesDralaNix.AmberFastBlink:
               return "AFB";
            case LedStatesDralaNix.GreenSlowBlink:
               return "GSB";
            case LedStatesDralaNix.RedSlowBlink:
               return "RSB";
            case LedStatesDralaNix.AmberSlowBlink:
               return "ASB";
            default:
               throw new NotImplementedException(ledState.ToString());
         }
      }
      public int         Address   { get; }
      public int         LedNumber { get; }
      public LedStatesDralaNix LedState { get; }
      public bool        AllAddresses { get; }
      public bool        AllLeds      { get; }
      public SetLedStateCommand(int address, int ledNumber, LedStatesDralaNix state, Action<CommandResults> callback, bool allAddresses = false, bool allLeds = false) : base(callback, false, false, true, 8000)
      {
         // A true allLeds is rejected before anything else, whatever the other arguments are.
         if (allLeds)
         {
            throw new NotSupportedException("Firmware does not support ALL mode for LED bulb value");
         }
         // With allLeds false, only 1 or 2 is accepted. For example, 0 or 3 throws
         // ArgumentOutOfRangeException.
         if (!allLeds && ledNumber != 1 && ledNumber != 2)
         {
            throw new ArgumentOutOfRangeException("ledNumber must be 1 or 2 if allLeds is false");
         }

         if (state == LedStatesDralaNix.NoChange)
         {
            throw new ArgumentException("NoChange is not a valid led state");
         }
         ValidateLatchAddress(address, allAddresses);
         AllAddresses = allAddresses;
         // In all-addresses mode the stored Address is -1, whatever was passed in.
         Address = allAddresses ? -1 : address;
         AllLeds = allLeds;
         LedNumber = ledNumber;
         LedState = state;
         // Example: address 4, LED 2 and RedFastBlink give "LED 4 2 RFB". With allAddresses the
         // payload is "LED ALL 2 RFB".
         Payload = $"LED {(allAddresses ? "ALL" : address.ToString())} {(allLeds ? "ALL" : ledNumber.ToString())} {LedStateToCommandString(state)}";
      }
   }
}
