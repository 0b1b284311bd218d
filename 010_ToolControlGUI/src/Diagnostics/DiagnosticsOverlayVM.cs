/*
 * Builds one zip archive of diagnostic files at a path the user picks: logs of the service and of
 * this computer, an optional pending-update report and, when a device location is given, that
 * device's logs, data files, Windows event logs, database and config log. StartExecute checks the
 * options and opens a file picker, whose callback OnDestinationFileSelected runs as a background
 * task. That task writes whatever the service can stream straight into the zip and sends transfer
 * requests for the rest of the device files. Replies to those requests come in through
 * FileTransferRequestUpdateEvent, are queued by OnFileTransferComplete, and are written by a
 * separate thread in BackgroundDeviceFileTransfer until every expected file has arrived. The
 * threads share m_Cancelled and the monitor on m_LockObject, so a cancel stops each stage and
 * wakes the waiting thread. The view moves from input to progress to success through InputMode,
 * ProgressMode and SuccessMode.
 */
using Common;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using ToolControlGUI.Reports;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlReports;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// ViewModel for DiagnosticsOverlay.xaml
    /// </summary>
    public class DiagnosticsOverlayVM : AbstractStandardDeviceOverlayVM
    {
        #region Fields

        /// <summary>
        /// Display context supplied to the constructor, used for the database connection string,
        /// the service wrappers, the event manager and launching further overlays.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Used as the report location for the pending-update report when there is no device
        /// location.
        /// </summary>
        private readonly WcfLocation m_RootLocation;
        /// <summary>
        /// Null when the overlay was opened without a device; every device section and the event
        /// subscription check this.
        /// </summary>
        private readonly int? m_DeviceLocationId;
        private readonly WcfLocation m_DeviceLocation;
        /// <summary>
        /// The enum's default value when the device location could not be loaded; GetDeviceDataList
        /// then handles it like any other type.
        /// </summary>
        private readonly LocationTypes m_DeviceLocationType;
        /// <summary>
        /// Null if no device is found for the location; it is only copied into the device data
        /// requests.
        /// </summary>
        private readonly string m_DeviceSerialNumber;
        
        /// <summary>
        /// Filled by OnFileTransferComplete on the event thread and emptied by the worker thread,
        /// so every access happens inside a lock on m_LockObject.
        /// </summary>
        private readonly Queue<WcfFileTransferRequest> m_DeviceFileTransferQueue;
        /// <summary>
        /// Guards the queue and is the monitor for Monitor.Wait in the worker and for Monitor.Pulse
        /// in the event handler and the cancel command.
        /// </summary>
        private readonly object m_LockObject;
        /// <summary>
        /// Read and written by the UI, the background task, the event thread and the worker thread;
        /// volatile makes every thread see the latest value without taking the lock.
        /// </summary>
        private volatile bool m_Cancelled;

        /// <summary>
        /// Each of these four holds the Update of a request sent in the current run, or null; a
        /// non-null value tells BackgroundDeviceFileTransfer to wait for the matching upload.
        /// </summary>
        private WcfFileTransferRequest m_DeviceFilesRequest;
        private WcfFileTransferRequest m_DeviceDbRequest;
        private WcfFileTransferRequest m_DeviceWindowsEventLogRequest;
        private WcfFileTransferRequest m_DeviceConfigLogRequest;
        
        /// <summary>
        /// Backing text of ProgressLog, grown one line per assignment and cleared by ProgressMode.
        /// </summary>
        private readonly StringBuilder m_ProgressLog;
        private bool m_ShowInputControls;
        private bool m_ShowProgressLog;
        private bool m_ShowSuccess;

        private DateTime m_StartDate;
        private DateTime m_EndDate;
        private bool m_IncludeServiceLog;
        private bool m_IncludePendingUpdateReport;
        private bool m_IncludeLocalLog;
        private bool m_IncludeDeviceLog;
        private bool m_IncludeDeviceConfigLog;
        private bool m_IncludeDeviceData;
        private bool m_IncludeDeviceWindowsEventLogs;
        private bool m_IncludeDeviceDatabase;
        #endregion Fields

        #region Construction

        /// <summary>
        /// Without a device location only the logs of the service and of this computer can be
        /// downloaded; with one, the device's logs, data and database too.
        /// </summary>
        public DiagnosticsOverlayVM(IDisplayManagerInfo info, int? deviceLocationId = null)
            : base(GUIStrings.Diagnostics, info)
        {
            // The connection is used only to load the location and device details below and is
            // disposed before the constructor returns.
            this.mInfo = info;
            this.m_LockObject = new object();
            this.m_DeviceFileTransferQueue = new Queue<WcfFileTransferRequest>();
            this.m_ProgressLog = new StringBuilder();
            this.m_DeviceLocationId = deviceLocationId;

            using (DbConnection connection = Database.DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                var locationGetter = new Database.Getters.WcfLocationGetter(connection);
                // Loaded even when a device location is given, since the pending-update report
                // falls back to it.
                this.m_RootLocation = locationGetter.GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                if (deviceLocationId != null)
                {
                    this.m_DeviceLocation = locationGetter.GetByPrimaryKey(deviceLocationId.Value);
                    this.m_DeviceLocationType = this.m_DeviceLocation?.LocationType ?? default(LocationTypes);
                    // Looks up the device whose inventory location is this location id; the
                    // null-conditional leaves the serial number null when no such device exists.
                    this.m_DeviceSerialNumber = new Database.Getters.WcfDeviceGetter(connection).GetByInventoryLocationId(deviceLocationId.Value)?.SerialNumber;
                }
            }

            // The last week, everything of the service and of this computer, and of the device
            // when there is one.
            this.m_EndDate = DateTime.Today;
            this.m_StartDate = DateTime.Today.AddDays(-7);
            // The pending-update report, device config log, device data, Windows event logs and
            // device database start unticked and must be chosen by the user.
            this.m_IncludeServiceLog = info.ServiceInterface != null;
            this.m_IncludeLocalLog = true;
            this.m_IncludeDeviceLog = deviceLocationId != null;

            // The choices shown follow the same rule: the service's only with a connection, the
            // device's only with a device location.
            this.HasServiceConnection = info.ServiceInterface != null;
            this.ShowIncludeServiceLog = this.HasServiceConnection;
            this.ShowIncludePendingUpdateReport = this.HasServiceConnection;
            this.ShowIncludeAdminClientLog = true;
            this.ShowIncludeDeviceLog = deviceLocationId != null;
            this.ShowIncludeDeviceConfigLog = deviceLocationId != null;
            this.ShowIncludeDeviceData = deviceLocationId != null;

            // Start can run only while the input controls are shown, so it cannot start a second
            // download during progress or on the success screen.
            this.StartCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticLogDownload)
            {
                CanExecuteDelegate = x => this.ShowInputControls,
                ExecuteDelegate = x => this.StartExecute()
            };
            this.SuccessOkCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticLogDownload)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.SuccessOkCommandExecute()
            };

            if (deviceLocationId != null)
            {
                // Replies arrive on a background thread, which is why the queue is only touched
                // under the lock. Subscribing here rather than when the worker starts means
                // replies that come in before the worker thread exists are still queued. Finish
                // unsubscribes under the same condition.
                this.mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Subscribe(this.OnFileTransferComplete, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
            }

            // Opens in the input state with the cancel flag cleared.
            this.InputMode();
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Assigning a value does not replace the text: each assignment is appended as a new line
        /// starting with " -- ", and reading returns every line written since the last
        /// ProgressMode.
        /// </summary>
        public string ProgressLog
        {
            get => this.m_ProgressLog.ToString();
            private set
            {
                this.m_ProgressLog.AppendLine(" -- " + value);
                this.OnPropertyChanged(nameof(this.ProgressLog));
            }
        }

        /// <summary>
        /// Set when the user confirms a destination and used mainly in log messages.
        /// </summary>
        public string DestinationFilePath { get; private set; }

        /// <summary>
        /// Like the other Show flags, change notification is raised only when the value really
        /// changes.
        /// </summary>
        public bool ShowInputControls
        {
            get => this.m_ShowInputControls;
            private set
            {
                if (value != this.m_ShowInputControls)
                {
                    this.m_ShowInputControls = value;
                    this.OnPropertyChanged(nameof(this.ShowInputControls));
                }
            }
        }

        /// <summary>
        /// The outer catch of OnDestinationFileSelected passes true, so after a failure m_Cancelled
        /// stays set: later transfer events are then only pulsed, not queued, and a running worker
        /// exits.
        /// </summary>
        private void InputMode(bool cancelled = false)
        {
            this.ShowInputControls = true;
            this.ShowProgressLog = false;
            this.ShowSuccess = false;
            this.m_Cancelled = cancelled;
        }

        public bool ShowProgressLog
        {
            get => this.m_ShowProgressLog;
            private set
            {
                if (value != this.m_ShowProgressLog)
                {
                    this.m_ShowProgressLog = value;
                    this.OnPropertyChanged(nameof(this.ShowProgressLog));
                }
            }
        }

        /// <summary>
        /// Must run before the first progress line of a run, because it clears the log and resets
        /// the cancel flag left by an earlier cancel or failure.
        /// </summary>
        private void ProgressMode()
        {
            this.ShowInputControls = false;
            this.ShowProgressLog = true;
            this.ShowSuccess = false;
            this.m_Cancelled = false;
            this.m_ProgressLog.Clear();

        }

        public bool ShowSuccess
        {
            get => this.m_ShowSuccess;
            private set
            {
                if (value != this.m_ShowSuccess)
                {
                    this.m_ShowSuccess = value;
                    this.OnPropertyChanged(nameof(this.ShowSuccess));
                }
            }
        }

        /// <summary>
        /// Leaves m_Cancelled alone; SuccessOkCommand then closes the overlay.
        /// </summary>
        private void SuccessMode()
        {
            this.ShowInputControls = false;
            this.ShowProgressLog = false;
            this.ShowSuccess = true;
        }

        public bool ShowIncludeDeviceLog { get; }
        public bool ShowIncludeDeviceConfigLog { get; }
        public bool ShowIncludeDeviceData { get; }
        public bool ShowIncludeAdminClientLog { get; }
        public bool ShowIncludeServiceLog { get; }
        public bool ShowIncludePendingUpdateReport { get; }

        public bool HasServiceConnection { get; }

        /// <summary>
        /// Only the date part is used when the download starts, so any time of day set here is
        /// dropped.
        /// </summary>
        public DateTime StartDate
        {
            get => this.m_StartDate;
            set
            {
                this.m_StartDate = value;
                this.OnPropertyChanged(nameof(this.StartDate));
            }
        }
        public DateTime EndDate
        {
            get => this.m_EndDate;
            set
            {
                this.m_EndDate = value;
                this.OnPropertyChanged(nameof(this.EndDate));
            }
        }
        public bool IncludeServiceLog
        {
            get => this.m_IncludeServiceLog;
            set
            {
                this.m_IncludeServiceLog = value;
                this.OnPropertyChanged(nameof(this.IncludeServiceLog));
            }
        }
        public bool IncludePendingUpdateReport
        {
            get => this.m_IncludePendingUpdateReport;
            set
            {
                this.m_IncludePendingUpdateReport = value;
                this.OnPropertyChanged(nameof(this.IncludePendingUpdateReport));
            }
        }
        public bool IncludeLocalLog
        {
            get => this.m_IncludeLocalLog;
            set
            {
                this.m_IncludeLocalLog = value;
                this.OnPropertyChanged(nameof(this.IncludeLocalLog));
            }
        }
        public bool IncludeDeviceLog
        {
            get => this.m_IncludeDeviceLog;
            set
            {
                this.m_IncludeDeviceLog = value;
                this.OnPropertyChanged(nameof(this.IncludeDeviceLog));
            }
        }
        public bool IncludeDeviceConfigLog
        {
            get => this.m_IncludeDeviceConfigLog;
            set
            {
                this.m_IncludeDeviceConfigLog = value;
                this.OnPropertyChanged(nameof(this.IncludeDeviceConfigLog));
            }
        }
        public bool IncludeDeviceData
        {
            get => this.m_IncludeDeviceData;
            set
            {
                this.m_IncludeDeviceData = value;
                this.OnPropertyChanged(nameof(this.IncludeDeviceData));
            }
        }
        public bool IncludeDeviceWindowsEventLogs
        {
            get => this.m_IncludeDeviceWindowsEventLogs;
            set
            {
                this.m_IncludeDeviceWindowsEventLogs = value;
                this.OnPropertyChanged(nameof(this.IncludeDeviceWindowsEventLogs));
            }
        }
        public bool IncludeDeviceDatabase
        {
            get => this.m_IncludeDeviceDatabase;
            set
            {
                this.m_IncludeDeviceDatabase = value;
                this.OnPropertyChanged(nameof(this.IncludeDeviceDatabase));
            }
        }
        #endregion Properties

        #region ICommand

        /// <summary>
        /// Wired in the constructor to StartExecute and enabled only while the input controls are
        /// shown.
        /// </summary>
        public ICommand StartCommand { get; }

        /// <summary>
        /// Any single flag is enough, even a device flag without a device location; the device
        /// sections later skip themselves when there is no location, so such a run can finish with
        /// an almost empty archive.
        /// </summary>
        private void StartExecute()
        {
            if (!this.IncludeServiceLog
              && !this.IncludePendingUpdateReport
              && !this.IncludeDeviceLog
              && !this.IncludeDeviceData
              && !this.IncludeLocalLog
              && !this.IncludeDeviceWindowsEventLogs
              && !this.IncludeDeviceDatabase
                && !this.IncludeDeviceConfigLog
                )
            {
                Common.Log.Write("No options selected for download");
                new MessageOverlayVM(GUIStrings.SelectOptionPrompt, this.mInfo)
                    .Launch();
                return;

            }
            // Proposes a file name built from both dates as yyyyMMdd, for example
            // ToolControlSystemLogs.<start>.<end>.zip. The picker calls OnDestinationFileSelected
            // with the chosen path, or with null when the user backs out.
            new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.Destination, FilePickerTypes.Diagnostics, false, this.OnDestinationFileSelected, this.mInfo, $"ToolControlSystemLogs.{this.m_StartDate:yyyyMMdd}.{this.m_EndDate:yyyyMMdd}.zip").Launch();
        }
        #endregion ICommand


        #region Command Methods
        /// <summary>
        /// Builds the list of device data files for a location type. OpticalToolBox adds its camera
        /// calibration and device parameters plus indices 1 to 14 of the five drawer files, which is
        /// 2 + 14 × 5 = 72 requests. The other device types add one or two or none, and all of them
        /// end at the ToolCrib case, which returns the list. OrgLocation, WorkLocation and
        /// ToolCribSub are not devices and throw; any other type throws NotImplementedException.
        /// </summary>
        public static List<WcfFileTransferRequest> GetDeviceDataList(LocationTypes locationType, string deviceSerialNumber)
        {
            // Every request carries the same serial number, which is null when no device was found
            // for the location.
            var ret = new List<WcfFileTransferRequest>();

            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.CameraCalibrationData,
                        SerialNumber = deviceSerialNumber
                    });
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.DeviceParameters,
                        SerialNumber = deviceSerialNumber
                    });

                    // Indices run 1 to 14 inclusive; index 0 is never requested.
                    for (var i = 1; i <= 14; i++)
                    {
                        ret.Add(new WcfFileTransferRequest()
                        {
                            Type = FileTypes.FoamFile,
                            TypeIndex = i,
                            SerialNumber = deviceSerialNumber
                        });
                        ret.Add(new WcfFileTransferRequest()
                        {
                            Type = FileTypes.FoamFileAligned,
                            TypeIndex = i,
                            SerialNumber = deviceSerialNumber
                        });
                        ret.Add(new WcfFileTransferRequest()
                        {
                            Type = FileTypes.FoamFileNew,
                            TypeIndex = i,
                            SerialNumber = deviceSerialNumber
                        });
                        ret.Add(new WcfFileTransferRequest()
                        {
                            Type = FileTypes.TrainedDrawerImage,
                            TypeIndex = i,
                            SerialNumber = deviceSerialNumber
                        });
                        ret.Add(new WcfFileTransferRequest()
                        {
                            Type = FileTypes.DrawerData,
                            TypeIndex = i,
                            SerialNumber = deviceSerialNumber
                        });
                    }

                    // This jumps past the RfidCabinet case so that OpticalToolBox's list is not
                    // given a second device parameters file.
                    goto case LocationTypes.ToolCrib;
                case LocationTypes.RfidCabinet:
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.DeviceParameters,
                        SerialNumber = deviceSerialNumber
                    });
                    goto case LocationTypes.ToolCrib;
                case LocationTypes.Portal:
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.DeviceParameters,
                        SerialNumber = deviceSerialNumber
                    });
                    goto case LocationTypes.ToolCrib;
                // LockerHub falls through to the RfidCabinet case, so its list holds both the
                // preferences file and the device parameters file before returning.
                case LocationTypes.LockerHub:
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.LockerHubPreferences,
                        SerialNumber = deviceSerialNumber
                    });
                    goto case LocationTypes.RfidCabinet;
                case LocationTypes.KeylessEntry:
                    ret.Add(new WcfFileTransferRequest()
                    {
                        Type = FileTypes.DeviceParameters,
                        SerialNumber = deviceSerialNumber
                    });
                    goto case LocationTypes.ToolCrib;
                // Reached directly, ToolCrib and RotaryTambour return an empty list, so the device
                // data section writes nothing for them.
                case LocationTypes.ToolCrib:
                case LocationTypes.RotaryTambour:
                    return ret;
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                    throw new NotSupportedException(locationType.ToString());
                default:
                    throw new NotImplementedException(locationType.ToString());
            }
        }

        /// <summary>
        /// Runs the synchronous part of a download on a background task whose errors are shown by
        /// the display handler. Sections run in a fixed order, checking for cancel between them:
        /// device log request, service logs, pending-update report, device data, Windows event log
        /// requests, device database request, device config log request, local logs. Files that
        /// need a device upload are only requested here and are written later by
        /// BackgroundDeviceFileTransfer.
        /// </summary>
        private void OnDestinationFileSelected(string filePath)
        {
            #region BackgroundTaskWithDisplayHandler

            ThreadHelper.BackgroundTaskWithDisplayHandler(
                ConditionLocations.DiagnosticLogDownload,
                this.mInfo,
                () =>
                {
                    // A null path means the picker was dismissed; the overlay stays in its input
                    // state and nothing is written.
                    if (filePath == null)
                    {
                        Common.Log.Write("User cancelled");
                        return;
                    }

                    this.DestinationFilePath = filePath;
                    this.ProgressMode();
                    // Cleared so the worker waits only for files requested in this run, not for
                    // requests left from an earlier attempt.
                    this.m_DeviceFilesRequest = null;
                    this.m_DeviceDbRequest = null;
                    this.m_DeviceWindowsEventLogRequest = null;
                    this.m_DeviceConfigLogRequest = null;
                    ZipArchive zipDestinationFile = null;

                    try
                    {
                        this.ProgressLog = string.Concat(GUIStrings.Diagnostics, ": ", GUIStrings.Start);

                        #region Create Destination File

                        // ZipFile.Open in Update mode adds to an existing archive, so a file
                        // already at the path is deleted first to get a fresh archive.
                        if (File.Exists(filePath))
                        {
                            Common.Log.Write($"Deleting existing file {filePath}");
                            this.ProgressLog = string.Concat(GUIStrings.FileExists, ": ", GUIStrings.Deleting, " (", this.DestinationFilePath, ")");
                            File.Delete(filePath);
                        }

                        // Device files, service logs and the pending-update report all go through
                        // the service, so without a stream interface the run fails at once; a
                        // local-log-only run can go on without a connection.
                        if ((this.m_DeviceLocationId != null || this.IncludeServiceLog || this.IncludePendingUpdateReport) && this.mInfo.StreamInterface == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.NoServiceConnection, ConditionLocations.DiagnosticLogDownload, GUIStrings.ServiceConnectionRequired), null);
                        }

                        this.ProgressLog = string.Concat(GUIStrings.ServiceConnection, ": ", GUIStrings.Verified);

                        // The local dates become a UTC window from the start day's midnight to the
                        // midnight after the end day. With the defaults, today minus 7 to today,
                        // that is 8 whole days.
                        DateTime serverStartTime = this.m_StartDate.Date.ToUniversalTime();
                        DateTime serverEndTime = this.m_EndDate.Date.ToUniversalTime().AddDays(1);

                        // The archive stays open across every section and, when device uploads are
                        // awaited, is handed to the worker thread, which closes it.
                        zipDestinationFile = ZipFile.Open(filePath, ZipArchiveMode.Update);

                        #endregion Create Destination File

                        #region Cancel

                        // Each of these checks closes the archive and leaves the method when the
                        // user has cancelled; the overlay is closed by the cancel command itself.
                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Device Logs

                        if (this.m_DeviceLocationId != null && this.IncludeDeviceLog)
                        {
                            Common.Log.Write($@"Requesting device logs ({
                                this.m_StartDate.ToShortDateString()
                                } - {
                                this.m_EndDate.ToShortDateString()
                                }) for {
                                filePath
                                }");

                            // Only sends the request; the log files come back later as
                            // UploadedDeviceLog uploads, which the worker matches against the
                            // Update kept below by serial number and time window.
                            var requestDeviceLogUpdater = new FileTransferGuiRequester(new WcfFileTransferRequest()
                            {
                                Type = FileTypes.Log,
                                StartTime = serverStartTime,
                                EndTime = serverEndTime
                            }, this.m_DeviceLocationId.Value);
                            requestDeviceLogUpdater.Execute(this.mInfo);
                            this.m_DeviceFilesRequest = requestDeviceLogUpdater.Update;
                            this.ProgressLog = string.Concat(GUIStrings.DeviceLogs, ": ", GUIStrings.Requested, " (", this.m_DeviceFilesRequest.SerialNumber, ")");

                        }

                        #endregion Device Logs

                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Service Logs

                        if (this.IncludeServiceLog)
                        {
                            Common.Log.Write(($"Adding service log ({this.m_StartDate.ToShortDateString()} - {this.m_EndDate.ToShortDateString()}) to {filePath}"));
                            this.ProgressLog = string.Concat(GUIStrings.ServiceLogs, ": ", GUIStrings.Downloading);

                            // Service logs are streamed straight from the service into the
                            // archive, with no upload to wait for.
                            StreamSaving.AddZippedStreamToZipFile(zipDestinationFile, new ServiceLogGetter(this.mInfo, serverStartTime, serverEndTime).TheStream);
                        }

                        #endregion Service Logs

                        #region Pending Update Report

                        if (this.IncludePendingUpdateReport)
                        {
                            Common.Log.Write(($"Adding service pending updates to {filePath}"));
                            this.ProgressLog = string.Concat(EnumStrings.ReportTypes_PendingUpdate, ": ", GUIStrings.Downloading);

                            // The report is written to a temporary xlsx next to the destination
                            // archive and then added to the archive as a file.
                            string localTemporaryPendingUpdatesFilePath = Path.Combine(Path.GetDirectoryName(filePath), "PendingUpdates.xlsx");

                            string lastOperation = string.Empty;
                            try
                            {
                                lastOperation = "Checking for existing temp report file";
                                if (File.Exists(localTemporaryPendingUpdatesFilePath))
                                {
                                    lastOperation = "Deleting existing temp report file";
                                    Common.Log.Write($"{lastOperation} {localTemporaryPendingUpdatesFilePath}");
                                    this.ProgressLog = string.Concat(GUIStrings.FileExists, ": ", GUIStrings.Deleting, " (", localTemporaryPendingUpdatesFilePath, ")");
                                    File.Delete(localTemporaryPendingUpdatesFilePath);
                                }

                                lastOperation = "Building Report";
                                // Reports on the device location when there is one, otherwise on
                                // the root location.
                                WcfLocation location = this.m_DeviceLocation ?? this.m_RootLocation;
                                AbstractReport report =
                                     PendingUpdateReport.CreateServiceDiagnosticReport(this.Info.DbConnectionString, location.Id, out var reportRequestData);

                                lastOperation = "Getting report data";

                                var reportHeaders = report.GetReportHeaders(false, false, out string csvFileName);
                                List<string[]> reportData = null;
                                // Blocks this background task until ReportDataDownloadVM hands
                                // back the rows through the callback, which signals the event.
                                using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                                {
                                    new ReportDataDownloadVM(reportRequestData, this.mInfo, (rd, scf) =>
                                    {
                                        reportData = rd;
                                        resetEvent.Set();
                                    }, report).Execute();

                                    resetEvent.WaitOne();
                                }

                                // A callback with no rows is turned into an exception only to
                                // reach this section's catch, which logs lastOperation and lets
                                // the run go on.
                                if (reportData == null)
                                {
                                    lastOperation = "Report Data == NULL ... maybe cancelled";
                                    throw new Exception();
                                }

                                // Columns marked not for display or hidden are left out of the
                                // export; each kept column is passed on as its name with its
                                // display name.
                                var selectedHeaders = reportHeaders.Where(x => !x.NotForDisplay && !x.ReportHideColumn)
                                    .Select(v => new ValueTuple<ReportHeadersEnum, string>(v.Name, v.DisplayName)).ToList();

                                lastOperation = "Exporting report";
                                var exporter = ReportFactory.ExporterFactory(ReportAttachmentTypes.Xlsx, report.Name, FormatHelper.ExportSubTitlesGetter(report, location), selectedHeaders, reportData);
                                exporter.Execute(localTemporaryPendingUpdatesFilePath);

                                lastOperation = "Adding Report to Zip";
                                // The temporary file is removed after being added, so only the
                                // archive copy remains.
                                StreamSaving.AddFilesToZipFile(zipDestinationFile,
                                    new List<FileInfo>() {
                                        new FileInfo (localTemporaryPendingUpdatesFilePath)
                                    });

                                lastOperation = "Deleting Temp File";
                                if (File.Exists(localTemporaryPendingUpdatesFilePath))
                                {
                                    Common.Log.Write($"Deleting temp file {localTemporaryPendingUpdatesFilePath}");
                                    File.Delete(localTemporaryPendingUpdatesFilePath);
                                }
                            }
                            catch (Exception x)
                            {
                                // Note that this still needs to continue processing: 
                                // continue to the other Logs as well as still sending back the file

                                Common.Log.Write(Log.Type.Error, $"{lastOperation} ({localTemporaryPendingUpdatesFilePath}): {x}");
                                this.ProgressLog = string.Concat(EnumStrings.ReportTypes_PendingUpdate, ": ", GUIStrings.Error, "=", lastOperation);

                            }
                        }

                        #endregion Pending Update Report


                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Device Data

                        // Unlike the other device files these are fetched synchronously, one by
                        // one, so this section needs no worker thread.
                        if (this.m_DeviceLocationId != null && this.IncludeDeviceData)
                        {
                            this.ProgressLog = string.Concat(GUIStrings.Device, " ", GUIStrings.Data, ": ", GUIStrings.Downloading);

                            List<WcfFileTransferRequest> deviceDataFileList = GetDeviceDataList(this.m_DeviceLocationType, this.m_DeviceSerialNumber);

                            foreach (var file in deviceDataFileList)
                            {
                                // Checked before each file, since an OpticalToolBox alone asks for
                                // 72 files.
                                if (this.HandleCancel(zipDestinationFile))
                                {
                                    return;
                                }

                                // A ToolControlException is caught for each file so that one
                                // missing or failing file does not stop the rest of the list;
                                // other exception types reach the outer catch and end the run.
                                try
                                {
                                    this.mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DiagnosticDeviceDataDownload, () =>
                                    {
                                        // The locator's full path is used as the entry name inside
                                        // the archive.
                                        string messageFilePath = new FileTypesLocator(file, string.Empty, false).FullPath;

                                        Common.Log.Write($"Adding device data file {messageFilePath} to {this.DestinationFilePath}");

                                        StreamSaving.AddRawStreamToZipFile(
                                            zipDestinationFile,
                                            messageFilePath,
                                            new ToolControlGUI.ServiceInterface.ServiceStreamGetter(this.mInfo, file).TheStream);

                                        this.ProgressLog = string.Concat(messageFilePath, ": ", GUIStrings.Complete);
                                    }, false, true);
                                }
                                catch (ToolControlException x)
                                {
                                    if (x.Condition.Condition == ConditionCodes.FileDoesNotExist)
                                    {
                                        Common.Log.Write("File does not exist");
                                    }
                                    else
                                    {
                                        Common.Log.Write(x.Condition.DevInfo());
                                    }
                                }
                            }
                        }

                        #endregion Device Data

                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Windows Event Logs

                        if (this.m_DeviceLocationId != null
                            && this.IncludeDeviceWindowsEventLogs
                            )
                        {
                            Common.Log.Write(($"Requesting device windows event logs for {filePath}"));
                            WcfFileTransferRequest reqDeviceWindowsEventLogFile = new WcfFileTransferRequest()
                            {
                                Type = FileTypes.WindowsEventsLog
                            };

                            // One request is sent per value of WindowsEventLogTypes, reusing one
                            // request object with TypeIndex set to the enum value; the worker
                            // later expects one upload for each value.
                            foreach (WindowsEventLogTypes windowsEventLogType in Enum.GetValues(typeof(WindowsEventLogTypes)))
                            {
                                reqDeviceWindowsEventLogFile.TypeIndex = (int)windowsEventLogType;

                                var requestDeviceWindowsEventLogFileUpdater = new FileTransferGuiRequester(reqDeviceWindowsEventLogFile, this.m_DeviceLocationId.Value);
                                requestDeviceWindowsEventLogFileUpdater.Execute(this.mInfo);
                                // Overwritten on each pass, so after the loop it holds the Update
                                // of the last request; the worker only reads its serial number.
                                this.m_DeviceWindowsEventLogRequest = requestDeviceWindowsEventLogFileUpdater.Update;
                                this.ProgressLog = $"{GUIStrings.WindowsEventLogs} {windowsEventLogType}: {GUIStrings.Requested} ({this.m_DeviceWindowsEventLogRequest.SerialNumber})";
                            }
                        }

                        #endregion Windows Event Logs

                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Device Database

                        if (this.m_DeviceLocationId != null
                            && this.IncludeDeviceDatabase
                            )
                        {
                            Common.Log.Write(($"Requesting device database for {filePath}"));
                            // Requested from the device; the file comes back later as an
                            // UploadedDeviceDb upload.
                            WcfFileTransferRequest reqDeviceDbFile = new WcfFileTransferRequest()
                            {
                                Type = FileTypes.DatabaseFile,
                                FileName = "Device"
                            };
                            var requestDeviceDbFileUpdater = new FileTransferGuiRequester(reqDeviceDbFile, this.m_DeviceLocationId.Value);
                            requestDeviceDbFileUpdater.Execute(this.mInfo);
                            this.m_DeviceDbRequest = requestDeviceDbFileUpdater.Update;
                            this.ProgressLog = string.Concat(GUIStrings.Database, ": ", GUIStrings.Requested, " (", this.m_DeviceDbRequest.SerialNumber, ")");

                        }

                        #endregion Device Database

                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Device Config Log

                        if (this.m_DeviceLocationId != null && this.IncludeDeviceConfigLog)
                        {
                            Common.Log.Write(($"Requesting device config log for {filePath}"));

                            // Requested from the device; the file comes back later as an
                            // UploadedDeviceConfigLog upload.
                            WcfFileTransferRequest reqDeviceConfigLogFile = new WcfFileTransferRequest()
                                {
                                    Type = FileTypes.DeviceConfigLog,
                                    FileName = "DeviceConfig.log"
                                };

                            var requestDeviceConfigLogFileUpdater = new FileTransferGuiRequester(reqDeviceConfigLogFile, this.m_DeviceLocationId.Value);
                            requestDeviceConfigLogFileUpdater.Execute(this.mInfo);
                            this.m_DeviceConfigLogRequest = requestDeviceConfigLogFileUpdater.Update;
                            this.ProgressLog = string.Concat(GUIStrings.DeviceConfigLog, ": ", GUIStrings.Requested, " (", this.m_DeviceConfigLogRequest.SerialNumber, ")");
                        }

                        #endregion Device Config Log

                        #region Cancel

                        if (this.HandleCancel(zipDestinationFile))
                        {
                            return;
                        }

                        #endregion Cancel

                        #region Local Logs

                        if (this.IncludeLocalLog)
                        {
                            Common.Log.Write(($"Adding local logs ({this.m_StartDate.ToShortDateString()} - {this.m_EndDate.ToShortDateString()}) to {filePath}"));
                            // A progress line is written only in the admin client, but the local
                            // log files are added in any GUI type.
                            if (this.mInfo.GuiType == GuiTypes.AdminClient)
                            {
                                this.ProgressLog = string.Concat(GUIStrings.AdminClientLogs, ": ", GUIStrings.Adding);
                            }

                            // Adds this computer's log files for the same UTC window used for the
                            // service and device logs.
                            StreamSaving.AddFilesToZipFile(zipDestinationFile, Log.GetRangeOfLogs(serverStartTime, serverEndTime));
                        }

                        #endregion Local Logs

                        // With a device location the method always returns inside this block, so
                        // the closing calls below run only for runs without a device.
                        if (this.m_DeviceLocationId != null)
                        {
                            #region Background Device File Download

                            // Device data is excluded from this test because it was already
                            // written synchronously; only the four requested kinds need the
                            // worker.
                            if (this.IncludeDeviceLog
                                || this.IncludeDeviceConfigLog
                                || this.IncludeDeviceDatabase
                                || this.IncludeDeviceWindowsEventLogs)
                            {
                                Common.Log.Write($"Starting background device files download process for {filePath}");
                                // The worker thread now owns the archive and closes it on success,
                                // cancel or error, so this method returns without closing it.
                                // Being a background thread, it does not keep the process alive.
                                Thread deviceFileDownloadThread = new Thread(() => this.BackgroundDeviceFileTransfer(zipDestinationFile))
                                {
                                    IsBackground = true,
                                    Name = "FileTransferBackgroundThread"
                                };
                                deviceFileDownloadThread.Start();
                            }
                            else
                            {
                                this.CloseZipFileIfOpen(zipDestinationFile);
                                this.Success();
                            }

                            #endregion Background Device File Download

                            return;
                        }

                        this.CloseZipFileIfOpen(zipDestinationFile);
                        this.Success();
                    }
                    catch (Exception)
                    {
                        // On any failure the archive is closed, the view goes back to input mode
                        // with the cancel flag set, and the exception is rethrown for the display
                        // handler.
                        this.CloseZipFileIfOpen(zipDestinationFile);
                        this.InputMode(true);
                        throw;
                    }
                }, null);

            #endregion BackgroundTaskWithDisplayHandler
        }

        /// <summary>
        /// Runs on its own thread until every file requested by OnDestinationFileSelected has been
        /// added to the archive, then closes it and shows success. Uploads are taken from the
        /// shared queue one at a time; uploads that match no outstanding request are skipped, so
        /// uploads meant for other requesters do not end the wait.
        /// </summary>
        private void BackgroundDeviceFileTransfer(ZipArchive zipDestinationFile)
        {
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.SendFileTransferError,
                this.mInfo,
                () =>
                {
                    // A kind is expected only if its request was sent in this run; when none were
                    // sent the loop does not run and the method goes straight to success.
                    bool expectedServiceLogs = this.m_DeviceFilesRequest != null;
                    bool expectedWindowsEventLogs = this.m_DeviceWindowsEventLogRequest != null;
                    bool expectedDeviceDatabase = this.m_DeviceDbRequest != null;
                    bool expectedDeviceConfigLog = this.m_DeviceConfigLogRequest != null;
                    // Every Windows event log type starts as outstanding and is struck off as its
                    // upload arrives.
                    var remainingWindowsEventLogTypes = ((WindowsEventLogTypes[])Enum.GetValues(typeof(WindowsEventLogTypes))).ToList();

                    try
                    {
                        while (expectedServiceLogs || expectedWindowsEventLogs || expectedDeviceDatabase || expectedDeviceConfigLog)
                        {
                            WcfFileTransferRequest request;
                            lock (this.m_LockObject)
                            {
                                // The loop guards against waking with an empty queue, for instance
                                // after a pulse sent for a cancel.
                                while (this.m_DeviceFileTransferQueue.Count == 0 && !this.m_Cancelled)
                                {
                                    Monitor.Wait(this.m_LockObject);
                                }

                                // A cancel exits without Success, after closing the archive so the
                                // entries written so far are saved.
                                if (this.m_Cancelled)
                                {
                                    Common.Log.Write($"Exiting background worker for {this.DestinationFilePath}");
                                    this.CloseZipFileIfOpen(zipDestinationFile);
                                    return;
                                }

                                // Only the dequeue happens under the lock; the stream download
                                // below runs without it so the event handler can keep queueing.
                                request = this.m_DeviceFileTransferQueue.Dequeue();
                            }

                            switch (request.Type)
                            {
                                case FileTypes.UploadedDeviceLog:
                                    // Device log uploads must match the serial number and both
                                    // ends of the requested time window, so logs uploaded for a
                                    // different request are skipped.
                                    if (this.m_DeviceFilesRequest != null
                                     && string.Equals(this.m_DeviceFilesRequest.SerialNumber, request.SerialNumber)
                                     && this.m_DeviceFilesRequest.EndTime == request.EndTime
                                     && this.m_DeviceFilesRequest.StartTime == request.StartTime)
                                    {
                                        Common.Log.Write($@"Adding transferred log (#{request.TypeIndex}) to {this.DestinationFilePath}");
                                        this.ProgressLog = string.Concat(GUIStrings.DeviceLogs, ": ", GUIStrings.Downloading, " (", request.FileName, ")");

                                        StreamSaving.AddZippedStreamToZipFile(
                                            zipDestinationFile,
                                            new ServiceStreamGetter(
                                                this.mInfo,
                                                request)
                                            .TheStream);

                                        // Device logs may come as several uploads; only the one
                                        // with TypeIndex 0 ends the wait, and any other index is
                                        // added while the wait continues.
                                        if (request.TypeIndex == 0)
                                        {
                                            expectedServiceLogs = false;
                                        }
                                    }
                                    break;
                                case FileTypes.UploadedDeviceDb:
                                    // Once the database has been added the flag is cleared, so a
                                    // second upload of the database is skipped.
                                    if (expectedDeviceDatabase
                                     && string.Equals(this.m_DeviceDbRequest.SerialNumber, request.SerialNumber))
                                    {

                                        Common.Log.Write($"Adding transferred device database to {this.DestinationFilePath}");
                                        this.ProgressLog = string.Concat(GUIStrings.Device, " ", GUIStrings.Database, ": ", GUIStrings.Downloading, " (", request.FileName, ")");

                                        StreamSaving.AddZippedStreamToZipFile(
                                            zipDestinationFile,
                                            new ServiceStreamGetter(
                                                this.mInfo,
                                                request)
                                            .TheStream);

                                        expectedDeviceDatabase = false;
                                    }
                                    break;

                                case FileTypes.UploadedDeviceConfigLog:
                                    if (expectedDeviceConfigLog
                                     && string.Equals(this.m_DeviceConfigLogRequest.SerialNumber, request.SerialNumber))
                                    {
                                        Common.Log.Write($"Adding transferred device config log to {this.DestinationFilePath}");
                                        this.ProgressLog = string.Concat(GUIStrings.DeviceConfigLog, ": ", GUIStrings.Downloading);

                                        StreamSaving.AddZippedStreamToZipFile(
                                            zipDestinationFile,
                                            new ServiceStreamGetter(
                                                this.mInfo,
                                                request)
                                            .TheStream);

                                        expectedDeviceConfigLog = false;
                                    }
                                    break;
                                case FileTypes.UploadedWindowsEventLog:
                                    // TypeIndex of the upload is read back as the event log type
                                    // it was requested for.
                                    if (expectedWindowsEventLogs
                                     && string.Equals(this.m_DeviceWindowsEventLogRequest.SerialNumber, request.SerialNumber))
                                    {
                                        var requestedLogType = (WindowsEventLogTypes)request.TypeIndex;

                                        Common.Log.Write($"Adding transferred device windows event log to {this.DestinationFilePath}");
                                        this.ProgressLog = $"{GUIStrings.Device} {GUIStrings.WindowsEventLogs}: {GUIStrings.Downloading} ({requestedLogType})";

                                        StreamSaving.AddZippedStreamToZipFile(
                                            zipDestinationFile,
                                            new ServiceStreamGetter(this.mInfo, request)
                                            .TheStream);
                                        // Remove does nothing for a type already struck off, so a
                                        // repeated upload of one type is added again but does not
                                        // end the wait early.
                                        remainingWindowsEventLogTypes.Remove(requestedLogType);

                                        if (remainingWindowsEventLogTypes.Count == 0)
                                        {
                                            expectedWindowsEventLogs = false;
                                        }
                                    }
                                    break;
                                // Uploads of any other file type are logged as a warning and
                                // skipped.
                                default:
                                    Common.Log.Write(Log.Type.Warning, "Ignoring unhandled FileTransferRequest, probably from another admin: " + request.LogInfo());
                                    break;
                            }
                        }

                        // Closing the archive writes it out, so success is reported only after the
                        // file is complete.
                        this.CloseZipFileIfOpen(zipDestinationFile);
                        this.Success();
                    }
                    catch (Exception x)
                    {
                        // The archive is closed first in either case; an error after a cancel is
                        // only logged, otherwise it is rethrown to the display handler.
                        this.CloseZipFileIfOpen(zipDestinationFile);

                        if (this.m_Cancelled)
                        {
                            Common.Log.Write($@"Error from cancelled process: {x}");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }, null);
        }

        /// <summary>
        /// Called from the background task or the worker thread when the archive has been closed;
        /// it writes the final progress line and shows the success view.
        /// </summary>
        private void Success()
        {

            Common.Log.Write($"SUCCESS: {this.DestinationFilePath}");
            this.ProgressLog = string.Concat(GUIStrings.Success);
            this.SuccessMode();
        }

        #region SuccessOkCommand

        public ICommand SuccessOkCommand { get; }

        /// <summary>
        /// Closes the overlay after a finished download without marking it as cancelled.
        /// </summary>
        private void SuccessOkCommandExecute()
        {
            this.Finish();
        }

        #endregion SuccessOkCommand

        /// <summary>
        /// Finishing the overlay is handled as a user cancel, so an unfinished download is stopped
        /// too.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            // Same as cancel for this one
            this.CancelCommandExecute();
        }

        /// <summary>
        /// Sets the cancel flag before waking the worker, so the woken thread sees it, leaves its
        /// wait, closes the archive and exits. The background task checks the same flag between its
        /// sections.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Common.Log.Write("User input");

            this.FinishType = OverlayFinishTypes.UserCancel;
            this.m_Cancelled = true;
            this.ProgressLog = string.Concat(GUIStrings.Cancelled);
            new MessageOverlayVM(GUIStrings.Cancelled, this.mInfo)
                .Launch();

            // Monitor.Pulse may only be called while holding the lock, hence the lock block.
            lock (this.m_LockObject)
            {
                Monitor.Pulse(this.m_LockObject);
            }

            this.Finish();
        }

        /// <summary>
        /// Unsubscribes only when the constructor subscribed, that is when a device location was
        /// given, and then reports the overlay as finished.
        /// </summary>
        private void Finish()
        {
            if (this.m_DeviceLocationId != null)
            {
                this.mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Unsubscribe(this.OnFileTransferComplete);
            }

            this.OnFinished();
        }
        #endregion


        /// <summary>
        /// Returns true after closing the archive when the run has been cancelled; the caller must
        /// then return at once without touching the archive.
        /// </summary>
        private bool HandleCancel(ZipArchive zipDestinationFile)
        {
            if (this.m_Cancelled)
            {
                this.CloseZipFileIfOpen(zipDestinationFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposing the archive writes it to the file. Any exception is discarded so that the
        /// callers in catch blocks and cancel paths carry on, and a null archive is passed over.
        /// </summary>
        private void CloseZipFileIfOpen(ZipArchive zipDestinationFile)
        {
            try
            {
                Common.Log.Write("Disposing open zip");
                zipDestinationFile?.Dispose();
                Common.Log.Write("Dispose open zip complete");
            }
            catch
            {
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs on a background thread for every FileTransferRequestUpdateEvent while the overlay
        /// is subscribed, whether or not a worker is running yet.
        /// </summary>
        private void OnFileTransferComplete(WcfFileTransferRequest[] requests)
        {
            // After a cancel nothing is queued; the pulse only wakes a waiting worker so it can
            // see the flag and exit.
            if (this.m_Cancelled)
            {
                Common.Log.Write("Received event in cancelled transfer " + this.DestinationFilePath);
                lock (this.m_LockObject)
                {
                    Monitor.Pulse(this.m_LockObject);
                }
                return;
            }

            // All requests of one event are queued under a single lock, then one pulse wakes the
            // worker, the only thread that waits on this monitor.
            lock (this.m_LockObject)
            {
                foreach (var x in requests)
                {
                    this.m_DeviceFileTransferQueue.Enqueue(x);
                }

                Monitor.Pulse(this.m_LockObject);
            }
        }

        #endregion Event Handlers
    }
}
