/*
 * Runs a drawer-by-drawer camera calibration sequence driven by screens and hardware callbacks.
 * The constructor builds an ordered task list, with either a left and right strip task or one
 * full-strip task per drawer. Start reads every camera's calibration and dewarp data as a starting
 * snapshot, then DetermineNextStep shows a multi-camera screen for the first unfinished task. On
 * success TaskDone marks that task complete, hands its finders to the derived class and loops
 * back; once none remain, TasksCompleted runs. Finish, when called by a derived class, reads a
 * final snapshot, logs both snapshots and reports through the callback given to Start.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Derived classes supply the title, audio prompts, camera controllers, per-task result
    /// handling and the completion step, and call Finish to end the run.
    /// </summary>
    public abstract class AbstractCalibrationWorker
    {
        protected IToolboxHAL mHardware;
        protected Action<ConditionInfo> mCallback;
        protected IDeviceInfo mInfo;
        protected bool mTwoStrips;
        private readonly string mModeTitle;
        /// <summary>
        /// Indexed by camera id minus one and sized to the camera count; filled before the first
        /// task screen is shown.
        /// </summary>
        protected CameraCalibrationData[] mStartingCameraCalibrationData;
        protected CalibrationStripDewarpCorrected[] mStartingDewarpCorrected;
        /// <summary>
        /// Filled only by Finish, so LogInfo expects Finish to have loaded it first.
        /// </summary>
        protected CameraCalibrationData[] mFinalCameraCalibrationData;
        protected CalibrationStripDewarpCorrected[] mFinalDewarpCorrected;

        protected abstract string Title { get; }

        /// <summary>
        /// Order of entries sets the order in which screens are shown.
        /// </summary>
        private readonly List<WorkerTask> mTasks = new List<WorkerTask>();
        /// <summary>
        /// Starts with the drawer id line; LogInfo later puts starting data in front of it and
        /// final data after it.
        /// </summary>
        protected StringBuilder mLogInfo = new StringBuilder();
        private readonly bool mLogStartingInfo;

        /// <summary>
        /// An empty drawerIds list leaves no tasks, so after the starting data loads,
        /// TasksCompleted runs at once.
        /// </summary>
        protected AbstractCalibrationWorker(string modeTitle, List<int> drawerIds, IDeviceInfo info, IToolboxHAL hardware, bool logStartingInfo)
        {
            mModeTitle = modeTitle;
            mInfo = info;
            mHardware = hardware;
            mLogStartingInfo = logStartingInfo;
            mLogInfo.AppendLine(Title + ": Drawer IDs = " + string.Join(",", drawerIds));
            // The count of calibration data set entries decides the strip layout; with the default
            // rule, 8 entries give two strips and 4 give one.
            mTwoStrips = HasTwoStrips(hardware.CameraCalibrationDataSet.Count);
            mTasks = new List<WorkerTask>();
            foreach (int drawerId in drawerIds)
            {
                if (mTwoStrips)
                {
                    // Left is queued before right, so each drawer's left strip is calibrated
                    // first.
                    mTasks.Add(new WorkerTask(drawerId, false, false));
                    mTasks.Add(new WorkerTask(drawerId, true, false));
                }
                else
                {
                    // A full-strip task carries isRightStrip false, so the default GetCameraIds
                    // gives it the left strip camera ids.
                    mTasks.Add(new WorkerTask(drawerId, false, true));
                }
            }
        }

        /// <summary>
        /// The callback is kept for error reports and the final result; the starting load result is
        /// ignored and the first step runs regardless.
        /// </summary>
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            LoadStartingCalibrationData((ConditionInfo result) =>
            {
                DetermineNextStep();
            });
        }

        /// <summary>
        /// Assumes two strips, but may be overridden for one strip
        /// </summary>
        protected virtual bool HasTwoStrips(int numCameras)
        {
            // For example, 8 cameras gives true and 4 gives false.
            return numCameras > 4;
        }

        protected virtual int[] GetCameraIds(bool isRightStrip)
        {
            return isRightStrip ? CalibrationConstants.CAL_STRIP_RIGHT.CameraIds : CalibrationConstants.CAL_STRIP_LEFT.CameraIds;
        }

        protected abstract List<SoundInfo> GetAudioPrompts(WorkerTask theTask);
        protected virtual string GetInstructions(WorkerTask theTask)
        {
            // IsFullStrip is checked before IsRightStrip, giving for example "Title - Drawer 3 -
            // Left" or a full-drawer label.
            return $"{Title} - {GUIStrings.Drawer} {theTask.DrawerId} - " +
                $"{(theTask.IsFullStrip ? GUIStrings.Full + " " + GUIStrings.Drawer : theTask.IsRightStrip ? GUIStrings.Right : GUIStrings.Left)}";
        }

        /// <summary>
        /// Create the cameras with all the proper settings
        /// </summary>
        /// <returns></returns>
        protected abstract CameraController GetCameraController(int idx, IHardwareCommandExecuter camera, 
            int drawerPosition, bool isRightStrip);

        protected virtual List<ScreenObjectSelectorDisplay> GetAdditionalButtons(WorkerTask task)
        {
            // Null means the screen gets no extra buttons.
            return null;
        }

        protected List<ScreenObjectSelectorDisplay> CreateLegend(List<(string, Color)> legendList)
        {
            var buttonList = legendList.Select(c =>
                new ScreenObjectSelectorDisplay(c.Item1, null, mInfo, c.Item2, isEnabled: true)).ToList();
            // A hidden empty entry sits at index 0, so the legend entries start at index 1; two
            // legend pairs yield three entries.
            buttonList.Insert(0, new ScreenObjectSelectorDisplay(string.Empty, null, mInfo, isEnabled: true) { IsVisible = false});
            return buttonList;
        }

        protected abstract void TasksCompleted();

        /// <summary>
        /// Called first from Start and again after each successful task, so each call advances by
        /// exactly one unfinished task.
        /// </summary>
        protected void DetermineNextStep()
        {
            WorkerTask nextTask = mTasks.FirstOrDefault(t => !t.IsComplete);
            if (nextTask == null)
            {
                TasksCompleted();
                return;
            }
            int[] camIds = GetCameraIds(nextTask.IsRightStrip);
            // Drawer ids are treated as 1-based here: drawer 1 reads element 0 of the first
            // calibration data set entry.
            int drawerPosition = mHardware.CameraCalibrationDataSet.First().DrawerCalData[nextTask.DrawerId - 1].DrawerPosition;
            // idx is the position among the matching cameras in CameraSetInterface order, not the
            // camera's DeviceId.
            List<CameraController> activeCams = mHardware.CameraSetInterface.Where(c => camIds.Contains(c.DeviceId))
                .Select((c, idx) => GetCameraController(idx, c, drawerPosition, nextTask.IsRightStrip)).ToList();
            // Prompts are published before the screen launches.
            GetAudioPrompts(nextTask).ForEach(p => mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(p));

            // The screen's completion routes back to TaskDone with this task, which is what drives
            // the loop.
            new MultiCameraControllerVM($"{mModeTitle}{Environment.NewLine}{GUIStrings.Drawer} {nextTask.DrawerId}",
                activeCams, mInfo, GetInstructions(nextTask), (result, controller) => TaskDone(result, nextTask, controller),
                GetAdditionalButtons(nextTask), true).Launch();
        }

        /// <summary>
        /// Runs as a background task whose errors go to mCallback. A failed result leaves the task
        /// unfinished and stops the sequence, passing the code to the caller.
        /// </summary>
        private void TaskDone(ConditionCodes result, WorkerTask task, MultiCameraControllerVM controller)
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CalibrationWorker, mCallback, () =>
            {
                if (result == ConditionCodes.Success)
                {//Save the camera controlls for this drawer
                    // Marked complete before DetermineNextStep runs, so the next lookup skips it.
                    task.IsComplete = true;
                    OnTaskDone(task, controller.CameraControllers.Select(c => c.ValidFinder));
                    // The next screen is only started after this controller is disposed, and then
                    // the old screen's FinishCommand is executed.
                    controller.Dispose(() =>
                    {
                        DetermineNextStep();
                        controller.FinishCommand.Execute(null);
                    });
                }
                else
                {
                    ConditionInfo info = new ConditionInfo(result, ConditionLocations.CalibrationWorker, null);
                    mCallback?.Invoke(info);
                }
            });
        }

        protected abstract void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders);

        /// <summary>
        /// Both arrays are sized to the camera count, so reported camera ids must fall in 1..count
        /// to be stored.
        /// </summary>
        private void LoadStartingCalibrationData(Action<ConditionInfo> callback)
        {
            mStartingCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];
            mStartingDewarpCorrected = new CalibrationStripDewarpCorrected[mHardware.CameraSetInterface.Count()];
            LoadCalibrationData(mStartingCameraCalibrationData, mStartingDewarpCorrected, callback);
        }

        private void LoadFinalCalibrationData(Action<ConditionInfo> callback)
        {
            mFinalCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];
            mFinalDewarpCorrected = new CalibrationStripDewarpCorrected[mHardware.CameraSetInterface.Count()];
            LoadCalibrationData(mFinalCameraCalibrationData, mFinalDewarpCorrected, callback);
        }

        private void LoadCalibrationData(CameraCalibrationData[] dataArray, CalibrationStripDewarpCorrected[] dewarpArray, Action<ConditionInfo> callback)
        {
            // One command queue per camera runs the calibration data command before the dewarp
            // command; the dewarp response reads the calibration entry that the first command
            // stores, so this order matters.
            new MultiHardwareCommandQueues(
                mHardware.CameraSetInterface.Select(cam => new HardwareCommandQueue(cam, ConditionLocations.CalibrationWorker,
                new List<IHardwareCommandProvider>() {
                    GetCalibrationDataCommand(dataArray),
                    GetCameraDewarpAveragesDataCommand(cam.DeviceId, dewarpArray, dataArray)
                }, 100)).ToList(), callback);
        }

        private IHardwareCommandProvider GetCalibrationDataCommand(CameraCalibrationData[] destArray)
        {
            return new ReportCameraCalibrationDataCommand((result, data, callback) =>
            {
                OnReportCameraCalibrationDataCommandResponse(result, data, callback, destArray);
            });
        }

        private void OnReportCameraCalibrationDataCommandResponse(CommandResults result, CameraCalibrationData calibrationData, 
            Action<CommandResults> callback, CameraCalibrationData[] destArray)
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CalibrationWorker, mCallback, () =>
            {
                if (calibrationData != null)
                {
                    // Stored by the reported CameraId rather than by the queue's camera; id 1 goes
                    // to slot 0. A null report is only logged, leaving the slot null.
                    destArray[calibrationData.CameraId - 1] = calibrationData;
                }
                else
                {
                    Common.Log.Write(Common.Log.Type.Error, $"No calibration data reported for camera, result: {result}");
                }
                // Called on both branches so the command queue is not left waiting.
                callback?.Invoke(result);
            });
        }

        private IHardwareCommandProvider GetCameraDewarpAveragesDataCommand(int cameraId, CalibrationStripDewarpCorrected[] destArray,
            CameraCalibrationData[] calData)
        {
            return new ReportCameraDewarpAveragesDataCommand((result, dataX, dataY, callback) =>
            {
                OnReportCameraDewarpAveragesDataCommandResponse(result, cameraId, dataX, dataY, callback, destArray, calData);
            });
        }
        private void OnReportCameraDewarpAveragesDataCommandResponse(CommandResults result, int cameraId, double[] dataX, double[] dataY,
            Action<CommandResults> callback, CalibrationStripDewarpCorrected[] destArray, CameraCalibrationData[] calData)
        {
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CalibrationWorker, mCallback, () =>
            {
                // Dewarp data is kept only when this camera's calibration data from the same pass
                // exists, because its chip config supplies the image offset.
                if (calData[cameraId - 1] != null && dataX != null && dataY != null)
                {
                    CameraCalibrationData.CameraChipConfigData camConfig = calData[cameraId - 1].CameraChipConfig;
                    // The origin point is (ColumnStart, RowStartImageSpace) from the camera's chip
                    // config.
                    destArray[cameraId - 1] = new CalibrationStripDewarpCorrected(cameraId, dataX, dataY, 
                        new Point(camConfig.ColumnStart.Value, camConfig.RowStartImageSpace.Value));
                }
                else
                {
                    Common.Log.Write(Common.Log.Type.Error, $"Can't use dewarp data for camera {cameraId}, result: {result} {(calData[cameraId - 1] == null ? "null cal data" : string.Empty)} {(dataX == null ? "null dataX" : string.Empty)} {(dataY == null ? "null dataY" : string.Empty)}");
                }
                callback?.Invoke(result);
            });
        }

        protected void Finish()
        {
            // The final snapshot is read after all tasks, so the log shows values both before and
            // after calibration.
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CalibrationWorker, mCallback, () =>
            {
                LoadFinalCalibrationData((ConditionInfo result) =>
                {
                    //done. Report results to custodian
                    Common.Log.Write(LogInfo());
                    mCallback?.Invoke(result);
                });
            });
        }

        protected string LogInfo()
        {
            if (mLogStartingInfo)
            {
                // Entries are inserted at position 0 in reverse order, so they end up in camera
                // order ahead of the log text already present. Null entries are skipped.
                foreach (CalibrationStripDewarpCorrected dewarpData in mStartingDewarpCorrected.Where(d => d != null).Reverse())
                {
                    mLogInfo.Insert(0, dewarpData.LogInfo().PrependAllLines("\t"));
                    mLogInfo.Insert(0, $"Starting Dewarp {dewarpData.CameraId}:" + Environment.NewLine);
                }
                // Inserted after the dewarp entries so it lands above them; the header inserted
                // next ends up at the very top.
                mLogInfo.Insert(0, CameraCalibrationData.LogInfo(mStartingCameraCalibrationData.Where(d => d != null)).PrependAllLines("\t") + Environment.NewLine);
                mLogInfo.Insert(0, "Starting Calibration Data:" + Environment.NewLine);
            }
            // Final data goes after the existing text, below the drawer id line and anything
            // derived classes appended.
            mLogInfo.AppendLine("Final Calibration Data:");
            mLogInfo.AppendLine(CameraCalibrationData.LogInfo(mFinalCameraCalibrationData.Where(d => d != null)).PrependAllLines("\t"));
            foreach (CalibrationStripDewarpCorrected dewarpData in mFinalDewarpCorrected.Where(d => d != null))
            {
                mLogInfo.AppendLine($"Final Dewarp {dewarpData.CameraId}:");
                mLogInfo.Append(dewarpData.LogInfo().PrependAllLines("\t"));
            }
            return mLogInfo.ToString();
        }

        protected void InvalidateDrawerTrainingAllDrawers()
        {
            // With allDrawers true the drawer id is ignored, so -1 only fills the parameter.
            InvalidateDrawerTraining(-1, true);
        }

        protected void InvalidateDrawerTraining(int drawerId)
        {
            InvalidateDrawerTraining(drawerId, false);
        }

        private void InvalidateDrawerTraining(int drawerId, bool allDrawers)
        {
            using (DbConnection con = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                Database.Update.DrawerDataDb db = new Database.Update.DrawerDataDb(con);
                List<ToolControlSystem.Wcf.WcfDrawerData> drawerData;
                // A single-drawer lookup can return null, which the loop below skips.
                if(!allDrawers)
                {
                    drawerData = new List<ToolControlSystem.Wcf.WcfDrawerData>();
                    drawerData.Add(db.GetByDrawerNumber(drawerId));
                }
                else
                {
                    drawerData = db.GetListOfAll();
                }
                foreach (var data in drawerData)
                {
                    if (data != null)
                    {
                        // Both training flags are cleared and saved through
                        // UpdateWithPendingUpdate with this device's location id.
                        data.ValidCameraTraining = false;
                        data.ValidSignatureTraining = false;
                        db.UpdateWithPendingUpdate(data, mInfo.EventInfo.DeviceLocationId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One screen's worth of work for one drawer; IsComplete is set only by TaskDone on success.
    /// </summary>
    public class WorkerTask
    {
        public int DrawerId { get; }
        public bool IsRightStrip { get; }
        public bool IsFullStrip { get; }
        public bool IsComplete { get; set; }

        public WorkerTask(int drawerId, bool isRightStrip, bool isFullStrip)
        {
            DrawerId = drawerId;
            IsRightStrip = isRightStrip;
            IsFullStrip = isFullStrip;
        }
    }
}
