using System;

namespace ToolControlHardware.Batteries
{
    public class ATC_Batt_2_04850A
    {
        /// <summary>
        /// Only the two undervoltage bits are named; other bits in the register are not decoded.
        /// </summary>
        [Flags]
        public enum SafetyStatusFlags
        {
            CellUndervoltageCondition = 0x80,
            PackUndervoltageCondition = 0x200
        }


        /// <summary>
        /// Only the fast-charge timeout bit is tested by HasChargeError.
        /// </summary>
        [Flags]
        public enum ChargingStatusFlags
        {
            FastChargeTimeoutFault = 0x10
        }


        public enum Commands
        {
            ManufacturerAccess = 0x00, //word 
            /// <summary>
            /// Units as reported by the battery; for example, a raw temperature of 2981 means 298.1
            /// K.
            /// </summary>
            Temperature = 0x08, //word (Kelvin - divide by 10)
            Voltage = 0x09, //word (millivolts)
            Current = 0x0a, //word (milliamps) 
            ChargeLevel = 0x0f, //word (MilliAmpHours)
            ChargeCapacity = 0x10, //word (MilliAmpHours)
            ManufactureDate = 0x1b, //word 
            SerialNumber = 0x1c,
            SafetyStatus = 0x51, //word bits - 1 = fault
            ChargingStatus = 0x55, //word bits - 1 = fault
        }
    }
}
