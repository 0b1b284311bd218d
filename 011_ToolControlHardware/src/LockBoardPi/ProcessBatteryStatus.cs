/*
 * Decides which external charger circuits to disable. It returns early with None or All in a fixed
 * order of checks. Only when no early check applies does it rank the circuits and disable those
 * that come after the first circuits that already supply two usable batteries.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Batteries;

namespace ToolControlHardware.LockBoardPi
{
    public static class ProcessBatteryStatus
    {
        public static BatteryChargerDisabledFlags DetermineExternalChargerDisables(bool upsChargerPowerNotGood, IBattery upsBattery, bool[] externalChargersPowerNotGood, List<IBattery> batteriesExternal, bool acPresent, bool batteryEjectMode)
        {
            var externalBatteriesInBootMode = batteriesExternal.Any(b => b.CanClearChargeErrorByDischarging(true));

            // Eject mode, AC power or a UPS charger whose power is not good keeps every external
            // charger enabled; past this point upsChargerPowerNotGood is false, so the later
            // checks on it always pass.
            if (batteryEjectMode || acPresent || upsChargerPowerNotGood)
            {
                return BatteryChargerDisabledFlags.None;
            }
            
            if (upsBattery.CanClearChargeErrorByDischarging(!upsChargerPowerNotGood))
            {
                return BatteryChargerDisabledFlags.All;
            }

            if(!externalBatteriesInBootMode && !upsChargerPowerNotGood && upsBattery.ChargePercentage > BatteryConstants.REGULAR_DISCHARGE_TARGET_PERCENTAGE)
            {
                return BatteryChargerDisabledFlags.All;
            }

            if(!externalBatteriesInBootMode && batteriesExternal.Any(b => b.ChargePercentage > BatteryConstants.REGULAR_DISCHARGE_TARGET_PERCENTAGE))
            {
                return BatteryChargerDisabledFlags.None;
            }
            
            var disabledChargerFlags = BatteryChargerDisabledFlags.None;
            var nTotalValidBatteries = 0;
            var batteryValuesAndDisableData = Enumerable.Range(0, BatteryConstants.NUMBER_EXTERNAL_CHARGER_CIRCUITS).Select(chgIdx =>
            {
                // Batteries are grouped two per circuit in list order, and only those above the
                // minimum operating charge count. Circuits without a boot-mode battery get 10000
                // and so sort after circuits with one, then by lower total charge.
                var chgBatts = batteriesExternal.Skip(chgIdx * 2).Take(2).Where(b => b.ChargeLevel > BatteryConstants.MINIMUM_CHARGE_LEVEL_FOR_OPERATION).ToList();
                return (flag: (chgIdx + 1).GetFlagForChargerIndex(), notOk: externalChargersPowerNotGood[chgIdx],
                    chargeLevelSum: chgBatts.Select(b => b.ChargeLevel).DefaultIfEmpty().Sum(),
                    countBattsOk: chgBatts.Count, minBattInBootMode: chgBatts.Where(b => b.CanClearChargeErrorByDischarging(true)).Select(b => b.ChargeLevel).DefaultIfEmpty(10000).Min());
            }).OrderBy(x => x.minBattInBootMode).ThenBy(x => x.chargeLevelSum).ToList();

            // Example: sorted circuits with 1, 2 and 2 usable batteries and good power give totals
            // of 1 and then 3, so only the third is disabled; a circuit whose power is not good
            // adds nothing.
            batteryValuesAndDisableData.ForEach(x =>
            {
                if(nTotalValidBatteries >= 2)
                {
                    disabledChargerFlags |= x.flag;
                }
                else if (!disabledChargerFlags.HasFlag(x.flag) && !x.notOk)
                {
                    nTotalValidBatteries += x.countBattsOk;
                }
            });
            return disabledChargerFlags;
        }
    }
}
