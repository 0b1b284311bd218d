/*
 * Decides from a battery control status whether to shut down on battery power and whether the
 * shutdown is critical. It returns a (shutdown, critical) pair, or null when no decision applies.
 * ShutdownCheck combines the UPS check with the external battery check. Each enum holds thresholds
 * for one measure: ExternalBatteryChargeMax, the UPS usable charge percentage, or remaining
 * double-UPS minutes.
 */
using System.Linq;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
   public static class BatteryShutdownConstants
   {
      public enum ExternalBatteryLevels
      {
         Warning = 2100,
         CriticalWarning = 1500,
         Shutdown = 1200,
         CriticalShutdown = 800
      }

      public enum UPSBatteryPercentageLevels
      {
         StatusLow = 75,
         StatusCritical = 50,
         Shutdown = 40,
         CriticalShutdown = 25
      }
      public enum DoubleUpsTimeThresholds
      {
         StatusLow = 75,
         StatusCritical = 45,
         Shutdown = 15,
         CriticalShutdown = 8,
      }

      public static (bool shutdown, bool critical)? ShutdownCheck(this BatteryControlStatus status)
      {
         if (status.AC_Present)
         {
            return (false, false);
         }

         // All is also true for an empty list, so with no battery entries and an external maximum
         // of 0 the result is null.
         if (status.BatteryStatuses.All(bs => bs.UpsSlot && bs.ChargeLevel == 0) && status.ExternalBatteryChargeMax == 0)
         {
            return null;
         }

         var shutdownUps = UpsBatteryShutdownCheck(status);

         // While the UPS charge error can be cleared by discharging, external batteries are
         // ignored. Otherwise the external result wins whenever external batteries exist.
         if (status.CanClearUpsChargeErrorByDischarging())
         {
            return shutdownUps;
         }

         return status.ExternalBatteryShutdownCheck() ?? shutdownUps;
      }

      internal static (bool shutdown, bool critical)? ExternalBatteryShutdownCheck(this BatteryControlStatus status)
      {
         if (!status.HasExternalBatteries)
         {
            return null;
         }

         if (status.ExternalBatteryChargeMax < (int)ExternalBatteryLevels.CriticalShutdown)
         {
            return (true, true);
         }

         // In some cases, it's possible for us to start a rotation off immediately after charging a battery
         // that has a high voltage but cannot source charge to the tool.  If we're talking to this battery,
         // don't panic this early.
         if (status.ExternalBatteryHasRecoverableChargeError)
         {
            return (false, false);
         }

         // Example: a maximum of 1000 is not below 800 but is below 1200, giving (true, false),
         // while 700 gives (true, true).
         return (status.ExternalBatteryChargeMax < (int)ExternalBatteryLevels.Shutdown, false);
      }

      internal static (bool shutdown, bool critical) UpsBatteryShutdownCheck(this BatteryControlStatus status)
      {
         if (!status.HasUps)
         {
            return (false, false);
         }

         var isDoubleUPSConfig = status.Config == BatteryControlConfig.Double_UPS_Only;
         var ups = isDoubleUPSConfig ? BatteryStatusMonitor.CalculateRemainingUpsBatteryPowerMinutes(status) : status.UPS_Battery.UsableChargePercentage;

         var criticalShutdownLevel = isDoubleUPSConfig ?
            (int)DoubleUpsTimeThresholds.CriticalShutdown :
            (int)UPSBatteryPercentageLevels.CriticalShutdown;

         if (ups < criticalShutdownLevel)
         {
            return (true, true);
         }

         // The critical level is checked first, so a clearable UPS charge error only suppresses
         // the non-critical shutdown. With double UPS, 10 minutes is above 8 but below 15 and
         // gives (true, false).
         if (status.CanClearUpsChargeErrorByDischarging())
         {
            return (false, false);
         }

         var shutdownLevel = isDoubleUPSConfig ?
            (int)DoubleUpsTimeThresholds.Shutdown :
            (int)UPSBatteryPercentageLevels.Shutdown;
         return (ups < shutdownLevel, false);
      }
   }
}
