using System.Linq;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using Common;
using ToolControlHardware.Batteries;

namespace GuiShared.Device.Hardware.Mocks
{
    public class BcbBatterySystemSimulatorVM : AbstractBatterySystemSimulatorVM
    {
        public BcbBatterySystemSimulatorVM(IDeviceInfoBase info, BatteryControlConfig initialConfig, bool supportsBatterySystemReset = true) : base(info, initialConfig, supportsBatterySystemReset)
        { }

        protected override void UpdateBatteryStatus_SpecificHardware(bool updateChargeLevels)
        {
            // The external charger flags are computed before any per-battery status update so that
            // every battery sees the same flags.
            mBatteryChargerDisabledFlags = BehaviorMock.DetermineExternalChargerDisables(Batteries.ToList(), AC_PluggedIn, mBatteryEjectModeActive);

            //update both batteries to insert or remove disabled state
            foreach (var batt in Batteries)
            {
                // UPS batteries are never marked charger-disabled; only external slots are checked
                // against the flags.
                batt.ChargerStatusChanged(AC_PluggedIn, false, !batt.Battery.UpsSlot && mBatteryChargerDisabledFlags.IsExternalBatteryDisabled(batt.Battery.Slot));
            }
            if (updateChargeLevels)
            {
                //update batteries to charge / discharge, but batteries which are in external config and are second in line to discharge should not update
                var batteries = Batteries.ToList();
                // With no discharging batteries the maximum is 0, so nothing gets discharge
                // permission.
                var maxDischargingBatteryCharge = batteries.Where(b => b.Battery.BatteryState == BatteryState.Discharging).DefaultIfEmpty(null).Max(b => b?.Battery.ChargeLevel ?? 0);
                // Only the discharging batteries holding the top charge level drain, and ties all
                // drain together.
                batteries.ForEach(batt => batt.UpdateChargeLevel(batt.Battery.BatteryState == BatteryState.Discharging && batt.Battery.ChargeLevel == maxDischargingBatteryCharge));
            }
        }
    }
}
