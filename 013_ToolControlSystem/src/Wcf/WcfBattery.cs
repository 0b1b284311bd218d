/*
 * Models one battery record exchanged over WCF: its slot and location, charge figures, state,
 * dates, temperature and status registers, plus voltage and current readings. Charge percentage,
 * temperature text and power are computed on each read from those fields rather than stored.
 * Changes to BatteryState go through a virtual hook that subclasses can override. Clone copies
 * every settable field into a new instance of a derived type. The manufacturing date can be parsed
 * from the leading digits of the serial number.
 */
using Common;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

using Log = Common.Log; // making my job easier.

namespace ToolControlSystem.Wcf
{
    #region Classes that represent records from the database
    [Serializable]
    [DataContract]
    public class WcfBattery : ILoggable
    {
        /// <summary>
        /// Backing field so the setter can compare the old and new state before calling the hook.
        /// </summary>
        private BatteryState mBatteryState;

        [ExcludeFromUpdateTest]
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public int Slot { get; set; }
        [DataMember]
        public bool UpsSlot { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int LocationId { get; set; }
        [DataMember]
        public int ChargeLevel { get; set; }
        [DataMember]
        public int ChargeCapacity { get; set; }
        [DataMember]
        public BatteryState BatteryState
        {
            get => mBatteryState;
            set
            {
                // The hook runs only on a real change; assigning the same state again does
                // nothing.
                if (mBatteryState != value)
                {
                    mBatteryState = value;
                    OnBatteryStateChanged(mBatteryState);
                }
            }
        }
        /// <summary>
        /// Empty here; a subclass overrides it to react when the state changes.
        /// </summary>
        protected virtual void OnBatteryStateChanged(BatteryState newState) { }
        [DataMember]
        public DateTime LastUpdatedTime { get; set; }
        [DataMember]
        public DateTime ManufacturingDate { get; set; }
        [DataMember]
        public double TemperatureDegF { get; set; }
        [DataMember]
        public int? ChargingStatus { get; set; }  /* BQ24735, basically instantaneous data - different on components A/B and C:E */
        [DataMember]
        public int? SafetyStatus { get; set; }    /* BQ27742, "sticky" data related to battery safety and gas-gauge states */

        #region Display-related properties
        /// <summary>
        /// Shows Fahrenheit and the Celsius conversion to one decimal, e.g. 98.6 gives "98.6°F
        /// (37.0°C)".
        /// </summary>
        public string TemperatureDisplay => $"{TemperatureDegF:0.0}°F ({(TemperatureDegF - 32) * 5.0 / 9.0:0.0}°C)";
        #endregion

        #region Computed properties
        public int ChargePercentage
        {
            get
            {
                // Integer division truncates, so a ChargeLevel of 1999 with a capacity of 2000
                // gives 99, not 100. Zero capacity or an absent battery yields 0 instead of
                // dividing.
                if (ChargeCapacity != 0 && BatteryState.IsBatteryPresent())
                    return (ChargeLevel * 100) / ChargeCapacity;
                return 0;
            }
        }
        #endregion

        #region Voltage and current
        /// <summary>
        /// Voltage in milli volts.
        /// </summary>
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public int Voltage { get; set; }
        /// <summary>
        /// Current in milli amps; may be positive or negative.
        /// </summary>
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public int Current { get; set; }
        /// <summary>
        /// Power in milli watts (derived from voltage and current).
        /// </summary>
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public double Power => Math.Abs(Current) * Voltage / 1000.0;
        #endregion

        /// <summary>
        /// Extracts the manufacturing date from the serial number.
        /// Returns null, if the date cannot be parsed.
        /// </summary>
        public DateTime? ExtractManufacturingDateFromSerialNumber()
        {
            return ExtractManufacturingDateFromSerialNumber(SerialNumber);
        }

        public static DateTime? ExtractManufacturingDateFromSerialNumber(string serialNumber)
        {
            if (serialNumber != null)
            {
                try
                {
                    // Reads the first eight characters as yyyyMMdd, e.g. a serial starting
                    // "20190315" gives 15 March 2019.
                    int y = int.Parse(serialNumber.Substring(0, 4));
                    int m = int.Parse(serialNumber.Substring(4, 2));
                    int d = int.Parse(serialNumber.Substring(6, 2));
                    return new DateTime(y, m, d);
                }
                catch (Exception e)
                {
                    // A string shorter than eight characters, non-digit text or an impossible date
                    // such as month 13 throws inside the try; the error is logged and the method
                    // returns null instead of throwing.
                    Log.Write($"Unable to parse date from serial number ({serialNumber}): {e}");
                }
            }

            return null;
        }

        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SerialNumber = " + SerialNumber + "; ");
            sb.Append($"{nameof(Slot)} = {Slot}; ");
            sb.Append($"{nameof(UpsSlot)} = {UpsSlot}; ");
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(ChargeLevel)} = {ChargeLevel}; ");
            sb.Append($"{nameof(ChargeCapacity)} = {ChargeCapacity}; ");
            sb.Append($"{nameof(BatteryState)} = {BatteryState}; ");
            sb.Append($"{nameof(LastUpdatedTime)} = {LastUpdatedTime}; ");
            // Invariant culture keeps this date text the same whatever the machine's regional
            // settings.
            sb.Append("ManufacturingDate = " + ManufacturingDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "; ");
            sb.Append($"{nameof(TemperatureDegF)} = {TemperatureDegF:0.0}; ");
            // Status registers print in hex; a null value leaves nothing after the "=".
            sb.Append("SafetyStatus = " + SafetyStatus?.ToString("X") + "; ");
            sb.Append("ChargingStatus = " + ChargingStatus?.ToString("X") + "; ");
            sb.Append($"{nameof(Voltage)} = {Voltage} mV; ");
            sb.Append($"{nameof(Current)} = {Current} mA; ");
            // Power uses the absolute current, so 12000 mV at -500 mA logs 6000.0 whatever the
            // current's sign.
            sb.Append($"Watts = {Power:0.0} mW; ");

            return sb.ToString();
        }

        public T Clone<T>() where T : WcfBattery, new()
        {
            // The new() constraint lets this build any derived type. Because BatteryState is
            // assigned through its setter, a derived type's OnBatteryStateChanged may run on the
            // copy when the value differs from the default. Power and the display values are
            // computed, so they are not copied.
            return new T
            {
                BatteryState = this.BatteryState,
                TemperatureDegF = this.TemperatureDegF,
                ChargeLevel = this.ChargeLevel,
                ChargeCapacity = this.ChargeCapacity,
                ManufacturingDate = this.ManufacturingDate,
                SerialNumber = this.SerialNumber,
                LastUpdatedTime = this.LastUpdatedTime,
                Slot = this.Slot,
                UpsSlot = this.UpsSlot,
                LocationId = this.LocationId,
                ChargingStatus = this.ChargingStatus,
                SafetyStatus = this.SafetyStatus,
                Voltage = this.Voltage,
                Current = this.Current,
            };
        }
    }
    #endregion
}
