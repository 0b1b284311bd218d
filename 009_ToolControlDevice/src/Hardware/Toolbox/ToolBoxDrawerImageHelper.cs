/*
 * Captures a closed image of one target drawer. It prompts the user to open and close that drawer,
 * checks the scan reported when the drawer closes, then starts the lock process and waits for the
 * stitched image set. Setup attaches the drawer-state and image-set handlers, and Cleanup detaches
 * them. A shared lock and the mFinished flag make the callback fire once. It receives either the
 * decoded bitmap with Success, or a failure code with null, depending on whether lock failure,
 * cancellation or image arrival comes first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
   public class ToolBoxDrawerImageHelper: AbstractToolBoxStateChanger
   {
      /// <summary>
      /// Carries user-facing status text: prompts, scan errors, and locking and download progress.
      /// </summary>
      public event Action<string> StatusUpdated;

      private readonly Action<ConditionCodes, Bitmap> mCallback;
      private readonly int mTargetDrawer;
      /// <summary>
      /// Highest LastLineSeen accepted for a closed-drawer scan; larger values count as an
      /// incomplete scan.
      /// </summary>
      private readonly int mRequiredBackLineScan;
      private bool mReadyToLock;
      private readonly string mUserPromptText;
      private readonly SoundFiles mUserPromptSound;

      public ToolBoxDrawerImageHelper(int targetDrawer, int requiredBackLineScan, IDeviceInfo deviceInfo, Action<ConditionCodes, Bitmap> callback,
         string userPromptText = null, SoundFiles? userSoundPrompt = null):base(SystemModes.Production, deviceInfo, false, false, true)
      {
         mCallback = callback;
         mTargetDrawer = targetDrawer;
         mRequiredBackLineScan = requiredBackLineScan;
         // Defaults to the open-and-close prompt formatted with the target drawer number.
         mUserPromptText = userPromptText ?? string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, mTargetDrawer);
         mUserPromptSound = userSoundPrompt ?? SoundFiles.OpenAndCloseTargetDrawer;
      }

      protected override ConditionLocations ErrorLocation => ConditionLocations.ToolBoxDrawerImageHelper;

      protected override void Setup()
      {
         StartCapturingDrawerImage();
      }

      /// <summary>
      /// Stays false until the target drawer closes with a good, complete scan, and is reset by
      /// every later drawer state change.
      /// </summary>
      protected override bool CheckPrecondition()
      {
         return mReadyToLock;
      }

      protected override void ResultReceived(ConditionCodes result)
      {
         // Success only means the lock step worked; the callback waits for the stitched image set
         // in OnStitchedImageSetComplete.
         if(result == ConditionCodes.Success)
         {
            StatusUpdated?.Invoke(GUIStrings.Downloading + " " + GUIStrings.ArchiveImage);
            return;
         }
         
         StatusUpdated?.Invoke(GUIStrings.Lock+": "+GUIStrings.Failed);
         // A failure reports the result code without an image, unless cancellation or an image set
         // has already finished the helper.
         lock(mLockingObject)
         {
            if(mFinished)
               return;

            Cleanup();
            mCallback?.Invoke(result, null);
         }
      }

      protected override void CancelInternal(bool continueWithError)
      {
         lock(mLockingObject)
         {
            if (mFinished)
               return;

            Cleanup();
            // continueWithError selects InterruptedWithError over Interrupted.
            mCallback?.Invoke((continueWithError ? ConditionCodes.InterruptedWithError : ConditionCodes.Interrupted), null);
         }
      }

      /// <summary>
      /// Sets mFinished and detaches both hardware handlers; every caller holds mLockingObject, so
      /// no other path can also invoke the callback.
      /// </summary>
      private void Cleanup()
      {
         mFinished = true;
         mHal.StitchedImageProvider.ImageSetCompleted -= OnStitchedImageSetComplete;
         mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnWaitingForTargetDrawerStateChanged;
      }

      private void StartCapturingDrawerImage()
      {
         mHal.StitchedImageProvider.ImageSetCompleted += OnStitchedImageSetComplete;
         mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnWaitingForTargetDrawerStateChanged;
         StatusUpdated?.Invoke(mUserPromptText);
         mDeviceInfoBase.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(mUserPromptSound));
      }

      private void OnWaitingForTargetDrawerStateChanged(DrawerStateChangeData status)
      {
         lock(mLockingObject)
         {
            if(mFinished)
               return;
         }

         // Any drawer change withdraws readiness, so opening a drawer again after a good scan
         // cancels it until the next good close.
         mReadyToLock = false;
         // Opening a different drawer shows an incorrect-drawer message. Other combinations, such
         // as opening the target drawer, only reset readiness.
         if(status.IsOpen && (status.DrawerNumber != mTargetDrawer))
         {
            StatusUpdated?.Invoke(string.Format("{0} {1} ({2}).\n{3}.", GUIStrings.Incorrect, GUIStrings.Drawer, status.DrawerNumber,string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, mTargetDrawer)));
         }
         else if(!status.IsOpen && (status.DrawerNumber == mTargetDrawer))
         {
            if(!status.IsGoodScan)
            {
               StatusUpdated?.Invoke(GUIStrings.BadScan+"\n"+string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, mTargetDrawer));
               return;
            }
            if(status.LastLineSeen > mRequiredBackLineScan)
            {
               Log.Write($"LastLineSeen {status.LastLineSeen} > required value of {mRequiredBackLineScan}");
               StatusUpdated?.Invoke(GUIStrings.IncompleteDrawerScan+"\n"+string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, mTargetDrawer));
               return;
            }

            StatusUpdated?.Invoke(GUIStrings.Locking);
            mReadyToLock = true;
            // Pauses one second after showing the locking status, then starts the base process
            // while mReadyToLock is true.
            Thread.Sleep(1000);
            StartProcess();
         }
      }

      private void OnStitchedImageSetComplete(IEnumerable<DrawerImageData> imageSet)
      {
         lock(mLockingObject)
         {
            if(mFinished)
               return;

            Cleanup();
            // Only the closed image of the target drawer counts; images of other drawers in the
            // set are ignored.
            var image = imageSet.FirstOrDefault((im) => im.Drawer == mTargetDrawer && im.IsClosedImage);
            if(image != null)
            {
               // A matching image that failed to decode yields ImageProcessFailure, while no match
               // yields NoImage; both pass a null bitmap.
               if(image.DecodedImage != null)
               {
                  mCallback?.Invoke(ConditionCodes.Success, image.DecodedImage);
                  return;
               }
               else
               {
                  mCallback?.Invoke(ConditionCodes.ImageProcessFailure, null);
               }
            }
            else
            {
               mCallback?.Invoke(ConditionCodes.NoImage, null);
            }
         }
      }
   }
}
