/*
 * Moves the rotary tambour so the target bin's stack, column and height span line up. It converts
 * the bin's shelf and bin heights from inches to hardware counts and sends one fetch command. If
 * the device answers that calibration is required, it runs the calibrator once and resends the
 * command; any other answer ends the run. Completed records the outcome on the controller's
 * CurrentPosition, which is the target bin after success and null otherwise, before passing the
 * result to the callback.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    public class BinFetcher
    {
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly IRotaryTambourController mHardware;
        private readonly RotaryTambourBin mTargetBin;
        /// <summary>
        /// Set once the calibrator has finished, so a second CalibrationRequired answer is passed
        /// back as a failure instead of starting another calibration.
        /// </summary>
        private bool mCalibrationAttempted;

        /// <summary>
        /// Linear mapping: counts = 50 + round(27.8833 * inches). 1723 is the highest count
        /// accepted.
        /// </summary>
        private const double TAMBOUR_COUNTS_PER_INCH = 27.8833;
        private const int TAMBOUR_BASE_OFFSET = 50;
        private const int TAMBOUR_MAX_OFFSET = 1723;

        public BinFetcher(IDisplayManagerBase deviceInfo, IRotaryTambourController hardware, RotaryTambourBin targetBin, Action<ConditionInfo> callback)
        {
            mDeviceInfo = deviceInfo;
            mHardware = hardware;
            mCallback = callback;
            mTargetBin = targetBin;
        }

        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetcher_Start, mDeviceInfo, () =>
            {
                // A null controller goes straight to the callback instead of Completed, because
                // Completed writes to mHardware.CurrentPosition.
                if (mHardware is null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.BinFetcher_Start));
                    return;
                }

                if (mTargetBin is null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.ArgumentOutOfRange, ConditionLocations.BinFetcher_Start, "target bin"));
                    return;
                }

                SendFetchCommand();
            },
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetcher_Start));
            });
        }

        private void Completed(ConditionInfo result)
        {
            if (result is not null && result.Condition == ConditionCodes.Success)
            {
                mHardware.CurrentPosition = mTargetBin;
            }
            else
            {
                // Null marks the position as unknown after any failure, including a null result.
                mHardware.CurrentPosition = null;
            }

            mCallback?.Invoke(result);
        }

        private void SendFetchCommand()
        {
            /* The hardware inputs in counts offset linearly from the actual tower height, with:
             * 50 counts = 0 inches height
             * 1723 counts = 59.8 inches height
             * 
             * Note: this calibration as seen above is roughly 27.8833 counts / inch
             */
            int lowerHeightInCounts = TambourInchesToCount(mTargetBin.ShelfHeight);
            int upperHeightInCounts = TambourInchesToCount(mTargetBin.ShelfHeight + mTargetBin.BinHeight);

            // These throws leave through the ExceptionDisplayHandler that wraps each caller. The
            // lower check fails only for a negative shelf height; for example, -1 inch gives 50 -
            // 28 = 22. The order check fails when BinHeight is zero or negative.
            if (lowerHeightInCounts < TAMBOUR_BASE_OFFSET)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.OutOfRange, ConditionLocations.BinFetcher_SendFetchCommand,
                    $"lower tambour value {lowerHeightInCounts} outside range"));
            }

            // For example, a shelf of 58 plus a bin of 3 is 61 inches, which is 50 +
            // round(1700.88) = 1751 counts, above 1723.
            if (upperHeightInCounts > TAMBOUR_MAX_OFFSET)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.OutOfRange, ConditionLocations.BinFetcher_SendFetchCommand,
                    $"upper tambour value {upperHeightInCounts} outside range"));
            }

            if (lowerHeightInCounts >= upperHeightInCounts)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.OutOfRange, ConditionLocations.BinFetcher_SendFetchCommand,
                    $"lower tambour value {lowerHeightInCounts} above upper tambour value {upperHeightInCounts}"));
            }

            // The upper count goes before the lower one in the command. For example, a shelf of 10
            // and a bin of 5 send 468, then 329.
            mHardware.SendCommandToDevice(new FetchBinCommand(OnFetchBinCommandResult, mTargetBin.Stack, mTargetBin.Column, upperHeightInCounts, lowerHeightInCounts));
        }

        private void OnFetchBinCommandResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetcher_OnFetchBinCommandResult, mDeviceInfo, () =>
            {
                // If we got a calibration error, see if we can recover by running the calibration
                if (result == ConditionCodes.CalibrationRequired && !mCalibrationAttempted)
                {
                    new Calibrator(mDeviceInfo, mHardware, OnCalibratorComplete, false).Start();
                }
                else
                {
                    Completed(new ConditionInfo(result, ConditionLocations.BinFetcher_OnFetchBinCommandResult, status));
                }
            },
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetcher_OnFetchBinCommandResult));
            });
        }

        private void OnCalibratorComplete(ConditionInfo info)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetcher_OnCalibratorComplete, mDeviceInfo, () =>
            {
                mCalibrationAttempted = true;

                if (info.Condition == ConditionCodes.Success)
                {
                    SendFetchCommand();
                }
                else
                {
                    Completed(info);
                }
            },
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetcher_OnCalibratorComplete));
            });
        }

        /// <summary>
        /// Inverse of TambourInchesToCount, and only for counts from 50 to 1723. For example, 329
        /// counts gives 279 / 27.8833, about 10.006 inches, because the rounding of the forward
        /// conversion is not undone.
        /// </summary>
        public static double TambourCountsToInches(int counts)
        {
            if (counts < TAMBOUR_BASE_OFFSET || counts > TAMBOUR_MAX_OFFSET)
            {
                throw new ArgumentOutOfRangeException();
            }

            return (counts - TAMBOUR_BASE_OFFSET) / TAMBOUR_COUNTS_PER_INCH;
        }
        /// <summary>
        /// No range check here; SendFetchCommand compares the result against the offsets.
        /// Math.Round rounds exact halves to the nearest even number.
        /// </summary>
        public static int TambourInchesToCount(double inches)
        {
            return TAMBOUR_BASE_OFFSET + (int)Math.Round(TAMBOUR_COUNTS_PER_INCH * inches);
        }

        public class RotaryTambourBin
        {
            public int Stack { get; }
            public int Column { get; }
            public int ShelfHeight { get; }
            public int BinHeight { get; }

            /// <summary>
            /// The decoder also returns a raw shelf height, which this constructor discards.
            /// </summary>
            public RotaryTambourBin(int compartmentAddress)
            {
                (int stack, int column, int shelfHeight, int binHeight, int shelfHeightRaw) = WcfCompartment.DecodeTambourAddress(compartmentAddress);
                Stack = stack;
                Column = column;
                ShelfHeight = shelfHeight;
                BinHeight = binHeight;
            }

            public RotaryTambourBin(int stack, int column, int shelfHeight, int binHeight)
            {
                Stack = stack;
                Column = column;
                ShelfHeight = shelfHeight;
                BinHeight = binHeight;
            }

            /// <summary>
            /// Stack 0 accepts columns 1 to 3 and 10 to 15, so stack 0 with column 7 is rejected.
            /// Any other stack must be 3 or less and use columns 1 to 8. Every address whose shelf
            /// height plus bin height exceeds 60 inches is rejected.
            /// </summary>
            public bool IsValidAddress()
            {
                // Per spec, all tambour designations are going to come through as stack 0.
                if (Stack == 0)
                {
                    if (Column is < 1 or > 15 || (Column > 3 && Column < 10))
                    {
                        return false;
                    }
                }
                // Allow for stacks 1-3 via the powerbolt command set, should someone need it later.
                else
                {
                    if (Stack > 3)
                    {
                        return false;
                    }

                    if (Column is < 1 or > 8)
                    {
                        return false;
                    }
                }

                if (ShelfHeight + BinHeight > 60)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
