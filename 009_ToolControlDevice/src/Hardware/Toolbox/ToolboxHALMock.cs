/*
 * Simulates toolbox hardware in software. It provides a set of fake camera devices, a lock board,
 * an optional battery system, and the drawer, tool-detection and image events that hardware would
 * raise. The constructor takes the camera count from the serial number, loads or builds
 * calibration for each camera, creates one fake camera per calibration entry, and wires GUI
 * commands that let a user open and close drawers and change the detected tools. The field
 * mLastCommandedMode is the shared state: successful mode and lock commands update it, and it
 * decides which drawer and detection events are published and what lock state is reported.
 * Hardware commands are answered on background tasks after short sleeps, so callers always receive
 * results asynchronously.
 */
namespace ToolControlDevice.Hardware.Toolbox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Input;
    using Common;
    using Common.EventAggregator.Events;
    using GuiShared;
    using GuiShared.Device;
    using GuiShared.Device.Hardware;
    using GuiShared.Device.Hardware.BatteryStatus;
    using GuiShared.Device.Hardware.Commands;
    using GuiShared.Device.Hardware.DrawerState;
    using GuiShared.Device.Hardware.Interfaces;
    using GuiShared.Device.Hardware.LockStatus;
    using GuiShared.Device.Hardware.Mocks;
    using static GuiShared.Events;
    using global::ToolControlDevice.Hardware.BatteryControlBoard;
    using global::ToolControlDevice.Hardware.CameraBoard;
    using global::ToolControlDevice.Hardware.Interfaces;
    using global::ToolControlDevice.Hardware.LockBoard;
    using global::ToolControlDevice.Hardware.LockBoard_PI;
    using global::ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
    using global::ToolControlHardware.Communication.Commands;
    using global::ToolControlSystem;
    using global::ToolControlSystem.Enums;
    using global::ToolControlSystem.FileTransfer;
    using global::ToolControlSystem.Wcf;
    using Microsoft.Win32;
    using static GuiShared.Events;
    using ToolControlGUI.Shared;

    /// <summary>
    /// Implements many provider interfaces itself. Properties such as StitchedImageProvider,
    /// DrawerStateChangeProvider and LockStatusInterface return this same object, and their setters
    /// throw NotSupportedException.
    /// </summary>
    public class ToolboxHALMock : AbstractHALMock, IToolboxHAL, IToolboxHalBatteryControlBoard, IHalLockBoard, IHalLockBoard_PI, IToolboxHalCameraSet, IDrawerStateChangeEventProvider, IToolDetectionSummaryEventProvider, IDisposable, IStitchedImageSetProvider, ILockStatusProvider, IHardwareCommandExecuter
    {
        public event Action ConnectionLostEvent;

        public string HwInfo => "Toolbox Emulator";

        /// <summary>
        /// Camera and system power control are separate fake executers with device id 0 and no
        /// calibration data. They are distinct from the per-camera fakes held in
        /// mCameraSetInterface.
        /// </summary>
        public IHardwareCommandExecuter CameraPowerControllerInterface { get; set; } = new HardwareCommandProviderMock(0, null);

        public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; } = new HardwareCommandProviderMock(0, null);

        /// <summary>
        /// Holds the last drawer change accepted while in Production. TestChangeDrawerStateStatus
        /// replaces it and raises DrawerStateChangedEvent with it; outside Production it keeps its
        /// previous value.
        /// </summary>
        public DrawerStateChangeData DrawerStateStatus { get; private set; } = new DrawerStateChangeData();

        /// <summary>
        /// Drawer numbers opened while in Production, each listed at most once. SendSetSystemMode
        /// reads it to build the archived image set on a Production to Sleep or Suspend change,
        /// then clears it.
        /// </summary>
        private readonly List<int> mOpenedDrawersThisSessionList = new List<int>();

        /// <summary>
        /// Starts at Suspend, so drawer state events stay suppressed until a mode or lock command
        /// moves the value to Production.
        /// </summary>
        private SystemModes mLastCommandedMode = SystemModes.Suspend;

        private readonly string mSerialNumber;
        /// <summary>
        /// The battery simulator is created only when createBatterySystem is true; otherwise null
        /// is passed to the base. Any camera count other than 4 or 6 throws before any calibration,
        /// camera or command is built.
        /// </summary>
        public ToolboxHALMock(IDeviceInfoBase deviceInfo, string serialNumber, bool simulateInitWithWait, bool createBatterySystem) : base(deviceInfo, simulateInitWithWait, batterySystem: (createBatterySystem ? new LockBoardPiBatterySystemSimulatorVM(deviceInfo, BatteryControlConfig.ExternalBatteriesAndUPS) : null))
        {
            // The camera count is the only value this constructor takes from the serial number.
            int cameraCount = SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber).NumCameras;
            if (cameraCount != 4 && cameraCount != 6)
            {
                throw new NotImplementedException("only 4 & 6 cameras implemented");
            }

            // Four cameras select the 36-inch table and six select the 54-inch table. The flag is
            // used only when no calibration file is found.
            bool is36Box = cameraCount == 4;

            mSerialNumber = serialNumber;
            // A saved calibration set takes precedence over the built-in tables. The new list
            // holds the same entry objects as the loaded set, and those objects are edited in
            // place below.
            CameraCalibrationSet set = CameraCalibrationSet.LoadFromFile(mSerialNumber);
            if (set != null)
            {
                mCameraCalibrationDataSet = new List<CameraCalibrationData>(set.CalData);
                foreach (CameraCalibrationData data in mCameraCalibrationDataSet)
                {
                    // Every loaded entry gets the default color tag bins and a shutter width of
                    // 168, replacing whatever the file stored. The synthesized path below uses 160
                    // instead.
                    data.ZoomIdColorBins = CameraCalibrationData.GetDefaultColorTagBins();
                    data.CameraChipConfig.ShutterWidth = 168;
                    if (data.CameraChipConfig.GlobalAnalogGain == null)
                    {
                        data.CameraChipConfig.GlobalAnalogGain = 31; // new field, so this should preclude loading issues in existnig databases
                    }
                }
            }
            else
            {
                mCameraCalibrationDataSet = new List<CameraCalibrationData>();
                // All synthesized cameras share this one array, so a change to drawer data through
                // one camera's entry is seen by every camera.
                CameraCalibrationData.DrawerCalibrationData[] emulatorCalData = is36Box ? GetBlack36inchBoxCalData() : GetYellow54inchOfficeBoxCalData();
                for (int i = 0; i < cameraCount; i++)
                {
                    // Camera ids are one-based. For a six-camera box the loop yields ids 1 to 6,
                    // each with the 8 drawers of the table and zeroed cut-in arrays of 14 entries.
                    CameraCalibrationData cameraData = new CameraCalibrationData()
                    {
                        CameraId = i + 1,
                        NumSystemCameras = cameraCount,
                        NumToolboxDrawers = emulatorCalData.Length,
                        DrawerCalData = emulatorCalData,
                        ImagesToSend = ImageStorageOptions.OpenAndClosed,
                        CameraChipConfig = GetDefaultCameraChipConfig(),
                        CutInsTop = new int[14],
                        CutInsBottom = new int[14],
                        ZoomIdColorBins = CameraCalibrationData.GetDefaultColorTagBins(),
                    };

                    mCameraCalibrationDataSet.Add(cameraData);
                }
            }

            // Fake camera i+1 receives calibration entry i. Later code casts every element back to
            // HardwareCommandProviderMock, so only that type may be placed in this list.
            mCameraSetInterface = new List<IHardwareCommandExecutorWithErrorEvent>();
            for (int i = 0; i < cameraCount; i++)
            {
                HardwareCommandProviderMock mockDevice = new HardwareCommandProviderMock(i + 1, mCameraCalibrationDataSet[i]);
                mCameraSetInterface.Add(mockDevice);
            }

            Log.Write(CameraCalibrationData.LogInfo(this.CameraCalibrationDataSet));

            // Drawer numbers come from camera 1's drawer count. With the built-in tables this is
            // 8, giving Drawers 1 through 8; the DrawerPosition values inside the tables play no
            // part.
            int drawerCount = CameraCalibrationDataSet[0].NumToolboxDrawers;
            Drawers = Enumerable.Range(1, drawerCount).ToList();

            // Each command uses its own condition location and an overlay error handler. The
            // delegates cast the parameter directly, so OpenDrawerCommand expects an int and the
            // SetAllTools commands a bool.
            OpenDrawerCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.OpenDrawerCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => OpenDrawerCommandCanExecute(),
                ExecuteDelegate = (x) => OpenDrawerCommandExecute((int)x),
            };

            CloseDrawerCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.CloseDrawerCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => CloseDrawerCommandCanExecute(),
                ExecuteDelegate = (x) => CloseDrawerCommandExecute(),
            };

            ExchangeTagCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ExchangeTagCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => this.ExchangeTagCommandExecute(x),
            };

            SetAllToolsPartialCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SetAllToolsPartialCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => SetAllToolsPartialCommandExecute((bool)x),
            };

            SetAllToolsIssuedCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SetAllToolsIssuedCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => SetAllToolsIssuedCommandExecute((bool)x),
            };

            SetAllToolsWrongCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SetAllToolsWrongCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => this.SetAllToolsWrongCommandExecute((bool)x),
            };

            SetReportedCalImageCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.SetReportedCalImageCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => SetReportedCalImageCommandExecute(),
            };

            // Both handlers run on a background thread, and Dispose removes both subscriptions.
            mDeviceInfo.EventManager
                .GetEvent<ChangeDeviceOperatingModeEvent>()
                .Subscribe(OnChangeDeviceOperatingModeEvent, ThreadOption.BackgroundThread, true);

            mDeviceInfo.EventManager
                .GetEvent<SimulatorDrawerTrainingInfoEvent>()
                .Subscribe(OnDrawerSignatureCollectionModeEvent, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// Unsubscribes before base disposal, so the mode and training events stop reaching this
        /// instance once it is torn down.
        /// </summary>
        public override void Dispose()
        {
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
            mDeviceInfo.EventManager.GetEvent<SimulatorDrawerTrainingInfoEvent>().Unsubscribe(OnDrawerSignatureCollectionModeEvent);
            base.Dispose();
        }

        /// <summary>
        /// Every operating-mode change resets the training step to Absent, including a change
        /// away from training mode.
        /// </summary>
        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            IsTrainingMode = newMode == DeviceOperatingModes.DrawerTraining;
            TrainingModeStep = DrawerSignatureCollectionModes.Absent;
        }

        /// <summary>
        /// Raised by the simulator training event on a background thread. The step chooses which
        /// ideal signature CloseDrawerCommandExecute sends while in training mode.
        /// </summary>
        private void OnDrawerSignatureCollectionModeEvent(DrawerSignatureCollectionModes newMode)
        {
            TrainingModeStep = newMode;
        }

        /// <summary>
        /// Extends the base list of initialize conditions with four toolbox-specific codes.
        /// </summary>
        protected override List<ConditionCodes> GetAvailableInitializeConditions()
        {
            List<ConditionCodes> result = base.GetAvailableInitializeConditions();
            result.Add(ConditionCodes.NoCalDataFile);
            result.Add(ConditionCodes.LockServiceNotRunning);
            result.Add(ConditionCodes.UnexpectedLockStateError);
            result.Add(ConditionCodes.PositionAdjustFailed);
            return result;
        }

        /// <summary>
        /// Chip window and gains used only for synthesized calibration. The window is 1280 columns
        /// by 288 rows starting at column 672, row 882. Loaded files keep their own chip config
        /// apart from the shutter width override.
        /// </summary>
        private CameraCalibrationData.CameraChipConfigData GetDefaultCameraChipConfig()
        {
            return new CameraCalibrationData.CameraChipConfigData()
            {
                ColumnSize = 1280,
                ColumnStart = 672,
                RowSize = 288,
                RowStart = 882,

                Green1Gain = 90,
                BlueGain = 90,
                RedGain = 90,
                Green2Gain = 90,

                ShutterWidth = 160,

                TargetIntensity = 128,
                DarkTargetIntensity = 0,
                GlobalAnalogGain = 31,
            };
        }

        /// <summary>
        /// Builds eight drawer entries whose DrawerPosition values are not consecutive. Each entry
        /// has six offsets, matching the six cameras that select this table, a default
        /// AffineTransform and a canvas width of 1152.
        /// </summary>
        private CameraCalibrationData.DrawerCalibrationData[] GetYellow54inchOfficeBoxCalData()
        {
            CameraCalibrationData.DrawerCalibrationData[] data_54inch =
                new CameraCalibrationData.DrawerCalibrationData[8];

            data_54inch[0] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 1,
                FidSpacingInPixels = 42.977f,
                Offsets = new int[]{38, 1104, 2136, 3056, 3922, 4926},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[1] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 2,
                FidSpacingInPixels = 39.871f,
                Offsets = new int[]{-8, 990, 1954, 2810, 3606, 4544},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[2] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 3,
                FidSpacingInPixels = 37.199f,
                Offsets = new int[]{-48, 894, 1800, 2598, 3338, 4216},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[3] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 4,
                FidSpacingInPixels = 34.855f,
                Offsets = new int[]{-72, 818, 1674, 2420, 3110, 3938},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[4] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 6,
                FidSpacingInPixels = 30.906f,
                Offsets = new int[]{-136, 670, 1442, 2104, 2708, 3450},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[5] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 8,
                FidSpacingInPixels = 27.777f,
                Offsets = new int[]{-180, 560, 1264, 1858, 2394, 3068},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[6] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 10,
                FidSpacingInPixels = 25.246f,
                Offsets = new int[]{-212, 472, 1122, 1662, 2142, 2764},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data_54inch[7] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 13,
                FidSpacingInPixels = 22.438f,
                Offsets = new int[]{-254, 370, 958, 1438, 1860, 2418},
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };

            return data_54inch;
        }

        /// <summary>
        /// Same layout as the 54-inch table, but with four offsets per drawer, matching the
        /// four-camera box that selects it.
        /// </summary>
        private CameraCalibrationData.DrawerCalibrationData[] GetBlack36inchBoxCalData()
        {
            CameraCalibrationData.DrawerCalibrationData[] data = new CameraCalibrationData.DrawerCalibrationData[8];
            data[0] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 1,
                FidSpacingInPixels = 42.922f,
                Offsets = new int[] { 2, 902, 1815, 2740 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[1] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 2,
                FidSpacingInPixels = 39.703f,
                Offsets = new int[] { -25, 805, 1649, 2504 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[2] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 3,
                FidSpacingInPixels = 37.02f,
                Offsets = new int[] { -53, 719, 1505, 2301 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[3] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 4,
                FidSpacingInPixels = 34.715f,
                Offsets = new int[] { -73, 649, 1386, 2133 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[4] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 6,
                FidSpacingInPixels = 30.723f,
                Offsets = new int[] { -108, 529, 1179, 1840 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[5] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 8,
                FidSpacingInPixels = 27.641f,
                Offsets = new int[] { -137, 434, 1018, 1612 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[6] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 10,
                FidSpacingInPixels = 25.059f,
                Offsets = new int[] { -160, 356, 884, 1422 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };
            data[7] = new CameraCalibrationData.DrawerCalibrationData()
            {
                DrawerPosition = 13,
                FidSpacingInPixels = 22.023f,
                Offsets = new int[] { -189, 262, 724, 1196 },
                CanvasWidth = 1152,
                Rcp = new CameraCalibrationData.AffineTransform()
            };

            return data;
        }

        #region IToolboxHALBatteryControlBoard
        /// <summary>
        /// Returns null instead of throwing when the base reports that no valid battery system is
        /// available.
        /// </summary>
        public IBatteryStatusProvider BatteryStatusInterface
        {
            get
            {
                if(!BatterySystemValidForReturn())
                {
                    return null;
                }

                return BatterySystem;
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// With no battery system the null-conditional call does nothing, and resultCallback is
        /// never invoked.
        /// </summary>
        public void ResetBatteryStatusInterface(Action<ConditionInfo> resultCallback) => BatterySystem?.ResetBatteryStatusInterface(resultCallback);
        #endregion

        #region IStitchedImageSetProvider
        public IStitchedImageSetProvider StitchedImageProvider
        {
            get => this;
            set => throw new NotSupportedException();
        }

        public event Action<IEnumerable<DrawerImageData>> ImageSetCompleted;

        /// <summary>
        /// Raises ImageSetCompleted on a background task, so the caller does not wait for the
        /// subscribers to finish.
        /// </summary>
        public void TestImageSetCompleted(IEnumerable<DrawerImageData> imageSet)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                ImageSetCompleted?.Invoke(imageSet);
            });
        }
        #endregion

        #region IDrawerStateChangeEventProvider
        public IDrawerStateChangeEventProvider DrawerStateChangeProvider
        {
            get => this;
            set => throw new NotSupportedException();
        }

        public event Action<DrawerStateChangeData> DrawerStateChangedEvent;

        /// <summary>
        /// Records opened drawers and tells every fake camera which drawer is open. It publishes
        /// the change only while the commanded mode is Production.
        /// </summary>
        public void TestChangeDrawerStateStatus(DrawerStateChangeData changeData)
        {
            Log.Write(changeData.LogInfo());
            // Drawers are collected only in Production, so the later image set covers drawers
            // opened in that session. The Contains check keeps each drawer once: opening drawer 3
            // twice leaves [3].
            if (mLastCommandedMode == SystemModes.Production && changeData.IsOpen && !mOpenedDrawersThisSessionList.Contains(changeData.DrawerNumber))
            {
                mOpenedDrawersThisSessionList.Add(changeData.DrawerNumber);
            }

            foreach (HardwareCommandProviderMock device in mCameraSetInterface.Cast<HardwareCommandProviderMock>())
            {
                // Cameras receive the one-based open drawer number, or 0 when the change is a
                // close. This update happens in every mode, not only in Production.
                device.DrawerOpenOneIndexed = changeData.IsOpen ? changeData.DrawerNumber : 0;
            }

            if (mLastCommandedMode == SystemModes.Production)
            {
                // Outside Production neither the property nor the event changes, so subscribers
                // keep seeing the last Production value.
                DrawerStateStatus = changeData;

                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    DrawerStateChangedEvent?.Invoke(DrawerStateStatus);
                });
            }

        }
        #endregion

        #region IToolDetectionSummaryEventProvider
        public IToolDetectionSummaryEventProvider ToolDetectEventProvider
        {
            get => this;
            set => throw new NotSupportedException();
        }

        public event Action<ToolDetectionSummaryData> ToolDetectionSummaryEvent;

        /// <summary>
        /// Detection summaries are dropped only in Debug mode. In every other mode the event is
        /// raised on a background task.
        /// </summary>
        public void TestToolDetectionSummary(ToolDetectionSummaryData data)
        {
            if(mLastCommandedMode != SystemModes.Debug)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    ToolDetectionSummaryEvent?.Invoke(data);
                });
            }
        }
        #endregion

        #region IILockStatusProvider
        /// <summary>
        /// Set to true by the LockSimulatorBehavior setter when ForceUnlocked is applied from
        /// Normal or CameraFault while a locked mode is commanded. Nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool WasUnlockedAtStartupSticky { get; set; }

        /// <summary>
        /// Raised with the new locked state when LockSimulatorBehavior changes in a way the
        /// commanded mode does not account for.
        /// </summary>
        public event Action<bool> UnexpectedIsLockedStatusChange;

        public ILockStatusProvider LockStatusInterface
        {
            get => this;
            set => throw new NotSupportedException();
        }

        private bool mGenerateFastBootErrorOnSleepWake;
        public bool GenerateFastBootErrorOnSleepWake
        {
            get => mGenerateFastBootErrorOnSleepWake;
            set
            {
                mGenerateFastBootErrorOnSleepWake = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Limits UnexpectedIsLockedStatusChange to one raise between commands. SendSetSystemMode
        /// and the MoveBoxLockCommand path reset it.
        /// </summary>
        private bool mSpontaneousEventAlreadySent;

        private ToolboxHALMockLockBehaviors mLockSimulatorBehavior;
        /// <summary>
        /// The switch looks at the old behaviour, before the field is overwritten at the end.
        /// Assigning the current value does nothing at all.
        /// </summary>
        public ToolboxHALMockLockBehaviors LockSimulatorBehavior
        {
            get => mLockSimulatorBehavior;
            set
            {
                if (mLockSimulatorBehavior != value)
                {
                    // From ForceUnlocked, a switch to ForceLocked always raises true. A switch to
                    // Normal or CameraFault raises true only when the commanded mode is a locked
                    // one, because the lock then follows that mode.
                    switch (mLockSimulatorBehavior)
                    {
                        case ToolboxHALMockLockBehaviors.ForceUnlocked:
                            if (value == ToolboxHALMockLockBehaviors.ForceLocked || mLastCommandedMode.IsLockedMode())
                            {
                                if (!mSpontaneousEventAlreadySent)
                                {
                                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                    {
                                        UnexpectedIsLockedStatusChange?.Invoke(true);
                                    });
                                    mSpontaneousEventAlreadySent = true;
                                }
                            }
                            break;
                        case ToolboxHALMockLockBehaviors.ForceLocked:
                            // Leaving ForceLocked raises false only when the new behaviour is
                            // ForceUnlocked. Going to Normal or CameraFault raises nothing.
                            if (value == ToolboxHALMockLockBehaviors.ForceUnlocked)
                            {
                                if (!mSpontaneousEventAlreadySent)
                                {
                                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                    {
                                        UnexpectedIsLockedStatusChange?.Invoke(false);
                                    });
                                    mSpontaneousEventAlreadySent = true;
                                }
                            }
                            break;
                        case ToolboxHALMockLockBehaviors.Normal:
                        case ToolboxHALMockLockBehaviors.CameraFault:
                            // From Normal or CameraFault, an event fires only when the forced
                            // state contradicts the commanded mode. Forcing the state the mode
                            // already implies is silent.
                            if (value == ToolboxHALMockLockBehaviors.ForceLocked && !mLastCommandedMode.IsLockedMode())
                            {
                                if (!mSpontaneousEventAlreadySent)
                                {
                                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                    {
                                        UnexpectedIsLockedStatusChange?.Invoke(true);
                                    });
                                    mSpontaneousEventAlreadySent = true;
                                }
                            }
                            else if (value == ToolboxHALMockLockBehaviors.ForceUnlocked && mLastCommandedMode.IsLockedMode())
                            {
                                // Set even when an event was already sent since the last command,
                                // so the sticky flag does not depend on
                                // mSpontaneousEventAlreadySent.
                                WasUnlockedAtStartupSticky = true;
                                if (!mSpontaneousEventAlreadySent)
                                {
                                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                    {
                                        UnexpectedIsLockedStatusChange?.Invoke(false);
                                    });
                                    mSpontaneousEventAlreadySent = true;
                                }
                            }
                            break;
                    }

                    mLockSimulatorBehavior = value;
                }
            }
        }
        #endregion

        #region IToolboxSetSytemModeInterface
        /// <summary>
        /// Hands the transition sequence to the helper, which receives this object to act on.
        /// </summary>
        public void SetSystemModeManaged(IToolboxChangeStateTransitionHelper helper)
        {
            helper.ChangeState(this);
        }

        /// <summary>
        /// Applies a mode asynchronously. It waits, checks the lock behaviour, records the mode on
        /// success and calls back, then may publish an archived image set.
        /// </summary>
        public void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                // Reset at the start, so each new mode command can be followed by one fresh
                // unexpected lock event.
                mSpontaneousEventAlreadySent = false;

                // Leaving Sleep takes 2 s. Every other transition, including Sleep to Sleep, takes
                // 10 ms.
                if (mLastCommandedMode == SystemModes.Sleep &&
                    (newMode != SystemModes.Sleep))
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(10);
                }

                // isSetSystemMode is true here, so CameraFault fails every mode change with
                // FailedParameterOutofRange. ForceLocked fails changes to unlocked modes, and
                // ForceUnlocked fails changes to locked modes.
                CommandResults result = GetLockCommandResults(newMode.IsLockedMode(), true);

                // Computed before mLastCommandedMode is overwritten, because it needs the previous
                // mode. Production to Sleep with Success sets it; Suspend to Sleep does not.
                bool generateSleepWakeDetectionSummaryEvent = (mLastCommandedMode == SystemModes.Production) && (newMode == SystemModes.Sleep || newMode == SystemModes.Suspend) && result == CommandResults.Success;
                // When leaving Sleep with the flag set, every fake camera raises a fast-boot
                // recovery condition. This happens whether or not the mode change succeeded.
                if (mLastCommandedMode == SystemModes.Sleep && GenerateFastBootErrorOnSleepWake && newMode != SystemModes.Sleep)
                {
                    foreach (HardwareCommandProviderMock device in mCameraSetInterface.Cast<HardwareCommandProviderMock>())
                    {
                        device.MockErrorEvent(new ConditionInfo(ConditionCodes.CameraMCUFastBootRecovery, ConditionLocations.CameraHALCodeQueuingTask, device.DeviceId.ToString()));
                    }
                }

                // A failed change leaves the previous mode in place, and all later gating keeps
                // using that previous mode.
                if (result == CommandResults.Success)
                {
                    mLastCommandedMode = newMode;
                }
                // The callback runs before the image set is built, so callers learn the result
                // without waiting for the extra second below.
                callback?.Invoke(result);

                //this path happens independent from error_handler, because expected missing file contents should not put toolcontrol in an error state
                if (result == CommandResults.Success)
                {
                    if (generateSleepWakeDetectionSummaryEvent)
                    {
                        Thread.Sleep(1000);
                        List<DrawerImageData> imageSet = new List<DrawerImageData>();
                        List<string> missingOpenFiles = new List<string>();
                        // Camera 1's send settings decide the resolution and which image kinds are
                        // produced for every drawer.
                        HardwareCommandProviderMock useSoftwareSettings = mCameraSetInterface[0] as HardwareCommandProviderMock;
                        foreach (int drawerNumber in mOpenedDrawersThisSessionList)
                        {
                            Bitmap originalImage = null;
                            // Resolves the local path of the drawer's trained image for this
                            // serial number.
                            string filePath = new FileTypesLocator(new WcfFileTransferRequest()
                            {
                                Type = FileTypes.TrainedDrawerImage,
                                TypeIndex = drawerNumber,
                                DownloadFromService = false, // doesn't matter for local files
                                SerialNumber = mSerialNumber,
                            }).FullPath;
                            if (File.Exists(filePath))
                            {
                                byte[] jpgImageData = File.ReadAllBytes(filePath);
                                using (MemoryStream mStream = new MemoryStream(jpgImageData))
                                {
                                    // The decoded image is copied into a new Bitmap while the
                                    // stream is still open. With SendFullResolution the copy is
                                    // scaled to twice the width and height; for example, 1152 by
                                    // 288 becomes 2304 by 576.
                                    System.Drawing.Image original = Bitmap.FromStream(mStream);
                                    if (useSoftwareSettings.SendFullResolution)
                                    {
                                        originalImage = new Bitmap(original, new Size(original.Width * 2, original.Height * 2));
                                    }
                                    else
                                    {
                                        originalImage = new Bitmap(original);
                                    }
                                }
                            }
                            else
                            {
                                // A missing file skips that drawer's images. All missing paths are
                                // reported together in one error log entry after the set is sent.
                                missingOpenFiles.Add(filePath);
                            }

                            if (originalImage != null)
                            {
                                // When both flags are set, the same bitmap object is added twice;
                                // the two entries differ only in the last constructor argument.
                                if (useSoftwareSettings.SendClosedImages)
                                {
                                    imageSet.Add(new DrawerImageData(originalImage, drawerNumber, true));
                                }

                                if (useSoftwareSettings.SendOpenImages)
                                {
                                    imageSet.Add(new DrawerImageData(originalImage, drawerNumber, false));
                                }
                            }
                        }

                        // The set is raised even when it is empty, for example when no drawer was
                        // opened or every file was missing. Clearing the list afterwards means the
                        // next session starts empty.
                        TestImageSetCompleted(imageSet);
                        mOpenedDrawersThisSessionList.Clear();

                        if (missingOpenFiles.Count > 0)
                        {
                            Log.Write(Log.Type.Error, "Emulator missing files to fake archive images:\n" + String.Join("\n", missingOpenFiles));
                        }
                    }
                    else
                    {
                        // When no image set is built, collected drawers are kept only if the new
                        // mode is Production; a Production to Production change keeps them.
                        if (newMode != SystemModes.Production)
                        {
                            mOpenedDrawersThisSessionList.Clear();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Maps the current lock behaviour to a command result. Normal always succeeds, and a
        /// behaviour not listed in the switch throws.
        /// </summary>
        private CommandResults GetLockCommandResults(bool isLocking, bool isSetSystemMode)
        {
            CommandResults result = CommandResults.Success;
            switch (LockSimulatorBehavior)
            {
                case ToolboxHALMockLockBehaviors.ForceLocked:
                    if (!isLocking)
                    {
                        result = CommandResults.FailNoIngageAck;
                    }
                    break;
                case ToolboxHALMockLockBehaviors.ForceUnlocked:
                    if (isLocking)
                    {
                        result = CommandResults.FailNoIngageAck;
                    }
                    break;
                // CameraFault fails only system mode changes; lock moves through
                // MoveBoxLockCommand still succeed.
                case ToolboxHALMockLockBehaviors.CameraFault:
                    if (isSetSystemMode)
                    {
                        result = CommandResults.FailedParameterOutofRange;
                    }
                    break;
                case ToolboxHALMockLockBehaviors.Normal:
                    break;
                default:
                    throw new NotImplementedException($"{LockSimulatorBehavior} not implemented");
            }

            return result;
        }
        #endregion

        #region ICameraSetInterface

        /// <summary>
        /// Holds only HardwareCommandProviderMock instances. Several methods depend on that when
        /// they cast the elements.
        /// </summary>
        public IEnumerable<IHardwareCommandExecutorWithErrorEvent> CameraSetInterface
        {
            get => mCameraSetInterface;
            set => throw new NotSupportedException();
        }
        private readonly List<IHardwareCommandExecutorWithErrorEvent> mCameraSetInterface;

        public List<CameraCalibrationData> CameraCalibrationDataSet
        {
            get => mCameraCalibrationDataSet;
            set => throw new NotSupportedException();
        }
        private readonly List<CameraCalibrationData> mCameraCalibrationDataSet;

        #endregion

        #region ISetSystemModeInterface

        public IHardwareCommandExecuter SetSystemModeInterface
        {
            get => this;
            set
            {
            }
        }

        /// <summary>
        /// Answers each command type on a background task by passing a response byte array to the
        /// provider and then calling Finished. Set-mode commands instead go through
        /// SendSetSystemMode and report through the provider's ResultsCallback.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            if(provider is GetLockStateCommand)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    // Lock-state queries answer after 250 ms; the other command types answer after
                    // 10 ms.
                    Thread.Sleep(250);
                    bool isLocked = true;
                    switch (LockSimulatorBehavior)
                    {
                        case ToolboxHALMockLockBehaviors.Normal:
                        case ToolboxHALMockLockBehaviors.CameraFault:
                            isLocked = mLastCommandedMode.IsLockedMode();
                            break;
                        case ToolboxHALMockLockBehaviors.ForceLocked:
                            isLocked = true;
                            break;
                        case ToolboxHALMockLockBehaviors.ForceUnlocked:
                            isLocked = false;
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    // The third byte is 0 for locked and 1 for unlocked.
                    provider.ProcessResponse(new byte[] { 0, 0, (byte)(isLocked ? 0 : 1) });
                    provider.Finished();
                });
            }
            else if(provider is SetSystemModeCommand)
            {
                // The first payload byte is cast directly to SystemModes.
                SystemModes mode = (SystemModes)provider.GetCommandPayload()[0];
                SendSetSystemMode(mode, provider.ResultsCallback); 
            }
            else if(provider is UnlockDoorCommand)
            {
                // Unlocking fails only under ForceLocked; ForceUnlocked and CameraFault both
                // succeed. This branch never changes the commanded mode.
                HardwareResponseCodes result = LockSimulatorBehavior == ToolboxHALMockLockBehaviors.ForceLocked ?
                    HardwareResponseCodes.IllegalContext : HardwareResponseCodes.Success;
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    provider.ProcessResponse(new byte[] { 0, (byte)result });
                    provider.Finished();
                });
            }
            else if (provider is MoveBoxLockCommand)
            {
                // Reset so the lock move can be followed by one fresh unexpected lock event.
                mSpontaneousEventAlreadySent = false;

                // A payload byte of 0x00 means lock; any other value means unlock.
                bool isLocking = provider.GetCommandPayload()[0] == 0x00;
                CommandResults cmdResult = GetLockCommandResults(isLocking, false);
                if (cmdResult == CommandResults.Success)
                {
                    // On success, locking from an unlocked mode records Suspend, and unlocking
                    // from a locked mode records Production. Repeating the current state changes
                    // nothing. The update happens before the response, so a lock-state query sent
                    // next already sees the new mode.
                    if (!mLastCommandedMode.IsLockedMode() && isLocking)
                    {
                        mLastCommandedMode = SystemModes.Suspend;
                    }
                    else if (!isLocking && mLastCommandedMode.IsLockedMode())
                    {
                        mLastCommandedMode = SystemModes.Production;
                    }
                }

                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    // The second byte carries the CommandResults value, so a failure reaches the
                    // provider as that numeric result.
                    provider.ProcessResponse(new byte[] { 0, (byte)cmdResult });
                    provider.Finished();
                });
            }
            else
            {
                // Any other command is answered with two zero bytes after 10 ms.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    provider.ProcessResponse(new byte[2]);
                    provider.Finished();
                });
            }
        }
        #endregion

        #region IDiagnosticHardwareProvider
        /// <summary>
        /// Both parameters are ignored, and the parameterless initializer is returned.
        /// </summary>
        public IHardwareInitializerExpanded GetInitializer(WcfDeviceParameters deviceParameters, WcfConfig deviceConfig)
        {
            return GetInitializer();
        }
        #endregion

        #region IToolboxCameraPowerController

        /// <summary>
        /// Always reports Success after one second; no camera state in this class changes.
        /// </summary>
        public void ShutoffCameras(Action<CommandResults> callback)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Thread.Sleep(1000);
                callback?.Invoke(CommandResults.Success);
            });
        }
        #endregion

        #region IAbstractHAL
        protected override int ShutdownMockDelayMilliSecs => 1000;

        /// <summary>
        /// Only the callback is forwarded; removePowerSeconds and emergencyShutdown have no effect.
        /// </summary>
        public void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            base.Shutdown(callback);
        }
        #endregion

        /// <summary>
        /// False by default, which keeps OpenDrawerCommand disabled unless the lock behaviour is
        /// ForceUnlocked.
        /// </summary>
        public bool SupportsSetSystemMode { get; set; } = false;

        /// <summary>
        /// Converts the test image to a cal image sized from camera 1's chip window (1280 by 288
        /// with the default config) and gives every fake camera the same array. A null image leaves
        /// the cameras unchanged.
        /// </summary>
        public void InjectCalImage(Bitmap testImage)
        {
            if (testImage != null)
            {
                Size fullImageSize = new Size(CameraCalibrationDataSet[0].CameraChipConfig.ColumnSize.Value,
                    CameraCalibrationDataSet[0].CameraChipConfig.RowSize.Value);

                byte[] calImage = ImageToCalImageConverter.Convert(testImage, fullImageSize);

                foreach (HardwareCommandProviderMock device in mCameraSetInterface.Cast<HardwareCommandProviderMock>())
                {
                    device.CalImageMockArray = calImage;
                }
            }
        }

        /// <summary>
        /// Training signatures depend on the current collection step. EmptyPallets asks for the
        /// absent signature only for items that are not pallets.
        /// </summary>
        private List<SignatureData> GetTrainingModeSignatureData(ToolDetectDataDisplay tdd)
        {
            // Absent passes true to GetIdealTrainingSignature and Present passes false. Any other
            // step throws NotImplementedException.
            switch (mTrainingModeStep)
            {
                case DrawerSignatureCollectionModes.Absent:
                    return tdd.GetIdealTrainingSignature(true);
                    
                case DrawerSignatureCollectionModes.Present:
                    return tdd.GetIdealTrainingSignature(false);

                case DrawerSignatureCollectionModes.EmptyPallets:
                    return tdd.GetIdealTrainingSignature(!tdd.mDetectData.IsPallet);
                    
                default:
                    throw new NotImplementedException($"TrainingModeIndex {mTrainingModeStep} not implemented");
            }
        }

        #region Commands

        public ICommand OpenDrawerCommand
        {
            get;
        }

        /// <summary>
        /// A drawer can open only when none is open and one of two conditions holds. Either an
        /// employee is logged in and SupportsSetSystemMode is set, or the lock is forced unlocked,
        /// which works without any login.
        /// </summary>
        private bool OpenDrawerCommandCanExecute()
        {
            return !DrawerIsOpen &&
                ((mDeviceInfo.IsEmployeeLoggedIn && SupportsSetSystemMode) ||
                LockSimulatorBehavior == ToolboxHALMockLockBehaviors.ForceUnlocked);
        }

        /// <summary>
        /// Clears the previous tool data and tag swap first. OpenDrawerNumber is set before
        /// TestChangeDrawerStateStatus, which reads mOpenDrawerNumber to report the open drawer.
        /// </summary>
        private void OpenDrawerCommandExecute(int drawerNumber)
        {
            ClearTagSwapInfo();
            ToolData = null;
            OpenDrawerNumber = drawerNumber;
            TestChangeDrawerStateStatus(new DrawerStateChangeData(mOpenDrawerNumber, true, true));

            if (DetectionMonitor != null)
            {
                // Without a DetectionMonitor, ToolData stays null. Tools that are wrong or absent
                // sort first, because true sorts above false in descending order, and ties are
                // ordered by display name.
                var list = DetectionMonitor.GetCacheRefreshForDrawer(drawerNumber, IsTrainingMode)
                    .Select(c => new ToolDetectDataDisplay(c))
                    .OrderByDescending(c => c.IsWrong || c.IsAbsent)
                    .ThenBy(c => c.DisplayName).ToList();

                ToolData = new List<ToolDetectDataDisplay>(list);
            }
        }


        public ICommand CloseDrawerCommand
        {
            get;
        }

        private bool CloseDrawerCommandCanExecute()
        {
            return DrawerIsOpen;
        }

        /// <summary>
        /// Turns ToolData into a detection summary and raises it together with a close state
        /// change. The order of the two depends on the drawer number.
        /// </summary>
        private void CloseDrawerCommandExecute()
        {
            // Captured before OpenDrawerNumber is reset to -1, because both events need the closed
            // drawer number.
            int closedDrawer = mOpenDrawerNumber;
            OpenDrawerNumber = -1;
            ClearTagSwapInfo();

            int delayForCheckWhenEmpty;
            // A full scan passes no delay into the close change; otherwise 2000 is passed.
            if (FullDrawerScan)
            {
                delayForCheckWhenEmpty = 0;
            }
            else
            {
                delayForCheckWhenEmpty = 2000;
            }

            // Odd drawers report the close before the summary, and even drawers report it after.
            // Drawer 3 sends the state change and then the summary; drawer 4 sends the summary and
            // then the state change.
            if (closedDrawer % 2 != 0)
            {
                TestChangeDrawerStateStatus(new DrawerStateChangeData(closedDrawer, false, GoodDrawerScan, delayForCheckWhenEmpty));
            }
            ToolDetectionSummaryData data = new ToolDetectionSummaryData(closedDrawer);
            foreach (ToolDetectDataDisplay tdd in ToolData)
            {
                // In training mode the signature comes from the current collection step rather
                // than from the tool's own flags.
                if (IsTrainingMode)
                {
                    data.Signatures.AddRange(GetTrainingModeSignatureData(tdd));
                }
                else
                {
                    // A child whose parent has FlowReturnToChildren and is present is marked
                    // present before its signatures are taken. This changes the display object
                    // itself, so the change persists after the close.
                    if(tdd.ParentPocketID != -1)
                    {
                        ToolDetectDataDisplay parent = ToolData.FirstOrDefault(p => p.mDetectData.Id == tdd.ParentPocketID);
                        if (parent?.FlowReturnToChildren == true && parent.IsAbsent == false)
                        {
                            tdd.IsAbsent = false;
                        }
                    }
                    data.Signatures.AddRange(tdd.GetSignatureData());
                }

                // Tag data is added only when tag display is enabled and the tool returns a
                // region.
                if (EnableTagDisplay)
                {
                    TagRegionData tagResult = tdd.GetTagData(IsTrainingMode);
                    if (tagResult != null)
                    {
                        data.TagData.Add(tagResult);
                    }
                }
            }
            TestToolDetectionSummary(data);
            if (closedDrawer % 2 == 0)
            {
                TestChangeDrawerStateStatus(new DrawerStateChangeData(closedDrawer, false, GoodDrawerScan, delayForCheckWhenEmpty));
            }
        }

        public ICommand ExchangeTagCommand
        {
            get;
        }

        /// <summary>
        /// The first call with a display item stores it and sets TagExchangeReady. The second call
        /// swaps the two ReportedColorTagString values and clears the selection. Choosing the same
        /// item twice swaps it with itself, which changes nothing. Parameters of any other type are
        /// ignored.
        /// </summary>
        private void ExchangeTagCommandExecute(object target)
        {
            ToolDetectDataDisplay detectData = target as ToolDetectDataDisplay;
            if (detectData != null)
            {
                if(TagExchangeSource != null)
                {
                    string temp = mTagExchangeSource.ReportedColorTagString;
                    TagExchangeSource.ReportedColorTagString = detectData.ReportedColorTagString;
                    detectData.ReportedColorTagString = temp;

                    ClearTagSwapInfo();
                }
                else
                {
                    TagExchangeSource = detectData;
                    TagExchangeReady = true;
                }
            }
        }

        /// <summary>
        /// Also called when a drawer opens or closes, so a half-finished swap never carries over to
        /// another drawer.
        /// </summary>
        private void ClearTagSwapInfo()
        {
            TagExchangeSource = null;
            TagExchangeReady = false;
        }

        public ICommand SetAllToolsPartialCommand
        {
            get;
        }

        /// <summary>
        /// Applies the flag to every tool in ToolData.
        /// </summary>
        private void SetAllToolsPartialCommandExecute(bool value)
        {
            foreach (ToolDetectDataDisplay data in ToolData)
            {
                data.IsPartial = value;
            }
        }

        public ICommand SetAllToolsIssuedCommand
        {
            get;
        }

        /// <summary>
        /// Sets IsAbsent on every tool, so the issued state here is the absent flag.
        /// </summary>
        private void SetAllToolsIssuedCommandExecute(bool value)
        {
            foreach (ToolDetectDataDisplay data in ToolData)
            {
                data.IsAbsent = value;
            }
        }

        public ICommand SetAllToolsWrongCommand
        {
            get;
        }

        /// <summary>
        /// Sets IsWrong on every tool, which also moves them to the front the next time a drawer
        /// opens.
        /// </summary>
        private void SetAllToolsWrongCommandExecute(bool value)
        {
            foreach (ToolDetectDataDisplay data in ToolData)
            {
                data.IsWrong = value;
            }
        }

        public ICommand SetReportedCalImageCommand
        {
            get;
        }

        /// <summary>
        /// Only a confirmed file selection is read, decoded and injected. The bitmap is disposed
        /// after InjectCalImage returns.
        /// </summary>
        private void SetReportedCalImageCommandExecute()
        {
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Title = "Select test cal image reported by cameras",
                FileName = string.Empty,
                RestoreDirectory = true,
                CheckFileExists = true,
                DefaultExt = ".png",
                Filter = "All Picture Files(*.jpg, *.png, *.gif, *.bmp)|*.jpg; *.png; *.gif; *.bmp",
            };
            if(ofd.ShowDialog() == true)
            {
                byte[] jpgImageData = File.ReadAllBytes(ofd.FileName);
                using (MemoryStream mStream = new MemoryStream(jpgImageData))
                {
                    using (Bitmap originalImage = new Bitmap(System.Drawing.Image.FromStream(mStream)))
                    {
                        InjectCalImage(originalImage);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A value of -1 means no drawer is open. Any value of 0 or more, including 0, sets
        /// DrawerIsOpen to true.
        /// </summary>
        private int mOpenDrawerNumber = -1;
        public int OpenDrawerNumber
        {
            get => mOpenDrawerNumber;
            set
            {
                mOpenDrawerNumber = value;
                DrawerIsOpen = value >= 0;
                OnPropertyChanged();
            }
        }

        private bool mDrawerIsOpen = false;
        public bool DrawerIsOpen
        {
            get => mDrawerIsOpen;
            set
            {
                mDrawerIsOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passed as the scan result flag in close-drawer state changes.
        /// </summary>
        private bool mGoodDrawerScan = true;
        public bool GoodDrawerScan
        {
            get => mGoodDrawerScan;
            set
            {
                mGoodDrawerScan = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, close-drawer changes carry no delay; when false, they carry 2000.
        /// </summary>
        private bool mFullDrawerScan = true;
        public bool FullDrawerScan
        {
            get => mFullDrawerScan;
            set
            {
                mFullDrawerScan = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by operating mode events; while true, CloseDrawerCommandExecute sends ideal training
        /// signatures and opening a drawer requests training data.
        /// </summary>
        private bool mIsTrainingMode = false;
        public bool IsTrainingMode
        {
            get => mIsTrainingMode;
            set
            {
                mIsTrainingMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to Absent on every operating mode change and then set by training step events.
        /// </summary>
        private DrawerSignatureCollectionModes mTrainingModeStep;
        public DrawerSignatureCollectionModes TrainingModeStep
        {
            get => mTrainingModeStep;
            set
            {
                mTrainingModeStep = value;
                OnPropertyChanged();
            }
        }

        private bool mEnableTagDisplay = true;
        public bool EnableTagDisplay
        {
            get => mEnableTagDisplay;
            set
            {
                mEnableTagDisplay = value;
                OnPropertyChanged();
            }
        }

        private bool mTagExchangeReady;
        public bool TagExchangeReady
        {
            get => mTagExchangeReady;
            set
            {
                mTagExchangeReady = value;
                OnPropertyChanged();
            }
        }

        private ToolDetectDataDisplay mTagExchangeSource;
        public ToolDetectDataDisplay TagExchangeSource
        {
            get => mTagExchangeSource;
            set
            {
                mTagExchangeSource = value;
                OnPropertyChanged();
            }
        }

        public List<int> Drawers { get; }

        /// <summary>
        /// Adds or removes LockPositionAdjustFailed from the base's additional initialize
        /// conditions, but only on an actual change. It is a different code from
        /// PositionAdjustFailed, which is always available.
        /// </summary>
        private bool mReportLockAdjustErrorAtInit = false;
        public bool ReportLockAdjustErrorAtInit
        {
            get => mReportLockAdjustErrorAtInit;
            set
            {
                if (mReportLockAdjustErrorAtInit != value)
                {
                    ChangeAdditionalInitConditions(value, ConditionCodes.LockPositionAdjustFailed);

                    mReportLockAdjustErrorAtInit = value;

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Lists every value of the lock behaviour enum.
        /// </summary>
        public IEnumerable<ToolboxHALMockLockBehaviors> ToolboxHALMockLockBehaviorsValues => Enum.GetValues(typeof(ToolboxHALMockLockBehaviors)).Cast<ToolboxHALMockLockBehaviors>();

        /// <summary>
        /// Supplies cached detection data for a drawer when it opens. When null, opening a drawer
        /// leaves ToolData null.
        /// </summary>
        public ToolDetectionMonitor DetectionMonitor { get; set; }

        private List<ToolDetectDataDisplay> mToolData;
        /// <summary>
        /// Replaced rather than changed in place when a drawer opens, so a property change is
        /// raised each time.
        /// </summary>
        public List<ToolDetectDataDisplay> ToolData
        {
            get => mToolData;
            private set
            {
                mToolData = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region IHardwareCommmandExecuter
        /// <summary>
        /// The explicit implementation exposes the base DeviceId through IHardwareCommandExecuter.
        /// </summary>
        int IHardwareCommandExecuter.DeviceId => base.DeviceId;
        #endregion
    }
}
