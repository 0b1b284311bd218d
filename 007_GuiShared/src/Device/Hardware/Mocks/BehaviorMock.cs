using ToolControlHardware.Batteries;
using System.Linq;
using System.Collections.Generic;

namespace GuiShared.Device.Hardware.Mocks
{
    /// <summary>
    /// Simplified model of which external chargers the hardware disables when running on battery.
    /// </summary>
    public static class BehaviorMock
    {
        /**
         * Orderting is an issue with external battery. The external battery will orders charge lvl largest to smallest, select 2 batteries, check if they are >80%, 
         * if they are, move then to the back of the list, take the next pair
         * This is a simplified implementation of that process
         * **/
        public static BatteryChargerDisabledFlags DetermineExternalChargerDisables(List<BatterySimulatorVM> batteriesExternal, bool acPresent, bool batteryEjectMode)
        {
            // With AC present or eject mode active, no charger is disabled.
            if (batteryEjectMode || acPresent)
                return BatteryChargerDisabledFlags.None;
            else
            {
                var disabledChargerFlags = BatteryChargerDisabledFlags.None;
                var nTotalValidBatteries = 0;

                //Individually, charger is disabled if ALL the batteries are > 80%
                var flags = Enumerable.Range(0, BatteryConstants.NUMBER_EXTERNAL_CHARGER_CIRCUITS)
                                      .Select(chgIdx => (chgIdx: chgIdx, batteries: batteriesExternal.Skip(chgIdx * 2)
                                                                                               .Take(2)
                                                                                               .Where(b => b.ChargeLevel > BatteryConstants.MINIMUM_CHARGE_LEVEL_FOR_OPERATION).ToList()))
                                      .Select(x => (flag: BatteryChargerDisabledFlagsExtensions.GetFlagForChargerIndex(x.chgIdx + 1), chargeLevel: x.batteries.Select(b => b.ChargeLevel).DefaultIfEmpty(0).Sum(), batteryCnt:x.batteries.Count))
                                      .OrderBy(x => x.chargeLevel).ToList();

                flags.ForEach(x =>
                {

                    //HC ONLY SUPPORT 2 BATTERIES EXTERNALLY CHARGED ATM
                    if (nTotalValidBatteries >= 2)
                        disabledChargerFlags |= x.flag;
                    else
                    {
                        // The flag check stops counting for a charger whose flag has already been
                        // set.
                        if(!disabledChargerFlags.HasFlag(x.flag))
                            nTotalValidBatteries += x.batteryCnt;
                    }
                });

                return disabledChargerFlags;
            }
        }
    }
}
