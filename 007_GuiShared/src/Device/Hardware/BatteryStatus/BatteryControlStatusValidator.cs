/*
 * Finds present batteries that share a serial number with another present battery in a different
 * slot or slot kind. It returns one error for each affected battery and, when there are any
 * errors, puts a log text into details.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
   public static class BatteryControlStatusValidator
   {
      public static List<ValidationError> Validate(this BatteryControlStatus status, out string details)
      {
         var errors = new List<ValidationError>();
         var statuses = status.ValidBatteryStatuses.Where(b => b.BatteryState.IsBatteryPresent()).ToList();
         foreach (var bat in statuses)
         {
            // Each battery of a conflicting pair gets its own error. If slots 1 and 3 report the
            // same serial, both produce an entry, and each names the other as the conflict.
            var conflict = statuses.FirstOrDefault(cb => (cb.Slot != bat.Slot || cb.UpsSlot != bat.UpsSlot) && cb.SerialNumber == bat.SerialNumber);
            if (conflict != null)
            {
               var desc = string.Empty;
               if (bat.UpsSlot)
               {
                  desc += $"Item is UPS {bat.Slot};";
               }
               if (conflict.UpsSlot)
               {
                  desc += $"Conflict owner is UPS {conflict.Slot};";
               }

               errors.Add(new ValidationError(bat.Slot, FieldTypes.BatterySerialNumber, conflict.Slot, bat.SerialNumber, desc));
            }
         }
         details = null;
         if (errors.Count != 0)
         {
            details = $"INVALID BATTERY STATUS:{System.Environment.NewLine}" +
                      $"{status.LogInfo(null)}{System.Environment.NewLine}" +
                      $"{string.Join(System.Environment.NewLine, errors.Select(e => e.LogInfo()))}";
         }
         return errors;
      }
   }
}
