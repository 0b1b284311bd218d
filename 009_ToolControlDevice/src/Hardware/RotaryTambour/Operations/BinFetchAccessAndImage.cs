/*
 * Runs one tambour access as a chain of asynchronous steps, each step started from the previous
 * step's completion callback. The steps are an optional camera image before the door opens, then a
 * bin fetch with its door transaction, then an optional image afterwards followed by turning the
 * LEDs off. The BeforeSingle and AfterSingle flags of the mode passed in decide which images are
 * taken. Both images are kept in fields so that SaveImagesCallback can write them later, once the
 * caller knows the tool id.
 */
using System;
using System.Windows.Media.Imaging;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetchAccessAndImage
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly IRotaryTambourTower mTowerInterface;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;
        private readonly string mDoorOpenDisplayMessage;
        private readonly TambourImageModes mImageOptions;

        /// <summary>
        /// Null until the matching imaging step returns; SaveImagesCallback reads both fields.
        /// </summary>
        private BitmapSource mBeforeOpenImage;
        private BitmapSource mAfterOpenImage;
        /// <summary>
        /// True when BinImager takes the before image and so handles the LEDs. FetchBinForAccess
        /// passes the negation, so the door transaction sends its own LED commands only when no
        /// before image was taken.
        /// </summary>
        private bool mImagerControlsLeds = true;


        public BinFetchAccessAndImage(IDeviceInfo deviceInfo, IRotaryTambourTower towerInterface, BinFetcher.RotaryTambourBin targetBin,
           Action<ConditionInfo> callback, TambourImageModes imageOptions, string doorOpenDisplayMessage = null)
        {
            mDeviceInfo = deviceInfo;
            mTowerInterface = towerInterface;
            mCallback = callback;
            mTargetBin = targetBin;
            mImageOptions = imageOptions;
            mDoorOpenDisplayMessage = doorOpenDisplayMessage;
        }

        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetchAccessAndImage_Start, mDeviceInfo, () =>
            {
                // If imaging before opening, do the image first, then fetch the bin
                if (mImageOptions.HasFlag(TambourImageModes.BeforeSingle))
                {
                    mImagerControlsLeds = true;
                    new BinImager(mDeviceInfo, mTowerInterface, mTargetBin, OnBeforeImageResult).Start();
                }
                // Normal flow is to fetch the bin, then take image
                else
                {
                    mImagerControlsLeds = false;
                    FetchBinForAccess();
                }
            },
            () =>
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetchAccessAndImage_Start));
            });
        }

        /// <summary>
        /// A failed before image is only logged. The fetch still runs, and mBeforeOpenImage holds
        /// whatever source the imager returned, possibly null.
        /// </summary>
        private void OnBeforeImageResult(ConditionInfo result, BitmapSource source)
        {
            if (result.Condition != ConditionCodes.Success)
            {
                Log.Write(result.DevInfo());
            }

            mBeforeOpenImage = source;
            FetchBinForAccess();
        }

        private void FetchBinForAccess()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetchAccessAndImage_FetchBinForAccess, mDeviceInfo, () =>
            {
                new BinFetchAndAccess(mDeviceInfo, mTowerInterface, mTargetBin, OnBinFetchAndAccessResult, mDoorOpenDisplayMessage, mImagerControlsLeds == false).Start();
            },
            () =>
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetchAccessAndImage_FetchBinForAccess));
            });
        }

        /// <summary>
        /// A failed fetch or door step ends the run with that result, and no after image is taken.
        /// </summary>
        private void OnBinFetchAndAccessResult(ConditionInfo info)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetchAccessAndImage_OnBinFetchAndAccessResult, mDeviceInfo, () =>
            {
                if (info.Condition != ConditionCodes.Success)
                {
                    Log.Write(info.DevInfo());
                    mCallback?.Invoke(info);
                    return;
                }

                if (mImageOptions.HasFlag(TambourImageModes.AfterSingle))
                {
                    new BinImager(mDeviceInfo, mTowerInterface, mTargetBin, OnAfterImageResult).Start();
                }
                else
                {
                    mCallback?.Invoke(info);
                }
            },
            () =>
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetchAccessAndImage_OnBinFetchAndAccessResult));
            });
        }

        /// <summary>
        /// An image failure is logged, not returned. The run then turns the LEDs off, and the
        /// caller's final result is the LED command's code, so a failed image with a successful LED
        /// command still reports success.
        /// </summary>
        private void OnAfterImageResult(ConditionInfo result, BitmapSource source)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BinFetchAccessAndImage_OnAfterImageResult, mDeviceInfo, () =>
            {
                if (result.Condition != ConditionCodes.Success)
                {
                    Log.Write(result.DevInfo());
                }

                mAfterOpenImage = source;
                mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(OnLedOffResult));
            },
            () =>
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.BinFetchAccessAndImage_OnAfterImageResult));
            });
        }

        private void OnLedOffResult(ConditionCodes result, string info)
        {
            mCallback?.Invoke(new ConditionInfo(result, ConditionLocations.BinFetchAccessAndImage_OnLedOffResult));
        }

        /// <summary>
        /// Persists the held images after the access. Tool ids of 100000 and above are saved, each
        /// image only if it exists and its flag is set in modeSelect. For example, toolId 100042
        /// with modeSelect BeforeSingle saves only the before image. Lower ids count as local and
        /// are skipped, with a log line only when there was an image to skip. Any exception from
        /// saving is logged and swallowed.
        /// </summary>
        public void SaveImagesCallback(DateTime timeStamp, int toolId, TambourImageModes modeSelect)
        {
            try
            {
                // 100000 is arbitrary but should account for all tools and bins with 99999 listed
                if (toolId >= 100000)
                {
                    if (mBeforeOpenImage is not null && modeSelect.HasFlag(TambourImageModes.BeforeSingle))
                    {
                        TambourImageSaver.SaveImage(mBeforeOpenImage, toolId, TambourImageModes.BeforeSingle, mDeviceInfo, timeStamp);
                    }

                    if (mAfterOpenImage is not null && modeSelect.HasFlag(TambourImageModes.AfterSingle))
                    {
                        TambourImageSaver.SaveImage(mAfterOpenImage, toolId, TambourImageModes.AfterSingle, mDeviceInfo, timeStamp);
                    }
                }
                else if (mBeforeOpenImage is not null || mAfterOpenImage is not null)
                {
                    Log.Write($"Skipping image save for toolId {toolId} since it is a local tool id");
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }
    }
}
