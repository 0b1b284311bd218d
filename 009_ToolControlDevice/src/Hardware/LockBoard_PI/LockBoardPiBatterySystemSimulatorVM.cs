using System;
using System.Linq;
using GuiShared;
using GuiShared.Device.Hardware.Mocks;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockBoard_PI
{
    /// <summary>
    /// Battery-system simulator for the toolbox HAL mock on a Pi lock board. Unlike the BCB
    /// simulator there are no external-charger disable rules: every battery sees the AC state and
    /// its slot's power-not-good flag, chargers are never disabled, and on a charge update only
    /// the discharging batteries holding the top charge level drain (the same one-at-a-time
    /// discharge the BCB simulator uses).
    /// </summary>
    public class LockBoardPiBatterySystemSimulatorVM : AbstractBatterySystemSimulatorVM
    {
        public LockBoardPiBatterySystemSimulatorVM(IDeviceInfoBase info, BatteryControlConfig initialConfig, bool supportsBatterySystemReset = false)
            : base(info, initialConfig, supportsBatterySystemReset)
        { }

        protected override void UpdateBatteryStatus_SpecificHardware(bool updateChargeLevels)
        {
            foreach (var batt in Batteries)
            {
                // Flag 0 belongs to the UPS; external slots use flags 1-3.
                var flagIndex = batt.Battery.UpsSlot ? 0 : Math.Max(1, Math.Min(mPwrNotGood.Length - 1, batt.Battery.Slot));
                batt.ChargerStatusChanged(AC_PluggedIn, mPwrNotGood[flagIndex], false);
            }

            if (updateChargeLevels)
            {
                var batteries = Batteries.ToList();
                var maxDischargingBatteryCharge = batteries.Where(b => b.Battery.BatteryState == BatteryState.Discharging)
                    .DefaultIfEmpty(null).Max(b => b?.Battery.ChargeLevel ?? 0);
                batteries.ForEach(batt => batt.UpdateChargeLevel(batt.Battery.BatteryState == BatteryState.Discharging
                                                                 && batt.Battery.ChargeLevel == maxDischargingBatteryCharge));
            }
        }
    }
}
