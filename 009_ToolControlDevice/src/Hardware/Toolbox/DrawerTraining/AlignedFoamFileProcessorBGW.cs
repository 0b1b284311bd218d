/*
 * Runs one drawer's foam-training job on a background thread. It scales each new foam item's
 * silhouette and slices the items sent to cameras into regions assigned to camera views. In one
 * database transaction it then reconciles the drawer's tools with the foam changes, deactivates
 * orphaned tools that no longer have a candidate in the drawer, and prepares pocket signatures.
 * After the commit it fires the queued tool-change events and sends every assigned region to the
 * cameras through a callback-driven sender, polling for progress until the callback arrives. It
 * then records the training date. OnRegionSenderCompleted is the only writer of the two volatile
 * fields that the wait loop reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Database;
using System.Threading;
using Common;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using LocalizedText = ToolControlSystem.LocalizedText;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.FoamComparer;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Makes the designer open this component as code rather than in design view.
    /// </summary>
    [DesignerCategory("Code")]
    public class AlignedFoamFileProcessorBGW : BackgroundWorker
    {
        /// <summary>
        /// Waited on with a one-second timeout inside the region-sending loop, which paces how
        /// often progress is polled and reported.
        /// </summary>
        private readonly AutoResetEvent mCallbackWaitHandle = new AutoResetEvent(false);
        private readonly List<FoamFileItem> mNewFoamItems;
        private readonly bool mIsNewFoamFileTraining;
        private readonly FoamCompareResultsGrouped mFoamChangesGrouped;
        private readonly DrawerCalibrationData mDrawerCalData;
        private readonly List<IHardwareCommandExecuter> mCameraSetInterface;
        private readonly double mPixelsPerFoamPoint;
        private readonly int mDrawerNumber;
        private readonly int mNumCameras;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Volatile because the sender's completion callback writes it while the worker thread's
        /// wait loop reads it.
        /// </summary>
        private volatile bool mCallbackCompleted;
        private volatile ConditionInfo mCallbackCondition;
        private readonly bool mPreserveExistingSignaturesForIdenticalItems;
        private readonly bool mDeactivateOldTools;
        /// <summary>
        /// Caller-owned list: ids of orphaned tools that still appear among the drawer's
        /// unique-tool candidates are appended here, so the caller sees them after the work ends.
        /// </summary>
        private List<int> mHoldingListForRemainingOrphanIds;

        public AlignedFoamFileProcessorBGW(int drawerNumber, bool isNewFoamFileTraining,
            List<IHardwareCommandExecuter> cameraSetInterface, IDeviceInfo info,
            DrawerCalibrationData drawerCalData, List<FoamFileItem> newFoamItems, FoamCompareResultsGrouped foamChangesGrouped,
            bool preserveExistingSignaturesForIdenticalItems, bool deactivateRemovedTools,
            List<int> holdingListForRemainingOrphanIds)
        {
            // Both flags must be set, or ReportProgress throws InvalidOperationException and
            // CancellationPending never becomes true.
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mIsNewFoamFileTraining = isNewFoamFileTraining;
            mCameraSetInterface = cameraSetInterface;
            mDeviceInfo = info;
            mDrawerNumber = drawerNumber;
            mDrawerCalData = drawerCalData;
            mNewFoamItems = newFoamItems;
            mFoamChangesGrouped = foamChangesGrouped;
            // Caps how many calibration offsets become camera views in GetCameraViewData.
            mNumCameras = cameraSetInterface.Count();

            // Computed once from the fiducial spacing and applied to every silhouette, new and
            // matched, so all share one scale.
            mPixelsPerFoamPoint = SilStretcher.GetPixelsPerFoamPoint(drawerCalData.FidSpacingInPixels);

            mPreserveExistingSignaturesForIdenticalItems = preserveExistingSignaturesForIdenticalItems;
            mDeactivateOldTools = deactivateRemovedTools;
            mHoldingListForRemainingOrphanIds = holdingListForRemainingOrphanIds;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Example: offsets {0, 600, 1200}, canvas width 640 and two cameras give camera 1 at
            // 0-639 and camera 2 at 600-1239. The third offset is skipped.
            var cameraViews = GetCameraViewData(mDrawerCalData.Offsets, mDrawerCalData.CanvasWidth, mNumCameras);

            Log.Write("Camera views: " + string.Join(" ", cameraViews.Select(cvd => cvd.LogInfo())));

            // Total used in the "(done/total)" progress text. Items not sent to cameras are
            // excluded, so the final count equals sentItemsDone.
            var numNewItemsToSend = mNewFoamItems.Count(fi => fi.IsSentToCameras());

            var sentItemsDone = 0;

            // Scales with fiducial spacing and truncates toward zero. For example, a spacing of 45
            // pixels gives 254.
            var tooNarrowToBeAFullSlice = (int)(5.644444444444444 * mDrawerCalData.FidSpacingInPixels);

            var newProcessedFoamItems = new List<ProcessedFoamItem>();

            foreach (var fi in mNewFoamItems)
            {
                // Set for every item, including those not sent to cameras, before the cancellation
                // check.
                fi.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;

                // Checked once per item. Throwing ends the worker, and BackgroundWorker hands the
                // exception to RunWorkerCompleted as Error.
                if (CancellationPending)
                {
                    Log.Write(Log.Type.Error, "User cancelled process");
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.BackgroundWorkerWhileSendingRegionsToCameras));
                }

                try
                {
                    if (fi.IsSentToCameras()) //neighbor tools or multiple tools per pocket don't have to be sent to cameras.
                    {
                        ReportProgress(0, string.Format("{0} {1} {2} ({3}/{4})", LocalizedText.GUIStrings.Set, LocalizedText.GUIStrings.Camera,
                            LocalizedText.GUIStrings.Owner, sentItemsDone, numNewItemsToSend));

                        // Only tool-type items get the minimum-feature expansion, and it is
                        // applied to the stretched copy.
                        var adjustedSil = SilStretcher.StretchSilByScaleFactor(fi.Silhouette, mPixelsPerFoamPoint);
                        if (fi.IsToolType())
                            SilMinFeatureEnforcer.ExpandSilFeaturesToMinSize(adjustedSil, 36);

                        // Each region leaves the slicer with CameraRegionID -1 until
                        // AssignCameraRegionIdNumbers runs later.
                        newProcessedFoamItems.Add(new ProcessedFoamItem { Item = fi, AssignedRegions = RegionSlicer.SliceAndAssignRegions(adjustedSil, cameraViews, tooNarrowToBeAFullSlice) });

                        sentItemsDone++;
                    }
                }
                catch (Exception ce)
                {
                    // Logs the failing item and its silhouette for diagnosis. The bare throw keeps
                    // the original stack trace.
                    Log.Write(fi.LogInfo());
                    Log.Write(fi.Silhouette.LogInfo());
                    Log.Write(ce);
                    throw;
                }
            }
            Log.Write("Foam slice and assignment complete");

            ReportProgress(0, LocalizedText.GUIStrings.Inventory + " ▶ " + LocalizedText.GUIStrings.Database);

            GuiShared.GuiUpdaters.ToolChangeLocalUpdater toolChangeUpdater;
            GuiShared.GuiUpdaters.ToolChangeLocalUpdater orphanUTCLU = null;
            List<int> toolIdsToUpdate;


            // Every database write up to Complete commits together. An exception before Complete
            // rolls everything back when the scope is disposed. The connection is opened inside
            // the scope so it can enlist in the ambient transaction.
            using (var scope = new System.Transactions.TransactionScope())
            {
                using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    conn.Open();
                    var getter = new ToolDisplayGetter(conn, mDeviceInfo.UserDefinedFieldCache);
                    var originalToolDisplaysInDrawer = getter.FilterByDrawerNumber(mDrawerNumber);

                    var drawerStatus = new DrawerDataDb(conn).GetByDrawerNumber(mDrawerNumber);  //Do this before we flag the drawer as no longer trained.
                    var logToCameraDb = false;

                    if (drawerStatus != null)
                    {
                        // A missing drawer row leaves this false. The value is passed inverted to
                        // the updater.
                        logToCameraDb = drawerStatus.ValidCameraTraining && drawerStatus.ValidSignatureTraining;
                    }

                    var logInfo = new LogInfo(conn, mDeviceInfo.CurrentEmployee.Id, DateTime.UtcNow);

                    // Pairs the drawer's current tool displays with the grouped foam changes,
                    // splitting them into matched and unmatched items.
                    var preppedItems = UniqueToolChecker.ToolChangeMatchWithUniques(originalToolDisplaysInDrawer, mFoamChangesGrouped);

                    foreach (var item in preppedItems.mMatchedItems)
                    {
                        item.item.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;
                    }

                    var updater = new DeviceDrawerTrainingUpdater(preppedItems.mMatchedItems, preppedItems.mUnmatchedItems,
                        mDrawerNumber, mDeviceInfo.DeviceLocation.Id, mDeviceInfo.UserDefinedFieldCache, !logToCameraDb);

                    updater.ManageUpdate(logInfo);

                    // Tool updates are executed inside the transaction, but their events are only
                    // queued here and fired after commit.
                    toolChangeUpdater = new ToolChangeLocalUpdater(updater.ToolUpdatesNeeded, mDeviceInfo.EventInfo, mDeviceInfo.UserDefinedFieldCache);
                    toolChangeUpdater.Execute(logInfo);

                    // Captured before the deactivation branch, so the published ids cover every
                    // orphan, whether deactivated, held or left alone when deactivation is off.
                    toolIdsToUpdate = updater.OrphanedTools.Select(t => t.ID).ToList();

                    if (updater.OrphanedTools.Count > 0)
                    {
                        if (mDeactivateOldTools)
                        {
                            // Re-read after the tool updates above ran in this same transaction.
                            // An orphan still listed as a candidate is kept and its id goes to the
                            // holding list; any other orphan is deactivated.
                            var remainingtools = UniqueToolChecker.GetDrawerTrainingUniqueToolPocketIdGroupData(conn, mDrawerNumber,
                                    mDeviceInfo.DeviceLocation.Id, mDeviceInfo.UserDefinedFieldCache,
                                    new UniqueToolChecker.UniqueToolCheckerOptions(true, true, true, true))
                                .SelectMany(tc => tc.ToolCandidates).ToList();

                            var wcfUpdates = new List<WcfToolChangeUpdate>();

                            foreach (var orphan in updater.OrphanedTools)
                            {
                                if (!remainingtools.Any(utc => utc.Id == orphan.ID))
                                {
                                    orphan.Deactivated = true;
                                    wcfUpdates.Add(new WcfToolChangeUpdate(orphan.ID, orphan));
                                }
                                else
                                {
                                    mHoldingListForRemainingOrphanIds.Add(orphan.ID);
                                }
                            }

                            // Created only when at least one orphan was deactivated, which is why
                            // its events are fired with a null-conditional call.
                            if (wcfUpdates.Count > 0)
                            {
                                orphanUTCLU = new ToolChangeLocalUpdater(wcfUpdates, mDeviceInfo.EventInfo, mDeviceInfo.UserDefinedFieldCache);
                                orphanUTCLU.Execute(logInfo);
                            }
                        }
                    }

                    // Region ids must be assigned before signatures are prepared, because
                    // signature preparation works on these same processed items.
                    PocketSignaturePrepper.AssignCameraRegionIdNumbers(newProcessedFoamItems);
                    PocketSignaturePrepper.PrepareSignatures(mDrawerNumber, mIsNewFoamFileTraining, newProcessedFoamItems,
                        mPreserveExistingSignaturesForIdenticalItems, mDeviceInfo.DeviceLocation.Id, conn);
                }

                scope.Complete();
            }

            // Fired outside the disposed scope so listeners only see committed data. Events are
            // not fired if the transaction threw.
            toolChangeUpdater.FireEventsPostScope(mDeviceInfo.EventManager);
            orphanUTCLU?.FireEventsPostScope(mDeviceInfo.EventManager);

            if (toolIdsToUpdate.Count > 0)
            {
                mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Publish(toolIdsToUpdate);
            }

            ReportProgress(0, LocalizedText.GUIStrings.Inventory + " ▶ " + LocalizedText.GUIStrings.Camera);

            // All items' regions are flattened into one list, in item order, for a single send.
            var regionSender = new RegionSender(mDrawerNumber, mCameraSetInterface,
                newProcessedFoamItems.SelectMany(p => p.AssignedRegions).ToList(), OnRegionSenderCompleted);

            regionSender.StartSendingRegionsToCameras();

            // Exits only when the completion callback sets the flag. After Cancel, the loop keeps
            // running until the sender reports back.
            while (!mCallbackCompleted)
            {
                if (CancellationPending)
                {
                    regionSender.Cancel();
                }
                else
                {
                    mCallbackWaitHandle.WaitOne(1000);

                    var percentComplete = regionSender.PercentComplete;

                    // At 0% the sender is shown as still clearing the cameras' stored inventory
                    // rather than as sending.
                    if (percentComplete == 0)
                    {
                        ReportProgress(0, string.Format("{0} {1} {2}", LocalizedText.GUIStrings.Deleting,
                            LocalizedText.GUIStrings.Camera, LocalizedText.GUIStrings.Inventory));
                    }
                    else
                    {
                        Log.Write($"Sending ROIs to cameras is {percentComplete}% complete");
                        ReportProgress(0, $"{LocalizedText.GUIStrings.Inventory} ▶ {LocalizedText.GUIStrings.Camera}: {regionSender.PercentComplete}%");
                    }
                }
            }

            // A null condition or Success counts as success. Any other result is logged with
            // each item's region ids and then raised.
            if (mCallbackCondition != null && mCallbackCondition.Condition != ConditionCodes.Success)
            {
                Log.Write(string.Join("\n", newProcessedFoamItems.Select(pi => pi.Item.LogInfo() +
                                                                               "\nAssigned regions camera ids: " +
                                                                               string.Join(",", pi.AssignedRegions.Select(ar => ar.CameraRegionID)))));

                throw new ToolControlException(mCallbackCondition);
            }

            // Runs outside the transaction and is reached only when region sending did not report
            // a failure condition.
            using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var db = new DrawerDataDb(conn);
                db.UpdateTrainingDates(mDrawerNumber, true, false, false, mDeviceInfo.DeviceLocation.Id);
            }

            ReportProgress(0, LocalizedText.GUIStrings.Complete);
        }

        /// <summary>
        /// Stores the condition before setting the completion flag, so once the loop sees the flag
        /// the condition is already visible.
        /// </summary>
        private void OnRegionSenderCompleted(ConditionInfo result)
        {
            mCallbackCondition = result;
            mCallbackCompleted = true;
        }

        /// <summary>
        /// camNum advances only when a view is added. Offsets beyond numCameras are ignored, and
        /// fewer offsets than cameras yields fewer views.
        /// </summary>
        private List<CameraViewData> GetCameraViewData(int[] camOffsets, int camCanvasWidth, int numCameras)
        {
            var cameraViews = new List<CameraViewData>();  //may only be a few

            var camNum = 1;
            foreach (int offset in camOffsets)
            {
                if (camNum <= numCameras)
                {
                    cameraViews.Add(new CameraViewData(camNum++, offset, camCanvasWidth));
                }
            }

            return cameraViews;
        }

        /// <summary>
        /// Links a sent foam item to the camera regions sliced from its silhouette. It is used both
        /// for signature preparation and for the region sender.
        /// </summary>
        public class ProcessedFoamItem
        {
            public FoamFileItem Item;
            public List<AssignedSilData> AssignedRegions;
        }
    }

    public class AssignedSilData
    {
        public SilData Silhouette { get; }
        public int CameraRegionID { get; private set; }
        public int CameraNumber { get; }

        /// <summary>
        /// -1 marks a region whose camera region id has not been assigned yet.
        /// </summary>
        public AssignedSilData(SilData sil, int camNumber)
        {
            Silhouette = sil;
            CameraNumber = camNumber;
            CameraRegionID = -1;
        }

        public void AssignCameraRegionID(int id)
        {
            CameraRegionID = id;
        }

        public string LogInfo()
        {
            // The region id is right-aligned in five characters so log columns line up.
            return $"{nameof(CameraNumber)} {CameraNumber}; {nameof(CameraRegionID)} {CameraRegionID,5}; {Silhouette.LogInfo()}";
        }
    }


    public class CameraViewData
    {
        public int LeftLimit { get; }
        public int RightLimit { get; }
        public int CameraNumber { get; }

        public CameraViewData(int camNumber, int canvasOffset, int canvasWidth)
        {
            CameraNumber = camNumber;
            LeftLimit = canvasOffset;
            // The right limit is inclusive. For example, an offset of 600 and a width of 640 cover
            // pixels 600 through 1239.
            RightLimit = canvasOffset + canvasWidth - 1;
        }

        public string LogInfo()
        {
            return $"Camera {CameraNumber}: {LeftLimit}-{RightLimit}; ";
        }
    }
}
