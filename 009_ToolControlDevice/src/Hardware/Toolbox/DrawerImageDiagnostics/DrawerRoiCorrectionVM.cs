/*
 * Diagnostics screen that rescales one drawer's trained rectangles and saves the result. It pages
 * through drawer numbers whose trained image file exists, and mCurrentImageIndex indexes that
 * list. Construction switches the device to Diagnostics mode and logs the start, and finishing
 * logs the end, restores Normal mode and calls the callback with null. Each image change reloads
 * the rectangles and resets ScaleFactor to 1. ApplyScaleFactor builds scaled copies, which are
 * both what the view shows and what saving writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Transactions;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    public class DrawerRoiCorrectionVM : AbstractDrawerImageBrowserVM
    {
        /// <summary>
        /// Drawer numbers in display order; mCurrentImageIndex picks from this list.
        /// </summary>
        private readonly List<int> mValidDrawerNumbers;
        private readonly Action<object> mCallback;
        /// <summary>
        /// Keeps a drawer only if the trained image file for this device serial exists on disk; for
        /// example, records 1, 2 and 3 with files for 1 and 3 give [1, 3], in the order
        /// GetListOfAll returns them.
        /// </summary>
        public static List<int> GetListOfValidDrawerNumbers(IDeviceInfo info)
        {
            using (var con = Database.DalFactory.GetDbConnection(info.DbConnectionString))
            {
                con.Open();
                var drawerList = new List<int>();
                var drawerDataList = new Database.Update.DrawerDataDb(con).GetListOfAll();
                foreach (var drawerData in drawerDataList)
                {
                    var fileType = new FileTypesLocator(new WcfFileTransferRequest
                    {
                        Type = FileTypes.TrainedDrawerImage, TypeIndex = drawerData.DrawerNumber, SerialNumber = info.Device.SerialNumber
                    }, null, false);
                    if (File.Exists(fileType.FullPath))
                    {
                        drawerList.Add(drawerData.DrawerNumber);
                    }
                }

                return drawerList;
            }
        }

        /// <summary>
        /// Scaled copies of mDrawerRois, returned by GetRois and written by SaveNewScaleFactor.
        /// </summary>
        private List<WcfRoi> mScaledDrawerRois = new List<WcfRoi>();
        private const double MAX_SCALE_FACTOR = 1.2;
        private const double MIN_SCALE_FACTOR = 0.8;
        private const double SCALE_FACTOR_MINOR_STEP = 0.0025;
        private const double SCALE_FACTOR_MAJOR_STEP = 0.02;

        /// <summary>
        /// The title combines serial number, location name and the current UTC time in invariant
        /// format; a null list counts as zero images. Scaling is enabled and the overlay toggle is
        /// disabled.
        /// </summary>
        public DrawerRoiCorrectionVM(IDeviceInfo info, List<int> validDrawerNumbers, Action<object> callback)
            : base(info, info.Device.SerialNumber + @"/" + info.DeviceLocation.Name + @" (" + DateTime.UtcNow.ToString("M/d/yyyy H:mm:ss", CultureInfo.InvariantCulture) + @")" , validDrawerNumbers?.Count() ?? 0, roiScalingEnabled : true, roiToggleEnabled : false)
        {
            mCallback = callback;
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                .Publish(DeviceOperatingModes.Diagnostics);

            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(
                Info.EventInfo, @"Drawer Image Rectangle Scaling"));
            // ToList copies the caller's list, so later changes to it do not affect this screen.
            if (mImageSetCount == 0)
            {
                mValidDrawerNumbers = new List<int>();
            }
            else
            {
                mValidDrawerNumbers = validDrawerNumbers.ToList();
            }
            // Loads the first drawer right away, which also resets ScaleFactor to 1.
            UpdateImageAndRois();  
        }
        /// <summary>
        /// Reports Success without examining its argument.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.DrawerImageRoiCalibrationVM_PreCondition);
        }

        /// <summary>
        /// Each activation shows the warning dialog, and choosing Cancel closes the screen through
        /// OnUserWarningAcknowledged.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            new DialogOverlayVM(GUIStrings.RoiScalingDiagnosticsButton + "\n" + GUIStrings.Warning + "\n" + GUIStrings.OnlyProceedWithTechSupport + "\n" + GUIStrings.ImproperUseWillAffectSystemOperation,
                mDeviceInfo, OnUserWarningAcknowledged, GUIStrings.Continue, GUIStrings.Cancel, messageFontSize: 28).Launch();
        }

        private void OnUserWarningAcknowledged(bool keepGoing)
        {
            if (keepGoing == false)
            {
                CancelCommandExecute();
            }
        }

        /// <summary>
        /// Logs the end and restores Normal mode before the callback and base handling run.
        /// </summary>
        protected override void OnFinished()
        {
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeEnded(
                Info.EventInfo, "Drawer Image Rectangle Scaling"));
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                .Publish(DeviceOperatingModes.Normal);
            mCallback?.Invoke(null);
            base.OnFinished();
        }

        /// <summary>
        /// Runs on a background task. It checks the index, then writes every scaled rectangle and a
        /// DrawerRoiScaling pending update keyed by drawer number inside one TransactionScope, so
        /// nothing commits unless Complete is reached. The log entry is written before the reload,
        /// so ScaleFactor still holds the saved value. The reload then resets the factor to 1,
        /// which disables saving again.
        /// </summary>
        private void SaveNewScaleFactor()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DrawerRoiCorrectionVM_SaveNewScaleFactor, mDeviceInfo, () =>
            {
                if (mCurrentImageIndex < 0 || mCurrentImageIndex >= mImageSetCount)
                {
                    Log.Write(Log.Type.Warning,
                        $@"Index out of range.  Index {mCurrentImageIndex} set count { mImageSetCount }");
                    throw new ToolControlException(new ConditionInfo
                        (ConditionCodes.DeviceRequestIndexOutOfRange, ConditionLocations.DrawerRoiCorrectionVM_SaveNewScaleFactor));
                }

                var drawerNumber = mValidDrawerNumbers[mCurrentImageIndex];
                using (var ts = new TransactionScope())
                {
                    using (var con = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                    {
                        con.Open();
                        // Carries the employee id and UTC time for change logging, and its
                        // connection is reused for the pending update.
                        var info = new Database.ChangeLogging.LogInfo(con, mDeviceInfo.CurrentEmployee.Id, DateTime.UtcNow);
                        foreach (var roi in mScaledDrawerRois)
                        {
                            new Database.UpdateManagers.RoiUpdater(roi, false, mDeviceInfo.DeviceLocation.Id).ManageUpdate(info);
                        }
                        var pendingUpdate = new WcfPendingUpdate
                        {
                            UpdateId = drawerNumber,
                            TimeUpdated = DateTime.UtcNow,
                            LocationId = mDeviceInfo.DeviceLocation.Id,
                            UpdateType = PendingUpdateTypes.DrawerRoiScaling
                        };
                        new Database.Update.PendingUpdateDb(info.DbConnection).UpdateForDevice(pendingUpdate);
                    }
                    ts.Complete();
                }
                mDeviceInfo.SaveEventLogToDatabase(TrainingLogBuilder.DrawerRectanglesScaleFactorCorrected(
                       mValidDrawerNumbers[mCurrentImageIndex], ScaleFactor, mDeviceInfo.EventInfo
                    ));
                UpdateImageAndRois();
                ThreadHelper.RefreshCommandCanExecute();
            }, null);
        }
        /// <summary>
        /// A step applies only if the result stays strictly inside 0.8 to 1.2, and an overshooting
        /// step is ignored, not clamped; from 1.0 a major increase gives 1.02 and a minor one gives
        /// 1.0025.
        /// </summary>
        protected override void ChangeScaleFactorCommandExecute(bool increase, bool majorStep)
        {
            var step = majorStep ? SCALE_FACTOR_MAJOR_STEP : SCALE_FACTOR_MINOR_STEP;
            if (increase && ScaleFactor < MAX_SCALE_FACTOR - step)
            {
                ScaleFactor += step;
            }

            if (increase == false && ScaleFactor > MIN_SCALE_FACTOR + step)
            {
                ScaleFactor -= step;
            }
        }

        protected override bool ChangeScaleFactorCommandCanExecute()
        {
            return true;
        }
        /// <summary>
        /// Saving is possible only once the factor has moved off exactly 1.
        /// </summary>
        protected override bool SaveImageCommandCanExecute()
        {
            return ScaleFactor != 1;
        }

        /// <summary>
        /// Each copy keeps the ID, and the four scaled coordinates are truncated by the int cast;
        /// for example, X 105 at 1.02 gives 107.1, stored as 107. When mDrawerRois is null, nothing
        /// changes and nothing is raised.
        /// </summary>
        protected override void ApplyScaleFactor()
        {
            var modifiedRois = new List<WcfRoi>();
            if (mDrawerRois != null)
            {
                foreach (var roi in mDrawerRois)
                {
                    modifiedRois.Add(new WcfRoi
                    {
                        ID = roi.ID,
                        X = (int)(roi.X * mScaleFactor),
                        Y = (int)(roi.Y * mScaleFactor),
                        Height = (int)(roi.Height * mScaleFactor),
                        Width = (int)(roi.Width * mScaleFactor)
                    });
                }
                mScaledDrawerRois = modifiedRois;
                OnPropertyChanged(nameof(DrawerRois));
            }   
        }

        /// <summary>
        /// Returns -1 unless the delegate reaches the assignment of drawer.
        /// </summary>
        protected override int UpdateImage()
        {
            int drawer = -1;
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (mCurrentImageIndex < 0 || mCurrentImageIndex >= mImageSetCount)
                {
                    Log.Write(Log.Type.Warning,
                        $@"Index out of range.  Index {mCurrentImageIndex} set count { mImageSetCount }");
                    throw new ToolControlException(new ConditionInfo
                        (ConditionCodes.DeviceRequestIndexOutOfRange, ConditionLocations.DrawerRoiCalibrationVM_UpdateImage));
                }
                drawer = mValidDrawerNumbers[mCurrentImageIndex];
                UpdateUserText($@"{GUIStrings.DrawerAbbrev} {drawer}");
                DrawerImage = new TrainedDrawerImageGetter(drawer, mDeviceInfo.Device.SerialNumber, null).ImageSource;
            }, ConditionLocations.DrawerRoiCalibrationVM_UpdateImage);
            return drawer;
        }

        /// <summary>
        /// Resetting ScaleFactor runs ApplyScaleFactor, so the scaled list matches the freshly
        /// loaded rectangles at factor 1.
        /// </summary>
        protected override void UpdateRois(int drawerNumber)
        {
            base.UpdateRois(drawerNumber);
            ScaleFactor = 1;
        }
        /// <summary>
        /// Returns the scaled copies whatever mEnableDrawerRois holds.
        /// </summary>
        protected override IEnumerable<WcfRoi> GetRois()
        {
            return mScaledDrawerRois;
        }

        protected override void SaveImageCommandExecute()
        {
            SaveNewScaleFactor();
        }
    }
}
