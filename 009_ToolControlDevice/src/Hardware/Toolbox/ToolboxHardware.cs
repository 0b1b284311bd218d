/*
 * Adapts a toolbox hardware layer, real or simulated, to the device's main hardware interface.
 * Initialize builds the layer and runs its initializer, either directly in test mode or through an
 * overlay. OnInitializeComplete then hooks battery, tool detection, drawer and lock handlers and
 * decides whether login is supported. The current operating mode is tracked from an event
 * subscription and decides whether login requests are blocked, whether spontaneous lock events are
 * published, whether tool pictures appear on drawer open and whether optical detection runs.
 * Logout runs an optional warning screen, a logout helper and then tool-detector session
 * finalization before the caller's callback. DisposeHardwareLayer undoes the hookups and shuts the
 * layer down, and a repeat Initialize disposes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common;
using Common.Timers;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Login;
using GuiShared.GuiUpdaters;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxHardware : NotifyPropertyChangedBase,IMainHwInterface
    {
        /// <summary>
        /// Holds the caller's Initialize callback until OnInitializeComplete reports. It is set to
        /// null after each invoke, so one init run reports at most once.
        /// </summary>
        Action<ConditionInfo> mInitCallback = null;

        /// <summary>
        /// Starts as Normal and changes only in OnChangeDeviceOperatingModeEvent. Every hardware
        /// handler below reads it to decide whether to act.
        /// </summary>
        DeviceOperatingModes mCurrentOperatingMode = DeviceOperatingModes.Normal;
        private ToolboxHalSimulatorWindow mHwSimulatorWindow;
        private readonly bool mTestMode;
        /// <summary>
        /// Created on the first drawer-open lookup and reused afterwards. Each later lookup hands
        /// it the newly opened connection through RefreshDbConnection.
        /// </summary>
        private WcfRoiGetter mRoiGetter = null;

        /// <summary>
        /// Restarted on every battery status report. If it runs out with no report, the battery
        /// interface is reset. After a failed reset, the longer 120000 ms timeout is used for the
        /// next attempt.
        /// </summary>
        OneShotTimer mBatteryStatusWatchdog = null;
        readonly int BATTERY_STATUS_WATCHDOG_STD_TIMEOUT_MSEC = 70000; // spec dictates the reset timeout is 60 sec
        readonly int BATTERY_STATUS_WATCHDOG_RESET_TIMEOUT_MSEC = 120000;


        
        /// <summary>
        /// Created in OnInitializeComplete only when the layer has a tool-detect event provider. It
        /// stays null otherwise, so its callers check for null.
        /// </summary>
        ToolDetectionMonitor mToolDetector = null;

        public Action TroubleshootingMenuProvider
        {
            get
            {
                return () => new ToolboxTroubleshootingMenuVM(Info, this).Launch();
            }
        }

        public Action SystemChangesMenuProvider
        {
            get
            {
                return () => new ToolboxSystemChangesMenuVM(Info, this).Launch();
            }
        }

        /// <summary>
        /// Uses only the first calibration entry's chip config and formats it as target/dark. For
        /// example, 120 and 30 give "120/30". A missing layer, an empty or null data set, or a null
        /// config yields "unavailable".
        /// </summary>
        public string CameraTargetIntensity
        {
            get
            {
                string anwser = null;

                if (HardwareLayer?.CameraCalibrationDataSet?.Count > 0 && HardwareLayer.CameraCalibrationDataSet[0].CameraChipConfig != null)
                {
                    anwser = $"{HardwareLayer.CameraCalibrationDataSet[0].CameraChipConfig.TargetIntensity}/{HardwareLayer.CameraCalibrationDataSet[0].CameraChipConfig.DarkTargetIntensity}";
                }

                return anwser ?? "unavailable";
            }
        }

        public bool IsSimulator { get; }

        public IDeviceInfo Info { get; private set; }

        public ToolControlSystem.Wcf.WcfDeviceParameters DeviceParameters { get; private set; }

        public bool SupportsLogin { get; private set; }
       

        public bool SupportsLogout { get { return true; } }
        public IToolboxHAL HardwareLayer { get; private set; }
       
        public string HwInfo { get { return HardwareLayer?.HwInfo; } }

       
        /// <summary>
        /// True only when the layer's set-system-mode interface is a LockBoardPiHW. False when no
        /// layer exists yet.
        /// </summary>
        public bool IsLockboardPi
        {
            get { return HardwareLayer?.SetSystemModeInterface is GuiShared.Device.Hardware.LockBoard_PI.LockBoardPiHW; }
        }

        public bool LogOutPending { get; private set; } = false;

        /// <summary>
        /// Starts as UnknownError, and Initialize resets it to UnknownError. A LogIn before an init
        /// completes therefore takes the error-handling branch.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.ToolboxHardware_Initialize);
        public List<ConditionInfo> AdditionalConditions { get; private set; } = new List<ConditionInfo>();


        /// <summary>
        /// One slot per drawer, indexed by drawer number minus one, so drawers 1 to 14 map to slots
        /// 0 to 13. Each slot holds the latest summary for that drawer.
        /// </summary>
        public ToolDetectionSummaryData[] LastToolDetectionData { get; } = new ToolDetectionSummaryData[14];
        /// <summary>
        /// Writes ZoomIdEnabled from the device config onto the passed parameters object itself.
        /// The mode subscription made here lasts across re-initializations and is removed only in
        /// Dispose.
        /// </summary>
        public ToolboxHardware(IDeviceInfo info, ToolControlSystem.Wcf.WcfDeviceParameters deviceParameters, bool simulateHardware = false, bool testMode = false)
        {
            IsSimulator = simulateHardware;
            Info = info;
            DeviceParameters = deviceParameters;
            DeviceParameters.ZoomIDEnabled = info.DeviceConfig.ZoomIdEnabled;
            mTestMode = testMode;

            Info.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent, true);

        }

        /// <summary>
        /// Login blocking reacts only when its state flips. Going from a blocking mode to a
        /// non-blocking one publishes a request with false. Going from a non-blocking mode to a
        /// blocking one publishes true. A move between two blocking modes publishes nothing but
        /// still records the new mode. A repeat of the same mode is only logged.
        /// </summary>
        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            Log.Write($"Changing DeviceOperatingModes to {newMode}");

            if (mCurrentOperatingMode != newMode)
            {
                if (mCurrentOperatingMode.BlockLoginRequests() && !newMode.BlockLoginRequests())
                {
                    Info.EventManager.GetEvent<GuiShared.Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "special mode block", "ToolboxHardware", null));
                }
                else if (!mCurrentOperatingMode.BlockLoginRequests() && newMode.BlockLoginRequests())
                {
                    Info.EventManager.GetEvent<GuiShared.Events.LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "special mode block", "ToolboxHardware", null));
                }

                mCurrentOperatingMode = newMode;
            }
        }
        
        /// <summary>
        /// With no layer or no battery interface, HardwareAccessFailure is reported at once.
        /// Otherwise the battery interface receives the callback and is left to report the result.
        /// </summary>
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            var batteryInterface = HardwareLayer?.BatteryStatusInterface;
            if(batteryInterface == null)
            {
                resultCallback?.Invoke(ConditionCodes.HardwareAccessFailure);
                return;
            }

            batteryInterface.SetBatteryEjectMode(isEjectMode, isUserRequest, resultCallback);
            return;
        }

        /// <summary>
        /// If a layer already exists, it is shut down first with no power removal and no emergency
        /// flag. Building the new layer waits for that shutdown's callback, whose result code is
        /// ignored, so the old handlers are unhooked before the new layer exists.
        /// </summary>
        public void Initialize(Action<ConditionInfo> callback)
        {
            mInitCallback = callback;
            InitializeResult = new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.ToolboxHardware_Initialize);

            if (HardwareLayer != null)
            {
                Log.Write("Disposing HardwareLayer to re-initialize");
                DisposeHardwareLayer(false,false, OnHardwareLayerDisposedPriorToInit);
            }
            else
            {
                InitializeHardwareLayer();
            }
        }

        private void OnHardwareLayerDisposedPriorToInit(ConditionCodes result)
        {
            InitializeHardwareLayer();
        }

        /// <summary>
        /// The simulator uses a mock layer keyed by the device serial number and, outside test
        /// mode, shows its window through the error handler's UI overlay path. Either way, the
        /// layer's initializer ends in OnInitializeComplete.
        /// </summary>
        private void InitializeHardwareLayer()
        {
            
            if (IsSimulator)
            {
                HardwareLayer = new ToolboxHALMock(Info, Info.Device.SerialNumber, !mTestMode, !mTestMode);
                if (!mTestMode)
                {
                    Info.ErrorHandlerFactory.Invoke(() =>
                    {
                        mHwSimulatorWindow = new ToolboxHalSimulatorWindow((ToolboxHALMock)HardwareLayer, Info);
                        mHwSimulatorWindow.Show();
                    }, ConditionLocations.ToolboxHardware_StartInitialize, HandlerType.DisplayOverlay_UI);
                }
               
            }
            else
            {
                HardwareLayer = new HwAbstractionLayer();
            }
            

            var initializer = HardwareLayer.GetInitializer(DeviceParameters, Info.DeviceConfig);

            
            if (mTestMode)
            {
                // Test mode starts the initializer directly with no overlay and returns.
                initializer.Start((r) => OnInitializeComplete(r, initializer));
                return;
            }
            else
            {                
                // Outside test mode, the overlay VM receives the initializer and the completion
                // lambda.
                new HardwareInitializerOverlayVM(initializer, (r) => OnInitializeComplete(r, initializer), GUIStrings.Initializing, Info.Device.SerialNumber, Info).Launch();
            }
        }


        /// <summary>
        /// Login needs all of these: a successful init, a camera set, a drawer provider, a
        /// tool-detect provider, a lock status interface and set-system-mode support. If any one is
        /// missing, SupportsLogin is false.
        /// </summary>
        void RefreshSupportsLogin(bool successfulInit)
        {
            if (!successfulInit || HardwareLayer.CameraSetInterface == null || HardwareLayer.DrawerStateChangeProvider == null || HardwareLayer.ToolDetectEventProvider == null || HardwareLayer.LockStatusInterface == null || !HardwareLayer.SupportsSetSystemMode)
            {
                SupportsLogin = false;
            }
            else
            {
                SupportsLogin = true;
            }
        }


        /// <summary>
        /// Handlers are hooked whenever their interfaces exist, whatever the result.
        /// InitializeResult and AdditionalConditions are stored before any hookup, so they keep the
        /// initializer's values even if a later step throws.
        /// </summary>
        void OnInitializeComplete(ConditionInfo result, IHardwareInitializerExpanded initializer)
        {
            try
            {
                InitializeResult = result;
                AdditionalConditions = initializer.AdditionalConditions;
                Log.Write($"Toolbox hardware initialized: {result}\n{(AdditionalConditions?.Count > 0 ? string.Join("\n", AdditionalConditions) : "")}");

                // CameraHardwareFailure still enables set-system-mode. However,
                // RefreshSupportsLogin receives false for anything but Success, so login stays
                // unsupported in that case. The calibration file refresh runs only on full
                // Success.
                if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.CameraHardwareFailure)
                {
                    HardwareLayer.SupportsSetSystemMode = true;

                    if (result.Condition == ConditionCodes.Success)
                    {
                        RefreshCalDataToFileIfNeeded();
                    }
                }
                else
                {
                    HardwareLayer.SupportsSetSystemMode = false;
                }

                if (HardwareLayer.BatteryStatusInterface != null)
                {
                    // The watchdog exists only when the battery system supports a reset. Without
                    // one, status updates are still forwarded, and the null-conditional calls in
                    // OnHardwareBatteryStatusUpdated skip the timer.
                    if (HardwareLayer.BatteryStatusInterface.SupportsBatterySystemReset)
                    {
                        mBatteryStatusWatchdog = new OneShotTimer(OnBatteryStatusWatchdogElapsed, BATTERY_STATUS_WATCHDOG_STD_TIMEOUT_MSEC);
                        mBatteryStatusWatchdog.Start(BATTERY_STATUS_WATCHDOG_STD_TIMEOUT_MSEC);
                    }

                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnHardwareBatteryStatusUpdated;
                }

                if (HardwareLayer.ToolDetectEventProvider != null)
                {
                    // The monitor is given the number of cameras and the drawer state provider.
                    mToolDetector = new ToolDetectionMonitor(Info, HardwareLayer.CameraSetInterface.Count(), HardwareLayer.DrawerStateChangeProvider);

                    HardwareLayer.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;
                    if (IsSimulator)
                    {
                        // In the simulator, the window receives the monitor so it can work with
                        // the same instance.
                        mHwSimulatorWindow?.InjectToolDetectMonitor(mToolDetector);
                    }
                }

                if (HardwareLayer.DrawerStateChangeProvider != null)
                {
                    HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += ShowUserTheirIssuedToolsOnDrawerOpen;
                    // This subscription depends on the drawer provider being present, as does its
                    // removal in DisposeHardwareLayer, so the two stay paired.
                    Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionDataProcessingComplete, true);
                }

                if (HardwareLayer.LockStatusInterface != null)
                {
                    HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange += OnUnexpectedLockStatusEvent;
                }
                RefreshSupportsLogin(result.Condition == ConditionCodes.Success);       
                mInitCallback?.Invoke(result);
                mInitCallback = null;

             

            }
            catch (ToolControlException e)
            {
                // A ToolControlException reports its own condition. Any other exception is logged
                // and reported as UnknownError at an unknown location.
                mInitCallback?.Invoke(e.Condition);
                mInitCallback = null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                mInitCallback?.Invoke(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.Unknown));
                mInitCallback = null;
            }
        }

        /// <summary>
        /// The status handler is unhooked before the reset, and OnHardwareBatteryStatusResetResult
        /// decides what follows. If this method throws, the exception is only logged, and the
        /// watchdog restarts only from the reset result callback.
        /// </summary>
        void OnBatteryStatusWatchdogElapsed()
        {
            Log.Write(Log.Type.Error, "Battery status watchdog timer elapsed without status report.  Resetting battery interface");
            try
            {
                if (HardwareLayer.BatteryStatusInterface != null)
                {
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnHardwareBatteryStatusUpdated;
                }

                HardwareLayer.ResetBatteryStatusInterface(OnHardwareBatteryStatusResetResult);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// On failure, the watchdog is armed with the 120000 ms timeout, so it elapses again and
        /// triggers another reset. On success, the standard timeout is armed and the handler
        /// re-hooked, but only when a battery interface exists after the reset.
        /// </summary>
        void OnHardwareBatteryStatusResetResult(ConditionInfo result)
        {
            if (result.Condition != ConditionCodes.Success)
            {
                Log.Write(Log.Type.Error, $"Failed to reset battery status interface, will try again in {BATTERY_STATUS_WATCHDOG_RESET_TIMEOUT_MSEC} msec");
                mBatteryStatusWatchdog.Start(BATTERY_STATUS_WATCHDOG_RESET_TIMEOUT_MSEC);
            }
            else
            {
                if (HardwareLayer.BatteryStatusInterface != null)
                {
                    mBatteryStatusWatchdog.Start(BATTERY_STATUS_WATCHDOG_STD_TIMEOUT_MSEC);
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnHardwareBatteryStatusUpdated;
                }
            }
        }

        /// <summary>
        /// Skipped in the simulator. A saved calibration file that is missing, carries a different
        /// serial number or throws while loading causes a new file to be written from the
        /// hardware's data. A calibration-data file transfer is then requested. Failures while
        /// writing or transferring are only logged.
        /// </summary>
        void RefreshCalDataToFileIfNeeded()
        {
            if (!IsSimulator)
            {
                if (HardwareLayer.CameraCalibrationDataSet != null)
                {
                    bool needsUpdate = false;
                    try
                    {
                        CameraCalibrationSet calSet = CameraCalibrationSet.LoadFromFile(Info.Device.SerialNumber);

                        if (calSet == null || calSet.SerialNumber != Info.Device.SerialNumber)
                        {
                            needsUpdate = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                        needsUpdate = true;
                    }

                    if (needsUpdate)
                    {
                        try
                        {
                            new CameraCalibrationSet(Info.Device.SerialNumber, Info.DeviceLocation.Name, HardwareLayer.CameraCalibrationDataSet).WriteToFile();

                            var requester = new FileTransferGuiRequester(new WcfFileTransferRequest() { Type = FileTypes.CameraCalibrationData }, -1);
                            requester.ManageUpdate(new Database.ChangeLogging.LogInfo(Info.DbConnectionString), Info.EventManager, false);
                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Published only in modes that process spontaneous lock events. In other modes the event
        /// is just logged together with the mode.
        /// </summary>
        void OnUnexpectedLockStatusEvent(bool isLocked)
        {
            if (mCurrentOperatingMode.ProcessSpontaneousLockEvents())
            {
                Log.Write($"Got spontaneous lock status event.  isLocked = {isLocked}.");
                Info.EventManager.GetEvent<GuiShared.Events.SpontaneousLockStateChangeEvent>().Publish(isLocked);
            }
            else
            {
                Log.Write($"Got spontaneous lock status event during {mCurrentOperatingMode}.  isLocked = {isLocked}.");
            }
        }
        /// <summary>
        /// The first attempt runs directly. Any exception leads to exactly one retry, run through
        /// the wrapper that ErrorHandlerFactory.Get returns, which is invoked at once.
        /// </summary>
        void ShowUserTheirIssuedToolsOnDrawerOpen(DrawerStateChangeData drawerChangeData)
        {
            
            try
            {
                ShowUserTheirIssuedToolsOnDrawerOpenInner(drawerChangeData);                
            }
            catch (Exception) // temporary until we feel like this error won't happen
            {
                Log.Write(Log.Type.Error, "Initial attempt threw exception.  Assuming pocket sync conflict and retrying");
                Info.ErrorHandlerFactory.Get(
                    () => ShowUserTheirIssuedToolsOnDrawerOpenInner(drawerChangeData), ConditionLocations.ToolboxHardware_LogIn)();
            }
        }

        /// <summary>
        /// Acts only in a mode that shows tool pictures and only on an open event. The ROI list is
        /// built in this order: tools issued to the current employee, then the detector's
        /// unconfirmed pockets, then undefined-status ROIs for this employee, then undefined-status
        /// ROIs for others. For example, 2 issued, 1 pocket, 3 own-undefined and 0 others give 6
        /// ROIs with the buttons "🔧 2" and "? 4".
        /// </summary>
        private void ShowUserTheirIssuedToolsOnDrawerOpenInner(DrawerStateChangeData drawerChangeData)
        {
            if (mCurrentOperatingMode.ShowUserIssuedToolPictureOnDrawerOpen() && drawerChangeData.IsOpen)
            {
                List<WcfRoi> rois;
                List<IGenericUserFunction> resultChoices = new List<IGenericUserFunction>();

                bool needsProcessingChoice = false;

                // The connection lives only inside this using block, so the cached getter gets the
                // fresh connection on every call.
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    if (mRoiGetter == null)
                    {
                        mRoiGetter = new WcfRoiGetter(conn);
                    }
                    else
                    {
                        mRoiGetter.RefreshDbConnection(conn);
                    }

                    rois = mRoiGetter.FilterByIssuedEmployeeIdAndDrawer(drawerChangeData.DrawerNumber, Info.CurrentEmployee.Id);


                    if (rois.Count > 0)
                    {
                        // The issued entry has an empty action and only shows the count.
                        resultChoices.Add(new GenericUserCommandVM($"🔧 {rois.Count}", GUIStrings.Issued, (Brush)Application.Current.FindResource("StdWarningBrush"), () => { }, Info, ConditionLocations.ToolboxHardware_ShowUserIssuedTools));
                    }

                    var newRois = mRoiGetter.FilterBy_UndefinedStatusForEmployee_NotIssued_Drawer(drawerChangeData.DrawerNumber, Info.CurrentEmployee.Id);

                    var needsVerifyRois = mRoiGetter.FilterBy_UndefinedStatusNotForEmployee_NotIssued_Drawer(drawerChangeData.DrawerNumber, Info.CurrentEmployee.Id);

                    bool existingStatusesCurrentUser = newRois.Count > 0;

                    // Each active, unconfirmed pocket id for the drawer is looked up by pocket id
                    // and appended to the ROIs.
                    List<int> idlist = mToolDetector.GetListOfActiveUnconfirmedPocketIdsForDrawer(drawerChangeData.DrawerNumber, false);

                    foreach (int id in idlist)
                    {
                        rois.Add(mRoiGetter.GetByPocketId(id));
                    }
                    
                    rois.AddRange(newRois);

                    if (idlist.Count > 0 || newRois.Count > 0)
                    {
                        needsProcessingChoice = true;
                        // The flag passed here is true when the employee already had
                        // undefined-status ROIs in this drawer.
                        resultChoices.Add(new GenericUserCommandVM($"? {idlist.Count + newRois.Count}", GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdNeedsVerifyBrush"), () => mToolDetector.ConfirmToolsForDrawer(drawerChangeData.DrawerNumber, existingStatusesCurrentUser, false), Info, ConditionLocations.ToolboxHardware_ShowUserIssuedTools));
                    }

                    if (needsVerifyRois.Count > 0)
                    {
                        rois.AddRange(needsVerifyRois);
                        needsProcessingChoice = true;
                        // Tools whose undefined status belongs to other employees get a separate
                        // confirm entry, called with both flags true.
                        resultChoices.Add(new GenericUserCommandVM($"👥? {needsVerifyRois.Count}", GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdNeedsVerifyBrush"), () => mToolDetector.ConfirmToolsForDrawer(drawerChangeData.DrawerNumber, true, true), Info, ConditionLocations.ToolboxHardware_ShowUserIssuedTools));
                    }
                }
                
                // ROIs alone are shown in any mode except IdleLowPower. A confirm choice forces
                // the overlay even in IdleLowPower.
                if ((rois.Count > 0 && !(mCurrentOperatingMode == DeviceOperatingModes.IdleLowPower)) || needsProcessingChoice)
                {
                    new ToolboxOverlayEventWrapper(new ToolLocatorVM(Info, rois, drawerChangeData.DrawerNumber, Info.Device.SerialNumber, $"{GUIStrings.DrawerAbbrev} {drawerChangeData.DrawerNumber}", false, true, null, 
                        resultChoices), Info, HardwareLayer.DrawerStateChangeProvider, null, true);              
                }
            }
        }



        /// <summary>
        /// When processing ends while a drawer is still open (not after a close), the overlay is
        /// rebuilt for that same open drawer, so it reflects the new detection. A synthesized open
        /// event is used for this. Exceptions are logged.
        /// </summary>
        void OnToolDetectionDataProcessingComplete(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData data)
        {
            try
            {
                if (!data.IsPostDrawerClose)
                {
                    var drawerState = HardwareLayer.DrawerStateChangeProvider.DrawerStateStatus;

                    if (drawerState.IsOpen && drawerState.DrawerNumber == data.Drawer)
                    {
                        ShowUserTheirIssuedToolsOnDrawerOpen(new DrawerStateChangeData(data.Drawer, true, true, 0));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Every summary is published and stored first. The detector sees it only in modes that
        /// perform optical detection and only when a detector exists. A drawer number outside 1 to
        /// 14 throws IndexOutOfRangeException when it is stored.
        /// </summary>
        void OnToolDetectionSummaryEvent(ToolDetectionSummaryData toolDetectionData)
        {
            Info.EventManager.GetEvent<Events.ToolDetectionDataAvailableEvent>().Publish(toolDetectionData);
            LastToolDetectionData[toolDetectionData.Drawer - 1] = toolDetectionData;
            if (mCurrentOperatingMode.PerformOpticalToolDetection())
            {
                if (mToolDetector != null)
                {
                    mToolDetector.ProcessToolDetectionSummary(toolDetectionData);
                }
            }
        }





        /// <summary>
        /// The watchdog is stopped and released first, so it cannot fire during shutdown. The steps
        /// that follow undo the OnInitializeComplete hookups. The simulator window is closed
        /// through the UI overlay handler.
        /// </summary>
        void DisposeHardwareLayer(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            if (mBatteryStatusWatchdog != null)
            {
                mBatteryStatusWatchdog.Stop();
                mBatteryStatusWatchdog.Dispose();
                mBatteryStatusWatchdog = null;
            }
            if (HardwareLayer.BatteryStatusInterface != null)
            {
                HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnHardwareBatteryStatusUpdated;
            }
            if (HardwareLayer.DrawerStateChangeProvider != null)
            {
                HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= ShowUserTheirIssuedToolsOnDrawerOpen;
                Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessingComplete);
            }
            if (HardwareLayer.ToolDetectEventProvider != null)
            {
               
                HardwareLayer.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;
            }
            if (HardwareLayer.LockStatusInterface != null)
            {
                HardwareLayer.LockStatusInterface.UnexpectedIsLockedStatusChange -= OnUnexpectedLockStatusEvent;
            }
            if (mToolDetector != null)
            {
                mToolDetector.Dispose();
                mToolDetector = null;
            }
            if (mHwSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory.Invoke(() =>
                {
                    mHwSimulatorWindow.Dispose();
                    mHwSimulatorWindow.Close();
                    mHwSimulatorWindow = null;
                }, ConditionLocations.ToolboxHardware_DiposeHardwareLayer, HandlerType.DisplayOverlay_UI);


            }

            // When power is removed, the delay is the configured battery shutdown delay, with null
            // read as 0. Otherwise the delay is 0. The callback goes straight to the layer.
            HardwareLayer.Shutdown(removePower ? DeviceParameters.ServiceParameters.DeviceBatteryControlShutdownDelaySeconds.GetValueOrDefault() : 0, emergencyShutdown, callback);
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Unlike the re-init path, this also drops the operating-mode subscription, so mode
            // changes are no longer tracked afterwards.
            Dispose(removePower, emergencyShutdown, callback);
        }
        void Dispose(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            Info.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);


            DisposeHardwareLayer(removePower, emergencyShutdown, callback);
        }

        /// <summary>
        /// Stopping and then restarting gives every report a fresh 70000 ms window.
        /// </summary>
        void OnHardwareBatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            mBatteryStatusWatchdog?.Stop();
            Info.EventManager.GetEvent<GuiShared.Events.BatteryStatusUpdatedEvent>().Publish(newStatus);
            mBatteryStatusWatchdog?.Start(BATTERY_STATUS_WATCHDOG_STD_TIMEOUT_MSEC);
           
        }

        /// <summary>
        /// After a successful init, a managed change to Production mode runs through the open
        /// helper. Otherwise, error handling goes to the HardwareLayer on Info, not this object's
        /// layer, along with the stored init result and extra conditions.
        /// </summary>
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            if (InitializeResult.Condition == ConditionCodes.Success)
            {                
                HardwareLayer.SetSystemModeManaged(new ToolBoxOpenHelper(Info, SystemModes.Production, resultCallback, true, this));
            }
            else
            {
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions,true, resultCallback);
            }
           
        }

        public void SwitchFromIdleToLowPower(Action<ConditionCodes> resultCallback)
        {
            // The helper's result code is forwarded directly. This path skips detector
            // finalization and leaves LogOutPending unchanged.
            new ToolboxLogoutHelper(HardwareLayer, Info, true,false,true,false, (x) => { resultCallback.Invoke(x.Result); });
        }

        /// <summary>
        /// LogOutPending stays true until OnToolDetectorSessionFinalized runs. The warning screen
        /// appears only when it is not suppressed, LogOutAlertWarning is nonzero, the monitor is a
        /// DrawerStateMonitor and at least one drawer has an issue. For example, drawer 2 with a
        /// bad scan and an alerted tool gives one line: the abbreviation, then "2:", then the
        /// bad-scan text and the status alert joined by a comma.
        /// </summary>
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool supressAlertWarning = false)
        {
            LogOutPending = true;

            if (!supressAlertWarning && Info.DeviceConfig.LogOutAlertWarning != 0)
            {
                List<string> messages = new List<string>();
                DrawerStateMonitor dsm = hardwareMonitor as DrawerStateMonitor;

                if (dsm != null)
                {
                    foreach (var x in dsm.DrawerStates)
                    {
                        List<string> messagesPerDrawer = new List<string>();
                        if (!x.IsGoodScan)
                        {
                            messagesPerDrawer.Add(GUIStrings.BadScan);
                        }

                        if (x.HasPendingVerifyOrConfirm || x.EmployeeHasNeedsVerifyOrConfirmTools)
                        {
                            messagesPerDrawer.Add(GUIStrings.Confirm + " " + GUIStrings.Tools);
                        }

                        if (x.EmployeeHasAlertedTool)
                        {
                            messagesPerDrawer.Add(GUIStrings.Status + ": " + GUIStrings.Alert);
                        }

                        if (messagesPerDrawer.Count > 0)
                        {
                            messages.Add($"{GUIStrings.DrawerAbbrev} {x.Id}: {string.Join(", ", messagesPerDrawer)}");
                        }
                    }

                    if (messages.Count > 0)
                    {
                        new LogOutWarningVM(messages, dsm, HardwareLayer, Info, (x) => { OnLogoutWarningScreenResult(x, useLowPowerMode, wasLoggedInWithErrorState, resultCallback); }).Launch();
                        return;
                    }
                }
            }

            StartHardwareLogoutProcess(useLowPowerMode, wasLoggedInWithErrorState, resultCallback);
        }

        /// <summary>
        /// Cancelling skips the hardware logout but still goes through the finalize step, which
        /// reports ProcessCancelled with null data and clears LogOutPending.
        /// </summary>
        void OnLogoutWarningScreenResult(bool cancelLogout, bool useLowPowerMode, bool wasLoggedInWithErrorState, Action<ConditionCodes, object> resultCallback)
        {            
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (cancelLogout)
                {
                    OnToolDetectorSessionFinalized(new ToolboxLogoutData(ConditionCodes.ProcessCancelled, null), resultCallback);
                }
                else
                {
                    StartHardwareLogoutProcess(useLowPowerMode, wasLoggedInWithErrorState, resultCallback);
                }
            }, ConditionLocations.ToolboxHardware_LogoutWarningScreen, null);
        }

        void StartHardwareLogoutProcess(bool useLowPowerMode, bool wasLoggedInWithErrorState, Action<ConditionCodes, object> resultCallback)
        {         
            new ToolboxLogoutHelper(HardwareLayer, Info, useLowPowerMode, wasLoggedInWithErrorState, false, false, (x) => { OnLogoutHelperResult(x, resultCallback); });
        }

        /// <summary>
        /// When a detector exists, the final callback waits for its session finalization. Otherwise
        /// the callback follows at once.
        /// </summary>
        void OnLogoutHelperResult(ToolboxLogoutData data, Action<ConditionCodes, object> finalCallback)
        {            
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                if (mToolDetector != null)
                {
                    mToolDetector.StartFinalizeSessionToolDetection(() => OnToolDetectorSessionFinalized(data, finalCallback));
                }
                else
                {
                    OnToolDetectorSessionFinalized(data, finalCallback);
                }

            }, ConditionLocations.ToolboxHardware_LogoutHelperResult, null);
        }

        /// <summary>
        /// The last step of every logout path that reaches it. It clears the pending flag and
        /// passes both the result code and the logout data object.
        /// </summary>
        void OnToolDetectorSessionFinalized(ToolboxLogoutData data, Action<ConditionCodes, object> finalCallback)
        {
            Info.ErrorHandlerFactory.Invoke(() =>
            {
                LogOutPending = false;
                finalCallback?.Invoke(data.Result, data);
            }, ConditionLocations.ToolboxHardware_FinalCallback, null);
        }

        /// <summary>
        /// Runs a managed system-mode change through the unlocked-recovery helper, which receives
        /// the result callback.
        /// </summary>
        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            HardwareLayer.SetSystemModeManaged(new ToolboxUnlockedRecoveryHelper(Info, this, resultCallback));
        }

    }
}
