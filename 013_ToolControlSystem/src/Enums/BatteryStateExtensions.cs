/*
 * Maps each BatteryState to four independent yes/no answers: whether discharge is allowed, whether
 * the unit counts as powered off, whether a battery is present, and whether a power fault is
 * recorded. Each method is a stand-alone switch with no shared state, so they can be called in any
 * order. Each one throws NotImplementedException for any value it does not list, so a new enum
 * member has to be added to all four switches.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class BatteryStateExtensions
    {
        public static bool CanDischarge(this BatteryState batteryState, bool powerNotGood)
        {
            switch (batteryState)
            {
                case BatteryState.Connected:
                case BatteryState.Charging:
                case BatteryState.Discharging:
                case BatteryState.Idle:
                    // The four present, fault-free states allow discharge only while powerNotGood
                    // is false; for example, Charging with powerNotGood set to true returns false.
                    if (powerNotGood)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                // With no battery or with a fault, powerNotGood is ignored and the answer is
                // always false.
                case BatteryState.Disconnected:
                case BatteryState.PowerFault:
                case BatteryState.PowerFaultDisconnected:
                    return false;

                default:
                    throw new NotImplementedException(batteryState.ToString());
            }
        }

        public static bool IsPoweredOff(this BatteryState batteryState)
        {
            switch (batteryState)
            {
                case BatteryState.Connected:
                case BatteryState.Charging:
                case BatteryState.Discharging:
                    return false;
                // Idle counts as powered off here, yet CanDischarge still allows discharge from it
                // and IsBatteryPresent still reports it present.
                case BatteryState.Idle:
                case BatteryState.Disconnected:
                case BatteryState.PowerFault:
                case BatteryState.PowerFaultDisconnected:
                    return true;
                default:
                    throw new NotImplementedException(batteryState.ToString());
            }
        }

        public static bool IsBatteryPresent(this BatteryState batteryState)
        {
            switch (batteryState)
            {
                case BatteryState.Connected:
                case BatteryState.Charging:
                case BatteryState.Discharging:
                case BatteryState.Idle:
                // A plain PowerFault still counts as present; only PowerFaultDisconnected combines
                // a fault with absence.
                case BatteryState.PowerFault:
                    return true;
                case BatteryState.Disconnected:
                case BatteryState.PowerFaultDisconnected:
                    return false;
                default:
                    throw new NotImplementedException(batteryState.ToString());
            }
        }

        public static bool HasPowerFault(this BatteryState batteryState)
        {
            switch (batteryState)
            {
                case BatteryState.Connected:
                case BatteryState.Charging:
                case BatteryState.Discharging:
                case BatteryState.Idle:
                case BatteryState.Disconnected:
                    return false;
                // A fault is reported whether or not the battery is still connected.
                case BatteryState.PowerFault:
                case BatteryState.PowerFaultDisconnected:
                    return true;
                default:
                    throw new NotImplementedException(batteryState.ToString());
            }
        }
    }
}
