/*
 * Runs a drawer's pocket signature training as a BackgroundWorker state machine. It collects
 * absent color signatures (pallet pockets first when pallets are trained), optionally lets the
 * user place unique tools, collects one or more present samples, optionally captures a
 * locked-drawer training image, checks for color tag changes and then writes the signatures to the
 * database. OnDoWork subscribes to hardware events, picks the first state and then only polls for
 * cancellation; most transitions are made by AdvanceToNextState, called from tool detection
 * events, camera and box-lock command callbacks and user dialog callbacks. Those callers share
 * mCurrentState, mCurrentPresentSignatureStep and mTagDetectionData, and write detected colors
 * straight into the request's signature regions, which UpdateDatabase later serializes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Windows.Media;
using Common;
using Database;
using Database.ChangeLogging;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Designer category "Code" makes the Windows Forms designer open this class as code rather
    /// than as a design surface. The worker reports progress as a percent plus a text prompt for
    /// the UI, and supports cancellation, which OnDoWork turns into a ProcessCancelled exception.
    /// </summary>
    [DesignerCategory("Code")]
    public class SignatureTrainerBGW : BackgroundWorker
    {
        #region Private Classes

        /// <summary>
        /// Input to one training run. The trainer also writes into it: EnableUniquePocketSelect is
        /// forced off when no presents are trained, and the StoredSignatures lists inside
        /// RequestedSignatures are filled with detected colors, so after the run the caller's
        /// signature objects hold the new data.
        /// </summary>
        public class PocketSignatureTrainingRequest : ILoggable
        {
            /// <summary>
            /// Passed by reference to PickUniqueToolPocketTrainingVM; the trainer itself never
            /// reads it.
            /// </summary>
            public List<int> OrphanToolIds = new List<int>();
            /// <summary>
            /// Signatures to train. In each region's StoredSignatures, index 0 holds the absent
            /// signature and indexes 1 to NumPresentsToTrain hold the present samples.
            /// </summary>
            public List<PocketSignatureFull> RequestedSignatures;
            /// <summary>
            /// When true, absent signatures are collected first; when false, the constructor
            /// rejects any region that has no stored signature yet.
            /// </summary>
            public bool TrainAbsents;
            /// <summary>
            /// Number of present samples. Zero with TrainAbsents only resets absents; zero with
            /// CaptureTrainingImage still passes through the present step once to take the image.
            /// </summary>
            public int NumPresentsToTrain;
            /// <summary>
            /// Selects full or partial drawer prompts and is passed to UpdateTrainingDates together
            /// with its negation.
            /// </summary>
            public bool IsFullDrawer;
            /// <summary>
            /// Drawer being trained, 1 to 14; detection summaries and images for other drawers are
            /// ignored.
            /// </summary>
            public int DrawerNumber;
            /// <summary>
            /// Requests a locked-drawer image, saved as the drawer's trained image and taken after
            /// the first accepted present detection.
            /// </summary>
            public bool CaptureTrainingImage;
            /// <summary>
            /// Adds the IdentifyUniqueToolLocations step before presents; cleared in the
            /// constructor when NumPresentsToTrain is 0.
            /// </summary>
            public bool EnableUniquePocketSelect;
            /// <summary>
            /// Image shown in the unique pocket picker; when null, the drawer's stored trained
            /// image is loaded instead.
            /// </summary>
            public ImageSource UniquePocketSelectDrawerImage = null;
            /// <summary>
            /// Passed to the unique pocket picker and written to the log.
            /// </summary>
            public bool DeactivateRemainingOrphanTools = false;

            public PocketSignatureTrainingRequest(int drawerNumber, bool trainAbsents, int numPresentsToTrain, bool captureTrainingImage, bool isFullDrawer, bool enableUniquePocketSelect, List<PocketSignatureFull> requestedSignatures)
            {
                DrawerNumber = drawerNumber;
                TrainAbsents = trainAbsents;
                NumPresentsToTrain = numPresentsToTrain;
                CaptureTrainingImage = captureTrainingImage;
                IsFullDrawer = isFullDrawer;
                EnableUniquePocketSelect = enableUniquePocketSelect;
                RequestedSignatures = requestedSignatures;
            }

            /// <summary>
            /// Builds a two-line summary of the request's flags for the log; the signature list and
            /// orphan tool IDs are not included.
            /// </summary>
            public string LogInfo()
            {
                var sb = new StringBuilder("Training Request ");
                sb.Append($"{nameof(DrawerNumber)} = {DrawerNumber}; ");
                sb.Append($"{nameof(IsFullDrawer)} = {IsFullDrawer}; ");
                sb.Append($"{nameof(TrainAbsents)} = {TrainAbsents}; ");
                sb.Append($"{nameof(NumPresentsToTrain)} = {NumPresentsToTrain}; ");
                sb.Append("\n");
                sb.Append($"{nameof(CaptureTrainingImage)} = {CaptureTrainingImage}; ");
                sb.Append($"{nameof(EnableUniquePocketSelect)} = {EnableUniquePocketSelect}; ");
                sb.Append($"{nameof(DeactivateRemainingOrphanTools)} = {DeactivateRemainingOrphanTools}; ");
                return sb.ToString();
            }
        }

        #endregion Private Classes

        #region Private Enums

        /// <summary>
        /// Steps of a training run. Not every run visits each one: ChangeImageCaptureSettings
        /// occurs only when an image is requested but the device does not save closed archive
        /// images, the pallet step only when pallets are trained, and GetTrainingImage is entered
        /// once from GetPresentSignatures.
        /// </summary>
        private enum SignatureTrainingSteps
        {
            /// <summary>
            /// Temporarily switches the cameras to save closed images before training starts.
            /// </summary>
            ChangeImageCaptureSettings,
            StartTraining,
            /// <summary>
            /// Absent signatures for non-pallet pockets, stored at index 0.
            /// </summary>
            GetAbsentSignatures,
            /// <summary>
            /// Absent signatures for pallet pockets only, taken before the other absents.
            /// </summary>
            GetPalletAbsentSignatures,
            /// <summary>
            /// User picks pockets for unique tools; the work is started inside
            /// UserPromptCurrentState.
            /// </summary>
            IdentifyUniqueToolLocations,
            /// <summary>
            /// Repeated once per present sample, counted by mCurrentPresentSignatureStep.
            /// </summary>
            GetPresentSignatures,
            /// <summary>
            /// The box is locked to capture the closed drawer image, then unlocked.
            /// </summary>
            GetTrainingImage,
            AnalyzeColorTags,
            DatabaseUpdate,
            Complete,
        }

        #endregion Private Enums

        #region Private Members

        //After the data is received, reset the thread which will cause us to loop
        private readonly AutoResetEvent callbackWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Hardware access for detection, drawer state, stitched images and system mode changes;
        /// the constructor checks it and two of its providers for null.
        /// </summary>
        private readonly IToolboxHAL mHal;

        /// <summary>
        /// The request, changed in place as signatures are collected.
        /// </summary>
        private readonly PocketSignatureTrainingRequest mTrainingRequest;

        /// <summary>
        /// Current step; read and written from event and callback threads as well as from the
        /// worker thread.
        /// </summary>
        private SignatureTrainingSteps mCurrentState;

        //number of using tool/no tools samples already collected
        private int mCurrentPresentSignatureStep = 1;

        /// <summary>
        /// True only when absents are trained and at least one requested signature is a pallet;
        /// adds the pallet absent step and changes the prompts.
        /// </summary>
        private readonly bool mIsTrainingPallets;

        /// <summary>
        /// Serializes detection summary handling so two summaries cannot store data for the same
        /// step at the same time.
        /// </summary>
        private readonly object mDetectionEventLock = new object();

        /// <summary>
        /// Set once the training image has been captured and the box reopened, so the present step
        /// does not request it again.
        /// </summary>
        private bool mTrainingImageIsAcquired;

        /// <summary>
        /// Device context: configuration, database connection string, event bus, language, location
        /// and current employee.
        /// </summary>
        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// Set while the box is being locked for the training image so a user cancel can abort the
        /// lock; cleared in the lock callback.
        /// </summary>
        private ToolBoxSecureHelper mBoxLocker;

        //a list manifest of each complete present signature (first item in list is present1), with all region data needed to sort out individual color tag changes
        private readonly List<TagRegionData>[] mTagDetectionData;

        /// <summary>
        /// Set when the camera image options were overridden, so they are restored from the device
        /// configuration once the training image arrives.
        /// </summary>
        private bool mImageSettingsNeedRestore;
        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Validates the request before storing it, then checks the HAL; either failure throws a
        /// ToolControlException, so a constructed worker has a request with a signature list plus
        /// the detection and drawer state providers.
        /// </summary>
        public SignatureTrainerBGW(PocketSignatureTrainingRequest trainingRequest, IToolboxHAL hal, IDeviceInfo info)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mInfo = info;

            ThrowIfTrainingRequestIsInvalid(trainingRequest);

            mTrainingRequest = trainingRequest;

            //zero presents means we're resetting absent signatures only, and since we can't detect things missing until
            //we have present detections, 0 presents means that we must turn this off
            if (mTrainingRequest.NumPresentsToTrain == 0)
            {
                mTrainingRequest.EnableUniquePocketSelect = false;
            }

            // Example: TrainAbsents true and one of three signatures marked IsPallet gives pallet
            // training; with TrainAbsents false pallets are never retrained.
            mIsTrainingPallets = mTrainingRequest.RequestedSignatures.Any(rs => rs.IsPallet) && mTrainingRequest.TrainAbsents;

            // One slot per present sample; slot n-1 receives the tag data of present n. With
            // NumPresentsToTrain 0 the array is empty and color tag analysis is never reached.
            mTagDetectionData = new List<TagRegionData>[mTrainingRequest.NumPresentsToTrain];
            mHal = hal;

            // The message names the first missing piece: the HAL itself, then the detection
            // provider, then the drawer state provider.
            if (mHal == null || mHal.ToolDetectEventProvider == null || mHal.DrawerStateChangeProvider == null)
            {
                Log.Write(Log.Type.Warning, "HAL or required element is null, cannot proceed");
                throw new ToolControlException(new ConditionInfo(
                    ConditionCodes.DataIntegrFailure,
                    ConditionLocations.PocketSignatureTraining,
                    mHal == null
                        ? "HAL"
                        : mHal.ToolDetectEventProvider == null
                            ? nameof(mHal.ToolDetectEventProvider)
                            : nameof(mHal.DrawerStateChangeProvider))
                    , null);
            }
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Rejects requests that cannot be trained; each failure is reported as OutOfRange with a
        /// short reason.
        /// </summary>
        private void ThrowIfTrainingRequestIsInvalid(PocketSignatureTrainingRequest request)
        {
            if (request == null || request.RequestedSignatures == null)
            {
                throw new ToolControlException(new ConditionInfo(
                        ConditionCodes.OutOfRange,
                        ConditionLocations.PocketSignatureTraining,
                    request == null ? "request null" : "request no sigs"), null);
            }
            // Drawer numbers are 1-based; 0 or 15 is rejected.
            if (request.DrawerNumber < 1 || request.DrawerNumber > 14)
            {
                throw new ToolControlException(new ConditionInfo(
                        ConditionCodes.OutOfRange,
                        ConditionLocations.PocketSignatureTraining,
                    $"drawer {request.DrawerNumber}"), null);
            }

            // Without absent training, slot 0 of every region must already hold an absent
            // signature, because present samples are written from index 1 onward.
            if (!request.TrainAbsents)
            {
                if (request.RequestedSignatures.Any(s => s.Signature.Regions.Any(r => !r.StoredSignatures.Any())))
                {
                    throw new ToolControlException(new ConditionInfo(
                        ConditionCodes.OutOfRange,
                        ConditionLocations.PocketSignatureTraining,
                        "missing absent signatures"), null);
                }
            }
        }

        /// <summary>
        /// Undoes what OnDoWork and StartTrainingImageCapture set up: lifts the service update
        /// pause and removes all three handlers. Removing a handler that is not attached does
        /// nothing in C#, so this works whatever state the run ended in.
        /// </summary>
        private void Cleanup()
        {
            mInfo.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Publish(false);
            mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;
            mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
            mHal.StitchedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
        }

        /// <summary>
        /// Runs on the worker thread. It only starts the state machine and then waits; the steps
        /// themselves happen in event and callback handlers. An exception thrown here, including
        /// the cancel exception, ends the worker and is reported through the BackgroundWorker
        /// completion as its Error, and Cleanup runs in every case.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                //pause any other requests for a minute while we are messing around with the drawer, this request should be renewed if necessary
                mInfo.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Publish(true);

                Log.Write(mTrainingRequest.LogInfo());
                if (mIsTrainingPallets)
                {
                    Log.Write("Pallet absent signatures will be taken");
                }

                // Subscriptions come before the first prompt so no detection summary for the first
                // step is missed.
                mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;

                // Capturing the training image needs closed images to be saved, so the camera
                // settings are overridden first when the device configuration does not already
                // save them.
                if (mTrainingRequest.CaptureTrainingImage && !mInfo.DeviceConfig.ArchiveImageCloseSaved)
                {
                    Log.Write(Log.Type.Warning, "Capture training image requested and device is not configured to save closed archive images, enabling images now");
                    mCurrentState = SignatureTrainingSteps.ChangeImageCaptureSettings;
                }
                else
                {
                    mCurrentState = SignatureTrainingSteps.StartTraining;
                }

                // Starts the first step; from here on, state changes come from the handlers.
                AdvanceToNextState();

                while (mCurrentState != SignatureTrainingSteps.Complete)
                {
                    // Cancellation is checked about once per second, since the wait below times
                    // out after 1000 ms.
                    if (CancellationPending)
                    {
                        Log.Write(Log.Type.Warning, "User cancelled process");
                        if (mBoxLocker != null)
                        {
                            ReportProgress(0, "Cancelling process");
                            // Cancels the pending lock request started for the training image
                            // before the run is abandoned.
                            mBoxLocker.Cancel(false);
                        }
                        throw new ToolControlException(new ConditionInfo(
                            ConditionCodes.ProcessCancelled,
                            ConditionLocations.PocketSignatureTraining,
                            $"{mCurrentState}"), null);
                    }
                    //give the image answer function x seconds to save the image, so after the image completes, it can reset this timer
                    callbackWaitHandle.WaitOne(1000);
                }
            }
            finally
            {
                Cleanup();
            }
        }

        private void OnDrawerStateChangedEvent(DrawerStateChangeData drawerChangeData)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OptimizedDrawerTrainerStateChanged, mInfo, () =>
            {
                return;
            },
            UserPromptGenericError);
        }

        /// <summary>
        /// Entry point for hardware tool detection summaries. Only a summary that
        /// ProcessToolDetectionSummaryEvent accepts moves the state machine forward; a rejected
        /// summary leaves the state unchanged so the user can reopen the drawer and try again.
        /// Errors go to ExceptionDisplayHandler with UserPromptGenericError as the fallback.
        /// </summary>
        private void OnToolDetectionSummaryEvent(ToolDetectionSummaryData detectSummary)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PocketSignatureDetectionEvent, mInfo, () =>
            {
                //this thread is most likely going to be on the communications factory thread from the event subscription, prevent synchronous processing of the same signature data
                lock (mDetectionEventLock)
                {
                    //only process messages we care about - don't want to get other random stuff in here
                    if (ProcessToolDetectionSummaryEvent(detectSummary))
                    {
                        AdvanceToNextState();
                        return;
                    }
                }
            },
            UserPromptGenericError);
        }

        /// <summary>
        /// Result of locking the box for the training image. Success does nothing here, because the
        /// state advances only after OnImageSetCompleted and the unlock. A user cancel becomes a
        /// worker cancel that the OnDoWork loop picks up; other failures throw unless a cancel is
        /// already pending.
        /// </summary>
        private void OnToolBoxSecureCallback(ConditionCodes result)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OptimizedDrawerTrainer, mInfo, () =>
            {
                mBoxLocker = null;
                if (result != ConditionCodes.Success)
                {
                    Log.Write(result);
                    if (result == ConditionCodes.ProcessCancelled)
                    {
                        CancelAsync();
                    }
                    else if (!CancellationPending)
                    {
                        throw new ToolControlException(new ConditionInfo(result, ConditionLocations.OptimizedDrawerTrainer));
                    }
                }
            },
            UserPromptGenericError);
        }

        /// <summary>
        /// Receives the stitched image set after the box locks. It removes itself so it runs once
        /// per capture, and re-attaches the detection handler that StartTrainingImageCapture
        /// removed. It then saves this drawer's closed image, restores the camera options if they
        /// were overridden, and unlocks the box, whose result drives the next state.
        /// </summary>
        private void OnImageSetCompleted(IEnumerable<DrawerImageData> images)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DrawerTrainerImageCleanup, mInfo, () =>
            {
                mHal.StitchedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
                mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;
                // Only the closed image of the trained drawer is used; images of other drawers in
                // the set are ignored.
                var targetImage = images.FirstOrDefault(im => im.Drawer == mTrainingRequest.DrawerNumber && im.IsClosedImage);
                if (targetImage?.DecodedImage == null)
                {
                    throw new ToolControlException(
                        new ConditionInfo(
                            ConditionCodes.DataIntegrFailure
                            , ConditionLocations.DrawerTrainerImageCleanup
                            , (targetImage == null) ? "drawer image not received" : "null training image"));
                }
                SaveTrainingImage(targetImage);
                if (mImageSettingsNeedRestore)
                {
                    // Restores the device's configured image storage options; the box is unlocked
                    // either way, and on failure the error overlay gets UnlockBoxAfterGettingImage
                    // as its callback.
                    new CameraMaintenanceCommandSender(mInfo, mHal, () => new List<IHardwareCommandProvider> { new SetAuditImageOptionsCommand(mInfo.DeviceConfig.GetImageStorageOptions()) }, false, true, false, SystemModes.Production).Start(result =>
                    {
                        if (result.Condition != ConditionCodes.Success)
                        {
                            new ErrorMessageOverlayVM(result, mInfo, UnlockBoxAfterGettingImage).Launch();
                        }
                        else
                        {
                            UnlockBoxAfterGettingImage();
                        }
                    });

                }
                else
                {
                    UnlockBoxAfterGettingImage();
                }
            },
            UserPromptGenericError);
        }

        /// <summary>
        /// Result of returning the box to production mode. Success advances from GetTrainingImage
        /// back into the present step; a cancel or a failure is handled the same way as in the lock
        /// callback.
        /// </summary>
        private void OnUnlockBoxResult(ConditionCodes result)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OptimizedDrawerTrainerUnlock, mInfo, () =>
            {
                if (result == ConditionCodes.Success)
                {
                    AdvanceToNextState();
                    return;
                }
                Log.Write(result);
                if (result == ConditionCodes.ProcessCancelled)
                {
                    CancelAsync();
                }
                else if (!CancellationPending)
                {
                    throw new ToolControlException(new ConditionInfo(result, ConditionLocations.OptimizedDrawerTrainerUnlock));
                }
            },
            UserPromptGenericError);
        }

        /// <summary>
        /// Response from the color tag confirmation dialog. A null list commits nothing, and either
        /// way training moves on to the database update. If committing throws, the fallback shows a
        /// warning that the changes were not applied, with AdvanceToNextState as its callback.
        /// </summary>
        private void OnUserTagChangesConfirmResponse(List<ColorTagChangeInfo> confirmedChanges)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OptimizedDrawerTrainerCommitChanges, mInfo, () =>
            {
                if (confirmedChanges != null)
                {
                    CommitColorTagChangesToDb(confirmedChanges);
                }
                AdvanceToNextState();
            },
            () => new MessageOverlayVM(GUIStrings.ColorTagChangesNotAppliedWarning, mInfo, AdvanceToNextState).Launch());
        }

        /// <summary>
        /// Shows a retry/cancel error prompt through the progress text, with percent 0.
        /// </summary>
        private void UserPromptGenericError()
        {
            ReportProgress(0, $"{GUIStrings.Error}.\n{GUIStrings.Retry}/{GUIStrings.Cancel}");
        }

        /// <summary>
        /// Saves the training image as a JPEG at quality 75 under the path that FileTypesLocator
        /// derives from a TrainedDrawerImage request for this drawer and device, stamped with the
        /// current UTC ticks, then hands the same request to FileTransferGuiRequester.
        /// </summary>
        private void SaveTrainingImage(DrawerImageData targetImage)
        {
            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 75L);

            // First throws if no JPEG encoder is installed, as Enumerable.First does when nothing
            // matches.
            var jpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var uploadAt = DateTime.UtcNow;
            var request = new WcfFileTransferRequest
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = mTrainingRequest.DrawerNumber,
                SerialNumber = mInfo.Device.SerialNumber,
                DownloadFromService = false,
                TimeStampTicks = uploadAt.Ticks,
            };
            var fileLocator = new FileTypesLocator(request);
            // The target folder may not exist yet, so it is created before saving.
            if (!Directory.Exists(fileLocator.Directory))
            {
                Directory.CreateDirectory(fileLocator.Directory);
            }
            targetImage.DecodedImage.Save(fileLocator.FullPath, jpegCodec, encoderParams);
            // the result of the image save will confirm or cancel the transferrable request
            new FileTransferGuiRequester(request, -1).ManageUpdate(new LogInfo(mInfo.DbConnectionString), mInfo.EventManager, false);
        }

        /// <summary>
        /// Decides whether a detection summary completes the current step and, if it does, stores
        /// its colors; returning true advances the state. The step index is also the slot in each
        /// region's StoredSignatures: 0 for the absent states, 1 to N for presents. Summaries for
        /// other drawers, or received in states that do not collect signatures, return false.
        /// </summary>
        private bool ProcessToolDetectionSummaryEvent(ToolDetectionSummaryData detectSummary)
        {
            var passes = true;
            var currentDetectionStep = -1;
            if (detectSummary.Drawer != mTrainingRequest.DrawerNumber)
            {
                //this could be any errant drawer
                return false;
            }

            // Example: in GetPresentSignatures with mCurrentPresentSignatureStep 2, the colors go
            // to index 2 and the tag data to mTagDetectionData[1].
            switch (mCurrentState)
            {
                case SignatureTrainingSteps.GetPalletAbsentSignatures:
                case SignatureTrainingSteps.GetAbsentSignatures:
                    currentDetectionStep = 0;
                    break;
                case SignatureTrainingSteps.GetPresentSignatures:
                    currentDetectionStep = mCurrentPresentSignatureStep;
                    // A step beyond the requested count occurs only when an image is wanted with
                    // NumPresentsToTrain 0 (step 1 > 0). Nothing is stored then; the summary only
                    // confirms the drawer was seen in full before the box is locked.
                    if (mCurrentPresentSignatureStep > mTrainingRequest.NumPresentsToTrain)
                    {
                        if (detectSummary.Signatures.Any(s => s.Partial))
                        {
                            Log.Write($"Partial roi reported for camera region ids: {string.Join(", ", detectSummary.Signatures.Where(s => s.Partial).Select(s => s.CameraRegionID))}");
                            ReportProgress(2, "Not all tool regions seen, make sure the drawer is completely open");
                            return false;
                        }
                        else
                        {
                            Log.Write("Got no partial rois reported, assuming this is acquiring new training image only");
                            return true;
                        }
                    }
                    break;
                default:
                    Log.Write($"Tool detection summary event ignored, state = {mCurrentState}");
                    return false;
            }
            //end all of this if we don't care
            if (passes == false)
                return false;

            // Pallet and non-pallet signatures are collected in separate absent passes, and each
            // pass skips the other kind; present steps use every requested signature.
            foreach (var currentSig in mTrainingRequest.RequestedSignatures)
            {
                if ((mCurrentState == SignatureTrainingSteps.GetAbsentSignatures && currentSig.IsPallet) ||
                    (mCurrentState == SignatureTrainingSteps.GetPalletAbsentSignatures && !currentSig.IsPallet))
                {
                    continue;
                }

                foreach (var regionTarget in currentSig.Signature.Regions)
                {
                    // Regions are matched by CameraRegionID. One missing or partial region rejects
                    // the whole summary and tells the user to open the drawer fully; regions
                    // already written from this summary keep those values until the next accepted
                    // summary overwrites the same index.
                    var receivedSig = detectSummary.Signatures.FirstOrDefault(s => s.CameraRegionID == regionTarget.CameraRegionID);

                    if (receivedSig == null || receivedSig.Partial)
                    {
                        Log.Write($"Did not find a complete match for CameraRegionID {regionTarget.CameraRegionID} (camera {regionTarget.CameraNumber}) in reported data");
                        ReportProgress(2, "Did not get a match, make sure the drawer is completely open");
                        return false;
                    }

                    var receivedInfo = new ColorSignature { Colors = receivedSig.Colors };

                    // Appends when the slot does not exist yet and overwrites it otherwise.
                    // Example: a region holding only its absent entry (Count 1) at present step 1
                    // gets index 1 appended; retraining absents on a region with Count 3
                    // overwrites index 0.
                    if (regionTarget.StoredSignatures.Count < currentDetectionStep + 1)
                    {
                        regionTarget.StoredSignatures.Add(receivedInfo);
                    }
                    else
                    {
                        regionTarget.StoredSignatures[currentDetectionStep] = receivedInfo;
                    }
                }

                //data capture for color tag analysis
                if (mCurrentState == SignatureTrainingSteps.GetPresentSignatures)
                {
                    // The same summary's tag data is stored once per requested signature, into the
                    // slot of the current present sample.
                    mTagDetectionData[mCurrentPresentSignatureStep - 1] = detectSummary.TagData;
                }
            }
            return true;
        }

        /// <summary>
        /// The prompt text is the localized text of the sound that is played, so the display and
        /// the audio match.
        /// </summary>
        private string FormatTextPromptForSoundFile(SoundFiles soundPrompt)
        {
            return soundPrompt.GetLocalizedText(mInfo.SelectedLanguage);
        }

        /// <summary>
        /// Tells the user what to do in the current state through progress text, a sound and a
        /// simulator event. The percent rises from 10 for absents to 25 for presents and 94 to 100
        /// for the final steps. For IdentifyUniqueToolLocations it also does the work, opening the
        /// picker or, with nothing to pick, continuing at once.
        /// </summary>
        private void UserPromptCurrentState()
        {
            switch (mCurrentState)
            {
                case SignatureTrainingSteps.ChangeImageCaptureSettings:
                    ReportProgress(0, GUIStrings.CloseDrawersWarning);
                    break;

                case SignatureTrainingSteps.GetPalletAbsentSignatures:
                    {
                        Log.Write("Prompting user to gather pallet absent signatures");
                        // The simulator event tells a simulated drawer which kind of signature to
                        // produce.
                        mInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.Absent);
                        var message = mTrainingRequest.IsFullDrawer ? SoundFiles.TEMP_GetPalletAbsentSignatureFull : SoundFiles.TEMP_GetPalletAbsentSignaturePartial;
                        ReportProgress(0, FormatTextPromptForSoundFile(message));
                      mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(message));
                    }
                    break;

                case SignatureTrainingSteps.GetAbsentSignatures:
                    {
                        Log.Write("Prompting user to gather absent signatures");
                        SoundFiles localizedMessage;
                        // With pallets trained, pallet absents were taken first; this second pass
                        // publishes the EmptyPallets mode with the plain absent prompts, while
                        // without pallets the prompts mention an external charger.
                        if (mIsTrainingPallets)
                        {
                            mInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.EmptyPallets);
                            localizedMessage = mTrainingRequest.IsFullDrawer ? SoundFiles.TEMP_GetAbsentSignatureFull : SoundFiles.TEMP_GetAbsentSignaturePartial;
                        }
                        else
                        {
                            mInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.Absent);
                            localizedMessage = mTrainingRequest.IsFullDrawer ? SoundFiles.TEMP_GetAbsentSignatureFullWithExtChargerResetPocket : SoundFiles.TEMP_GetAbsentSignaturePartialWithExternalCharger;
                        }

                        ReportProgress(10, FormatTextPromptForSoundFile(localizedMessage));
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(localizedMessage));
                    }
                    break;

                case SignatureTrainingSteps.IdentifyUniqueToolLocations:
                    List<PickUniqueToolPocketTrainingVM.DrawerTrainingUniqueToolPocketIdGroupData> orphans;
                    using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        // Looks up unique tools in this drawer that need the user to choose a
                        // pocket, with all four checker options enabled.
                        orphans = UniqueToolChecker.GetDrawerTrainingUniqueToolPocketIdGroupData(connection, mTrainingRequest.DrawerNumber, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache, new UniqueToolChecker.UniqueToolCheckerOptions(true, true, true, true));
                    }
                    if (orphans.Count > 0)
                    {
                        Log.Write("There are unique tools requiring user identification");
                        // The picker calls OnUniqueToolPocketsPicked when it is done, which
                        // advances the state.
                        new PickUniqueToolPocketTrainingVM(orphans, mInfo, mTrainingRequest.UniquePocketSelectDrawerImage ?? new TrainedDrawerImageGetter(mTrainingRequest.DrawerNumber, mInfo.Device.SerialNumber, null).ImageSource, mTrainingRequest.OrphanToolIds, mTrainingRequest.DeactivateRemainingOrphanTools, OnUniqueToolPocketsPicked).Launch();
                    }
                    else
                    {
                        Log.Write("No unique tools require user identification");
                        // Nothing to pick, so the step completes at once through the same
                        // callback.
                        OnUniqueToolPocketsPicked(true);
                    }
                    break;

                case SignatureTrainingSteps.GetPresentSignatures:
                    {
                        Log.Write($"Prompting user to gather present signatures {mCurrentPresentSignatureStep}/{mTrainingRequest.NumPresentsToTrain}");
                        mInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.Present);
                        SoundFiles localizedMessage;
                        if (mTrainingRequest.IsFullDrawer)
                        {
                            // The first sample uses the initial prompt; later samples use the
                            // "more" prompt.
                            localizedMessage = (mCurrentPresentSignatureStep == 1) ? SoundFiles.TEMP_GetPresentSignatureFull : SoundFiles.TEMP_GetPresentSignatureMoreFull;
                        }
                        else
                        {
                            // A partial drawer with pallets among several signatures uses the
                            // pallet-specific present prompts.
                            if (mIsTrainingPallets && mTrainingRequest.RequestedSignatures.Count > 1)
                            {
                                localizedMessage = (mCurrentPresentSignatureStep == 1) ? SoundFiles.TEMP_GetPresentSignatureNowithPallets : SoundFiles.TEMP_GetPresentSignatureMoreNowithPallets;
                            }
                            else
                            {
                                localizedMessage = (mCurrentPresentSignatureStep == 1) ? SoundFiles.TEMP_GetPresentSignaturePartial : SoundFiles.TEMP_GetPresentSignatureMorePartial;
                            }
                        }
                        ReportProgress(25, FormatTextPromptForSoundFile(localizedMessage));
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(localizedMessage));
                    }
                    break;

                case SignatureTrainingSteps.GetTrainingImage:
                    Log.Write("Telling user we are getting the training image");
                    ReportProgress(25, GUIStrings.Locking);
                    break;

                case SignatureTrainingSteps.AnalyzeColorTags:
                    Log.Write("Analyzing color tags");
                    ReportProgress(94, $"{GUIStrings.Analyzing}: {GUIStrings.ColorTagChanges}");
                    break;

                case SignatureTrainingSteps.DatabaseUpdate:
                    Log.Write("Updating database");
                    ReportProgress(95, $"{GUIStrings.Database}: {GUIStrings.Update}");
                    break;

                case SignatureTrainingSteps.Complete:
                    Log.Write("Signature training complete");
                    ReportProgress(100, $"{GUIStrings.Training}: {GUIStrings.Complete}");
                    break;
            }
        }

        /// <summary>
        /// The picker's result flag is not checked; picking always continues training.
        /// </summary>
        private void OnUniqueToolPocketsPicked(bool obj)
        {
            AdvanceToNextState();
        }

        /// <summary>
        /// Writes each requested signature back to its stored pocket signature in one transaction,
        /// together with the drawer training dates. A requested signature whose camera IDs match no
        /// stored one throws DataIntegrFailure, and since Complete is then not called the whole
        /// transaction rolls back. Only after the commit are listeners notified and the state
        /// advanced to Complete.
        /// </summary>
        private void UpdateDatabase()
        {
            using (var transactionScope = new TransactionScope())
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    var signaturesUpdater = new PocketSignaturesDb(connection, mInfo.DeviceLocation.Id);
                    // Select is lazy, so each lookup below builds fresh PocketSignatureFull
                    // objects from the listed rows.
                    var allSignatures = signaturesUpdater.GetListForDrawer(mTrainingRequest.DrawerNumber).Select(ps => new PocketSignatureFull(ps, false));
                    foreach (var updatedSignature in mTrainingRequest.RequestedSignatures)
                    {
                        var foundSignature = allSignatures.FirstOrDefault(cfs => cfs.Signature.CameraIdsMatch(updatedSignature.Signature));
                        if (foundSignature == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.DataIntegrFailure, ConditionLocations.SignatureTrainerBGWSaveSignature));
                        }
                        else
                        {
                            // Stores the updated signature, whose regions now hold this run's
                            // colors, in serialized form.
                            foundSignature.DataSignature.Signature = SignatureSerializer.SerializeToString(updatedSignature.Signature);
                            signaturesUpdater.Update(foundSignature.DataSignature);
                        }
                    }
                    var drawerDataUpdater = new DrawerDataDb(connection);
                    // The full drawer flag and its negation are passed as two separate arguments.
                    drawerDataUpdater.UpdateTrainingDates(mTrainingRequest.DrawerNumber, false, mTrainingRequest.IsFullDrawer, !mTrainingRequest.IsFullDrawer, mInfo.EventInfo.DeviceLocationId);
                }
                transactionScope.Complete();
            }
            mInfo.EventManager.GetEvent<GuiShared.Events.DrawerTrainingSignaturesUpdatedEvent>().Publish(mTrainingRequest.DrawerNumber);
            AdvanceToNextState();
        }

        /// <summary>
        /// The state machine. Each case picks the next state, prompts the user and starts that
        /// step's work; states that wait for hardware or the user simply return and are resumed by
        /// a handler. Calls can nest, since UpdateDatabase and GetTrainingImage call back into this
        /// method, so one call may pass through several states.
        /// </summary>
        private void AdvanceToNextState()
        {
            switch (mCurrentState)
            {
                // Only the prompt and the camera command happen here; StartImageOptionOverride
                // sets StartTraining and calls back in on success.
                case SignatureTrainingSteps.ChangeImageCaptureSettings:
                    UserPromptCurrentState();
                    StartImageOptionOverride();
                    break;

                case SignatureTrainingSteps.StartTraining:
                    // Picks the first real step in this order: absents (pallets first), unique
                    // pocket selection, presents or image, otherwise finished. Example:
                    // TrainAbsents false, unique select off, 0 presents and no image go straight
                    // to Complete.
                    if (mTrainingRequest.TrainAbsents)
                    {
                        if (mIsTrainingPallets)
                        {
                            mCurrentState = SignatureTrainingSteps.GetPalletAbsentSignatures;
                        }
                        else
                        {
                            mCurrentState = SignatureTrainingSteps.GetAbsentSignatures;
                        }
                    }
                    else if (mTrainingRequest.EnableUniquePocketSelect)
                    {
                        mCurrentState = SignatureTrainingSteps.IdentifyUniqueToolLocations;
                    }
                    else if (mTrainingRequest.NumPresentsToTrain > 0 || mTrainingRequest.CaptureTrainingImage)
                    {
                        mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                    }
                    else
                    {
                        mCurrentState = SignatureTrainingSteps.Complete;
                    }
                    UserPromptCurrentState();
                    break;

                case SignatureTrainingSteps.GetPalletAbsentSignatures:
                    // After pallet absents, any non-pallet signatures still need their own absent
                    // pass.
                    if (mTrainingRequest.RequestedSignatures.Any(rs => !rs.IsPallet))
                    {
                        mCurrentState = SignatureTrainingSteps.GetAbsentSignatures;
                        UserPromptCurrentState();
                    }
                    else if (mTrainingRequest.EnableUniquePocketSelect)
                    {
                        mCurrentState = SignatureTrainingSteps.IdentifyUniqueToolLocations;
                        UserPromptCurrentState();
                    }
                    else
                    {
                        if (mTrainingRequest.NumPresentsToTrain > 0 || mTrainingRequest.CaptureTrainingImage)
                        {
                            //getting present signatures after pallets requires the usage of different presents because the pallets stay in place
                            mCurrentPresentSignatureStep = 1;
                            mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                            UserPromptCurrentState();
                        }
                        else
                        {
                            // No presents and no image, so the absents are saved directly and
                            // color tag analysis is skipped.
                            mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                            UserPromptCurrentState();
                            UpdateDatabase();
                        }
                    }
                    break;

                case SignatureTrainingSteps.GetAbsentSignatures:
                    if (mTrainingRequest.EnableUniquePocketSelect)
                    {
                        mCurrentState = SignatureTrainingSteps.IdentifyUniqueToolLocations;
                        UserPromptCurrentState();
                    }
                    else
                    {
                        if (mTrainingRequest.NumPresentsToTrain > 0 || mTrainingRequest.CaptureTrainingImage)
                        {
                            //getting present signatures after pallets requires the usage of different presents because the pallets stay in place
                            mCurrentPresentSignatureStep = 1;
                            mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                            UserPromptCurrentState();
                        }
                        else
                        {
                            mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                            UserPromptCurrentState();
                            UpdateDatabase();
                        }
                    }
                    break;

                case SignatureTrainingSteps.IdentifyUniqueToolLocations:
                    if (mTrainingRequest.NumPresentsToTrain > 0 || mTrainingRequest.CaptureTrainingImage)
                    {
                        //getting present signatures after pallets requires the usage of different presents because the pallets stay in place
                        mCurrentPresentSignatureStep = 1;
                        mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                        UserPromptCurrentState();
                    }
                    else
                    {
                        mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                        UserPromptCurrentState();
                        UpdateDatabase();
                    }
                    break;

                case SignatureTrainingSteps.GetPresentSignatures:
                    // The image is taken once, after the first accepted present sample. The
                    // counter is not advanced here, so after the image GetTrainingImage re-enters
                    // this case to count that sample.
                    if (mTrainingRequest.CaptureTrainingImage && !mTrainingImageIsAcquired)
                    {
                        mCurrentState = SignatureTrainingSteps.GetTrainingImage;
                        UserPromptCurrentState();
                        StartTrainingImageCapture();
                    }
                    else
                    {
                        // Example with 2 presents and an image: sample 1, the image, counter to 2,
                        // sample 2, then counter to 3, which exceeds 2, so color tags are
                        // analyzed.
                        mCurrentPresentSignatureStep++;
                        if (mCurrentPresentSignatureStep > mTrainingRequest.NumPresentsToTrain)
                        {
                            //if only got a training image but none of the reqested sig types, analyzing color changes is off, go straight to db
                            if (mTrainingRequest.NumPresentsToTrain > 0)
                            {
                                mCurrentState = SignatureTrainingSteps.AnalyzeColorTags;
                                UserPromptCurrentState();
                                AnalyzeColorTagsWrapped();
                            }
                            else if (mTrainingRequest.TrainAbsents)
                            {
                                mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                                UserPromptCurrentState();
                                UpdateDatabase();
                            }
                            else
                            {
                                mCurrentState = SignatureTrainingSteps.Complete;
                                UserPromptCurrentState();
                            }
                        }
                        else
                        {
                            UserPromptCurrentState();
                        }
                    }

                    break;

                // Reached from OnUnlockBoxResult after the image is saved and the box reopened.
                case SignatureTrainingSteps.GetTrainingImage:
                    mTrainingImageIsAcquired = true;
                    mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                    AdvanceToNextState();
                    break;

                // Reached after analysis found no changes, or after the user's confirmation
                // response.
                case SignatureTrainingSteps.AnalyzeColorTags:
                    mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                    UserPromptCurrentState();
                    UpdateDatabase();

                    break;

                // Reached from the end of UpdateDatabase.
                case SignatureTrainingSteps.DatabaseUpdate:
                    mCurrentState = SignatureTrainingSteps.Complete;
                    UserPromptCurrentState();
                    break;
            }
        }

        /// <summary>
        /// Switches the cameras to save closed images with base comparison, marking the options for
        /// restore first. On failure an error overlay is shown and the state stays
        /// ChangeImageCaptureSettings; on success training begins from StartTraining.
        /// </summary>
        private void StartImageOptionOverride()
        {
            mImageSettingsNeedRestore = true;
            new CameraMaintenanceCommandSender(mInfo, mHal, () => new List<IHardwareCommandProvider> { new SetAuditImageOptionsCommand(ImageStorageOptions.CloseSaveBaseCompare) }, false, false, true, SystemModes.Production).Start(result =>
            {
                if (result.Condition != ConditionCodes.Success)
                {
                    new ErrorMessageOverlayVM(result, mInfo, UserPromptGenericError).Launch();
                }
                else
                {
                    mCurrentState = SignatureTrainingSteps.StartTraining;
                    AdvanceToNextState();
                }
            });
        }

        /// <summary>
        /// Begins the training image capture: it listens for the image set, stops handling
        /// detection summaries until the image arrives, and requests maintenance-locked mode. The
        /// locker is kept in mBoxLocker so a cancel can abort it, and its result goes to
        /// OnToolBoxSecureCallback.
        /// </summary>
        private void StartTrainingImageCapture()
        {
            mHal.StitchedImageProvider.ImageSetCompleted += OnImageSetCompleted;
            mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;
            mBoxLocker = new ToolBoxSecureHelper(mInfo, SystemModes.MaintenanceLocked, OnToolBoxSecureCallback, false, false);
            mHal.SetSystemModeManaged(mBoxLocker);
        }

        /// <summary>
        /// Returns the box to production mode after the image; OnUnlockBoxResult continues the
        /// state machine.
        /// </summary>
        private void UnlockBoxAfterGettingImage()
        {
            //call this synchronously, will be queued behind the secure box call, we are done as soon as the event comes back
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(mInfo, SystemModes.Production, OnUnlockBoxResult, false));
        }

        /// <summary>
        /// Runs ColorTagAnalysis under the exception handler. If analysis fails, the user is warned
        /// that color tag changes were not applied, with AdvanceToNextState as the overlay's
        /// callback, so the signatures can still be saved.
        /// </summary>
        private void AnalyzeColorTagsWrapped()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OptimizedDrawerTrainerConfirmTagChanges, mInfo, ColorTagAnalysis, () => new MessageOverlayVM(GUIStrings.ColorTagChangesNotAppliedWarning, mInfo, AdvanceToNextState).Launch());
        }

        /// <summary>
        /// Compares the tag data from each present sample against the tools in the drawer. Any
        /// changes go to the confirmation dialog, whose answer arrives in
        /// OnUserTagChangesConfirmResponse; with no changes, training advances to the database
        /// update at once.
        /// </summary>
        private void ColorTagAnalysis()
        {
            List<ColorTagChangeInfo> colorTagChanges;
            ToolDisplayCache existingToolCache;

            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                colorTagChanges = ColorTagTrainingAnalyzer.AnalyzeColorTagsForChanges(
                    mTrainingRequest.DrawerNumber,
                    mInfo.Device.InventoryLocationId,
                    mTagDetectionData,
                    mTrainingRequest.RequestedSignatures,
                    connection,
                    mInfo.UserDefinedFieldCache);

                // Tool display data is loaded on the same open connection and passed to the
                // dialog.
                existingToolCache = new ToolDisplayCache(connection, mInfo.UserDefinedFieldCache);
            }
            if (colorTagChanges.Count > 0)
            {
                Log.Write(string.Join("\n", colorTagChanges.Select(tc => tc.LogInfo())));
                new ColorTagTrainingConfirmVM(mTrainingRequest.DrawerNumber, colorTagChanges, existingToolCache, mInfo, OnUserTagChangesConfirmResponse).Launch();
            }
            else
            {
                Log.Write("No color tag changes detected");
                AdvanceToNextState();
            }
        }

        /// <summary>
        /// Applies the accepted tag changes in one transaction. Each change is tied to a pocket
        /// through the stored signature that owns its camera region, then to the tool in that
        /// pocket. Accepting a change to an existing tool updates its color tag; accepting a new
        /// tool moves the tool carrying the detected tag into this pocket. Missing signatures,
        /// tools or tag values throw and leave the transaction uncommitted; changes with any other
        /// option are skipped.
        /// </summary>
        private void CommitColorTagChangesToDb(List<ColorTagChangeInfo> changes)
        {
            Log.Write(string.Join("\n", changes.Select(tc => tc.LogInfo())));
            //use a transaction scope around the updating of the local gui info and database info
            ToolChangeLocalUpdater updateForBeingAccepted;
            using (var transactionScope = new TransactionScope())
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    var signaturesUpdater = new PocketSignaturesDb(connection, mInfo.DeviceLocation.Id);
                    var toolsUpdater = new ToolsDb(connection, false);
                    var toolGetter = new WcfToolGetter(connection, null, null);
                    var toolGuiUpdater = new ToolDisplayGetter(connection, mInfo.UserDefinedFieldCache);
                    var updatedTools = new List<ToolDisplay>();
                    var currentTimestamp = DateTime.UtcNow;
                    var allSignatures = signaturesUpdater.GetListForDrawer(mTrainingRequest.DrawerNumber).Select(ps => new PocketSignatureFull(ps, false));
                    foreach (var change in changes)
                    {
                        //NOTE: we save the new regions inside the same training session as the original tool signatures, so IDs must match perfectly
                        var foundSignature = allSignatures.FirstOrDefault(cfs => cfs.Signature.Regions.Any(reg => reg.CameraRegionID == change.CameraRegionId));
                        if (foundSignature == null)
                        {
                            throw new ToolControlException(new ConditionInfo(
                                ConditionCodes.NotFound,
                                ConditionLocations.OptimizedDrawerTrainerCommitChanges, $"pocket signature for CameraRegionId {change.CameraRegionId}"));
                        }
                        var existingTool = toolGetter.GetByPocketId(foundSignature.DataSignature.PocketID);
                        if (existingTool == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.NotFound, ConditionLocations.OptimizedDrawerTrainerCommitChanges,
                                $"existing tool for pocket id {foundSignature.DataSignature.PocketID}"));
                        }
                        var existingToolCache = toolGuiUpdater.GetByToolIdAndLocationId(existingTool.ID, existingTool.DeviceLocationID);
                        if (change.UserSelectedOption == ColorTagChangeUserOptions.AcceptChangeToExistingTool)
                        {
                            //for this tool, update the cached existing tool color tag to match, and add it to the tools updater
                            existingToolCache.ToolInfo.ColorTag = change.TagIs;
                            existingToolCache.ToolInfoIsChanged = true;
                            updatedTools.Add(existingToolCache);
                        }
                        else if (change.UserSelectedOption == ColorTagChangeUserOptions.AcceptChangeNewTool)
                        {
                            // A new tool can only be found by its detected tag, so a change
                            // without one is rejected as invalid.
                            if (change.TagIs.HasValue)
                            {
                                //find the new tool that has these tag ids, so that we can replace it's pocket id to be this pocket id, say that is has moved to it's new home
                                //this is done in reverse so that we don't erase the barcode of the existing tool, becausse we can't have two tools with the same barcode in the same device
                                //at a single time
                                var newlyActiveToolId = toolsUpdater.GetToolIdFromColorTag(change.TagIs.Value);
                                if (!newlyActiveToolId.HasValue)
                                {
                                    throw new ToolControlException(new ConditionInfo(
                                        ConditionCodes.NotFound,
                                        ConditionLocations.OptimizedDrawerTrainerCommitChanges,
                                        $"existing tool for color tag {change.TagIs.Value:X}"));
                                }

                                var newToolInfo = toolGuiUpdater.GetByToolIdAndLocationId(newlyActiveToolId.Value, mInfo.Device.InventoryLocationId);

                                //swap pockets LOCALLY
                                newToolInfo.NewPocketId = existingToolCache.PocketInfo.ID;
                                //it is possible that two tools are scanned at once, and the new tool is still being collected, if we just donate our id, that one will never be seen again, so we have to remove it for accurate data
                                existingToolCache.NewPocketId = -1;
                                // An already issued tool keeps its state; otherwise the displaced
                                // tool is issued to the current employee, using the -1 pocket just
                                // set.
                                if (!existingToolCache.IsIssued)
                                {
                                    existingToolCache.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true); //uses new pocket id
                                }

                                // The WrongTool and NeedsConfirm statuses are swapped between the
                                // two tools, in that order.
                                existingToolCache.SwapStatus(newToolInfo, ToolStatuses.WrongTool);
                                existingToolCache.SwapStatus(newToolInfo, ToolStatuses.NeedsConfirm);
                                updatedTools.Add(existingToolCache);
                                updatedTools.Add(newToolInfo);
                            }
                            else
                            {
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidOperation, ConditionLocations.OptimizedDrawerTrainerCommitChanges,
                                    $"acceptChangeNewTool with no tag value"));
                            }
                        }
                    }

                    //apply changes locally
                    var toolChanges = updatedTools.Select(td => td.WcfUpdate(currentTimestamp, mInfo.CurrentEmployee)).ToList();
                    var logData = new LogInfo(connection, mInfo.CurrentEmployee.Id, DateTime.UtcNow);

                    updateForBeingAccepted = new ToolChangeLocalUpdater(toolChanges, mInfo.EventInfo, mInfo.UserDefinedFieldCache);
                    updateForBeingAccepted.Execute(logData);
                }
                transactionScope.Complete();
            }
            // Change events are fired only after the transaction has been committed and disposed.
            updateForBeingAccepted.FireEventsPostScope(mInfo.EventManager);
        }

        #endregion Private Methods
    }
}
