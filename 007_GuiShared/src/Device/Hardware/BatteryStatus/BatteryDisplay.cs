/*
 * Display-side battery model that adds filtering on top of WcfBattery. Raw readings for charging
 * status, safety status, power-not-good, manufacturing date and serial number pass through
 * StatusConfirmer instances. These hold back a value until its condition has stayed stable for
 * several consecutive reports. Each confirmer is created on the first Update call for its field.
 * Read-only properties combine the filtered values and BatteryState into error flags, a state
 * label and usable charge figures, and battery removal wipes charging and safety status directly.
 */
using System;
using Common;
using Database.Validators;
using ToolControlHardware.Batteries;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.BatteryStatus
{
   public class BatteryDisplay: WcfBattery, IBattery
   {
      /// <summary>
      /// Number of same-condition reports needed before a filtered change is applied. The confirmer
      /// reloads with one less than this, so 4 gives 3 countdown steps.
      /// </summary>
      public const int REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS = 4;

      /// <summary>
      /// Debounces one property. The setter runs only after the condition from mConditionGetter has
      /// stayed the same across consecutive updates, while null updates go straight through.
      /// </summary>
      private class StatusConfirmer<T>
      {
         /// <summary>
         /// Only selects hexadecimal formatting of the logged values for int and int? types.
         /// </summary>
         private bool mUpdateTypeIsInt;
         private readonly Func<T, bool> mConditionGetter;
         private readonly Action<T> mPropertySetter;
         private readonly string mLoggingLabel;

         /// <summary>
         /// Starts false, so the first non-null update with a false condition already counts as a
         /// match.
         /// </summary>
         private bool mPreviousDetectedCondition;
         private readonly int mFilterReloadSteps;
         private int mRemainingConsecutiveConditionMatches;
         private T mPreviousUpdate;

         public StatusConfirmer(Func<T, bool> conditionGetter, Action<T> propertySetter, string loggingLabel, int filterConsecutiveReads)
         {
            mUpdateTypeIsInt = typeof(T) == typeof(int?) || typeof(T) == typeof(int);
            mConditionGetter = conditionGetter;
            mPropertySetter = propertySetter;
            mLoggingLabel = loggingLabel;
            if (filterConsecutiveReads > 1)
            {
               // Trace with 4: a change of condition reloads the count to 3, and three further
               // matching updates bring it to 0, so the setter runs on the fourth consecutive
               // report. Values of 1 or less give 0, which disables filtering.
               mFilterReloadSteps = filterConsecutiveReads - 1;
            }
            else
            {
               mFilterReloadSteps = 0;
            }
            mRemainingConsecutiveConditionMatches = mFilterReloadSteps;
         }

         public void RequestUpdate(T update)
         {
            string GetUpdateLogStrings()
            {
               if (mUpdateTypeIsInt)
               {
                  return $"PREV: {mPreviousUpdate:X}, CURR: {update:X}";
               }
               return $"PREV: {mPreviousUpdate}, CURR: {update}";
            }
            var detectCondition = mConditionGetter(update);
            // A null value has already been passed to mConditionGetter, so its condition still
            // becomes the previous condition for the next update.
            if (update == null)
            {
               // Wipes always pass through
               mPropertySetter(update);
               mRemainingConsecutiveConditionMatches = mFilterReloadSteps;
            }
            else if (detectCondition == mPreviousDetectedCondition)
            {
               if (mRemainingConsecutiveConditionMatches > 0)
               {
                  --mRemainingConsecutiveConditionMatches;
                  if (mPreviousUpdate != null)
                  {
                     Log.Write(Log.Type.Debug, $"{mLoggingLabel} condition matched, suppressing for another {mRemainingConsecutiveConditionMatches} " +
                                               $"consecutive matches: {GetUpdateLogStrings()}");
                  }
               }
            }
            else
            {
               // Status changed, restart the filter
               mRemainingConsecutiveConditionMatches = mFilterReloadSteps;
               if (mPreviousUpdate != null)
               {
                  Log.Write(Log.Type.Debug, $"{mLoggingLabel} condition change, suppressing until {mRemainingConsecutiveConditionMatches} " +
                                            $"consecutive matches: {GetUpdateLogStrings()}");
               }
            }

            // Once the count is 0, every further update with the same condition is applied even if
            // its value differs, until the condition changes.
            if (mRemainingConsecutiveConditionMatches == 0)
            {
               mPropertySetter(update);
            }

            mPreviousDetectedCondition = detectCondition;
            mPreviousUpdate = update;
         }
      }

      private StatusConfirmer<int?> mChargingStatusConfirmer;
      private StatusConfirmer<int?> mSafetyStatusConfirmer;
      private StatusConfirmer<bool> mPowerFaultStateConfirmer;
      private bool mPowerNotGoodUnfiltered;
      private StatusConfirmer<DateTime> mManufacturingDateConfirmer;
      private StatusConfirmer<string> mSerialNumberConfirmer;
      private bool mShowInUserDisplay;

      public BatteryDisplay()
      {
      }

      /// <summary>
      /// Slot and UpsSlot are set first because ShouldShowInUserDisplay depends on them.
      /// </summary>
      public BatteryDisplay(int slot, bool isUps, BatteryControlConfig systemConfig)
      {
         Slot = slot;
         UpsSlot = isUps;
         BatteryState = BatteryState.Disconnected;
         ShowInUserDisplay = ShouldShowInUserDisplay(systemConfig);
      }

      /// <summary>
      /// UPS slot 1 is shown when the config has a UPS, UPS slot 2 when it has a second UPS slot,
      /// and any other UPS slot never. Non-UPS slots are shown when external batteries are
      /// configured.
      /// </summary>
      private bool ShouldShowInUserDisplay(BatteryControlConfig systemConfig)
      {
         if (UpsSlot)
         {
            return ((Slot == 1 && systemConfig.HasUPS()
                     || Slot == 2 && systemConfig.HasSecondUpsSlot()));
         }
         return systemConfig.HasExternalBatteries();
      }

      public void UpdateShowInUserDisplay(BatteryControlConfig systemConfig)
      {
         ShowInUserDisplay = ShouldShowInUserDisplay(systemConfig);
      }
      public void UpdateChargingStatus(int? value)
      {
         if (mChargingStatusConfirmer == null)
         {
            // The condition is whether the value counts as a charge error, so only a switch
            // between error and no error is debounced. Changes within the same class pass once the
            // count is 0.
            mChargingStatusConfirmer = new StatusConfirmer<int?>(x => IBatteryExtensions.HasChargeError(x), x => ChargingStatus = x, "ChargingStatus", BatteryDisplay.REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS);
         }

         mChargingStatusConfirmer.RequestUpdate(value);
      }

      public void UpdateSafetyStatus(int? value)
      {
         if (mSafetyStatusConfirmer == null)
         {
            mSafetyStatusConfirmer = new StatusConfirmer<int?>(x => IBatteryExtensions.HasSafetyError(x), x => SafetyStatus = x, "SafetyStatus", BatteryDisplay.REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS);
         }

         mSafetyStatusConfirmer.RequestUpdate(value);
      }

      [ExcludeFromUpdateTest]
      public bool PowerNotGoodFiltered { get; private set; }

      public bool UpdatePowerNotGoodState(bool powerNotGoodUnfiltered)
      {
         // Remember the un-filtered state because if the state is present, we have to classify it as missing if power
         // is not good to manipulate the charge percentage correctly for the UI
         mPowerNotGoodUnfiltered = powerNotGoodUnfiltered;
         // After a change, four consecutive reports are needed before PowerNotGoodFiltered takes
         // the new value, in either direction.
         if (mPowerFaultStateConfirmer == null)
         {
            mPowerFaultStateConfirmer = new StatusConfirmer<bool>(
               x => x, 
               x => PowerNotGoodFiltered = x, 
               "POWER_FAULT",
               REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS);
         }
         mPowerFaultStateConfirmer.RequestUpdate(powerNotGoodUnfiltered);

         // BatteryState is only changed while the filtered flag is true: a present battery becomes
         // PowerFault, anything else PowerFaultDisconnected.
         if (PowerNotGoodFiltered)
         {
            if (BatteryState.IsBatteryPresent())
            {
               BatteryState = BatteryState.PowerFault;
            }
            else
            {
               // We don't have to worry if the battery is present but marked missing because if it's missing, and we cause problems
               // it falls right back to ready in the next update
               BatteryState = BatteryState.PowerFaultDisconnected;
            }
         }
         return PowerNotGoodFiltered;
      }

      public void UpdateManufacturingDate(DateTime value)
      {
         // A value for which the validator returns null discards the confirmer, so it is assigned
         // at once and a fresh confirmer starts from a no-error condition. A rejected value then
         // needs four consecutive reports: the first reloads the count to 3 and the fourth reaches
         // 0.
         if (WcfBatteryValidator.ValidateManufacturingDate(value) == null)
         {
            // Changing the manufacturing date takes precedence over any pending changes, it's how we give up during reconnect
            mManufacturingDateConfirmer = null;
         }

         if (mManufacturingDateConfirmer == null)
         {
            // Immediately assign the first value we ever see
            ManufacturingDate = value;
            mManufacturingDateConfirmer = new StatusConfirmer<DateTime>(x => WcfBatteryValidator.ValidateManufacturingDate(x) != null, x => ManufacturingDate = x, "ManufacturingDate", REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS);
            return;
         }
         mManufacturingDateConfirmer.RequestUpdate(value);
      }

      public void UpdateSerialNumber(string value)
      {
         // Same scheme as UpdateManufacturingDate: accepted serial numbers apply immediately and
         // rejected ones only after four consecutive reports. The first value ever seen is always
         // assigned.
         if (WcfBatteryValidator.ValidateSerialNumber(value) == null)
         {
            // Changing the serial number takes precedence over any pending changes, it's how we give up during reconnect
            mSerialNumberConfirmer = null;
         }

         if (mSerialNumberConfirmer == null)
         {
            // Immediately assign the first value we ever see
            SerialNumber = value;
            mSerialNumberConfirmer = new StatusConfirmer<string>(x => WcfBatteryValidator.ValidateSerialNumber(x) != null, 
                                                                      x => SerialNumber = x,  
                                                                      nameof(SerialNumber), 
                                                                      REQUIRED_CONSECUTIVE_STATUS_FILTER_REPORTS);
            return;
         }
         mSerialNumberConfirmer.RequestUpdate(value);
      }

      protected override void OnBatteryStateChanged(BatteryState newState)
      {
         if (!newState.IsBatteryPresent())
         {
            // Present is required for this status, wipe out when the battery is removed
            // Damaging is required to only show the error when a valid battery is present
            // Can't trust charge status and safety status if the battery isn't present anymore
            UpdateChargingStatus(null);
            // Null bypasses each confirmer's filter, so both fields clear immediately and their
            // countdowns restart.
            UpdateSafetyStatus(null);
         }
         base.OnBatteryStateChanged(newState);
      }

      [ExcludeFromUpdateTest]
      public bool BatteryIsPresent => BatteryState.IsBatteryPresent();

      /// <summary>
      /// Pending means a present battery lacks either a charging status or a safety status. Without
      /// a battery, nothing is pending.
      /// </summary>
      public bool IsStatusUpdatePending()
      {
         if (BatteryState.IsBatteryPresent())
         {
            if (ChargingStatus.HasValue)
            {
               return !SafetyStatus.HasValue;
            }
            return true;
         }
         return false;
      }

      /// <summary>
      /// Setting the properties directly leaves the confirmers' counts untouched.
      /// IsStatusUpdatePending reports true until both values are set again.
      /// </summary>
      public void PendStatusUpdates()
      {
         ChargingStatus = null;
         SafetyStatus = null;
      }

      [ExcludeFromUpdateTest]
      public bool HasChargeError => this.HasChargeError();

      [ExcludeFromUpdateTest]
      public bool HasSafetyError => this.HasSafetyError();

      /// <summary>
      /// Unlike the usable charge properties, this passes the unfiltered power-not-good state to
      /// CanDischarge.
      /// </summary>
      [ExcludeFromUpdateTest]
      public bool CanClearChargeErrorByDischarging => this.CanClearChargeErrorByDischarging(BatteryState.CanDischarge(mPowerNotGoodUnfiltered));

      [ExcludeFromUpdateTest]
      public bool HasFailedError => this.HasFailedError();

      /// <summary>
      /// A data error only counts for a present battery, and only when WcfBatteryValidator.Validate
      /// reports at least one problem.
      /// </summary>
      [ExcludeFromUpdateTest]
      public bool HasDataError => BatteryState.IsBatteryPresent() && WcfBatteryValidator.Validate(this).Count > 0;

      [ExcludeFromUpdateTest]
      public bool HasError => HasChargeError || HasSafetyError || HasDataError;

      [ExcludeFromUpdateTest]
      public string BatteryStateDisplay
      {
         get
         {
            // Checked in priority order, so only the first matching error is shown. For example, a
            // battery with both charge and safety errors shows the charge error text.
            if (HasFailedError)
               return $"{BatteryState} (BATTERY FAILED, 126-1443)";
            if (HasChargeError)
               return $"{BatteryState} (CHARGE ERROR, 125-1443)";
            if (HasDataError)
               return $"{BatteryState} (DATA ERROR, 124-1443)";
            if (HasSafetyError)
               return $"{BatteryState} (NEEDS CHARGE, 134-1443)";
            return BatteryState.ToString();
         }
      }

      /// <summary>
      /// Both usable values read 0 whenever CanDischarge, given the filtered power-not-good flag,
      /// says the state cannot discharge.
      /// </summary>
      [ExcludeFromUpdateTest]
      public int UsableChargePercentage => BatteryState.CanDischarge(PowerNotGoodFiltered) ? ChargePercentage : 0;

      [ExcludeFromUpdateTest]
      public int UsableChargeLevel => BatteryState.CanDischarge(PowerNotGoodFiltered) ? ChargeLevel : 0;

      public bool ShowInUserDisplay
      {
         get
         {
            return mShowInUserDisplay;
         }
         set
         {
            mShowInUserDisplay = value;
         }
      }

      public BatteryDisplay Clone()
      {
         // ShowInUserDisplay and PowerNotGoodFiltered are set on the copy after the generic clone.
         var bat = Clone<BatteryDisplay>();
         bat.ShowInUserDisplay = ShowInUserDisplay;
         bat.PowerNotGoodFiltered = PowerNotGoodFiltered;
         return bat;
      }

      /// <summary>
      /// The explicit IBattery members forward to the inherited values.
      /// </summary>
      int IBattery.ChargeLevel => ChargeLevel;

      int IBattery.ChargePercentage => ChargePercentage;

      int? IBattery.ChargingStatus => ChargingStatus;

      int? IBattery.SafetyStatus => SafetyStatus;
   }
}
