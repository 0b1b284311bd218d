/*
 * Captures one camera image of a bin. It checks its inputs, turns the tower LEDs on, moves the
 * tambour to the bin's shelf height, then registers for the camera's next ready image. Each step
 * starts the next from its own callback. A missing tower, bin or camera ends the run at once with
 * an error condition and a null image.
 */
using System;
using System.Windows.Media.Imaging;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinImager
    {
        private const int IMAGE_OFFSET_HEIGHT_INCHES_FROM_BOTTOM = 8;
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo, BitmapSource> mCallback;
        private readonly IRotaryTambourTower mTowerInterface;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;


        public BinImager(IDisplayManagerBase deviceInfo, IRotaryTambourTower towerInterface, BinFetcher.RotaryTambourBin targetBin, Action<ConditionInfo, BitmapSource> callback)
        {
            mDeviceInfo = deviceInfo;
            mTowerInterface = towerInterface;
            mCallback = callback;
            mTargetBin = targetBin;
        }

        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinImager_Start, mDeviceInfo, () =>
            {
                if (mTowerInterface is null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.BinImager_Start), null);
                    return;
                }

                if (mTargetBin is null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.ArgumentOutOfRange, ConditionLocations.BinImager_Start, "target bin"), null);
                    return;
                }

                if (mTowerInterface.WebCameraInterface is null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.BinImager_Start, "no camera interface"), null);
                    return;
                }

                mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(OnLedOnResult));
            },
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinImager_Start), null);
            });
        }

        private void Completed(ConditionInfo result, BitmapSource image)
        {
            mCallback?.Invoke(result, image);
        }

        private void OnLedOnResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinImager_OnLedOnResult, mDeviceInfo, () =>
            {
                // A one-inch span at the bin's shelf height replaces the bin's full height. For
                // example, a shelf of 10 gives counts 329 to 357.
                BinFetcher.RotaryTambourBin tempTargetBin = new(
                    mTargetBin.Stack,
                    mTargetBin.Column,
                    mTargetBin.ShelfHeight,
                    1);

                // Because the move goes through BinFetcherWrapped, it runs behind a wait screen.
                // It also leaves the controller's CurrentPosition set to this one-inch copy rather
                // than to mTargetBin.
                new BinFetcherWrapped(mDeviceInfo, mTowerInterface?.RotaryControlInterface, tempTargetBin, OnBinFetcherResult).Start();
            },
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinImager_OnLedOnResult), null);
            });
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            // A failed move ends the run with its result and no image.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinImager_OnBinFetcherResult, mDeviceInfo, () =>
            {
                if (info.Condition != ConditionCodes.Success)
                {
                    Completed(info, null);
                    return;
                }

                // The camera drives the rest of the run; nothing completes it until the camera
                // calls OnImageAcquired.
                mTowerInterface.WebCameraInterface.SetImageReadyCallback(OnImageAcquired);
            },
            () =>
            {
                // The fallback finishes through OnImageAcquired with a null image.
                OnImageAcquired(null);
            });
        }

        /// <summary>
        /// Reports Success for any image the camera delivers, null included.
        /// </summary>
        private void OnImageAcquired(BitmapSource source)
        {
            Completed(new ConditionInfo(ConditionCodes.Success, ConditionLocations.BinImager_OnImageAcquired), source);
        }
    }
}
