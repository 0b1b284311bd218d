/*
 * Simulates one battery for a test UI on top of a BatteryDisplay. The commands insert or remove
 * the battery, change its charge and switch simulated errors on and off. State changes go through
 * UpdateStatus, which derives BatteryState from three inputs: AC present, power-not-good and
 * charger disabled. A battery system simulator feeds these through ChargerStatusChanged and steps
 * the charge with UpdateChargeLevel(bool). An error is simulated by swapping Battery for a
 * modified clone; the unmodified object is kept in mNonErrorBattery until the error is cleared.
 * GenerateBatteryUpdateDataPacket turns the current Battery into a byte packet of health codes.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GuiShared.Device.Hardware.BatteryStatus;
using Common;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Batteries;

namespace GuiShared.Device.Hardware.Mocks
{
    public class BatterySimulatorVM : NotifyPropertyChangedBase, IBattery
    {
        //note batteries can only change status once pluggedInStatus or PowerNotGood is changed

        bool mAcPluggedIn, mChargerDisabled, mPowerNotGood, mIsError, mIsDataError, mIsChargeError, mIsFailedError;
        const int PERCENT_DELTA_AT_UPDATE = 1;
        /// <summary>
        /// Step used by the increase and decrease commands, against the 1 percent step of each
        /// periodic update.
        /// </summary>
        const int MANUAL_CHARGE_UPDATE_PERCENTAGE = 10;
        const int MANUFACTURING_DATE_YEAR_OFFSET = 1980;
        bool mSerialNumberChangeActive = false;

        public BatteryDisplay Battery { get; private set; }

        public ICommand ToggleInsertedCommand { get; }
        public ICommand IncreaseChargeCommand { get; }
        public ICommand DecreaseChargeCommand { get; }
        public ICommand ToggleDataErrorCommand { get; }
        public ICommand ToggleChargeErrorCommand { get; }
        public ICommand ToggleFailedErrorCommand { get; }
        public ICommand ToggleSerialNumberChangeCommand { get; }

        public BatterySimulatorVM(IDisplayManagerBase info, BatteryDisplay battery, bool acPluggedIn)
        {
            Battery = battery;
            mAcPluggedIn = acPluggedIn;
            ToggleInsertedCommand = info.CommandFactory.Create(x => ToggleInsertedCommandExecute(), ConditionLocations.BATTERY_MOCK_TOGGLE_INSERT, HandlerType.DisplayOverlay_Background);
            IncreaseChargeCommand = info.CommandFactory.Create(x => IncreaseChargeCommandExecute(), this, x => x.IsDataError, dataError => !dataError, ConditionLocations.BATTERY_MOCK_INCREASE_CHARGE_LEVEL);
            DecreaseChargeCommand = info.CommandFactory.Create(x => DecreaseChargeCommandExecute(), this, x => x.IsDataError, dataError => !dataError, ConditionLocations.BATTERY_MOCK_DECREASE_CHARGE_LEVEL);
            ToggleDataErrorCommand = info.CommandFactory.Create(x => ToggleDataErrorCommandExecute(), this, x => x.IsInserted, inserted => inserted, ConditionLocations.BATTERY_MOCK_TOGGLE_DATA_ERROR);
            // Can run only while the battery is inserted and no failed error is set, unless a
            // charge error is already on and is being turned off. This keeps charge and failed
            // errors apart; the failed-error command below uses the mirror rule.
            ToggleChargeErrorCommand = info.CommandFactory.Create(x => ToggleChargeErrorCommandExecute(), this, x => x.IsInserted, x => x.IsFailedError, x => x.IsChargeError, (inserted, failedError, chargeError) => inserted && (!failedError || chargeError), ConditionLocations.BATTERY_MOCK_TOGGLE_CHARGE_ERROR);//no charge error when battery isnt inserted
            ToggleFailedErrorCommand = info.CommandFactory.Create(x => ToggleFailedErrorCommandExecute(), this, x => x.IsInserted, x => x.IsChargeError, x => x.IsFailedError, (inserted, chargeError, faultError) => inserted && (!chargeError || faultError), ConditionLocations.BATTERY_MOCK_TOGGLE_FAILED_ERROR); //no failed error when battery isnt ineserted
            ToggleSerialNumberChangeCommand = info.CommandFactory.Create(x => ToggleSerialNumberChangeCommandExecute(), this, x => x.IsDataError, isDataError => !isDataError, ConditionLocations.BATTERY_MOCK_TOGGLE_SERIAL_NUMBER_CHANGE);

        }

        public int ChargeLevel => Battery.ChargeLevel;
        public int ChargePercentage => Battery.ChargePercentage;
        public int? ChargingStatus => Battery.ChargingStatus;
        public int? SafetyStatus => Battery.SafetyStatus;

        public void UpdateVisibilityForSystemConfig(BatteryControlConfig systemConfig)
        {
            Battery.UpdateShowInUserDisplay(systemConfig);
            OnPropertyChanged(nameof(Battery));
        }

        public bool IsInserted => Battery.BatteryState.IsBatteryPresent();
        public bool IsError
        {
            get { return mIsError; }
            set
            {
                if (mIsError != value)
                {
                    mIsError = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDataError
        {
            get { return mIsDataError; }
            set
            {
                if (mIsDataError != value)
                {
                    mIsDataError = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsChargeError
        {
            get { return mIsChargeError; }
            set
            {
                if (mIsChargeError != value)
                {
                    mIsChargeError = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsFailedError
        {
            get { return mIsFailedError; }
            set
            {
                if (mIsFailedError != value)
                {
                    mIsFailedError = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Example: slot 2 in a UPS slot gives "UPS 2", and slot 2 outside one gives "2".
        /// </summary>
        public string Id => $"{(Battery.UpsSlot ? "UPS " : "")}{Battery.Slot}";

        /// <summary>
        /// Recomputes BatteryState only when at least one of the three inputs differs from the
        /// stored value, so repeated identical calls leave the state alone.
        /// </summary>
        public void ChargerStatusChanged(bool acPluggedIn, bool powerNotGood, bool chargerDisabled)
        {
            bool statusChanged = false;
            if (acPluggedIn != mAcPluggedIn)
            {
                mAcPluggedIn = acPluggedIn;
                statusChanged = true;
            }

            if (powerNotGood != mPowerNotGood)
            {
                mPowerNotGood = powerNotGood;
                statusChanged = true;
            }

            if (chargerDisabled != mChargerDisabled)
            {
                mChargerDisabled = chargerDisabled;
                statusChanged = true;
            }

            if (statusChanged)
                UpdateStatus();
        }

        //called after charger has determined if it was connected to ac or not
        public void UpdateChargeLevel(bool canDischarge = true)
        {
            UpdateStatus(); //update status in case the external one was disabled

            if (!Battery.HasError && Battery.BatteryState == BatteryState.Charging)
            {
                UpdateChargeLevel(Battery.ChargePercentage + PERCENT_DELTA_AT_UPDATE);
                return;
            }
            if (canDischarge && Battery.BatteryState == BatteryState.Discharging)
            {
                UpdateChargeLevel(Battery.ChargePercentage - PERCENT_DELTA_AT_UPDATE);

                //clear error to simulate reset error
                if (IsChargeError || IsFailedError)
                    UpdateErrorFlags(false, false, false);
            }
        }

        /// <summary>
        /// Example with a capacity of 5000: 50 percent gives min(5000, 2500 + 1) = 2501, and 100
        /// percent gives 5001, capped to 5000. Requests of 0 or below give a level of 1, or 0 when
        /// the capacity is 0.
        /// </summary>
        private void UpdateChargeLevel(int targetChargePercent)
        {
            //cap at min/maxes
            if (targetChargePercent < 0)
                targetChargePercent = 0;
            if (targetChargePercent > 100)
                targetChargePercent = 100;

            //note: + 1 ensures target charge level shows in display manager
            //since it stops showing between 100 and 99 percent
            Battery.ChargeLevel = Math.Min(Battery.ChargeCapacity, (int)(Battery.ChargeCapacity * ((double)targetChargePercent / 100) + 1));
            OnPropertyChanged(nameof(ChargePercentage));
        }

        /// <summary>
        /// Power-not-good wins first: Idle if inserted, else PowerFaultDisconnected. With good
        /// power, an inserted battery is Charging below 100 percent on AC and Connected at 100
        /// percent. Off AC it is Disconnected when its charger is disabled, else Discharging. A
        /// removed battery is Disconnected.
        /// </summary>
        private void UpdateStatus()
        {
            if (mPowerNotGood)
            {
                if (IsInserted)
                {
                    Battery.BatteryState = BatteryState.Idle;
                }
                else
                {
                    Battery.BatteryState = BatteryState.PowerFaultDisconnected;
                }
            }
            else if (IsInserted)
            {
                if (mAcPluggedIn)
                {
                    //battery is externally powered, not discharging
                    if (ChargePercentage < 100)
                    {
                        Battery.BatteryState = BatteryState.Charging;
                    }
                    else
                    {
                        Battery.BatteryState = BatteryState.Connected;
                    }
                }
                else if (mChargerDisabled)
                {
                    Battery.BatteryState = BatteryState.Disconnected;
                }
                else
                {
                    Battery.BatteryState = BatteryState.Discharging;
                }
            }
            else if (!IsInserted)
            {
                Battery.BatteryState = BatteryState.Disconnected;
            }
        }

        /// <summary>
        /// Removal empties the charge and clears the manufacturing date. Insertion fills the charge
        /// to 100 percent, applies any pending serial-number change and rebuilds the date from the
        /// serial. It then reapplies the current error flags, so an error clone is rebuilt from the
        /// fresh values.
        /// </summary>
        private void ToggleInsertedCommandExecute()
        {
            if (Battery.BatteryState.IsBatteryPresent())
            {
                UpdateChargeLevel(0);
                Battery.BatteryState = mPowerNotGood ? BatteryState.PowerFaultDisconnected : BatteryState.Disconnected;
                Battery.ManufacturingDate = DateTime.MinValue;
            }
            else
            {
                UpdateChargeLevel(100);
                // A battery removed under a power fault comes back as Idle, matching what
                // UpdateStatus gives an inserted battery when power is not good.
                if (Battery.BatteryState == BatteryState.PowerFaultDisconnected)
                    Battery.BatteryState = BatteryState.Idle;
                else
                    Battery.BatteryState = BatteryState.Connected;
                ChangeSerialNumberIfChangeModeIsActive();
                Battery.ManufacturingDate = Battery.ExtractManufacturingDateFromSerialNumber() ?? DateTime.MinValue;
                UpdateErrorFlags(IsDataError, IsChargeError, IsFailedError);
            }
            OnPropertyChanged(nameof(IsInserted));
        }

        private void IncreaseChargeCommandExecute()
        {
            UpdateChargeLevel(ChargePercentage + MANUAL_CHARGE_UPDATE_PERCENTAGE);
        }

        /// <summary>
        /// Smaller steps near empty: above 10 percent it drops 10, above 5 percent it drops 5, else
        /// 1. Example: 8 percent becomes 3, and 3 becomes 2.
        /// </summary>
        private void DecreaseChargeCommandExecute()
        {
            int changeAmt;
            if (ChargePercentage > MANUAL_CHARGE_UPDATE_PERCENTAGE)
                changeAmt = MANUAL_CHARGE_UPDATE_PERCENTAGE;
            else if (ChargePercentage > PERCENT_DELTA_AT_UPDATE + 4)
                changeAmt = PERCENT_DELTA_AT_UPDATE + 4;
            else
                changeAmt = PERCENT_DELTA_AT_UPDATE;
            UpdateChargeLevel(ChargePercentage - changeAmt);
        }

        private void ToggleDataErrorCommandExecute()
        {
            UpdateErrorFlags(!IsDataError, IsChargeError, IsFailedError);
        }

        private void ToggleChargeErrorCommandExecute()
        {
            UpdateErrorFlags(IsDataError, !IsChargeError, false);
        }

        private void ToggleFailedErrorCommandExecute()
        {
            UpdateErrorFlags(IsDataError, false, !IsFailedError);
        }

        public bool SerialNumberChangeActive
        {
            get { return mSerialNumberChangeActive; }
            set
            {
                if(mSerialNumberChangeActive != value)
                {
                    mSerialNumberChangeActive = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only for a serial the validator accepts, shown by a null result. The two characters at
        /// index 4 are read as a week and moved on by one, wrapping 12 to 01 (05 becomes 06). The
        /// rest keeps 9 characters from index 6, so the serial must be at least 15 characters long.
        /// The unmodified backup gets the same serial, so clearing an error keeps the change.
        /// </summary>
        private void ChangeSerialNumberIfChangeModeIsActive()
        {
            if(SerialNumberChangeActive)
            {
                var existingErrors = WcfBatteryValidator.ValidateSerialNumber(Battery.SerialNumber);
                if(existingErrors == null)
                {
                    var newWeek = (int.Parse(Battery.SerialNumber.Substring(4, 2)) % 12 + 1).ToString("D2");
                    var newSerialNumber = Battery.SerialNumber.Substring(0, 4) + newWeek + Battery.SerialNumber.Substring(6, 9);
                    Battery.SerialNumber = newSerialNumber;
                    if(mNonErrorBattery != null)
                        mNonErrorBattery.SerialNumber = newSerialNumber;
                }
            }
        }

        public void ToggleSerialNumberChangeCommandExecute()
        {
            SerialNumberChangeActive = !SerialNumberChangeActive;
        }

        BatteryDisplay mNonErrorBattery;
        //only allow for one error at a time
        private void UpdateErrorFlags(bool dataError = false, bool chargeError = false, bool failedError = false)
        {
            if(IsError)
            {
                //we have to set the charge level before we clone because the cloned object will stop udpating
                if(!IsDataError)
                    mNonErrorBattery.ChargeLevel = Battery.ChargeLevel;
                Battery = mNonErrorBattery;
                //reset previous error flags before setting new ones
                IsDataError = false;
                IsChargeError = false;
                IsFailedError = false;
            }
            IsError = dataError || chargeError || failedError;
            if(IsError)
            {
                mNonErrorBattery = Battery;
                // From here on, edits for the simulated error go to the clone; mNonErrorBattery
                // keeps the values to restore.
                Battery = Battery.Clone();
                if(dataError)
                {
                    Battery.SerialNumber = null;
                    Battery.ChargeLevel = 0;
                    Battery.ChargeCapacity = 0;
                    Battery.LastUpdatedTime = DateTime.MinValue;
                    Battery.ManufacturingDate = DateTime.MinValue;
                    Battery.TemperatureDegF = 0;
                    IsDataError = true;
                }
                if(failedError)
                {
                    Battery.ChargingStatus = 16;
                    Battery.SafetyStatus = 640;
                    IsFailedError = true;
                }
                else if(chargeError)
                {
                    Battery.ChargingStatus = 16;
                    IsChargeError = true;
                }
            }
        }

        /// <summary>
        /// Produces 25 bytes: the peripheral id, then 8 fields of a health code byte followed by
        /// two value bytes taken with GetByte(0) and GetByte(1).
        /// </summary>
        public byte[] GenerateBatteryUpdateDataPacket()
        {
            // Slot 1 maps to Battery01 or BatteryUPS01, and each further slot adds one to that id.
            PeripheralIds id = (PeripheralIds)((int)(Battery.UpsSlot ? PeripheralIds.BatteryUPS01 : PeripheralIds.Battery01) + (Battery.Slot - 1));
            byte[] data = new byte[25];
            //byte index variable used for dynamic indexer increments
            int i = 0;
            data[i++] = (byte)id;
            data[i++] = (byte)PeripheralHealthCodes.BatteryVoltage;
            data[i++] = Battery.Voltage.GetByte(0);
            data[i++] = Battery.Voltage.GetByte(1);
            data[i++] = (byte)PeripheralHealthCodes.BatteryCurrent;
            data[i++] = Battery.Current.GetByte(0);
            data[i++] = Battery.Current.GetByte(1);
            // Fahrenheit is converted to tenths of a kelvin, truncated. Example: 77 °F gives 25
            // °C, then 298.15 K, which is sent as 2981.
            var tempDegKelvin = (int)((double)(((Battery.TemperatureDegF - 32) * 5d / 9d) + 273.15) * 10);
            data[i++] = (byte)PeripheralHealthCodes.Temperature;
            data[i++] = tempDegKelvin.GetByte(0);
            data[i++] = tempDegKelvin.GetByte(1);
            data[i++] = (byte)PeripheralHealthCodes.ChargeLevel;
            data[i++] = Battery.ChargeLevel.GetByte(0);
            data[i++] = Battery.ChargeLevel.GetByte(1);
            data[i++] = (byte)PeripheralHealthCodes.ChargeCapacity;
            data[i++] = Battery.ChargeCapacity.GetByte(0);
            data[i++] = Battery.ChargeCapacity.GetByte(1);
            // Packs the date into bits as years since 1980 shifted by 9, the month shifted by 5,
            // and the day. Example: 2020-03-15 gives 40 << 9 | 3 << 5 | 15 = 20480 + 96 + 15 =
            // 20591.
            var manufacturingDate = (Battery.ManufacturingDate.Year - MANUFACTURING_DATE_YEAR_OFFSET) << 9 | Battery.ManufacturingDate.Month << 5 | Battery.ManufacturingDate.Day;
            data[i++] = (byte)PeripheralHealthCodes.ManufactureDate;
            data[i++] = manufacturingDate.GetByte(0);
            data[i++] = manufacturingDate.GetByte(1);
            data[i++] = (byte)PeripheralHealthCodes.SafetyStatus;
            //battery may have fictitious status values
            data[i++] = Battery.SafetyStatus?.GetByte(0) ?? 0;
            data[i++] = Battery.SafetyStatus?.GetByte(1) ?? 0;

            data[i++] = (byte)PeripheralHealthCodes.ChargingStatus;
            data[i++] = Battery.ChargingStatus?.GetByte(0) ?? 0;
            data[i++] = Battery.ChargingStatus?.GetByte(1) ?? 0;
            return data;
           
        }
    }
}
