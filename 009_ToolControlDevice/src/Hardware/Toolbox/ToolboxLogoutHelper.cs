using System;
using System.Collections.Generic;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxLogoutHelper
    {
        private bool mWaitingForImages;
        private bool mWaitingForFinalToolDetect;
        private bool mWaitingForSetModeResponse;
        private bool mResultsSent;

        private readonly IToolboxHAL mHAL;
        private readonly object mCompletionLock = new object();

        private IEnumerable<DrawerImageData> mImageSet;

        private readonly Action<ToolboxLogoutData> mResultCallback;

        /// <summary>
        /// Starts the logout as soon as it is constructed and reports through resultCallback at
        /// most once. With no system-mode support it completes immediately with Success and no
        /// images.
        /// </summary>
        public ToolboxLogoutHelper(IToolboxHAL hal, IDeviceInfo deviceInfo, bool useLowPowerLogout, bool wasLoggedInWithErrorState, bool alreadyLoggedOut, bool ignoreToolDetectData, Action<ToolboxLogoutData> resultCallback)
        {
            mHAL = hal;
            mResultCallback = resultCallback;

            if (mHAL.SupportsSetSystemMode)
            {
                if (mHAL.StitchedImageProvider != null)
                {
                    // Only waited on when a stitched image provider exists, otherwise completion
                    // would never fire.
                    mWaitingForImages = true;
                    mHAL.StitchedImageProvider.ImageSetCompleted += OnStitchedImageSetCompleted;
                }

                mWaitingForSetModeResponse = true;

                // force to done if we're still logged in with an error
                if (wasLoggedInWithErrorState || alreadyLoggedOut)
                {
                    mWaitingForImages = false;
                    mWaitingForFinalToolDetect = false;
                }

                if (ignoreToolDetectData) mWaitingForFinalToolDetect = false;

                var powerSetting = useLowPowerLogout ? SystemModes.Powerdown : SystemModes.Sleep;
                
                // The mode change waits for drawers to close first, so this response may arrive
                // much later on another thread.
                var setModeResponseCallback = new Action<ConditionCodes>((x) => OnBoxLockerResult(x));
                var boxLockerSetPowerState = new ToolBoxSecureHelper(deviceInfo, powerSetting, setModeResponseCallback, false, true);

                mHAL.SetSystemModeManaged(boxLockerSetPowerState);
            }
            else
            {
                Log.Write("HardwareLayer does not support set system mode, invoking callback");
                CheckForCompletion(ConditionCodes.Success);
            }
        }

        private void OnBoxLockerResult(ConditionCodes result)
        {
            lock (mCompletionLock)
            {
                mWaitingForSetModeResponse = false;
                CheckForCompletion(result);
            }
        }
        
        /// <summary>
        /// Unsubscribed in CompleteProcess, so an image set arriving after completion is dropped.
        /// </summary>
        private void OnStitchedImageSetCompleted(IEnumerable<DrawerImageData> imageSet)
        {
            lock (mCompletionLock)
            {
                Log.Write("Debug - image set complete");
                mImageSet = imageSet;
                mWaitingForImages = false;
                CheckForCompletion(ConditionCodes.Success);
            }
        }

        /// <summary>
        /// Any error code completes at once, even while images or the mode response are pending;
        /// Success completes only when every wait flag is clear. mResultsSent makes later calls
        /// no-ops.
        /// </summary>
        private void CheckForCompletion(ConditionCodes result)
        {
            lock (mCompletionLock)
            {
                if (!mResultsSent) // make sure we haven't finished already
                {
                    if (result == ConditionCodes.Success)
                    {
                        // only complete if we don't have anything else to wait for
                        if (!mWaitingForImages && !mWaitingForSetModeResponse && !mWaitingForFinalToolDetect)
                        {
                            CompleteProcess(ConditionCodes.Success);
                        }
                    }
                    else
                    {
                        CompleteProcess(result);
                    }
                }
            }
        }

        /// <summary>
        /// Must run under mCompletionLock; the callback is invoked while the lock is held.
        /// </summary>
        private void CompleteProcess(ConditionCodes result)
        {
            mResultsSent = true;
            if (mHAL.StitchedImageProvider != null)
            {
                mHAL.StitchedImageProvider.ImageSetCompleted -= OnStitchedImageSetCompleted;
            }

            mResultCallback?.Invoke(new ToolboxLogoutData(result, mImageSet));
        }
    }
}
