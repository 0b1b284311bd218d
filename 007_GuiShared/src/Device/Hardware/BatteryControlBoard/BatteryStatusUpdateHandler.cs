using Common;
using GuiShared.Device.Hardware.BatteryStatus;
using System;
using System.Linq;
using ToolControlHardware.Batteries;

namespace GuiShared.Device.Hardware.BatteryControlBoard;
/// <summary>
/// Turns eject mode on or off through the provider as a software request, based on each validated
/// battery status.
/// </summary>
internal class BatteryStatusUpdateHandler : IDisposable
{
    private readonly IBatteryStatusProvider mProvider;
    /// <summary>
    /// Set before the board confirms; cleared only after a successful cancel. All decisions below
    /// rely on it to avoid cancelling an eject mode started by the user.
    /// </summary>
    private bool mBatteryEjectModeForcedByChargeError;
    private bool mExternalBatteryRecoveryStarted;

    internal BatteryStatusUpdateHandler(IBatteryStatusProvider provider)
    {
        mProvider = provider;
        mProvider.BatteryStatusUpdated += Update;
    }

    public void Dispose()
    {
        mProvider.BatteryStatusUpdated -= Update;
    }

    private void Update(BatteryControlStatus newStatus)
    {
        if (newStatus == null)
        {
            Log.Write(Log.Type.Error, "Unexpected NULL status");
            return;
        }

        if (newStatus.AC_Present)
        {
            if (mBatteryEjectModeForcedByChargeError)
            {
                Log.Write("Cancelling battery eject mode because AC power has been restored.");
                ClearBatteryEjectMode();
            }

            // AC power ends any external battery recovery, so the next outage starts fresh.
            mExternalBatteryRecoveryStarted = false;
        }
        else
        {
            // AC power is not connected ...
            if (newStatus.BatteryHasRecoverableChargeError)
            {
                // We have a charge error for the main UPS ... try to clear it.
                if (newStatus.CanClearUpsChargeErrorByDischarging())
                {
                    if (mBatteryEjectModeForcedByChargeError)
                    {
                        Log.Write("Cancelling battery eject mode to clear UPS charge error.");
                        ClearBatteryEjectMode();
                    }
                }
                else if (newStatus.ExternalBatteryHasRecoverableChargeError)
                {
                    // Check if any of the external batteries have charger disabled due to a charge error
                    if (newStatus.ValidBatteryStatuses.Where(b => b.CanClearChargeErrorByDischarging)
                        .ToList().Select(b => (b.Slot + 1) / 2)
                        .Distinct().Select(idx => newStatus.ChargerDisabled.IsChargerDisabled(idx)).All(disabled => disabled))
                    {
                        // Any external battery can clear by discharging, and they have been discharged ... 
                        // discharge all external batteries to clear the errors
                        Log.Write("Starting battery eject mode to regularly discharge all batteries.");
                        StartEjectMode();
                    }
                    else
                    {
                        // If we are not recovering ... stop ejecting batteries because the main UPS battery can't be discharged
                        if (mBatteryEjectModeForcedByChargeError && !mExternalBatteryRecoveryStarted)
                        {
                            Log.Write("Cancelling battery eject mode to recover weakest batteries with errors first.");
                            ClearBatteryEjectMode();

                        }
                    }

                    // Cannot clear UPS via discharging ... try recovering external batteries with errors first.
                    mExternalBatteryRecoveryStarted = true;
                }
            }
            else
            {
                // Arrived here because no batteries have recoverable charge errors
                if (newStatus.ExternalBatteryMaxChargePercentage > 85)
                {
                    // Some batteries still have their chargers disabled ... start eject mode to regularly discharge 
                    // their batteries to prevent further battery damage
                    if (newStatus.ChargerDisabled > BatteryChargerDisabledFlags.None)
                    {
                        Log.Write("Starting battery eject mode to regularly discharge all batteries.");
                        StartEjectMode();
                    }
                }
                else if (mBatteryEjectModeForcedByChargeError)
                {
                    // Nothing in the errors section above was triggered, so cancel eject mode regardless of whether it was started due to errors.
                    // (those errors might have occurred in the past, but we are safe now).
                    Log.Write("Cancelling battery eject mode because batteries have been properly discharged.");
                    ClearBatteryEjectMode();
                }
            }
        }

        void StartEjectMode()
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                mBatteryEjectModeForcedByChargeError = true;
                mProvider.SetBatteryEjectMode(true, false, result =>
                {
                    if (result != ToolControlSystem.Enums.ConditionCodes.Success)
                    {
                        Log.Write($"Failed to set BatteryEjectMode: {result}");
                    }
                });
            });
        }
        void ClearBatteryEjectMode()
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                mProvider.SetBatteryEjectMode(false, false, result =>
                {
                    if (result == ToolControlSystem.Enums.ConditionCodes.Success)
                    {
                        mBatteryEjectModeForcedByChargeError = false;
                    }
                    else
                    {
                        Log.Write($"Failed to cancel BatteryEjectMode: {result}");
                    }
                });
            });
        }
    }
}
