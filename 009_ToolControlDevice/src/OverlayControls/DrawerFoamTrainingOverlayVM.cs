/*
 * Runs the training of one toolbox drawer as a step-by-step state machine, or only the
 * pocket-signature collection part of it when built from a signature training request. Each step
 * starts some asynchronous work: a system mode change through the HAL, a command queue per camera,
 * a background worker, or a user prompt. The callback for that work then calls
 * AdvanceCurrentState, which reads the current step and starts the next one. Any failure or
 * confirmed cancel sets WaitingForCancelProcessToComplete before advancing. From there a cancel
 * chain restores the camera image options if needed and returns the box to production mode. Steps
 * share their results through fields: the parsed foam file, the foam comparison, the captured
 * drawer image, the orphaned tool list and the user's choice about removed tools.
 */
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using Common.EventAggregator.Events;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.FoamComparer;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTrainerBGW;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using SoundInfo = GuiShared.SoundInfo;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using Common;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using ToolControlHardware.Communication;
using AbstractOverlayBaseVM = GuiShared.ViewModels.AbstractOverlayBaseVM;
using ConditionInfo = ToolControlSystem.ConditionInfo;
using ToolControlException = ToolControlSystem.ToolControlException;
using WcfPallet = ToolControlSystem.Wcf.WcfPallet;
using WcfPocket = ToolControlSystem.Wcf.WcfPocket;
using WcfPocketSignature = ToolControlSystem.Wcf.WcfPocketSignature;
using WcfTool = ToolControlSystem.Wcf.WcfTool;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Overlay view model shown during drawer training. It holds only per-run state, and a run
    /// begins when the overlay calls Activate.
    /// </summary>
    public class DrawerFoamTrainingOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Each value names the step currently in progress. AdvanceCurrentStateInner switches on
        /// the step that has just finished and decides which step comes next. The normal path runs
        /// from Idle through ParseTargetFoamFile to CollectingSignatures and then back to Idle.
        /// Signature-only training jumps from ParseTargetFoamFile straight to CollectingSignatures.
        /// The last three values are used only by the cancel and error chain.
        /// </summary>
        private enum DrawerTrainingSteps
        {
            Idle,
            ParseTargetFoamFile,
            ParseOldFoamFile,
            SetFullResolutionImageOptions,
            CapturingTargetDrawerImage,
            SetMaintenanceLockedMode,
            UserApproveTrainingImage,
            UserSelectAutoOrManualDispositionRemovedTools,
            RestoringImageOptions,
            AligningImageToFoam,
            MakingDatabaseChangesSendingRegionsToCameras,
            SavingNewFoamFiles,
            ReturningToProductionMode,
            CollectingSignatures,
            WaitingForCancelProcessToComplete,
            RestoringImageOptionsAfterCancel,
            RestoringProductionModeAfterCancel,
        }

        /// <summary>
        /// Used by SetCurrentState so that the state and ProcessIsActive are always updated
        /// together.
        /// </summary>
        private readonly object mLockObject = new object();
        /// <summary>
        /// Always holds the step in progress. Completion callbacks advance from whatever value is
        /// here when they fire, so changing it before a callback fires reroutes the flow.
        /// </summary>
        private DrawerTrainingSteps mCurrentState;
        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// The device this overlay trains; the base keeps it only as display info.
        /// </summary>
        private new IDeviceInfo Info => mInfo;
        /// <summary>
        /// Provides the camera calibration data, the camera command interfaces and managed system
        /// mode changes for the box.
        /// </summary>
        private readonly IToolboxHAL mHal;

        /// <summary>
        /// The drawer is numbered from 1, because the calibration data is indexed with
        /// mTargetDrawer - 1.
        /// </summary>
        private readonly int mTargetDrawer;
        /// <summary>
        /// Back-line scan in pixels, computed in Activate from the drawer's fiducial spacing and
        /// passed to the image grabber.
        /// </summary>
        private int mRequiredBackLineScan;
        private double mTargetDrawerFidSpacingPixels;
        /// <summary>
        /// When true, the target is the FoamFileNew file. After alignment it replaces the current
        /// FoamFile.
        /// </summary>
        private readonly bool mUseNewFoamFile;
        /// <summary>
        /// Set only by the constructor that takes a request. It makes the state machine skip
        /// everything between parsing the foam file and collecting signatures.
        /// </summary>
        private readonly bool mSignatureTrainingOnly;
        /// <summary>
        /// Null for full training until StartCollectingSignatures builds one. Code that reads it
        /// uses null-conditionals, or runs only in signature-only mode.
        /// </summary>
        private PocketSignatureTrainingRequest mSignatureTrainingRequest;

        private ParsedFoamFile mParsedFile;
        /// <summary>
        /// Result of comparing tool types between the target and previous foam items.
        /// PromptUserToAutoOrManualDispositionRemovedTools reads its RemovedItems to decide whether
        /// to ask the user about removed tools.
        /// </summary>
        private FoamCompareResults mFoamChanges;
        /// <summary>
        /// Grouped comparison handed to the database worker in PrepSignatures.
        /// </summary>
        private FoamCompareResultsGrouped mFoamChangesGrouped;
        /// <summary>
        /// Full-resolution drawer capture, kept for the aligner.
        /// </summary>
        private Bitmap mDrawerImage;
        /// <summary>
        /// Half-resolution copy of the capture, used for the approval prompt and as the drawer
        /// image in the signature request.
        /// </summary>
        private ImageSource mDrawerImageSource;
        /// <summary>
        /// True only when a previous foam file was parsed and matched the database pockets. When
        /// false, the comparers receive null instead of a previous item list.
        /// </summary>
        private bool mOldFoamFileIsValid;
        /// <summary>
        /// Set when a cancel is confirmed or the training image is rejected. After that, another
        /// Cancel press only shows the waiting message.
        /// </summary>
        private bool mWasCancelled;
        /// <summary>
        /// Set true as soon as the full-resolution option command is sent, and cleared once the
        /// options are restored. The cancel chain uses it to decide whether cameras must go back to
        /// maintenance to restore options.
        /// </summary>
        private bool mRequiresImageOptionsRestore;
        /// <summary>
        /// The user's choice from the removed-tools prompt. It stays false when the prompt is
        /// skipped.
        /// </summary>
        private bool mDeactivateOldTools;

        private ImageSource mImageSource;

        /// <summary>
        /// This field and the other worker and helper fields below are non-null only while their
        /// operation is pending. Each completion callback sets its field back to null, so
        /// CancelPendingBackgroundWorker only reaches operations that are still running.
        /// </summary>
        private Aligner mAlignerBGW;

        private AlignedFoamFileProcessorBGW mDbBGW;

        /// <summary>
        /// Filled by the database worker through holdingListForRemainingOrphanIds, then passed to
        /// the signature request.
        /// </summary>
        private List<int> mOrphanedToolIds = new List<int>();

        /// <summary>
        /// Mode change made during the normal path. The cancel chain uses a separate field so that
        /// its own mode change can be cancelled on its own.
        /// </summary>
        private ToolBoxSecureHelper mBoxModeChanger;
        private ToolBoxSecureHelper mBoxModeChangerDuringCancel;

        private ToolBoxDrawerImageHelper mImageGrabber;

        private SignatureTrainerBGW mSignatureCollectorBGW;

        private bool mProcessIsActive;
        private string mCurrentStatus = string.Empty;

        /// <summary>
        /// Bound to the foam rendering set after the target foam file is parsed.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return mImageSource; }
            set
            {
                mImageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        /// <summary>
        /// Status line shown to the user. Steps, worker progress reports and error handlers all
        /// write to it.
        /// </summary>
        public string MessageText
        {
            get { return mCurrentStatus; }
            set
            {
                mCurrentStatus = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        /// <summary>
        /// Besides logging the transition, this recomputes ProcessIsActive, so entering or leaving
        /// Idle re-evaluates whether Cancel and Finish are enabled.
        /// </summary>
        private void SetCurrentState(DrawerTrainingSteps newState)
        {
            lock (mLockObject)
            {
                Log.Write($"DrawerFoamTraining current state changing from {mCurrentState} to {newState}");
                mCurrentState = newState;
                ProcessIsActive = mCurrentState != DrawerTrainingSteps.Idle;
            }
        }

        /// <summary>
        /// Full drawer training. useNewFoamFile selects FoamFileNew as the target instead of the
        /// current FoamFile.
        /// </summary>
        public DrawerFoamTrainingOverlayVM(int drawerNumber, bool useNewFoamFile, IToolboxHAL hal, IDeviceInfo info) :
            base($"{LocalizedText.GUIStrings.Training}: {LocalizedText.GUIStrings.Drawer} {drawerNumber}", info)
        {
            mHal = hal;
            mTargetDrawer = drawerNumber;
            mUseNewFoamFile = useNewFoamFile;
            mInfo = info;
            mSignatureTrainingOnly = false;
            mSignatureTrainingRequest = null;
        }

        /// <summary>
        /// Signature-only training for the drawer in the request. It always targets the current
        /// foam file and never captures or aligns an image itself.
        /// </summary>
        public DrawerFoamTrainingOverlayVM(PocketSignatureTrainingRequest trainingRequest, IToolboxHAL hal, IDeviceInfo info) :
            base($"{LocalizedText.GUIStrings.Training}: {LocalizedText.GUIStrings.Drawer} {trainingRequest.DrawerNumber}", info)
        {
            mHal = hal;
            mTargetDrawer = trainingRequest.DrawerNumber;
            mUseNewFoamFile = false;
            mInfo = info;
            mSignatureTrainingOnly = true;
            mSignatureTrainingRequest = trainingRequest;
        }

        /// <summary>
        /// Cancel is available only while a run is in progress. When the run returns to Idle,
        /// Finish is enabled instead.
        /// </summary>
        protected override bool CancelCommandCanExecute()
        {
            return ProcessIsActive;
        }

        protected override bool FinishCommandCanExecute()
        {
            return !ProcessIsActive;
        }

        /// <summary>
        /// Raises the change event and refreshes command availability only when the value actually
        /// changes.
        /// </summary>
        public bool ProcessIsActive
        {
            get { return mProcessIsActive; }
            set
            {
                if (mProcessIsActive != value)
                {
                    mProcessIsActive = value;
                    OnPropertyChanged(nameof(ProcessIsActive));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        /// <summary>
        /// Reads the fiducial spacing for the drawer from calibration set 0, using a zero-based
        /// drawer index. For example, drawer 3 reads DrawerCalData[2]. The state is assigned
        /// directly rather than through SetCurrentState. The method then switches the device to
        /// drawer-training mode, logs the start event, and advances from Idle to
        /// ParseTargetFoamFile.
        /// </summary>
        public override void Activate()
        {
            Log.Write($"Drawer Training starting for drawer {mTargetDrawer}, using {(mUseNewFoamFile ? "new foam" : "old foam")}");

            mTargetDrawerFidSpacingPixels = mHal.CameraCalibrationDataSet[0].DrawerCalData[mTargetDrawer - 1].FidSpacingInPixels;
            mRequiredBackLineScan = FoamConstants.GetCompleteScanBackLineInPixels(mTargetDrawerFidSpacingPixels);

            mCurrentState = DrawerTrainingSteps.Idle;

            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.DrawerTraining);

            LogTrainingEvents(false, true);

            AdvanceCurrentState();
        }

        /// <summary>
        /// Writes start, completion or failure events. Full-drawer runs produce one drawer event,
        /// and a run without a request counts as full drawer. Partial requests produce one event
        /// per requested signature. For each one, the code finds the current signature whose camera
        /// IDs match, takes its pocket ID and looks up the tool in that pocket. Pockets without a
        /// tool are skipped. The message text is used only for the drawer failure event.
        /// </summary>
        private void LogTrainingEvents(bool finished, bool success, string message = null)
        {
            List<WcfEventLog> eventLogs = new List<WcfEventLog>();
            bool isFullDrawer = mSignatureTrainingRequest?.IsFullDrawer ?? true;
            string options = GetOptionsStringForTrainingLog();

            if (isFullDrawer)
            {
                if (!finished)
                {
                    if (mUseNewFoamFile)
                    {
                        eventLogs.Add(TrainingLogBuilder.DrawerNewTools(mTargetDrawer, Info.EventInfo, options));
                    }
                    else
                    {
                        eventLogs.Add(TrainingLogBuilder.DrawerStarted(mTargetDrawer, Info.EventInfo, options));
                    }
                }
                else if (success)
                {
                    eventLogs.Add(TrainingLogBuilder.DrawerCompleted(mTargetDrawer, Info.EventInfo, options));
                }
                else
                {
                    eventLogs.Add(TrainingLogBuilder.DrawerFailed(mTargetDrawer, Info.EventInfo, message));
                }
            }
            else
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    WcfToolGetter toolGetter = new WcfToolGetter(conn);
                    // Current signatures are read fresh for the drawer so that the requested
                    // signatures can be matched to them by camera IDs.
                    List<PocketSignatureFull> currentSignatures = new PocketSignaturesDb(conn, Info.CurrentLocation.Id)
                        .GetListForDrawer(mSignatureTrainingRequest.DrawerNumber)
                        .Select(ps => new PocketSignatureFull(ps, false)).ToList();
                    foreach (PocketSignatureFull stalePocket in mSignatureTrainingRequest.RequestedSignatures)
                    {
                        int pocketId = currentSignatures.FirstOrDefault(
                            fts => fts.Signature.CameraIdsMatch(stalePocket.Signature)).DataSignature.PocketID;
                        WcfTool tool = toolGetter.GetByPocketId(pocketId);
                        if (tool != null)
                        {
                            if (!finished)
                            {
                                eventLogs.Add(TrainingLogBuilder.ToolStarted(mSignatureTrainingRequest.DrawerNumber, tool.ID, pocketId, Info.EventInfo));
                            }
                            else if (success)
                            {
                                eventLogs.Add(TrainingLogBuilder.ToolCompleted(mSignatureTrainingRequest.DrawerNumber, tool.ID, pocketId, Info.EventInfo));
                            }
                            else
                            {
                                eventLogs.Add(TrainingLogBuilder.ToolFailed(mSignatureTrainingRequest.DrawerNumber, tool.ID, pocketId, Info.EventInfo, null));
                            }
                        }
                    }
                }
            }

            mInfo.SaveEventLogsToDatabase(eventLogs);
        }

        private string GetOptionsStringForTrainingLog()
        {
            string options = string.Empty;
            if (!mSignatureTrainingOnly)
            {
                options += "C";
            }
            if (mSignatureTrainingRequest?.TrainAbsents ?? true)
            {
                options += "A";
            }
            if (mSignatureTrainingRequest?.CaptureTrainingImage ?? true)
            {
                options += "I";
            }
            if (mSignatureTrainingRequest?.NumPresentsToTrain != 0)
            {
                options += "P";
            }
            return options;
        }
        
        /// <summary>
        /// The next state is always set before the next step starts. This matters because a step
        /// may finish synchronously and advance again from inside this call. Any exception thrown
        /// here or by a step start escapes to the handler in AdvanceCurrentState.
        /// </summary>
        private void AdvanceCurrentStateInner()
        {
            switch (mCurrentState)
            {
                case DrawerTrainingSteps.Idle:
                    SetCurrentState(DrawerTrainingSteps.ParseTargetFoamFile);
                    LoadAndParseFoamFile();
                    break;
                case DrawerTrainingSteps.ParseTargetFoamFile:
                    // Signature-only runs skip the old-file check, image capture, alignment,
                    // database changes and file saving.
                    if (mSignatureTrainingOnly)
                    {
                        SetCurrentState(DrawerTrainingSteps.CollectingSignatures);
                        StartCollectingSignatures();
                    }
                    else
                    {
                        SetCurrentState(DrawerTrainingSteps.ParseOldFoamFile);
                        CheckForMatchingOldFoamFile();
                    }
                    break;
                case DrawerTrainingSteps.ParseOldFoamFile:
                    SetCurrentState(DrawerTrainingSteps.SetFullResolutionImageOptions);
                    SetModeForFullResolutionOptions();
                    break;
                case DrawerTrainingSteps.SetFullResolutionImageOptions:
                    SetCurrentState(DrawerTrainingSteps.CapturingTargetDrawerImage);
                    StartCapturingDrawerImage();
                    break;
                case DrawerTrainingSteps.CapturingTargetDrawerImage:
                    SetCurrentState(DrawerTrainingSteps.SetMaintenanceLockedMode);
                    PutCamerasInMaintenanceLocked();
                    break;
                case DrawerTrainingSteps.SetMaintenanceLockedMode:
                    SetCurrentState(DrawerTrainingSteps.UserApproveTrainingImage);
                    PromptUserToApproveTrainingImage();
                    break;
                case DrawerTrainingSteps.UserApproveTrainingImage:
                    SetCurrentState(DrawerTrainingSteps.UserSelectAutoOrManualDispositionRemovedTools);
                    PromptUserToAutoOrManualDispositionRemovedTools();
                    break;
                case DrawerTrainingSteps.UserSelectAutoOrManualDispositionRemovedTools:
                    SetCurrentState(DrawerTrainingSteps.RestoringImageOptions);
                    RestoreImageOptions();
                    break;
                case DrawerTrainingSteps.RestoringImageOptions:
                    SetCurrentState(DrawerTrainingSteps.AligningImageToFoam);
                    StartAlignerProcess();
                    break;
                case DrawerTrainingSteps.AligningImageToFoam:
                    SetCurrentState(DrawerTrainingSteps.MakingDatabaseChangesSendingRegionsToCameras);
                    PrepSignatures();
                    break;
                case DrawerTrainingSteps.MakingDatabaseChangesSendingRegionsToCameras:
                    SetCurrentState(DrawerTrainingSteps.SavingNewFoamFiles);
                    SaveNewFoamFiles();
                    break;
                case DrawerTrainingSteps.SavingNewFoamFiles:
                    SetCurrentState(DrawerTrainingSteps.ReturningToProductionMode);
                    ReturnToProductionMode();
                    break;
                case DrawerTrainingSteps.ReturningToProductionMode:
                    SetCurrentState(DrawerTrainingSteps.CollectingSignatures);
                    StartCollectingSignatures();
                    break;
                // Success path. It shows completion text, returns the device to normal mode, plays
                // two sounds and logs completion for the run.
                case DrawerTrainingSteps.CollectingSignatures:
                    SetCurrentState(DrawerTrainingSteps.Idle);
                    MessageText = SoundFilesExtensions.GetLocalizedText(SoundFiles.TrainingComplete, Info.SelectedLanguage);
                    MessageText += "\n" + SoundFilesExtensions.GetLocalizedText(SoundFiles.PressButtonToContinue, Info.SelectedLanguage);
                    Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TrainingComplete));
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PressButtonToContinue));
                    
                    LogTrainingEvents(true, true);

                    break;
                // Entry point of the cancel chain. Image options need restoring only if the
                // full-resolution command went out and RestoreImageOptions has not succeeded since
                // then.
                case DrawerTrainingSteps.WaitingForCancelProcessToComplete:
                    if (mRequiresImageOptionsRestore)
                    {
                        SetCurrentState(DrawerTrainingSteps.RestoringImageOptionsAfterCancel);
                        ReturnToMaintenanceModeForOptionRestoreAfterCancel();
                    }
                    else
                    {
                        SetCurrentState(DrawerTrainingSteps.RestoringProductionModeAfterCancel);
                        ReturnToProductionMode();
                    }
                    break;
                case DrawerTrainingSteps.RestoringImageOptionsAfterCancel:
                    SetCurrentState(DrawerTrainingSteps.RestoringProductionModeAfterCancel);
                    ReturnToProductionMode();
                    break;
                // End of the cancel chain. It returns to Idle, so the Cancel command now closes
                // the overlay, and it logs the run as failed without a message.
                case DrawerTrainingSteps.RestoringProductionModeAfterCancel:
                    SetCurrentState(DrawerTrainingSteps.Idle);
                    MessageText = GUIStrings.Cancelled + ".  " + GUIStrings.PressCloseToExit;
                    Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
                    
                    LogTrainingEvents(true, false);
                    break;
                default:
                    // Every defined step is handled above. This branch only covers values outside
                    // the enum.
                    throw new NotImplementedException($"{mCurrentState} not implemented");
            }
        }

        /// <summary>
        /// Runs the switch through ExceptionHelper.ExceptionDisplayHandler with RecoverAfterError
        /// as the recovery action, so a failing step start leads into the cancel chain instead of
        /// leaving the run stuck.
        /// </summary>
        private void AdvanceCurrentState()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DrawerFoamTraining_BGW,
                Info, AdvanceCurrentStateInner, () => { RecoverAfterError(); });
        }

        /// <summary>
        /// Forces the waiting state before advancing, so the switch takes the cancel branch
        /// whatever step failed.
        /// </summary>
        private void RecoverAfterError()
        {
            SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
            AdvanceCurrentState();
        }

        /// <summary>
        /// Cancels every operation that is still pending. Each cancelled operation then reports
        /// through its own callback, which advances from the state the caller has already set.
        /// </summary>
        private void CancelPendingBackgroundWorker()
        {
            mBoxModeChangerDuringCancel?.Cancel();
            mAlignerBGW?.CancelAsync();
            mDbBGW?.CancelAsync();
            mBoxModeChanger?.Cancel();
            mImageGrabber?.Cancel();
            mSignatureCollectorBGW?.CancelAsync();
        }

        #region process step functions

        /// <summary>
        /// First step. It locates the target foam file for this device and drawer, parses it, and
        /// shows its rendering. It may pause for the user, return early on a missing file, or mark
        /// the requested pockets for partial signature training.
        /// </summary>
        private void LoadAndParseFoamFile()
        {
            bool reportEventNotification = mSignatureTrainingOnly == false;
            MessageText = GUIStrings.Importing + ": " + GUIStrings.FoamFile;
            var transferRequest = new WcfFileTransferRequest
            {
                Type = mUseNewFoamFile ? FileTypes.FoamFileNew : FileTypes.FoamFile,
                TypeIndex = mTargetDrawer,
                SerialNumber = Info.Device.SerialNumber,
            };
            string path = new FileTypesLocator(transferRequest).FullPath;

            // In full training, a missing file switches to the cancel chain. In signature-only
            // mode the state stays at ParseTargetFoamFile, so advancing goes straight to signature
            // collection with no parsed file.
            if (!File.Exists(path))
            {
                Log.Write(Log.Type.Warning, $"Foam file not found, cancelling.");
                if (reportEventNotification)
                {
                    MessageText = $"{GUIStrings.ItemNotFound}: {GUIStrings.FoamFile} ({GUIStrings.New})";
                    SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                }
                AdvanceCurrentState();
                return;
            }

            MessageText = $"{GUIStrings.Analyzing}: {GUIStrings.FoamFile}";
            mParsedFile = FoamFileParser.ParseFoamFile(path);

            // Foam items that carry a condition make full training stop here without advancing.
            // The conditions stay on screen until the user cancels. OnConfirmCancelResult then
            // advances itself, because no worker is pending to do so.
            var itemsWithConditions = mParsedFile.FoamItems.Where(fi => fi.Condition != null).ToList();
            if (itemsWithConditions.Count > 0 && reportEventNotification)
            {
                MessageText = string.Join("\n", itemsWithConditions.Select(er => er.Condition.DisplayString()));
                return;
            }
            else if (mSignatureTrainingRequest?.IsFullDrawer == false)
            {
                mParsedFile.PaintAllToolsSame = true;
                int redArbg = System.Drawing.Color.Red.ToArgb();
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    WcfPocketGetter pocketDb = new WcfPocketGetter(conn);
                    foreach (PocketSignatureFull signature in mSignatureTrainingRequest.RequestedSignatures)
                    {
                        WcfPocket pocketRecord = pocketDb.GetByPrimaryKey(signature.DataSignature.PocketID);
                        if (pocketRecord != null)
                        {
                            FoamFileItem foamItemInRequestedDrawer = mParsedFile.FoamItems.FirstOrDefault(
                                fi => fi.SNumber == pocketRecord.FoamFileSNumber);
                            if (foamItemInRequestedDrawer != null)
                            {
                                foamItemInRequestedDrawer.ArbgPaintOverride = redArbg;
                            }
                        }
                    }
                }
            }
            ImageSource = mParsedFile.GetImageSource();
            AdvanceCurrentState();
        }

        /// <summary>
        /// Decides which foam items count as the previous layout and whether they can be trusted.
        /// With a new foam file, the current FoamFile is the previous layout. Otherwise the target
        /// file is checked against itself. The previous layout is valid only if it matches the
        /// drawer's pockets in the database.
        /// </summary>
        private void CheckForMatchingOldFoamFile()
        {
            mOldFoamFileIsValid = false;

            ParsedFoamFile previousRawFile = null;
            if (mUseNewFoamFile)
            {
                var transferRequest = new WcfFileTransferRequest
                {
                    Type = FileTypes.FoamFile,
                    TypeIndex = mTargetDrawer,
                    SerialNumber = Info.Device.SerialNumber,
                };
                string path = new FileTypesLocator(transferRequest).FullPath;

                // A missing previous file is not fatal. A warning is shown and the comparison
                // continues with no previous layout.
                if (!File.Exists(path))
                {
                    Log.Write("Previous foam file " + path + " does not exist.");
                    MessageText = GUIStrings.PreviousFoamFileMissing + " " + GUIStrings.TrainingToolsReplaceWarning;
                }
                else
                {
                    MessageText = GUIStrings.Analyzing + ": " + GUIStrings.Previous + " " + GUIStrings.FoamFile;
                    previousRawFile = FoamFileParser.ParseFoamFile(path);
                }
            }
            else
            {
                previousRawFile = mParsedFile;
            }

            bool matches = false;
            if (previousRawFile != null)
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    matches = FoamComparer.CompareFoamItemListToDrawerPockets(previousRawFile.FoamItems, mTargetDrawer, Info.DeviceLocation.Id, conn);
                }
                // On a mismatch the run waits for the dialog answer. Advancing happens in
                // OnPromptToContinueTrainingWithNoOldFoamMatchResponse.
                if (!matches)
                {
                    Log.Write("Previous foam file does NOT match database, prompting user to accept or cancel");
                    new DialogOverlayVM(
                        GUIStrings.PreviousFoamFileDoesNotMatchDatabase + " " + GUIStrings.TrainingToolsReplaceWarning,
                        Info,
                        OnPromptToContinueTrainingWithNoOldFoamMatchResponse,
                        GUIStrings.Continue,
                        GUIStrings.Cancel,
                        messageFontSize: 28).Launch();
                    
                    return;
                }

                mOldFoamFileIsValid = true;
            }
            CompareFoamFilesAndAdvance(previousRawFile);
        }

        /// <summary>
        /// Continue proceeds with no previous layout, because mOldFoamFileIsValid is still false.
        /// Cancel throws ProcessCancelled inside the handler, which leads to RecoverAfterError and
        /// the cancel chain.
        /// </summary>
        private void OnPromptToContinueTrainingWithNoOldFoamMatchResponse(bool accepted)
        {
            Log.Write("User response: " + (accepted ? "accepted" : "cancel"));
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DrawerFoamTraining_ParseOldFoam, Info,
                () =>
                {
                    if (accepted)
                    {
                        CompareFoamFilesAndAdvance(null);
                    }
                    else
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DrawerFoamTraining_ParseOldFoam));
                    }
                },
                () => { RecoverAfterError(); });

        }

        /// <summary>
        /// Previous items are passed only when mOldFoamFileIsValid is true, so a file that was
        /// parsed but did not match still counts as no previous layout. Both comparisons use the
        /// same previous list.
        /// </summary>
        private void CompareFoamFilesAndAdvance(ParsedFoamFile previousRawFile)
        {
            mFoamChanges = FoamComparer.CompareFoamItemListsToolTypes(mParsedFile.FoamItems, mOldFoamFileIsValid ? previousRawFile.FoamItems : null);
            Log.Write(mFoamChanges.LogInfo());
            mFoamChangesGrouped =
                FoamComparer.CompareFoamItemsGrouped(mParsedFile.FoamItems,
                    mOldFoamFileIsValid ? previousRawFile.FoamItems : null);
            AdvanceCurrentState();
        }

        /// <summary>
        /// First part of the SetFullResolutionImageOptions step. It unlocks maintenance, sends the
        /// full-resolution command to all cameras, and then enters production mode. The step
        /// advances only when production mode succeeds.
        /// </summary>
        private void SetModeForFullResolutionOptions()
        {
            mBoxModeChanger =
                new ToolBoxSecureHelper(Info, SystemModes.MaintenanceUnlocked, OnToolBoxSecureHelperMaintUnlockResult);
            mHal.SetSystemModeManaged(mBoxModeChanger);
        }


        /// <summary>
        /// ProcessCancelled advances without changing the state. When it follows a confirmed
        /// cancel, the state is already WaitingForCancelProcessToComplete, so the cancel chain
        /// runs. Other failures show an error and switch to the cancel chain only after the user
        /// acknowledges it.
        /// </summary>
        private void OnToolBoxSecureHelperMaintUnlockResult(ConditionCodes result)
        {
            mBoxModeChanger = null;
            if (result == ConditionCodes.Success)
            {
                SendSetFullResolutionCommand();
            }
            else if(result == ConditionCodes.ProcessCancelled)
            {
                AdvanceCurrentState();
            }
            else
            {
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.DrawerFoamTraining_ModeForFullResolutionPics), Info, WhenAccepted).Launch();

                void WhenAccepted()
                {
                    MessageText = GUIStrings.Error;
                    SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                    AdvanceCurrentState();
                }
            }
        }

        /// <summary>
        /// The restore flag is set before anything is sent, so a partly applied command still gets
        /// undone on cancel. One queue per camera carries a single option command, and the errors
        /// from all queues are gathered into one result.
        /// </summary>
        private void SendSetFullResolutionCommand()
        {
            mRequiresImageOptionsRestore = true;
            MultiHardwareCommandQueues queues = new MultiHardwareCommandQueues(mHal.CameraSetInterface.Select(cam =>
                new HardwareCommandQueue(cam, ConditionLocations.DrawerFoamTraining_SetFullResolutionImageOptions,
                    new List<GuiShared.Device.Hardware.Interfaces.IHardwareCommandProvider>
                    {
                        new SetAuditImageOptionsCommand(ImageStorageOptions.BackViews, true)
                    }, nullSentinelCommandDelayMilliSec: 100)).ToList());

            queues.QueuesFinishedWithGatheredErrors(OnSendSetFullResolutionAllCamsCommandResult);
        }

        private void OnSendSetFullResolutionAllCamsCommandResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                SendEnterProductionModeCommand();
                return;
            }

            new ErrorMessageOverlayVM(new ConditionInfo(result.Condition,
                    ConditionLocations.DrawerFoamTraining_SendSetFullResolutionCommand), Info, WhenAccepted)
                .Launch();

            void WhenAccepted()
            {
                MessageText = GUIStrings.Error;
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                AdvanceCurrentState();
            }
        }

        /// <summary>
        /// Production mode is entered through ToolBoxOpenHelper, while the maintenance modes use
        /// ToolBoxSecureHelper. Success here completes the SetFullResolutionImageOptions step.
        /// </summary>
        private void SendEnterProductionModeCommand()
        {
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(Info, SystemModes.Production, OnSendEnterProductionModeResult));
        }

        private void OnSendEnterProductionModeResult(ConditionCodes result)
        {
            if (result == ConditionCodes.Success)
            {
                AdvanceCurrentState();
                return;
            }
            new ErrorMessageOverlayVM(
                new ConditionInfo(result, ConditionLocations.DrawerFoamTraining_SendEnterProductionModeCommand),
                Info, WhenAccepted).Launch();

            void WhenAccepted()
            {
                MessageText = GUIStrings.Error;
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                AdvanceCurrentState();
            }
        }

        /// <summary>
        /// Chooses the capture prompt by whether any foam item is a long tool. The helper gets the
        /// required back-line scan and forwards status text to MessageText. It is kept in a field
        /// so that a cancel can stop it.
        /// </summary>
        private void StartCapturingDrawerImage()
        {
            bool hasLongTools = mParsedFile.FoamItems.Any(fi => fi.Type == FoamObjectTypes.LongTool);
            SoundFiles drawerImageCapturePrompt = hasLongTools
                ? SoundFiles.AutoSet_DrawerImageCapturePrompt_HasLongTools
                : SoundFiles.AutoSet_DrawerImageCapturePrompt_ToolsFitInView;
            string prompt = drawerImageCapturePrompt.GetLocalizedText(Info.SelectedLanguage);
            mImageGrabber =
                new ToolBoxDrawerImageHelper(mTargetDrawer, mRequiredBackLineScan, Info, OnImageGrabberResult, $"{GUIStrings.Drawer}: {mTargetDrawer}\n{prompt}", drawerImageCapturePrompt);

            mImageGrabber.StatusUpdated += OnImageGrabberStatusUpdated;
            mHal.SetSystemModeManaged(mImageGrabber);
        }

        private void OnImageGrabberStatusUpdated(string status)
        {
            this.MessageText = status;
        }

        /// <summary>
        /// Success keeps the full image for alignment and builds a half-resolution preview. Failure
        /// shows an error without waiting for the user and switches to the cancel chain. In both
        /// cases the method advances at once.
        /// </summary>
        private void OnImageGrabberResult(ConditionCodes result, Bitmap image)
        {
            mImageGrabber.StatusUpdated -= OnImageGrabberStatusUpdated;
            mImageGrabber = null;
            if (result == ConditionCodes.Success)
            {
                mDrawerImage = image;
                mDrawerImageSource = ConvertBitImageToImageSource(mDrawerImage, forceHalfRes: true);
            }
            else
            {
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.Error_AbstractToolBoxHelper_OperationCancelled), Info).Launch();
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
            }

            AdvanceCurrentState();
        }

        /// <summary>
        /// Halves the image when forced or when it is wider than 3000 pixels. For example,
        /// 4000x2000 becomes 2000x1000, and 2400x1600 is kept as it is unless forced. The result is
        /// saved as BMP to memory and loaded with OnLoad caching, so the stream can be disposed.
        /// The image is then frozen so it can be used from any thread.
        /// </summary>
        private ImageSource ConvertBitImageToImageSource(Bitmap image, bool forceHalfRes)
        {
            Bitmap resizedImage;
            if (image.Width > 3000 || forceHalfRes)
            {
                Size newImageSize = new Size(image.Width / 2, image.Height / 2);
                resizedImage = new Bitmap(newImageSize.Width, newImageSize.Height);
                using (Graphics grp = Graphics.FromImage(resizedImage))
                {
                    grp.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    grp.DrawImage(image, 0, 0, newImageSize.Width, newImageSize.Height);
                }
            }
            else
            {
                resizedImage = image;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Save(ms, ImageFormat.Bmp);
                ms.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Aligns the parsed foam file to the full-resolution capture on a background worker, using
        /// the drawer's fiducial spacing. Progress text arrives through UserState.
        /// </summary>
        private void StartAlignerProcess()
        {
            mAlignerBGW = new Aligner(mParsedFile, mDrawerImage, mTargetDrawerFidSpacingPixels, mTargetDrawer);
            mAlignerBGW.ProgressChanged += OnAlignerProgressChanged;
            mAlignerBGW.RunWorkerCompleted += OnAlignerCompleted;
            mAlignerBGW.RunWorkerAsync();
        }

        private void OnAlignerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            MessageText = (string)e.UserState;
        }

        /// <summary>
        /// Handlers are detached and the worker is disposed before the state is examined. An
        /// alignment error shows its own overlay. A ToolControlException also shows the standard
        /// error overlay. Either kind of error switches to the cancel chain. A cancel only updates
        /// the message, because a confirmed cancel has already set the waiting state.
        /// </summary>
        private void OnAlignerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mAlignerBGW.ProgressChanged -= OnAlignerProgressChanged;
            mAlignerBGW.RunWorkerCompleted -= OnAlignerCompleted;
            mAlignerBGW.Dispose();
            mAlignerBGW = null;

            if (e.Error != null)
            {
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                FoamAlignmentException alignExp = e.Error as FoamAlignmentException;
                if (alignExp != null)
                {
                    new FoamAlignmentErrorOverlayVM(alignExp, mInfo).Launch();
                }

                ToolControlException tcException = e.Error as ToolControlException;
                if (tcException != null)
                {
                    new ErrorMessageOverlayVM(tcException, Info).Launch();
                    MessageText = ExceptionHelper.DisplayStringForToolControlException(tcException);
                }
                else
                {
                    MessageText = GUIStrings.Error;
                }
            }
            else if (e.Cancelled)
            {
                MessageText = GUIStrings.Cancelled;
            }
            else
            {
                MessageText = GUIStrings.Complete;
            }

            AdvanceCurrentState();
        }

        /// <summary>
        /// Runs after capture so that the cameras are maintenance-locked while the user judges the
        /// training image.
        /// </summary>
        private void PutCamerasInMaintenanceLocked()
        {
            mHal.SetSystemModeManaged(new ToolBoxSecureHelper(Info, SystemModes.MaintenanceLocked, OnPutCamerasInMaintenanceLockedResult));
        }

        private void OnPutCamerasInMaintenanceLockedResult(ConditionCodes result)
        {
            if (result == ConditionCodes.Success)
            {
                AdvanceCurrentState();
                return;
            }
            new ErrorMessageOverlayVM(
                new ConditionInfo(result,
                    ConditionLocations.DrawerFoamTraining_PutCamerasInMaintenanceLocked), Info, WhenAccepted)
                .Launch();
            
            void WhenAccepted()
            {
                MessageText = GUIStrings.Error;
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                AdvanceCurrentState();
            }
        }

        /// <summary>
        /// Shared by the normal path, where it leads to alignment, and the cancel path, where it
        /// leads to the production restore. It sends the device's configured storage options back
        /// to every camera with the flag false.
        /// </summary>
        private void RestoreImageOptions()
        {
            ImageStorageOptions originalOptions = Info.DeviceConfig.GetImageStorageOptions();
            MultiHardwareCommandQueues queues = new MultiHardwareCommandQueues(mHal.CameraSetInterface.Select(cam =>
                new HardwareCommandQueue(cam, ConditionLocations.DrawerFoamTraining_RestoringImageOptions,
                    new List<GuiShared.Device.Hardware.Interfaces.IHardwareCommandProvider>
                    {
                        new SetAuditImageOptionsCommand(originalOptions, false)
                    }, nullSentinelCommandDelayMilliSec: 100)).ToList());

            queues.QueuesFinishedWithGatheredErrors(OnRestoreImageOptionsResult);
        }

        /// <summary>
        /// Success clears the restore flag and advances from whichever of the two states is
        /// current. Failure requests hard error recovery and does not advance the state machine.
        /// </summary>
        private void OnRestoreImageOptionsResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                mRequiresImageOptionsRestore = false;
                AdvanceCurrentState();
                return;
            }

            AbstractDeviceStateManagerBase.RequestHardErrorRecovery(ConditionLocations.DrawerFoamTraining_RestoringImageOptions, Info);
        }

        /// <summary>
        /// Applies the aligned foam items and grouped changes to the database on a background
        /// worker. Existing signatures are not kept for identical items, removed tools are
        /// deactivated according to the user's choice, and leftover orphan tool IDs are collected.
        /// Service pending updates are paused first.
        /// </summary>
        private void PrepSignatures()
        {
            mDbBGW = new AlignedFoamFileProcessorBGW(mTargetDrawer, mUseNewFoamFile,
                mHal.CameraSetInterface.Cast<IHardwareCommandExecuter>().ToList(), mInfo,
                mHal.CameraCalibrationDataSet[0].DrawerCalData[mTargetDrawer - 1],
                mParsedFile.FoamItems, mFoamChangesGrouped, preserveExistingSignaturesForIdenticalItems: false,
                deactivateRemovedTools: mDeactivateOldTools, holdingListForRemainingOrphanIds: mOrphanedToolIds);

            Info.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Publish(true);
            MessageText = GUIStrings.Update + ": " + GUIStrings.Database;
            mDbBGW.ProgressChanged += OnDbBGWProgressChanged;
            mDbBGW.RunWorkerCompleted += OnDbBGWCompleted;
            mDbBGW.RunWorkerAsync();
        }

        private void OnDbBGWProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            MessageText = (string)e.UserState;
        }

        /// <summary>
        /// On error, the pause request is released, the error is logged and the cancel chain is
        /// entered. A cancel only sets the message. Success advances to saving the foam files.
        /// </summary>
        private void OnDbBGWCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mDbBGW.ProgressChanged -= OnDbBGWProgressChanged;
            mDbBGW.RunWorkerCompleted -= OnDbBGWCompleted;
            mDbBGW.Dispose();
            mDbBGW = null;

            if (e.Error != null)
            {
                Info.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Publish(false);

                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);

                ToolControlException tcException = e.Error as ToolControlException;
                if (tcException != null)
                {
                    Log.Write(tcException);
                    new ErrorMessageOverlayVM(tcException, Info).Launch();
                    MessageText = ExceptionHelper.DisplayStringForToolControlException(tcException);
                }
                else
                {
                    Log.Write(e.Error);
                    MessageText = GUIStrings.Error;
                }
            }
            else
            {
                if (e.Cancelled)
                {
                    MessageText = GUIStrings.Cancelled;
                }
            }

            AdvanceCurrentState();
        }

        /// <summary>
        /// Writes the aligned foam file. With a new foam file, it also replaces the current
        /// FoamFile with FoamFileNew, deleting the old file first so the move has no existing
        /// target. It then runs a file transfer update for each file it changed, logged under the
        /// current employee with UTC time.
        /// </summary>
        private void SaveNewFoamFiles()
        {
            var transferRequest = new WcfFileTransferRequest
            {
                Type = FileTypes.FoamFileAligned,
                TypeIndex = mTargetDrawer,
                SerialNumber = Info.Device.SerialNumber,
            };
            string noruiFile = new FileTypesLocator(transferRequest).FullPath;
            FoamFileParser.WriteToFile(noruiFile, mTargetDrawer, mParsedFile);

            WcfFileTransferRequest foamNewRequest = null;
            if (mUseNewFoamFile)
            {
                string foamNewFile = new FileTypesLocator(new WcfFileTransferRequest
                {
                    Type = FileTypes.FoamFileNew,
                    TypeIndex = mTargetDrawer,
                    SerialNumber = Info.Device.SerialNumber,
                }).FullPath;

                foamNewRequest = new WcfFileTransferRequest
                {
                    Type = FileTypes.FoamFile,
                    TypeIndex = mTargetDrawer,
                    SerialNumber = Info.Device.SerialNumber,
                };

                string foamFile = new FileTypesLocator(foamNewRequest).FullPath;
                if (File.Exists(foamFile))
                {
                    File.Delete(foamFile);
                }
                File.Move(foamNewFile, foamFile);
            }

            LogInfo logInfo = new LogInfo(Info.DbConnectionString, Info.CurrentEmployee.Id, DateTime.UtcNow);

            new FileTransferGuiRequester(transferRequest, -1).ManageUpdate(logInfo, Info.EventManager, false);

            if (foamNewRequest != null)
            {
                new FileTransferGuiRequester(foamNewRequest, -1).ManageUpdate(logInfo, Info.EventManager, false);
            }

            AdvanceCurrentState();
        }

        /// <summary>
        /// Shared by the normal path, before collecting signatures, and by the cancel chain.
        /// </summary>
        private void ReturnToProductionMode()
        {
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(Info, SystemModes.Production, OnReturnToProductionModeResult));
        }

        /// <summary>
        /// Failure requests hard error recovery and leaves the state unchanged, so the run does not
        /// advance from here.
        /// </summary>
        private void OnReturnToProductionModeResult(ConditionCodes result)
        {
            if (result == ConditionCodes.Success)
            {
                AdvanceCurrentState();
                return;
            }
            MessageText = GUIStrings.Error + ": production mode";
            AbstractDeviceStateManagerBase.RequestHardErrorRecovery(ConditionLocations.DrawerFoamTraining_ReturnToProductionModeCollectSignatures, Info);
        }

        /// <summary>
        /// Reads the drawer's pallet pocket IDs and signatures inside one transaction. Each
        /// signature is flagged when its pocket ID appears among the pallet pockets. Full training
        /// builds a new full-drawer request from this list. An existing full-drawer request has its
        /// list replaced. A partial request keeps its own list.
        /// </summary>
        private void StartCollectingSignatures()
        {
            List<PocketSignatureFull> pocketList;

            using (TransactionScope txScope = new TransactionScope())
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    IEnumerable<int> palletPockets = new WcfPalletGetter(conn).FilterByDrawerNumber(mTargetDrawer).Select(
                        p => p.PalletPocketID).Distinct();

                    PocketSignaturesDb pocketSignatureDb = new PocketSignaturesDb(conn, Info.DeviceLocation.Id);
                    List<WcfPocketSignature> signatures = pocketSignatureDb.GetListForDrawer(mTargetDrawer);
                    pocketList = new List<PocketSignatureFull>(signatures.Count);
                    foreach (WcfPocketSignature pocketSig in signatures)
                    {
                        bool hasPallet = palletPockets.Contains(pocketSig.PocketID);
                        pocketList.Add(new PocketSignatureFull(pocketSig, hasPallet));
                    }
                }
                txScope.Complete();
            }

            if (mSignatureTrainingRequest == null)
            {
                mSignatureTrainingRequest = new PocketSignatureTrainingRequest(mTargetDrawer, true,
                    3, true, true, true, pocketList);
            }
            else if (mSignatureTrainingRequest.IsFullDrawer)
            {
                mSignatureTrainingRequest.RequestedSignatures = pocketList;
            }

            // The captured preview is given to the request only if the request has no image of its
            // own. In signature-only runs mDrawerImageSource is null, so nothing is filled in.
            if (mSignatureTrainingRequest.UniquePocketSelectDrawerImage == null && mDrawerImageSource != null)
            {
                mSignatureTrainingRequest.UniquePocketSelectDrawerImage = mDrawerImageSource;
            }

            // Passes on the removed-tools choice and the orphan IDs that the database worker
            // collected. In signature-only runs these are false and an empty list.
            mSignatureTrainingRequest.DeactivateRemainingOrphanTools = mDeactivateOldTools;
            mSignatureTrainingRequest.OrphanToolIds = mOrphanedToolIds;

            mSignatureCollectorBGW = new SignatureTrainerBGW(mSignatureTrainingRequest, mHal, mInfo);
            mSignatureCollectorBGW.ProgressChanged += OnSignatureCollectorProgressChanged;
            mSignatureCollectorBGW.RunWorkerCompleted += OnSignatureCollectorCompleted;
            mSignatureCollectorBGW.RunWorkerAsync();
        }

        private void OnSignatureCollectorProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            MessageText = (string)e.UserState;
        }

        /// <summary>
        /// Errors switch to the cancel chain. Otherwise, advancing from CollectingSignatures
        /// finishes the run successfully. After a confirmed cancel, the state is already waiting
        /// and the cancel chain runs.
        /// </summary>
        private void OnSignatureCollectorCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mSignatureCollectorBGW.ProgressChanged -= OnSignatureCollectorProgressChanged;
            mSignatureCollectorBGW.RunWorkerCompleted -= OnSignatureCollectorCompleted;
            mSignatureCollectorBGW.Dispose();
            mSignatureCollectorBGW = null;

            if (e.Error != null)
            {
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                ToolControlException tcException = e.Error as ToolControlException;
                if (tcException != null)
                {
                    MessageText = ExceptionHelper.DisplayStringForToolControlException(tcException);
                }
                else
                {
                    MessageText = GUIStrings.Error;
                }
            }
            else if (e.Cancelled)
            {
                MessageText = GUIStrings.Cancelled;
            }

            AdvanceCurrentState();
        }

        /// <summary>
        /// Cancel path. The cameras must be in maintenance unlocked again before the original image
        /// options can be restored.
        /// </summary>
        private void ReturnToMaintenanceModeForOptionRestoreAfterCancel()
        {
            mBoxModeChangerDuringCancel = new ToolBoxSecureHelper(Info, SystemModes.MaintenanceUnlocked, OnReturnToMaintenanceModeForOptionRestoreAfterCancelResult);
            mHal.SetSystemModeManaged(mBoxModeChangerDuringCancel);
        }

        /// <summary>
        /// Success goes through the same RestoreImageOptions call as the normal path. Failure
        /// clears the restore flag so it is not retried and shows an error. After the user
        /// acknowledges it, the method advances from RestoringImageOptionsAfterCancel to the
        /// production restore.
        /// </summary>
        private void OnReturnToMaintenanceModeForOptionRestoreAfterCancelResult(ConditionCodes result)
        {
            mBoxModeChangerDuringCancel = null;
            if (result == ConditionCodes.Success)
            {
                Log.Write("Entered maintenance unlocked successfully, about to restore image options");
                RestoreImageOptions();
            }
            else
            {
                Log.Write($"Failed to enter maintenance unlocked successfully {result}, continuing");
                
                mRequiresImageOptionsRestore = false;
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.DrawerFoamTraining_ReturnToMaintenanceForOptionRestoreCancel), Info, WhenAccepted).Launch();

                void WhenAccepted()
                {
                    MessageText = GUIStrings.Error;
                    AdvanceCurrentState();
                }
            }
        }

        #endregion

        #region user functions

        /// <summary>
        /// When Idle, the base cancel behavior runs, because nothing is in progress. The first
        /// press during a run asks for confirmation. Later presses only report that the run is
        /// waiting.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            if (mCurrentState == DrawerTrainingSteps.Idle)
            {
                base.CancelCommandExecute();
                return;
            }

            if(!mWasCancelled)
            {
                Log.Write("User input, asking for confirmation");
                DialogOverlayVMFactory.Create(DialogOverlayOptions.CancelConfirm,
                Info, OnConfirmCancelResult).Launch();
            }
            else
            {
                Log.Write("User input, already waiting for cancel");
                MessageText = GUIStrings.Cancelled + " ... " + GUIStrings.Waiting;

                // The user may have selected cancel while we were in the process of shutting down the
                // training bgw due to either a rejection of the training image or some other event.
                // One scenario is if they start the training and before confirming the image
                // they select cancel and then when we try to restore the image, the camera
                // process fails (maintenance locked occurring while image procesing) the user would no longer have the ability
                // to cancel.
                if (mCurrentState == DrawerTrainingSteps.RestoringImageOptionsAfterCancel)
                {
                    CancelPendingBackgroundWorker();
                }
            }
        }

        /// <summary>
        /// A confirmed cancel sets the waiting state before cancelling pending work, so each
        /// cancelled callback advances into the cancel chain. A run paused on foam conditions has
        /// nothing pending, so it is advanced here directly.
        /// </summary>
        protected void OnConfirmCancelResult(bool cancelConfirmed)
        {
            Log.Write($"User response to {nameof(cancelConfirmed)}: {cancelConfirmed}");
            if (cancelConfirmed)
            {
                // this will remove any requests to pause the queue servicing caused by
                // the hal and/or set interface error result being set to non-zero, 
                // which in a cancel may be the intentional state
                Info.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Publish(false);
                MessageText = GUIStrings.Cancelled + " ... " + GUIStrings.Waiting;
                mWasCancelled = true;
                bool pausedOnFoamConditions = mCurrentState == DrawerTrainingSteps.ParseTargetFoamFile;
                SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
                CancelPendingBackgroundWorker();
                if (pausedOnFoamConditions)
                {
                    AdvanceCurrentState();
                }
            }
        }

        /// <summary>
        /// Shows the half-resolution capture with an approve prompt. If launching the prompt fails,
        /// the handler falls back to AdvanceCurrentState.
        /// </summary>
        private void PromptUserToApproveTrainingImage()
        {
            Log.Write($"Prompting user to approve training image");

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DrawerFoamTraining_PromptUserToApproveTrainingImage,
                Info, () =>
                {
                    new DeviceImageWithPromptVM(mDrawerImageSource, GUIStrings.TrainingImageConfirmPrompt,
                        OnUserTrainingImageApprovedResponse, mInfo,
                        new SoundInfo(SoundFiles.AutoSet_TrainingImageConfirmPrompt)).Launch();
                },
                AdvanceCurrentState);
        }

        /// <summary>
        /// Approval moves on to the removed-tools decision. Rejection is treated like a confirmed
        /// cancel: mWasCancelled is set and the cancel chain starts, which restores the image
        /// options because the full-resolution command was sent.
        /// </summary>
        private void OnUserTrainingImageApprovedResponse(bool approved)
        {
            Log.Write($"User approval response: {approved}");
            if (approved)
            {
                AdvanceCurrentState();
                return;
            }
            mWasCancelled = true;
            SetCurrentState(DrawerTrainingSteps.WaitingForCancelProcessToComplete);
            AdvanceCurrentState();
        }

        /// <summary>
        /// A null comparison result here is a logic error. It throws to the handler in
        /// AdvanceCurrentState, which starts recovery. When RemovedItems is null, any pocket
        /// recorded for the drawer at this location counts as something to remove.
        /// </summary>
        private void PromptUserToAutoOrManualDispositionRemovedTools()
        {
            if (mFoamChanges == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.DrawerFoamTraining_AutoOrManualDeactivationPromptLogicError, ConditionLocations.DrawerFoamTraining_PromptUserAutoOrManualDispositionRemovedTools, $"{nameof(mFoamChanges)} is null"));
            }

            bool anyPreviousItemsToRemove;
            if (mFoamChanges.RemovedItems == null)
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    WcfPocketGetter getter = new WcfPocketGetter(conn);
                    anyPreviousItemsToRemove = getter.FilterByDrawerAndDeviceLocation(mTargetDrawer, Info.DeviceLocation.Id).Count() > 0;
                }
            }
            else
            {
                anyPreviousItemsToRemove = mFoamChanges.RemovedItems.Count > 0;
            }

            // With nothing to remove, the prompt is skipped and mDeactivateOldTools stays false.
            if (anyPreviousItemsToRemove)
            {
                Log.Write($"Prompting user for manual/auto disposition of removed tools");

                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DrawerFoamTraining_PromptUserAutoOrManualDispositionRemovedTools,
                Info, () =>
                {
                    new DialogOverlayVM(
                        GUIStrings.FoamChangesDispositionOldToolsPrompt,
                        Info,
                        OnUserAutoOrManualDispositionRemovedToolsResponse,
                        GUIStrings.Deactivate,
                        GUIStrings.ToolIssue,
                        messageFontSize: 28).Launch();

                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Warning));
                },
                AdvanceCurrentState);
            }
            else
            {
                Log.Write("No removed items, skipping user prompt for manual/auto disposition");
                AdvanceCurrentState();
            }
        }

        /// <summary>
        /// Deactivate gives true, so removed tools are deactivated automatically. Tool Issue gives
        /// false, which keeps them active for manual disposition. PrepSignatures and
        /// StartCollectingSignatures both read the stored choice.
        /// </summary>
        private void OnUserAutoOrManualDispositionRemovedToolsResponse(bool useAuto)
        {
            Log.Write("User response: " + (useAuto ? "Auto deactivate old tools" : "Keep old tools active for manual disposition"));
            mDeactivateOldTools = useAuto;
            AdvanceCurrentState();
        }
        #endregion
    }
}
