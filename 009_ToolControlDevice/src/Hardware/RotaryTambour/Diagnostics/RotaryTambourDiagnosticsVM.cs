/*
 * Drives one rotary tambour tower from a diagnostics screen. The constructor binds the selected
 * tower's controller and builds a bound command for each button. Activate either uses that
 * controller or launches an initializer, and OnFinished detaches it and, when this screen created
 * it, disposes it. Single hardware commands go through SendCommand, which allows one at a time by
 * setting a flag and starting a stopwatch under a lock; the command's callback reaches
 * CommandCompleteCallback, which clears the flag, appends the response time and outcome to Results
 * and refreshes CanExecute. Multi-step operations are started directly and write their own outcome
 * to Results, as do door, override-button and scan events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.WebCam;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using static ToolControlSystem.EventLog.Events.Device.DiagnosticsLogBuilder;
using ToolControlSystem.LocalizedText;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Diagnostics
{
    /// <summary>
    /// Implements IRotaryTambourTower so it can stand in for a tower: RotaryControlInterface reads
    /// and writes the same mHardware field every command uses, and DeviceIndex maps onto
    /// SelectedTowerIndex.
    /// </summary>
    public class RotaryTambourDiagnosticsVM : AbstractStandardDeviceOverlayVM, IRotaryTambourTower, IDisposable
    {
        /// <summary>
        /// Digits 1 to 8 read the same in base 16 as in decimal, so the hex parse applied to
        /// SelectedColumnAddress turns each of these into 1 to 8.
        /// </summary>
        public List<string> ColumnsForRotatingStack { get; } = new List<string> { "1", "2", "3", "4", "5", "6", "7", "8" };
        /// <summary>
        /// Holds A to F because SelectedColumnAddress is parsed in base 16: "A" becomes 10 and "F"
        /// becomes 15, while "1" to "3" keep their value.
        /// </summary>
        public List<string> ColumnsForZeroStack { get; } = new List<string> { "1", "2", "3", "A", "B", "C", "D", "E", "F" };

        private readonly IDeviceInfo mDeviceInfo;

        /// <summary>
        /// Index into the hardware layer's RotaryTambourTowers. It is written only through
        /// SelectedTowerIndex, so the tower and controller fields follow it.
        /// </summary>
        private int mSelectedTowerIndex;
        /// <summary>
        /// Tower chosen by SelectedTowerIndex; the wrapped door transaction works on this whole
        /// tower rather than on its controller alone.
        /// </summary>
        private IRotaryTambourTower mTargetTowerInterface;
        /// <summary>
        /// Controller that every single command is sent to. Null disables all hardware commands
        /// through HardwareCommandCanExecute. It is replaced by the tower setter and by
        /// RotaryControlInterface, and cleared in OnFinished when this screen owns it.
        /// </summary>
        private IRotaryTambourController mHardware;       // Our hardware control interface
        private readonly RotaryTambourHardware mTopLevelHardware;

        /// <summary>
        /// Set only when Activate had to launch the initializer. It marks the controller and door
        /// monitor as owned here, so OnFinished disposes them; a controller taken from the tower is
        /// left alone.
        /// </summary>
        private bool mDisposeOfHardwareAtExit;

        /// <summary>
        /// Invoked with null as the very last step of OnFinished.
        /// </summary>
        private readonly Action<object> mCallback;

        // LED Lighting Commands
        private int mLedRangeStart;
        /// <summary>
        /// True by default, so shelf lighting also includes the neighbouring LED on each side of
        /// the shelf's LED.
        /// </summary>
        private bool mLedRangeUseBracket = true;
        private int mLedRangeHeight = 10;
        private int mFlashRate;

        // Fetch/Wrapped Fetch Commands
        private int mWrappedFetchShelfHeight;
        private int mWrappedFetchBinHeight = 10;
        private string mSelectedStackAddress = "0"; // Default to first item in ComboBox
        private string mSelectedColumnAddress = "1"; // Default to first item in ComboBox
        /// <summary>
        /// Default tambour addresses, passed unchanged to FetchBinCommand along with the parsed
        /// stack and column.
        /// </summary>
        private int mUpperTambourAddress = 1500;
        private int mLowerTambourAddress = 200;

        private string mResults;
        /// <summary>
        /// Busy flag for the single outstanding command. SendCommand and CommandCompleteCallback
        /// change it through the field under mCommandLockObject, not through the CommandActive
        /// property.
        /// </summary>
        private bool mCommandActive;
        /// <summary>
        /// Guards mCommandActive and mStopWatch together, so a second send cannot start while a
        /// completion is clearing the flag and reading the time.
        /// </summary>
        private readonly object mCommandLockObject = new object();
        /// <summary>
        /// Runs from the moment SendCommand accepts a command until its completion callback stops
        /// it.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();
        private bool mOverrideCommandTimeout;
        /// <summary>
        /// Timeout in milliseconds, written onto each command only while OverrideCommandTimeout is
        /// set.
        /// </summary>
        private int mOverrideTimeoutMSecs = 2000;

        /// <summary>
        /// A standalone screen skips the event-log entry and the switch to Diagnostics operating
        /// mode. Setting SelectedTowerIndex here binds the tower and its controller before any
        /// command exists, so a tower that already has a controller needs no initializer in
        /// Activate.
        /// </summary>
        public RotaryTambourDiagnosticsVM(IDeviceInfo deviceInfo, RotaryTambourHardware hardware, Action<object> callback, bool isStandAlone = false, int selectedTowerIndex = 0) : base(LocalizedText.GUIStrings.Diagnostics, deviceInfo, HelpMenuKey.Undefined, false, 0, false, null)
        {
            mDeviceInfo = deviceInfo;
            if (!isStandAlone)
            {
                mDeviceInfo.SaveEventLogToDatabase(DiagnosticsModeStarted(Info.EventInfo, "Rotary Tambour Diagnostics"));

                Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
            }

            // Captured once at construction; TestInfo has no setter, so it keeps this value for
            // the screen's lifetime.
            TestInfo = mDeviceInfo.IdAndTimeStamp();

            mCallback = callback;
            mTopLevelHardware = hardware;
            SelectedTowerIndex = selectedTowerIndex;

            // The camera interface is always taken from the hardware layer. The camera diagnostics
            // view model is built only when the device parameters enable security cameras, so
            // CameraDiagnosticsVM stays null otherwise.
            WebCameraInterface = mTopLevelHardware.HardwareLayer.WebCameraInterface;
            // Check if cameras are enabled. If so, create the camera diagnostics view model
            if (mDeviceInfo.DeviceParameters.SecurityCamerasEnabled)
            {
                EnableCameraDiagnostics = true;
                CameraDiagnosticsVM = new DeviceWebCameraDiagnosticsVM(mDeviceInfo, WebCameraInterface);
            }
            else
                EnableCameraDiagnostics = false;
            
            // Clearing the log is the only command not gated on hardware; it empties Results even
            // while a command is pending.
            ClearResultsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DisplayInfo_RotaryTambourDiagnosticsViewModel)
            {
                ExecuteDelegate = delegate { Results = String.Empty; },
                CanExecuteDelegate = delegate { return true; } // Always allow clearing the results log
            };

            // Every hardware command below shares HardwareCommandCanExecute, so they all become
            // disabled together while a command is pending or when no controller is bound.
            FetchCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.TransactionStart_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { FetchCommandExecute(); }
            };

            GetVersionCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.GetHardwareVersion_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { GetVersionCommandExecute(); }
            };

            RequestStatusAllCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RequestStatusAll_RotaryTambour)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { RequestStatusAllCommandExecute(); }
            };

            // The four calibrate buttons share CalibrateCommandExecute and differ only in the
            // mode: stacks, columns, upper tambour or lower tambour.
            CalibrateStacksCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourCalibrateStacks)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { CalibrateCommandExecute(CalibrateCommand.CalibrateModes.Stacks); }
            };

            CalibrateColumnsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourCalibrateColumns)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { CalibrateCommandExecute(CalibrateCommand.CalibrateModes.Columns); }
            };

            CalibrateUpperTambourCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourCalibrateUpperTambour)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { CalibrateCommandExecute(CalibrateCommand.CalibrateModes.UpperTambour); }
            };

            CalibrateLowerTambourCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourCalibrateLowerTambour)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { CalibrateCommandExecute(CalibrateCommand.CalibrateModes.LowerTambour); }
            };

            // The L test runs the Stacks test mode; the S test below runs the Columns mode.
            TestLCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourTestL)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { TestCommandExecute(TestCommand.TestModes.Stacks); }
            };

            TestSCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RotaryTambourTestS)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { TestCommandExecute(TestCommand.TestModes.Columns); }
            };

            RequestDoorStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RequestDoorStatus_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { RequestDoorStatusCommandExecute(); }
            };

            RequestFrontDoorStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RequestFrontDoorStatus_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { RequestFrontDoorStatusCommandExecute(); }
            };

            // Unlock and lock share MoveDoorLockExecute: false unlocks and true locks.
            UnlockDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.UnlockDoor_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { MoveDoorLockExecute(false); }
            };

            LockDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockDoor_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { MoveDoorLockExecute(true); }
            };

            RequestCalStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RequestCalStatus_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { RequestCalStatusCommandExecute(); }
            };

            LedsAllOffCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LedsAllOff_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { LedsAllOffCommandExecute(); }
            };

            LedsAllOnCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LedsAllOn_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { LedsAllOnCommandExecute(); }
            };

            LedsLightShelfCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LedsLightShelf_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { LedsLightShelfCommandExecute(); }
            };

            // Full calibration, wrapped fetch and wrapped door access start multi-step operations
            // instead of one command. They are still gated on the busy flag, but they do not set
            // it.
            StartFullCalCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.StartFullCal_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { StartFullCalCommandExecute(); }
            };

            WrappedFetchCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.Calibration_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { WrappedFetchCommandExecute(); }
            };

            WrappedDoorAccessCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.WrappedDoorAccess_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { WrappedDoorAccessCommandExecute(); }
            };

            GetTambourPosCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.GetTambourPos_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { GetTambourPosCommandExecute(); }
            };

            SetLedFlashRateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.SetLedFlashRate_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { SetLedFlashRateCommandExecute(); }
            };

            GetLedFlashRateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.GetLedFlashRate_RotaryTambourDiagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { GetLedFlashRateCommandExecute(); }
            };

            // Motor unlock and relock share SetMotorLockCommandExecute with false and true.
            UnlockMotorsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.UnlockMotors_Diagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { SetMotorLockCommandExecute(false); }
            };

            RelockMotorsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.RelockMotors_Diagnostics)
            {
                CanExecuteDelegate = delegate { return HardwareCommandCanExecute(); },
                ExecuteDelegate = delegate { SetMotorLockCommandExecute(true); }
            };

            // Listen for UI Events
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent, Common.EventAggregator.Events.ThreadOption.UIThread);
        }

        public void Dispose()
        {
        }

        #region Overrides

        public override void Activate()
        {
            // A null controller means the tower had none. The initializer overlay gets this view
            // model as the tower, whose RotaryControlInterface setter writes mHardware, and
            // OnHardwareInitialized runs with its result.
            if (mHardware == null)
            {
                new HardwareInitializerOverlayVM(new RotaryTambourCbInitializer(this, mDeviceInfo), OnHardwareInitialized,
                    LocalizedText.GUIStrings.Initializing, mDeviceInfo.Device.SerialNumber, Info).Launch();

                // Set after launching, so OnFinished disposes whatever controller the initializer
                // left in mHardware.
                mDisposeOfHardwareAtExit = true;
            }
            else
                OnHardwareInitialized(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Unknown));

            base.Activate();
        }

        private void OnHardwareInitialized(ConditionInfo result)
        {
            // Events are hooked only when the result is Success and a controller exists. A Success
            // result with a null controller still takes the failure branch, logs to Results and
            // shows the error overlay.
            if (result.Condition == ConditionCodes.Success && mHardware != null)
            {
                mHardware.DoorCloseDetected += OnHardwareDoorCloseDetected;
                mHardware.OverrideButtonStateChanged += OnHardwareOverrideButtonStateChanged;
            }
            else
            {
                Results += "Hardware Initialize Failed\n" + result.DevInfo() + "\n";
                new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
            }
        }

        #region Index Management

        /// <summary>
        /// Changing the index rebinds both the tower and its controller from the hardware layer's
        /// tower list, so later commands go to the newly chosen tower.
        /// </summary>
        public int SelectedTowerIndex
        {
            get => mSelectedTowerIndex;
            set
            {
                mSelectedTowerIndex = value;
                mTargetTowerInterface = mTopLevelHardware.HardwareLayer.RotaryTambourTowers[mSelectedTowerIndex];
                mHardware = mTargetTowerInterface.RotaryControlInterface;

                OnPropertyChanged(nameof(SelectedTowerIndex));
            }
        }

        /// <summary>
        /// Index exposed through IRotaryTambourTower; it reads and writes SelectedTowerIndex, so it
        /// also rebinds the controller.
        /// </summary>
        public int DeviceIndex
        {
            get => SelectedTowerIndex;
            set => SelectedTowerIndex = value;
        }

        #endregion

        public string TestInfo { get; }

        /// <summary>
        /// Raised by the controller once OnHardwareInitialized has hooked it; it appends a marked
        /// line showing the new button state.
        /// </summary>
        private void OnHardwareOverrideButtonStateChanged(bool isPressed)
        {
            Results += "!! OVERRIDE BUTTON " + (isPressed ? "PRESSED" : "RELEASED") + " !!\n";
        }

        /// <summary>
        /// Hooked in OnHardwareInitialized and unhooked in OnFinished; it appends a marked line to
        /// the log.
        /// </summary>
        private void OnHardwareDoorCloseDetected()
        {
            Results += "\n!! DOOR CLOSE DETECTED !!\n";
        }

        /// <summary>
        /// Teardown order: stop listening for scans, end the camera view model, detach controller
        /// events, and dispose only what Activate created. Then return the device to Normal mode,
        /// finish the base overlay and finally notify the caller through the callback.
        /// </summary>
        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);
            // A camera stream started on this screen ends with it.
            CameraDiagnosticsVM?.Dispose();
            if (mHardware != null)
            {
                mHardware.DoorCloseDetected -= OnHardwareDoorCloseDetected;
                mHardware.OverrideButtonStateChanged -= OnHardwareOverrideButtonStateChanged;
            }

            // The door monitor and controller are disposed and nulled, so
            // HardwareCommandCanExecute reports false from then on.
            if (mDisposeOfHardwareAtExit)
            {
                DoorController?.Dispose();
                DoorController = null;

                (mHardware as IDisposable)?.Dispose();
                mHardware = null;
            }

            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);

            base.OnFinished();
            mCallback?.Invoke(null);
        }

        #endregion

        #region Command Wiring

        /// <summary>
        /// CommandActive reads the field SendCommand sets. CommandCompleteCallback calls
        /// ThreadHelper.RefreshCommandCanExecute, so bound buttons re-evaluate this check once a
        /// command returns.
        /// </summary>
        private bool HardwareCommandCanExecute()
        {
            // We can run a command when:
            // 1) We are not executing another command right now
            // 2) We have a hardware connection
            return (!CommandActive && mHardware != null);
        }

        public ICommand ClearResultsCommand { get; }
        public ICommand FetchCommand { get; }
        public ICommand GetVersionCommand { get; }
        public ICommand RequestStatusAllCommand { get; }
        public ICommand RequestCalStatusCommand { get; }
        public ICommand TestSCommand { get; }
        public ICommand TestLCommand { get; }
        public ICommand CalibrateStacksCommand { get; }
        public ICommand CalibrateColumnsCommand { get; }
        public ICommand CalibrateUpperTambourCommand { get; }
        public ICommand CalibrateLowerTambourCommand { get; }
        public ICommand RequestDoorStatusCommand { get; }
        public ICommand RequestFrontDoorStatusCommand { get; }
        public ICommand UnlockDoorCommand { get; }
        public ICommand LockDoorCommand { get; }
        public ICommand LedsAllOffCommand { get; }
        public ICommand LedsAllOnCommand { get; }
        public ICommand LedsLightShelfCommand { get; }
        public ICommand StartFullCalCommand { get; }
        public ICommand WrappedFetchCommand { get; }
        public ICommand WrappedDoorAccessCommand { get; }
        public ICommand GetTambourPosCommand { get; }
        public ICommand SetLedFlashRateCommand { get; }
        public ICommand GetLedFlashRateCommand { get; }
        public ICommand UnlockMotorsCommand { get; }
        public ICommand RelockMotorsCommand { get; }

        private void GetVersionCommandExecute()
        {
            SendCommand(new GetVersionCommand(StringResultsCallback));
        }

        /// <summary>
        /// The controller's CurrentPosition is cleared before the command is sent. The test, fetch
        /// and motor-lock paths do the same, while status and LED requests leave it as is.
        /// </summary>
        private void CalibrateCommandExecute(CalibrateCommand.CalibrateModes mode)
        {
            mHardware.CurrentPosition = null;
            SendCommand(new CalibrateCommand(mode, StringResultsCallback));
        }

        private void TestCommandExecute(TestCommand.TestModes mode)
        {
            mHardware.CurrentPosition = null;
            SendCommand(new TestCommand(mode, StringResultsCallback));
        }

        /// <summary>
        /// Stack is parsed as decimal and column as base 16. For example, stack "3" and column "B"
        /// with the default addresses send 3, 11, 1500 and 200. A value that is not a number makes
        /// Convert throw before anything is sent.
        /// </summary>
        private void FetchCommandExecute()
        {
            mHardware.CurrentPosition = null;
            SendCommand(new FetchBinCommand(StringResultsCallback, Convert.ToInt32(SelectedStackAddress), Convert.ToInt32(SelectedColumnAddress, 16), UpperTambourAddress, LowerTambourAddress));
        }

        private void RequestStatusAllCommandExecute()
        {
            SendCommand(new GetStatusAllCommand(StringResultsCallback));
        }

        private void RequestCalStatusCommandExecute()
        {
            SendCommand(new GetStatusCalCommand(StringResultsCallback));
        }

        private void RequestDoorStatusCommandExecute()
        {
            // The door answer is a bool, turned into text here so it goes through the common
            // completion path like every text result.
            SendCommand(new GetDoorStatusCommand((ConditionCodes r, bool isOpen) => { StringResultsCallback(r, isOpen ? "Door open" : "Door closed"); }, true));
        }

        private void RequestFrontDoorStatusCommandExecute()
        {
            SendCommand(new GetFrontDoorStatusCommand(StringResultsCallback));
        }

        private void MoveDoorLockExecute(bool isLocking)
        {
            SendCommand(new MoveDoorLatchCommand(StringResultsCallback, isLocking));
        }

        private void LedsAllOffCommandExecute()
        {
            SendCommand(new LedsOffCommand(StringResultsCallback));
        }

        private void LedsAllOnCommandExecute()
        {
            SendCommand(new LedsOnCommand(StringResultsCallback));
        }

        private void LedsLightShelfCommandExecute()
        {
            // Each shelf position maps to every second LED. Start 3 gives LED 6, and bracketing
            // adds 5 and 7, giving {6, 5, 7}. At start 0 the lower neighbour is skipped, giving
            // {0, 1}; without bracketing only the single LED is sent.
            var leftmostLed = LedRangeStart * 2;
            var ledsToTurnOn = new List<int> { leftmostLed };

            if (LedRangeUseBracket)
            {
                if (leftmostLed > 0)
                {
                    ledsToTurnOn.Add(leftmostLed - 1);
                }

                ledsToTurnOn.Add(leftmostLed + 1);
            }
            SendCommand(new LedsOnCommand(StringResultsCallback, ledsToTurnOn));
        }

        public bool LedRangeUseBracket
        {
            get => mLedRangeUseBracket;
            set
            {
                mLedRangeUseBracket = value;
                OnPropertyChanged(nameof(LedRangeUseBracket));
            }
        }

        private void GetTambourPosCommandExecute()
        {
            // On success both positions are shown as decimal numbers. On any other code the
            // completion path writes the code name followed by "Could not parse result".
            SendCommand(new GetTambourPositionsCommand((ConditionCodes r, int upperT, int lowerT) =>
            {
                if (r == ConditionCodes.Success)
                {
                    StringResultsCallback(r, $"Upper Tambour Position (dec): {upperT}" + "\n" +
                                             $"Lower Tambour Position (dec): {lowerT}");
                }
                else
                {
                    StringResultsCallback(r, "Could not parse result");
                }
            }
            ));
        }

        private void StartFullCalCommandExecute()
        {
            // Calibrator runs outside SendCommand, so neither the busy flag nor the stopwatch is
            // used; each reported ConditionInfo is appended on a new line.
            new Calibrator(Info, mHardware, x => Results += "\n" + x.DevInfo(), false).Start();
        }

        private void SetLedFlashRateCommandExecute()
        {
            // Sends the FlashRate value currently bound on screen, which
            // GetLedFlashRateCommandExecute can also fill from the device.
            SendCommand(new LedFlashRateCommand(StringResultsCallback, FlashRate));
        }

        private void GetLedFlashRateCommandExecute()
        {
            SendCommand(new GetLedFlashRateCommand((ConditionCodes r, int flashRate) =>
            {
                if (r == ConditionCodes.Success)
                {
                    StringResultsCallback(r, $"Flash rate: {flashRate}");
                    // Writes the read rate back, so the bound field shows it and a following set
                    // command sends that same rate.
                    FlashRate = flashRate;
                }
                else
                {
                    StringResultsCallback(r, "Could not parse result");
                }
            }
            ));
        }

        public int LedRangeStart
        {
            get => mLedRangeStart;
            set
            {
                mLedRangeStart = value;
                OnPropertyChanged(nameof(LedRangeStart));
            }
        }

        public int LedRangeHeight
        {
            get => mLedRangeHeight;
            set
            {
                mLedRangeHeight = value;
                OnPropertyChanged(nameof(LedRangeHeight));
            }
        }

        public int FlashRate
        {
            get => mFlashRate;
            set
            {
                mFlashRate = value;
                OnPropertyChanged(nameof(FlashRate));
            }
        }

        private void WrappedFetchCommandExecute()
        {
            // Uses the same address parsing as FetchCommandExecute, plus shelf and bin heights
            // (defaults 0 and 10), bundled into the bin description the wrapped fetcher takes.
            var rotaryTambourBin = new BinFetcher.RotaryTambourBin(Convert.ToInt32(SelectedStackAddress), Convert.ToInt32(SelectedColumnAddress, 16), WrappedFetchShelfHeight, WrappedFetchBinHeight);

            new BinFetcherWrapped(Info, mHardware, rotaryTambourBin,
                    x => Results += "\n" + x.DevInfo()).Start();
        }

        private void WrappedDoorAccessCommandExecute()
        {
            // Runs on the whole tower rather than its controller, and each reported ConditionInfo
            // is appended on a new line.
            new DoorTransaction(mDeviceInfo, mTargetTowerInterface, (ConditionInfo x) => Results += "\n" + x.DevInfo(), null, true).Start();
        }

        private void SetMotorLockCommandExecute(bool isLocked)
        {
            // The controller's position is cleared here, as in the calibrate, test and fetch
            // paths.
            mHardware.CurrentPosition = null;
            SendCommand(new SetPlatterLockCommand(StringResultsCallback, isLocked));
        }

        public int WrappedFetchShelfHeight
        {
            get => mWrappedFetchShelfHeight;
            set
            {
                mWrappedFetchShelfHeight = value;
                OnPropertyChanged(nameof(WrappedFetchShelfHeight));
            }
        }

        public int WrappedFetchBinHeight
        {
            get => mWrappedFetchBinHeight;
            set
            {
                mWrappedFetchBinHeight = value;
                OnPropertyChanged(nameof(WrappedFetchBinHeight));
            }
        }

        public string SelectedStackAddress
        {
            get => mSelectedStackAddress;
            set
            {
                mSelectedStackAddress = value;
                OnPropertyChanged(nameof(SelectedStackAddress));
            }
        }

        public string SelectedColumnAddress
        {
            get => mSelectedColumnAddress;
            set
            {
                mSelectedColumnAddress = value;
                OnPropertyChanged(nameof(SelectedColumnAddress));
            }
        }

        public int UpperTambourAddress
        {
            get => mUpperTambourAddress;
            set
            {
                mUpperTambourAddress = value;
                OnPropertyChanged(nameof(UpperTambourAddress));
            }
        }

        public int LowerTambourAddress
        {
            get => mLowerTambourAddress;
            set
            {
                mLowerTambourAddress = value;
                OnPropertyChanged(nameof(LowerTambourAddress));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Append-only log shown on screen. It starts null, and because string concatenation treats
        /// null as empty, the first += still works.
        /// </summary>
        public string Results
        {
            get => mResults;
            set
            {
                mResults = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Raises change notification for bindings; the send and completion paths write the field
        /// directly and do not raise it.
        /// </summary>
        public bool CommandActive
        {
            get => mCommandActive;
            set
            {
                mCommandActive = value;
                OnPropertyChanged(nameof(CommandActive));
            }
        }

        // Time Delay
        public bool OverrideCommandTimeout
        {
            get => mOverrideCommandTimeout;
            set
            {
                mOverrideCommandTimeout = value;
                OnPropertyChanged(nameof(OverrideCommandTimeout));
            }
        }

        /// <summary>
        /// Used only by SendCommand, and only while OverrideCommandTimeout is true; otherwise each
        /// command keeps its own timeout.
        /// </summary>
        public int OverrideTimeoutMSecs
        {
            get => mOverrideTimeoutMSecs;
            set
            {
                mOverrideTimeoutMSecs = value;
                OnPropertyChanged(nameof(OverrideTimeoutMSecs));
            }
        }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// Lets an initializer or caller set the controller directly. Assigning it leaves
        /// mTargetTowerInterface unchanged, unlike SelectedTowerIndex, which sets both.
        /// </summary>
        public IRotaryTambourController RotaryControlInterface { get => mHardware; set => mHardware = value; }

        /// <summary>
        /// Simple string variable to retrieve the custom board version string
        /// </summary>
        public string BoardVersion { get; set; } = null;

        /// <summary>
        /// Disposed and cleared in OnFinished only when this screen owns the hardware.
        /// </summary>
        public OpenAndCloseDoorMonitor DoorController { get; set; }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Matches the (code, text) callback shape the command classes take, so every text result
        /// ends in CommandCompleteCallback.
        /// </summary>
        private void StringResultsCallback(ConditionCodes result, string message)
        {
            CommandCompleteCallback(result, message);
        }

        /// <summary>
        /// Runs when a command reports back. It clears the busy flag and reads the stopwatch under
        /// the lock, then appends the time; for example, 1234 ms shows as "response time: 1.23
        /// secs". On success it shows the message, or the code name if there is none. Otherwise it
        /// shows the code name, a newline and the message. The final refresh re-enables the
        /// buttons.
        /// </summary>
        private void CommandCompleteCallback(ConditionCodes result, string displayIfSuccess = null)
        {
            long elapsedMs;
            lock (mCommandLockObject)
            {
                mCommandActive = false;
                mStopWatch.Stop();
                elapsedMs = mStopWatch.ElapsedMilliseconds;
            }

            Results += $"response time: {(elapsedMs / 1000.0):0.00} secs\n";
            if (result == ConditionCodes.Success)
            {
                Results += displayIfSuccess ?? result.ToString();
            }
            else
            {
                Results += result + "\n" + displayIfSuccess;
            }

            Results += "\n";

            ThreadHelper.RefreshCommandCanExecute();
        }

        private void SendCommand(AbstractDralaNixCommandProvider command)
        {
            // A local copy, so the null check and the send use the same controller even if
            // mHardware is replaced in between.
            var crane = mHardware;
            if (crane == null)
            {
                Results += "==> Hardware interface not available\n";
            }
            else
            {
                lock (mCommandLockObject)
                {
                    // A second command while one is pending is dropped without any text in
                    // Results; the pending one keeps its stopwatch running.
                    if (mCommandActive)
                    {
                        return;
                    }

                    mCommandActive = true;
                    mStopWatch.Restart();
                }

                // The command's payload is echoed before sending, so the log pairs each request
                // with the response time and outcome that follow.
                Results += "==> " + command.Payload + "\n";

                // Check if we have to override the timeout setting
                if (OverrideCommandTimeout)
                    command.TimeoutMillisecs = OverrideTimeoutMSecs;

                // The answer arrives through the callback given to the command, which ends in
                // CommandCompleteCallback and clears the busy flag.
                crane.SendCommandToDevice(command);
            }
        }

        #endregion

        #region Camera Functions

        /// <summary>
        /// Taken from the hardware layer in the constructor and passed to the camera diagnostics
        /// view model when cameras are enabled.
        /// </summary>
        public IWebCameraProvider WebCameraInterface { get; set; }
        public DeviceWebCameraDiagnosticsVM CameraDiagnosticsVM { get; set; }
        /// <summary>
        /// Fixed at construction from the SecurityCamerasEnabled device parameter; when false,
        /// CameraDiagnosticsVM is never built.
        /// </summary>
        public bool EnableCameraDiagnostics { get; }

        #endregion

        /// <summary>
        /// Subscribed on the UI thread in the constructor and unsubscribed in OnFinished. Each scan
        /// is appended to Results and written to the common log, with any exception routed to the
        /// display handler.
        /// </summary>
        private void OnUserScanReceivedEvent(UserScanData scan)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OnUserScanReceivedEvent_RotaryTambourDiagnosticsVM, mDeviceInfo, () =>
            {
                var scanInfo = $"{scan.ScanValue} {LocalizedText.GUIStrings.From} {scan.ScanSource} ({scan.SourceId})\n";
                Results += scanInfo;
                Common.Log.Write(scanInfo);
            }, null);
        }
    }
}
