/*
 * Holds one snapshot of a battery control board's state: an eight-entry BatteryDisplay array, with
 * UPS slots 1–2 at indices 0–1 and external slots 1–6 at indices 2–7, plus AC presence,
 * charger-disabled flags, four power-not-good flags, a firmware version and a clock register. Each
 * constructor fills the array from the config, from a clone, or from a supplied battery list, then
 * calls Refresh to derive the cached summary properties. ExtractFromHealthPayload decodes a health
 * packet (one peripheral id byte, then three-byte code/value records) into the array and the
 * shared fields. It calls Refresh only when the id is BatteryControlBoard. LogInfo and
 * LogInfoShort format the state as text, and HasLoggableChange compares two snapshots.
 */
using Common;
using Database.Validators;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControlHardware.Communication.Commands.BatteryControlStatusFlags;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    /// <summary>
    /// The instance is mutable, and the cached summary properties go stale after direct edits to
    /// BatteryStatuses. Refresh is private and runs only from the constructor chain and from
    /// ExtractFromHealthPayload for board packets.
    /// </summary>
    public class BatteryControlStatus
    {
        /// <summary>
        /// Code throughout this class indexes this array as 0–7 by position, so its order is fixed:
        /// the two UPS slots first, then the six external slots.
        /// </summary>
        public BatteryDisplay[] BatteryStatuses { get; }

        /// <summary>
        /// These are the entries for which WcfBatteryValidator.Validate returns no messages. The
        /// list is rebuilt on every Refresh.
        /// </summary>
        public List<BatteryDisplay> ValidBatteryStatuses { get; private set; }

        /// <summary>
        /// UPS slot 1 always sits at index 0 because InitializeBatteryStatuses emits the UPS slots
        /// first.
        /// </summary>
        public BatteryDisplay UPS_Battery => this.BatteryStatuses[0];

        /// <summary>
        /// This is computed on each call from UPS-slot entries only.
        /// BatteryHasRecoverableChargeError, by contrast, is cached by Refresh and covers all eight
        /// entries.
        /// </summary>
        public bool CanClearUpsChargeErrorByDischarging()
        {
            return this.BatteryStatuses.Any(bs => bs.UpsSlot && bs.CanClearChargeErrorByDischarging);
        }

        /// <summary>
        /// Set by Refresh to true when any entry, UPS or external, can clear its charge error by
        /// discharging.
        /// </summary>
        public bool BatteryHasRecoverableChargeError { get; private set; }

        public bool ExternalBatteryHasRecoverableChargeError { get; private set; }

        /// <summary>
        /// Highest ChargePercentage among external entries that passed validation. DefaultIfEmpty
        /// makes Max return the element type's default instead of throwing when there are none.
        /// </summary>
        public int ExternalBatteryMaxChargePercentage { get; private set; }

        public string PowerNotGoodText { get; private set; }

        /// <summary>
        /// It reads only indices 0, 2, 4 and 6: UPS slot 1, then the first slot of each external
        /// pair that shares one PowerNotGood flag when StatusHigh is decoded. For example, if
        /// indices 2 and 6 are filtered as not good, the text becomes "PNG ERR: AC".
        /// </summary>
        private void UpdatePowerNotGoodText()
        {
            string pngStr = (BatteryStatuses[0].PowerNotGoodFiltered ? "U" : "") +
                          (BatteryStatuses[2].PowerNotGoodFiltered ? "A" : "") +
                          (BatteryStatuses[4].PowerNotGoodFiltered ? "B" : "") +
                          (BatteryStatuses[6].PowerNotGoodFiltered ? "C" : "");
            if (pngStr.Length > 0)
            {
                this.PowerNotGoodText = "PNG ERR: " + pngStr;
            }
            else
            {
                this.PowerNotGoodText = "";
            }
        }


        /// <summary>
        /// Fixed at construction from NumActiveUpsSlots, so it does not change when the payload
        /// changes.
        /// </summary>
        public bool HasUps { get; }

        // UPS can have 1 or 2 slots.
        public int NumActiveUpsSlots { get; }

        public bool HasExternalBatteries { get; }

        /// <summary>
        /// Written by StatusHigh records, by the clone constructor and by the battery-list
        /// constructor. The config-only constructor leaves it false.
        /// </summary>
        public bool AC_Present { get; private set; }

        /// <summary>
        /// Recomputed by Refresh. It is true when UPS slot 1 is discharging, reports an error, or
        /// is in a power-fault state.
        /// </summary>
        public bool ForceUpsShow { get; private set; }

        /// <summary>
        /// Every slot gets a fresh entry from the config. Charger flags are None and all four
        /// power-not-good flags are false.
        /// </summary>
        public BatteryControlStatus(BatteryControlConfig config) : this(config, null, BatteryChargerDisabledFlags.None, null)
        {
        }

        /// <summary>
        /// Each BatteryDisplay is cloned and PowerNotGood is copied with ToArray, so decoding into
        /// the copy does not write into the original's arrays. Refresh runs inside the chained
        /// constructor, before the three scalar fields below are copied; Refresh does not read
        /// them.
        /// </summary>
        public BatteryControlStatus(BatteryControlStatus clone)
            : this(clone.Config, clone.BatteryStatuses.Select(batt => batt.Clone()).ToArray(), clone.ChargerDisabled, clone.PowerNotGood.ToArray())
        {
            AC_Present = clone.AC_Present;
            FirmwareVersion = clone.FirmwareVersion;
            SystemClockRegister = clone.SystemClockRegister;
        }

        /// <summary>
        /// Slots with no matching entry in batteries get new default entries. A non-null
        /// powerNotGood array becomes this instance's PowerNotGood itself, so StatusHigh decoding
        /// writes into the caller's array and needs it to hold at least four elements.
        /// </summary>
        public BatteryControlStatus(IEnumerable<BatteryDisplay> batteries, bool pluggedInAc,
                                    BatteryControlConfig config, bool batteryEjectModeActive = false,
                                    BatteryChargerDisabledFlags chargerOffFlags = BatteryChargerDisabledFlags.None,
                                    bool[] powerNotGood = null) :
            this(config, InitializeBatteryStatuses(config, batteries), chargerOffFlags, powerNotGood)
        {
            AC_Present = pluggedInAc;
            FirmwareVersion = 0x12345678;
            SystemClockRegister = 0x5A5A5A5A;
            if (powerNotGood != null)
            {
                for (int i = 0; i < PowerNotGood.Length; i++)
                {
                    PowerNotGood[i] = powerNotGood[i];
                }
            }
        }

        /// <summary>
        /// The UPS slot count comes from the config: 2 with a second UPS slot, otherwise 1 with a
        /// UPS, otherwise 0. Refresh must run last because it reads BatteryStatuses.
        /// </summary>
        private BatteryControlStatus(BatteryControlConfig config, BatteryDisplay[] batteries, 
            BatteryChargerDisabledFlags chargerDisabled, bool[] powerNotGood)
        {
            this.Config = config;
            if (config.HasSecondUpsSlot())
            {
                NumActiveUpsSlots = 2;
            }
            else if (config.HasUPS())
            {
                NumActiveUpsSlots = 1;
            }
            else
            {
                NumActiveUpsSlots = 0;
            }

            this.HasUps = this.NumActiveUpsSlots > 0;
            this.HasExternalBatteries = config.HasExternalBatteries();

            // A null array means default entries are built for all eight slots from the config.
            this.BatteryStatuses = batteries ?? InitializeBatteryStatuses(config);
            this.ChargerDisabled = chargerDisabled;
            // Index 0 covers the UPS. Indices 1–3 each cover one pair of external slots, in the
            // order decoded from StatusHigh.
            this.PowerNotGood = powerNotGood ?? new bool[4];
            Refresh();
        }

        /// <summary>
        /// UPS slots 1–2 come first, then external slots 1–6. Each takes the first supplied entry
        /// with the matching UpsSlot and Slot, or a new entry. Duplicates after the first, and
        /// entries with other slot numbers, are dropped. For example, a list holding only external
        /// slot 3 puts it at index 4 (2 + 3 − 1), and the other seven entries are new.
        /// </summary>
        private static BatteryDisplay[] InitializeBatteryStatuses(BatteryControlConfig config, IEnumerable<BatteryDisplay> batteries = null)
        {
            return
                Enumerable.Range(1, 2).Select(slot =>
                    batteries?.FirstOrDefault(b => b.UpsSlot && b.Slot == slot) ??
                    (new BatteryDisplay(slot, isUps: true, systemConfig: config))).
                Concat(
                Enumerable.Range(1, 6).Select(slot =>
                    batteries?.FirstOrDefault(b => !b.UpsSlot && b.Slot == slot) ??
                    (new BatteryDisplay(slot, isUps: false, systemConfig: config)))).
                ToArray();
        }


        private void Refresh()
        {
            // An entry counts as valid only when the validator yields zero messages.
            ValidBatteryStatuses = BatteryStatuses.Where(b => WcfBatteryValidator.Validate(b).Count() == 0).ToList();
            // Entries are filtered once here, then reused for both the any-battery and the
            // external-only recoverable flags.
            var canClearViaDischarges = BatteryStatuses.Where(b => b.CanClearChargeErrorByDischarging).ToList();
            BatteryHasRecoverableChargeError = canClearViaDischarges.Any();
            ExternalBatteryHasRecoverableChargeError = canClearViaDischarges.Any(b => !b.UpsSlot);
            ExternalBatteryMaxChargePercentage = ValidBatteryStatuses.Where(b => !b.UpsSlot).Select(b => b.ChargePercentage).DefaultIfEmpty().Max();

            ForceUpsShow = BatteryStatuses[0].BatteryState == BatteryState.Discharging ||
                BatteryStatuses[0].HasError || BatteryStatuses[0].BatteryState.HasPowerFault();

            UpdatePowerNotGoodText();
        }


        /// <summary>
        /// Byte 0 is a peripheral id. Each following record is three bytes: a health code, then a
        /// 16-bit value sent low byte first. The payload must not be empty, since byte 0 is read
        /// unconditionally. Per-battery records update that battery's fields even for non-board
        /// ids, but the cached summary properties are refreshed only when the method returns true.
        /// </summary>
        public bool ExtractFromHealthPayload(byte[] payload)
        {
            int payloadIndex = 0;

            // Only the eight battery ids map to an array index. Every other id,
            // BatteryControlBoard included, gives -1.
            int BatteryPeripheralIdToBatteryIndex(PeripheralIds id)
            {
                switch (id)
                {
                    case PeripheralIds.BatteryUPS01:   return 0;
                    case PeripheralIds.BatteryUPS02:   return 1;
                    case PeripheralIds.Battery01: return 2;
                    case PeripheralIds.Battery02: return 3;
                    case PeripheralIds.Battery03: return 4;
                    case PeripheralIds.Battery04: return 5;
                    case PeripheralIds.Battery05: return 6;
                    case PeripheralIds.Battery06: return 7;
                    default:
                        return -1;
                }
            }

            PeripheralIds id = (PeripheralIds)payload[payloadIndex++];
            // battery stays null for non-battery ids. Per-battery codes are then logged and
            // skipped, while board-level codes are still applied.
            BatteryDisplay battery = BatteryPeripheralIdToBatteryIndex(id) is int index && index >= 0 && index < BatteryStatuses.Length ? BatteryStatuses[index] : null;
            if (battery != null) battery.LastUpdatedTime = DateTime.UtcNow;

            // A record is read only when three bytes remain after the index. For example, a
            // length-7 payload gives records at offsets 1 and 4. A length-8 payload leaves one
            // trailing byte, which the check after the loop logs.
            while (payloadIndex + 2 < payload.Length)
            {
                PeripheralHealthCodes healthCode = (PeripheralHealthCodes)payload[payloadIndex++];
                // C# evaluates operands left to right, so the low byte is read before the high
                // byte. Bytes 0x34 then 0x12 give 0x1234.
                ushort healthValue = (ushort)((payload[payloadIndex++] & 0xFF) | (payload[payloadIndex++] << 8));

                switch (healthCode)
                {
                    case PeripheralHealthCodes.FirmwareVersion:
                        {
                            this.FirmwareVersion = healthValue;
                            break;
                        }
                    case PeripheralHealthCodes.SystemClockRegister:
                        {
                            this.SystemClockRegister = healthValue;
                            break;
                        }
                    // Bits 0–5 give external slots 1–6 and bits 6–7 give UPS slots 1–2. Each shift
                    // moves the next battery's bits into the positions the helper reads, so
                    // battery k uses original bits k and k+8. For example, 0x0101 makes external
                    // slot 1 Discharging and every other slot Disconnected.
                    case PeripheralHealthCodes.StatusLow:
                        {
                            for(int i = 0; i < 6; i++)
                            {
                                BatteryStatuses[i + 2].BatteryState = HealthValueLsbitsToBatteryState(healthValue);
                                healthValue >>= 1;
                            }
                            for(int i = 0; i < 2; i++)
                            {
                                BatteryStatuses[i].BatteryState = HealthValueLsbitsToBatteryState(healthValue);
                                healthValue >>= 1;
                            }
                            break;
                        }

                    // Both UPS slots use PowerNotGood[0] and are never treated as charger-disabled
                    // here. Charger groups 1–3 and PowerNotGood[1]–[3] each cover one pair of
                    // external slots. A StatusLow record that follows in the same payload
                    // overwrites the Charging or Idle states set here.
                    case PeripheralHealthCodes.StatusHigh:
                        {
                            var flags = (BatteryControlStatusHighFlags)healthValue;
                            this.AC_Present = flags.HasFlag(BatteryControlStatusHighFlags.AC_PowerPresent);
                            this.ChargerDisabled = flags.ToBatteryChargerDisabledFlags();
                            this.PowerNotGood[0] = flags.HasFlag(BatteryControlStatusHighFlags.PowerNotGoodUPS);
                            this.PowerNotGood[1] = flags.HasFlag(BatteryControlStatusHighFlags.PowerNotGood01);
                            this.PowerNotGood[2] = flags.HasFlag(BatteryControlStatusHighFlags.PowerNotGood02);
                            this.PowerNotGood[3] = flags.HasFlag(BatteryControlStatusHighFlags.PowerNotGood03);
                            BatteryStatusUpdate(BatteryStatuses[0], BatteryControlStatusHighFlags.BatteryChargingUPS01, false, PowerNotGood[0]);
                            BatteryStatusUpdate(BatteryStatuses[1], BatteryControlStatusHighFlags.BatteryChargingUPS02, false, PowerNotGood[0]);
                            BatteryStatusUpdate(BatteryStatuses[2], BatteryControlStatusHighFlags.BatteryCharging01, ChargerDisabled.IsChargerDisabled(1), PowerNotGood[1]);
                            BatteryStatusUpdate(BatteryStatuses[3], BatteryControlStatusHighFlags.BatteryCharging02, ChargerDisabled.IsChargerDisabled(1), PowerNotGood[1]);
                            BatteryStatusUpdate(BatteryStatuses[4], BatteryControlStatusHighFlags.BatteryCharging03, ChargerDisabled.IsChargerDisabled(2), PowerNotGood[2]);
                            BatteryStatusUpdate(BatteryStatuses[5], BatteryControlStatusHighFlags.BatteryCharging04, ChargerDisabled.IsChargerDisabled(2), PowerNotGood[2]);
                            BatteryStatusUpdate(BatteryStatuses[6], BatteryControlStatusHighFlags.BatteryCharging05, ChargerDisabled.IsChargerDisabled(3), PowerNotGood[3]);
                            BatteryStatusUpdate(BatteryStatuses[7], BatteryControlStatusHighFlags.BatteryCharging06, ChargerDisabled.IsChargerDisabled(3), PowerNotGood[3]);

                            // If UpdatePowerNotGoodState returns true, the flags leave this
                            // battery's state alone. Otherwise a set charging flag marks it
                            // Charging, and a disabled charger drops a present battery to Idle.
                            void BatteryStatusUpdate(BatteryDisplay battery, BatteryControlStatusHighFlags flag, bool chargerDisabled, bool powerNotGood)
                            {
                                if (!battery.UpdatePowerNotGoodState(powerNotGood))
                                {
                                    if (flags.HasFlag(flag))
                                    {
                                        battery.BatteryState = BatteryState.Charging;
                                    }
                                    else if (chargerDisabled && battery.BatteryState.IsBatteryPresent())
                                    {
                                        battery.BatteryState = BatteryState.Idle;
                                    }
                                }
                            }
                            break;
                        }

                    // The value is in tenths of a kelvin. For example, 2982 gives 298.2 K, which
                    // is 25.05 °C and then 77.09 °F.
                    case PeripheralHealthCodes.Temperature:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                // Here continue moves straight to the next record, which has the
                                // same effect as break because nothing follows the switch inside
                                // the loop.
                                continue;
                            }

                            var temp = healthValue / 10.0;
                            // convert from kelvin to °F
                            battery.TemperatureDegF = ((temp - 273.15) * 9 / 5) + 32;
                            break;
                        }

                    case PeripheralHealthCodes.ChargeLevel:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            battery.ChargeLevel = healthValue;
                            break;
                        }

                    case PeripheralHealthCodes.ChargeCapacity:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            battery.ChargeCapacity = healthValue;
                            break;
                        }

                    case PeripheralHealthCodes.SafetyStatus:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            battery.UpdateSafetyStatus(healthValue);
                            break;
                        }

                    case PeripheralHealthCodes.ChargingStatus:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            battery.UpdateChargingStatus(healthValue);
                            break;
                        }

                    case PeripheralHealthCodes.BatteryVoltage:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            battery.Voltage = healthValue;
                            break;
                        }

                    case PeripheralHealthCodes.BatteryCurrent:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            // This reinterprets the 16-bit value as signed two's complement. 65535
                            // becomes -1 and 32768 becomes -32768.
                            int current = (healthValue > 32767 ? healthValue - 65536 : healthValue);
                            battery.Current = current;
                            break;
                        }
                    case PeripheralHealthCodes.ManufactureDate:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            // The value is packed as bits 0–4 day, bits 5–8 month and bits 9–15
                            // years after 1980.
                            int day = healthValue & 0x1F;
                            int month = (healthValue >> 5) & 0xF;
                            int year = (healthValue >> 9) + 1980;
                            DateTime date;

                            // A packed value that forms no real date makes the constructor throw.
                            // For example, 0 decodes to day 0, month 0, so the fixed fallback date
                            // is used and the raw fields are logged.
                            try
                            {
                                date = new DateTime(year, month, day);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                date = new DateTime(1999, 12, 31);
                                Log.Write(Log.Type.Error, $"Invalid battery date recorded {healthValue} year {year} month {month} day {day}");
                            }

                            battery.UpdateManufacturingDate(date);
                            break;
                        }
                    case PeripheralHealthCodes.SerialNumber:
                        {
                            if (battery == null)
                            {
                                LogUnexpectedHealthCode(healthCode, healthValue);
                                continue;
                            }

                            // The serial is the battery's ManufacturingDate as yyyyMMdd, then
                            // "xx", then the value padded to five digits; 42 becomes "xx00042"
                            // after the date. The date part is only current if a ManufactureDate
                            // record came earlier in this or a previous payload.
                            battery.UpdateSerialNumber($"{battery.ManufacturingDate:yyyyMMdd}xx{healthValue:D5}");
                            break;
                        }

                }
            }
            // Fewer than three leftover bytes cannot form a record. They are logged as
            // dash-separated hex.
            if (payloadIndex != payload.Length)
            {
                Log.Write(Log.Type.Error, $"Unexpected end of payload, index was {payloadIndex} payload length was {payload.Length} remainder was {String.Join("-", payload.Skip(payloadIndex).Select(p => p.ToString("X2")))}");
            }

            // signals that this was actually a health packet. Sometimes we get a weird zero-length health packet, so we want to ignore those.
            if (id == PeripheralIds.BatteryControlBoard)
            {
                // The summary properties and PowerNotGoodText are recomputed only for board
                // packets, after all records have been applied.
                Refresh();
                return true;
            }

            return false;
        }

        private void LogUnexpectedHealthCode(PeripheralHealthCodes code, ushort value)
        {
            Log.Write(Log.Type.Error, $"Unexpected health code {code} value {value}");
        }

        /// <summary>
        /// Reads bit 0 as "battery connected" and bit 8 as "discharging". A clear bit 0 always
        /// means Disconnected, whatever bit 8 holds.
        /// </summary>
        private BatteryState HealthValueLsbitsToBatteryState(ushort healthValue)
        {
            const ushort BATT_NO_CONN_MASK = 0x0001;
            const ushort BATT_DISCHARGING_MASK = 0x0100;

            // The connection bit is tested first, so the discharging bit is ignored for a
            // disconnected battery.
            if ((healthValue & BATT_NO_CONN_MASK) == 0)
            {
                return BatteryState.Disconnected;
            }
            else if ((healthValue & BATT_DISCHARGING_MASK) != 0)
            {
                return BatteryState.Discharging;
            }
            else
            {
                return BatteryState.Connected;
            }
        }

        /// <summary>
        /// One line is written per shown slot: slot, state abbreviation, level/capacity, serial,
        /// then safety and charging status in hex when they have values. The leading "UPS" has no
        /// line break, so the first line reads like "UPS1:, Con, ...". Both UPS entries print
        /// whenever HasUps is true, even with one active slot.
        /// </summary>
        public string LogInfoShort()
        {
            string FormatSpecialRegister(int? register, char title)
            {
                // For example, 0x1A with title 'S' gives "S:1A,", and a null register gives
                // nothing.
                if (register.HasValue) return $"{title}:{register.Value:X},";
                return string.Empty;
            }

            var info = new System.Text.StringBuilder(this.HasUps ? "UPS" : "");
            foreach (BatteryDisplay battery in BatteryStatuses)
            {
                if ((battery.UpsSlot && this.HasUps) || (!battery.UpsSlot && this.HasExternalBatteries))
                {
                    AppendShortBatteryInfo(battery);
                }
            }

            void AppendShortBatteryInfo(BatteryDisplay battery)
            {
                info.AppendLine($"{battery.Slot}:, {BatteryStateAbbrev(battery.BatteryState)}, {battery.ChargeLevel}/{battery.ChargeCapacity}, {battery.SerialNumber}, {FormatSpecialRegister(battery.SafetyStatus, 'S')}{FormatSpecialRegister(battery.ChargingStatus, 'C')}");
            }

            return info.ToString();
        }

        /// <summary>
        /// Any BatteryState not listed throws NotImplementedException, which also propagates out of
        /// LogInfoShort. A new state value needs an entry here.
        /// </summary>
        public static string BatteryStateAbbrev(BatteryState state)
        {
            switch (state)
            {
                case BatteryState.Disconnected: return "Dcn";
                case BatteryState.Connected: return "Con";
                case BatteryState.Discharging: return "Dcg";
                case BatteryState.Charging: return "Chg";
                case BatteryState.Idle: return "Idl";
                case BatteryState.PowerFault: return "PwF";
                case BatteryState.PowerFaultDisconnected: return "PfD";
                default: throw new NotImplementedException(state.ToString());
            }
        }

        /// <summary>
        /// An Invalid config gives only the header line. A UPS-only setup gives one key=value line
        /// per active UPS slot, with details only for present batteries. Otherwise a table is
        /// built: the header row always lists NumActiveUpsSlots UPS labels plus six external
        /// numbers, and each data row includes only entries whose ShowInUserDisplay is true.
        /// </summary>
        public string LogInfo(string eventDescription = null)
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine($"Battery Configuration: {this.Config} {eventDescription}");

            if (this.Config != BatteryControlConfig.Invalid)
            {
                sb.AppendLine("Firmware Version: " + $"{this.FirmwareVersion:X4}");
                sb.AppendLine("ClockSpeed: " + ClockSpeed());

                sb.AppendLine($"{nameof(AC_Present)}: {AC_Present}");

                // The flags are shown in binary padded to six digits. For example, 5 gives
                // "000101".
                var str = Convert.ToString((int)ChargerDisabled, 2).PadLeft(6, '0');
                sb.AppendLine("ChargerDisabled: " + str);

                // Each true flag contributes its index as a bit. For example, [true, false, true,
                // false] gives 1 + 4 = 5.
                sb.AppendLine($"{nameof(PowerNotGood)}: {PowerNotGood.Select((cd, idx) => cd ? 1 << idx : 0).Sum()}");

                if (this.NumActiveUpsSlots > 0 && !HasExternalBatteries)
                {
                    for (int i = 0; i < this.NumActiveUpsSlots; i++)
                    {
                        BatteryDisplay batteryStat = this.BatteryStatuses[i];

                        sb.Append($"\nBattery UPS{i + 1}: State={batteryStat.BatteryState}");
                        if (batteryStat.BatteryState.IsBatteryPresent())
                        {
                            sb.Append($", {nameof(batteryStat.ChargeLevel)}/{nameof(batteryStat.ChargeCapacity)}={batteryStat.ChargeLevel}/{batteryStat.ChargeCapacity}");
                            sb.Append($", {nameof(batteryStat.ManufacturingDate)}=" + batteryStat.ManufacturingDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
                            sb.Append($", {nameof(batteryStat.SerialNumber)}=" + batteryStat.SerialNumber);
                            sb.Append($", {nameof(batteryStat.TemperatureDegF)}={batteryStat.TemperatureDegF:0.0}");
                            sb.Append($", {nameof(batteryStat.LastUpdatedTime)}=" + batteryStat.LastUpdatedTime.ToString(TIME_FORMAT, CultureInfo.InvariantCulture));
                            sb.Append($", {nameof(batteryStat.SafetyStatus)}=" + batteryStat.SafetyStatus?.ToString("X"));
                            sb.Append($", {nameof(batteryStat.ChargingStatus)}=" + batteryStat.ChargingStatus?.ToString("X"));
                            sb.Append($", {nameof(batteryStat.Voltage)}={batteryStat.Voltage} mV");
                            sb.Append($", {nameof(batteryStat.Current)}={batteryStat.Current} mA");
                            sb.Append($", Watts = {batteryStat.Power:0.0} mW");
                        }
                    }
                }
                else
                {
                    AppendFirstColumnStringFormat(sb, "Battery");
                    for (int i = 0; i < this.NumActiveUpsSlots; i++)
                    {
                        sb.Append($"{$"UPS {i + 1}",COLUMN_SPACING}\t");
                    }

                    for (int i = 1; i <= 6; i++)
                    {
                        sb.Append($"{i,COLUMN_SPACING}\t");
                    }

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.BatteryState));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => $"{x.BatteryState,COLUMN_SPACING}\t")));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.ChargeCapacity));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.ChargeCapacity.ToString()))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.ChargeLevel));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.ChargeLevel.ToString()))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.ManufacturingDate));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.ManufacturingDate.ToString(DATE_FORMAT)))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.SerialNumber));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.SerialNumber))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.TemperatureDegF));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, string.Format(TEMP_FORMAT, x.TemperatureDegF)))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.SafetyStatus));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.SafetyStatus?.ToString("X")))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.ChargingStatus));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.ChargingStatus?.ToString("X")))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.Voltage));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.Voltage.ToString()))));
                                                                                                          
                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.Current));                    
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.Current.ToString()))));

                    AppendFirstColumnStringFormat(sb, nameof(BatteryDisplay.Power));
                    sb.Append(string.Join("", BatteryStatuses.Where(bs=>bs.ShowInUserDisplay).Select(x => StatusToStringIfConnected(x.BatteryState, x.Power.ToString()))));

                }
            }

            return sb.ToString();

        }

        private void AppendFirstColumnStringFormat(System.Text.StringBuilder sb, string rowName)
        {
            // Each row starts on a new line with the name right-aligned in 17 characters.
            sb.Append($"\n{rowName,column_1_size}\t");
        }

        private string StatusToStringIfConnected(BatteryState state, string statusString)
        {
            // Absent batteries still get a padded empty cell, which keeps the later columns
            // aligned.
            return $"{(!state.IsBatteryPresent() ? string.Empty : statusString),COLUMN_SPACING}\t";
        }

        /// <summary>
        /// Integer division splits the register into a power-of-two range (the bits above 12) and a
        /// 12-bit divider that is multiplied by CLK_FREQ_BASE. For example, 4127 gives range 2^1
        /// and divider 31, so DCOCLKDIV is 1015808 and DCOCLK is 2031616 Hz.
        /// </summary>
        private string ClockSpeed()
        {
            int NShiftBits = (int)Math.Pow(2, 12);
            double DCO_Range = Math.Pow(2, SystemClockRegister / NShiftBits); // 2^0 to 2^15
            int DCOCLKDIVRegister = SystemClockRegister % NShiftBits; // 0 to 4095
            long DCOCLKDIV = CLK_FREQ_BASE * DCOCLKDIVRegister;
            long dcoClock = (long)DCO_Range * DCOCLKDIV;
            return $"DCOCLK = {dcoClock} Hz, DCOCLKDIV = {DCOCLKDIV}, UCSCTL2 = {SystemClockRegister}";
        }

        /// <summary>
        /// Unlike ExternalBatteryMaxChargePercentage, this scans every external entry, valid or
        /// not, using UsableChargeLevel. It gives the default value when there are none.
        /// </summary>
        public int ExternalBatteryChargeMax
        {
            get { return BatteryStatuses.Where(s => !s.UpsSlot).Select(b => b.UsableChargeLevel).ToList().DefaultIfEmpty().Max(); }
        }

        /// <summary>
        /// Only AC presence, each slot's state and its charge, safety and data error flags, and the
        /// charger flags count as a change. Levels, temperatures and PowerNotGood are ignored. The
        /// loop runs over this snapshot's length, so otherStatus needs at least as many entries.
        /// </summary>
        public bool HasLoggableChange(BatteryControlStatus otherStatus)
        {
            if (otherStatus.AC_Present != this.AC_Present)
            {
                return true;
            }

            for (int i = 0; i < this.BatteryStatuses.Length; i++)
            {
                if (otherStatus.BatteryStatuses[i].BatteryState != this.BatteryStatuses[i].BatteryState ||
                    otherStatus.BatteryStatuses[i].HasChargeError != this.BatteryStatuses[i].HasChargeError ||
                    otherStatus.BatteryStatuses[i].HasSafetyError != this.BatteryStatuses[i].HasSafetyError ||
                    otherStatus.BatteryStatuses[i].HasDataError != this.BatteryStatuses[i].HasDataError)
                {
                    return true;
                }
            }

            if (otherStatus.ChargerDisabled != ChargerDisabled)
            {
                return true;
            }

            return false;
        }


        #region constants

        /// <summary>
        /// The multiplier applied to the 12-bit divider field in ClockSpeed.
        /// </summary>
        private const uint CLK_FREQ_BASE = 32768;
        /// <summary>
        /// The padded width of each data cell in the LogInfo table.
        /// </summary>
        private const int COLUMN_SPACING = 12;
        /// <summary>
        /// The padded width of the row-name column in the LogInfo table.
        /// </summary>
        private const int column_1_size = 17;
        private const string DATE_FORMAT = "MM/dd/yyyy";
        private const string TIME_FORMAT = "HH:mm:ss";
        private const string TEMP_FORMAT = "{0:0.0}";
        
        #endregion

        public BatteryControlConfig Config;

        /// <summary>
        /// Holds the 16-bit health value when one is received. LogInfo prints it as four hex
        /// digits.
        /// </summary>
        public int FirmwareVersion;

        /// <summary>
        /// Read only by ClockSpeed, which splits it into a range field and a divider field.
        /// </summary>
        public int SystemClockRegister;

        /// <summary>
        /// Each StatusHigh record replaces it whole. StatusHigh decoding queries it by charger
        /// group 1–3, one group per external slot pair.
        /// </summary>
        public BatteryChargerDisabledFlags ChargerDisabled;

        /// <summary>
        /// Indexed 0–3 by StatusHigh decoding and by UpdatePowerNotGoodText's callers. The clone
        /// constructor gives each copy its own array.
        /// </summary>
        public bool[] PowerNotGood;
    }
}
