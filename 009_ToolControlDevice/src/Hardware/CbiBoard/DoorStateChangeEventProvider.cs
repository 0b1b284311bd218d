using System;
using System.Text;
using ToolControlDevice.Hardware.LockerHub;

namespace ToolControlDevice.Hardware.CbiBoard
{
   /// <summary>
   /// Handles CBI door state change event notifications from the firmware
   /// These messages start with <Door and do not terminate with a carriage return
   /// These can interleave at any point with edit/inventory responses so we need to make
   /// sure they are handled separately and not get confused with an inventory response byte stream.
   /// If it starts with <Door, we check it and then clear it out of the response.
   /// </summary>
   public class DoorStateChangeEventProvider: IFxDoorStateChangeProvider
   {
      // bool: DoorOpen. Cabinet implementation requires the "DoorOpen" bool
      public event Action<int, bool> DoorStateChangedEvent;

      /// <summary>
      /// Parses door notifications such as "&lt;Door Open Latch 2&gt;" and raises
      /// DoorStateChangedEvent with the latch number and whether the door is open.
      /// </summary>
      public DoorStateChangeEventProvider()
      {
      }

      public void CheckResponseForDoorStateChanged(byte[] payload)
      {
         // all door events will start with <Door and end with > with a space between words. Right now we don't expect
         // any trailing responses (ie <Latch XX>).
         // should look like "<Door Open Latch 2>" ended with a newline (not carriage return)
         var response = Encoding.ASCII.GetString(payload).Trim();
         // Anything else, and any other word count, is ignored without logging.
         if (response.StartsWith("<Door"))
         {
            var words = response.Split(' ');
            // Door words other than Open or Closed raise no event.
            if (words.Length == 4 && words[2] == "Latch" && int.TryParse(words[3].TrimEnd('>'), out var latchNo))
            {
               if (words[1] == "Open")
               {
                  DoorStateChangedEvent?.Invoke(latchNo, true);
               }
               else if (words[1] == "Closed")
               {
                  DoorStateChangedEvent?.Invoke(latchNo, false);
               }
            }
         }
      }
   }
}
