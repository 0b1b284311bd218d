/*
 * Simulates a rotary tambour tower in software, so the device layer and its UI can run without
 * hardware. Command providers passed to SendCommandToDevice run one at a time, guarded by a lock,
 * an active flag and a FIFO queue. Each command gets ASCII reply strings fed back through the
 * provider's ProcessResponse, mostly from background tasks after short sleeps, and then ends in
 * MockCommandDone, which starts the next queued command. Handling a command updates simulated
 * state held in bindable properties: door and latch flags, per-axis calibration flags, stack,
 * column and tambour positions, a 120-LED bitmap and the platter lock. Test flags turn replies
 * into timeouts, error replies or motor stalls, and the same properties let a UI set door and jam
 * states by hand.
 */
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.Mocks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    /// <summary>
    /// Hands itself out as the controller through RotaryControlInterface once initialization has
    /// succeeded. Nearly every setter raises a change notification, so bound views follow each
    /// simulated change.
    /// </summary>
    internal class RotaryTambourTowerMock : AbstractHALMock, IRotaryTambourTower, IColumnDisplayIndicatorBinding, IRotaryTambourController
    {
        public string BoardVersion { get; set; } = "Emulator";

        public List<LegendItem> Legend { get; } = new List<LegendItem>();

        /// <summary>
        /// The second base argument is true only for deviceIndex 0. With startWithCalNeeded, all
        /// four axes start uncalibrated. While the doors are closed, fetches are then answered with
        /// -CI until a CalibrateCommand has completed for every mode.
        /// </summary>
        public RotaryTambourTowerMock(IDeviceInfoBase deviceInfo, int deviceIndex, bool startWithCalNeeded = false)
            : base(deviceInfo, deviceIndex == 0)
        {
            DeviceIndex = deviceIndex;

            StacksNeedCal = startWithCalNeeded;
            ColumnsNeedCal = startWithCalNeeded;
            UpperTambourNeedsCal = startWithCalNeeded;
            LowerTambourNeedsCal = startWithCalNeeded;

            // Setup CloseDoorCommand
            AdvancedCommand closeDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.CABINET_DOOR_CLOSE);
            // The close command is enabled only while the access door is open. Executing it still
            // goes through the AccessDoorIsOpen setter, which refuses to close while the latch is
            // released.
            closeDoorCommand.CanExecuteDelegate = (x) => AccessDoorIsOpen;
            closeDoorCommand.ExecuteDelegate = (x) => CloseAccessDoorCommandExecute();
            CloseAccessDoorCommand = closeDoorCommand;

            // One entry per LED: 4 * 5 * 6 = 120, which matches the 30 hex digits of 4 bits each
            // that UpdateLedStates decodes. The array is filled once here and the property is
            // get-only, so bindings to individual entries stay valid.
            LedStates = new TambourLedMock[4 * 5 * 6];
            for (int i = 0; i < LedStates.Length; i++)
            {
                LedStates[i] = new TambourLedMock();
            }
        }

        public override void Dispose()
        {
            Common.Log.Write($"Mock Dispose tower index {DeviceIndex}");

            // DoorController exists only after InitializerUtilityCallback has run. Setting it to
            // null afterwards keeps a second Dispose from disposing it twice.
            if (DoorController != null)
            {
                DoorController.Dispose();
                DoorController = null;
            }

            base.Dispose();
        }

        public new GuiShared.ViewModels.IHardwareInitializer GetInitializer()
        {
            return base.GetInitializer();
        }

        protected override void InitializerUtilityCallback(ToolControlSystem.ConditionInfo result)
        {
            // The door monitor is assigned before the base callback handles the result, so it is
            // already set when that handling runs.
            DoorController = new OpenAndCloseDoorMonitor(mDeviceInfo, this);
            base.InitializerUtilityCallback(result);
        }

        public int DeviceIndex { get; set; }

        protected override string GetInitDetailsString()
        {
            // DeviceIndex is zero-based while the label is one-based: index 0 shows as Tower 1.
            return $"Tower {DeviceIndex + 1}";
        }

        public List<ColumnDisplay> ColumnDisplays { get; private set; }
        public ColumnDisplay SelectedColumnDisplay
        {
            get => mSelectedColumnDisplay;
            set
            {
                mSelectedColumnDisplay = value;
                OnPropertyChanged();
            }
        }

        public BinDisplay SelectedBin { get; set; }

        public bool ShowMiddleDividers => false;

        /// <summary>
        /// Needs a non-empty list, because the first column becomes the selection and an empty list
        /// throws on ColumnDisplays[0]. Fetch simulation searches this list later, so it must be
        /// loaded before any FetchBinCommand is handled.
        /// </summary>
        public void LoadTambourBins(List<ColumnDisplay> columns)
        {
            ColumnDisplays = columns;
            OnPropertyChanged(nameof(ColumnDisplays));

            SelectedColumnDisplay = ColumnDisplays[0];
        }

        int mCurrentStack = 0;
        public int CurrentStack
        {
            get => mCurrentStack;
            set
            {
                mCurrentStack = value;
                OnPropertyChanged();
            }
        }

        int mCurrentColumn = 1;
        public int CurrentColumn
        {
            get => mCurrentColumn;
            set
            {
                mCurrentColumn = value;
                OnPropertyChanged();
            }
        }

        private ColumnDisplay mSelectedColumnDisplay;

        public ICommand CloseAccessDoorCommand { get; }
        private void CloseAccessDoorCommandExecute()
        {
            AccessDoorIsOpen = false;
        }

        bool mAccessDoorIsOpen = false;
        /// <summary>
        /// The private setter has two guards: a jam blocks opening, and a released latch blocks
        /// closing, so the door can only be closed after the latch is set again. A refused change
        /// returns before the notification and before the sensor check, so it never raises
        /// DoorCloseDetected.
        /// </summary>
        public bool AccessDoorIsOpen
        {
            get => mAccessDoorIsOpen;
            private set
            {
                // The combined sensor state is captured before the field changes so the later
                // check can compare before and after. Example: with the access door open and the
                // service door closed, closing the access door takes the sensor from open to
                // closed and fires DoorCloseDetected.
                bool doorSensorWasOpen = DoorOpenSensorState;

                if (AccessDoorIsJammedClose && value == true)
                {
                    Common.Log.Write($"Preventing AccessDoorIsOpen set because AccessDoorIsJammedClose is set (DeviceIndex {DeviceIndex})");
                    return;
                }
                else if (value == false && AccessDoorIsLatched == false)
                {
                    Common.Log.Write($"Preventing AccessDoorIsOpen clear because AccessDoorIsLatched is cleared (DeviceIndex {DeviceIndex})");
                    return;
                }

                mAccessDoorIsOpen = value;
                OnPropertyChanged();

                CheckForDoorSensorStateChange(doorSensorWasOpen);
            }
        }

        // ACCESS door or the SERVICE door can indicate open status
        private bool DoorOpenSensorState => AccessDoorIsOpen || ServiceDoorIsOpen;

        bool mServiceDoorIsOpen = false;
        public bool ServiceDoorIsOpen
        {
            get => mServiceDoorIsOpen;
            set
            {
                // Unlike the access door, the service door has no guards. Closing it while the
                // access door is still open leaves the combined sensor open, so no close event
                // fires.
                bool doorSensorWasOpen = DoorOpenSensorState;
                mServiceDoorIsOpen = value;
                OnPropertyChanged();
                
                CheckForDoorSensorStateChange(doorSensorWasOpen);
            }
        }

        bool mAccessDoorIsLatched = true;
        /// <summary>
        /// Setting the latch never closes the door by itself. The door stays open until
        /// CloseAccessDoorCommand runs, and only releasing the latch opens it.
        /// </summary>
        public bool AccessDoorIsLatched
        {
            get => mAccessDoorIsLatched;
            set
            {
                mAccessDoorIsLatched = value;
                OnPropertyChanged();

                // The door opens as soon as the latch is no longer latched, unless the song and dance after a jam is still in progress
                if (AccessDoorIsLatched == false && AccessDoorIsJammedClose == false)
                {
                    AccessDoorIsOpen = true;
                }
            }
        }

        bool mAccessDoorIsJammedClose = false;
        public bool AccessDoorIsJammedClose
        {
            get => mAccessDoorIsJammedClose;
            set
            {
                // Clearing a jam while the latch is already released opens the door here. This
                // makes up for the opening that the AccessDoorIsOpen guard refused while the jam
                // was set.
                mAccessDoorIsJammedClose = value;

                // The door opens as soon as the latch is no longer latched, unless the song and dance after a jam is still in progress
                if (AccessDoorIsLatched == false && AccessDoorIsJammedClose == false)
                {
                    AccessDoorIsOpen = true;
                }
                OnPropertyChanged();
            }
        }

        public event Action DoorCloseDetected;
        /// <summary>
        /// Fires only on an open-to-closed transition of the combined access-or-service sensor.
        /// Opening, or a set that leaves the combined state unchanged, raises nothing.
        /// </summary>
        private void CheckForDoorSensorStateChange(bool previousStateWasOpen)
        {
            bool doorSensorIsOpen = DoorOpenSensorState;
            if (previousStateWasOpen != doorSensorIsOpen && doorSensorIsOpen == false)
            {
                DoorCloseDetected?.Invoke();
            }
        }

        public TambourLedMock[] LedStates { get; }

        const string LEDS_ALL_OFF_STRING = "000000000000000000000000000000";
        string mCurrentLedState = LEDS_ALL_OFF_STRING;
        public string CurrentLedState
        {
            get => mCurrentLedState;
            set
            {
                mCurrentLedState = value;
                // Needs at least 30 hex characters: UpdateLedStates reads exactly characters 0 to
                // 29 and throws on a shorter string or a non-hex digit.
                UpdateLedStates(value);

                // AnyLedsOn comes from a plain string comparison with the constant, so it is false
                // only for exactly those 30 zero characters.
                AnyLedsOn = String.Equals(value, LEDS_ALL_OFF_STRING) == false;
                OnPropertyChanged();
            }
        }

        void UpdateLedStates(string hexString)
        {
            // Should be 30 hex chars, giving the 120 bits needed
            int ledIndex = LedStates.Length - 1;
            // Walks the digits from last to first while filling LEDs from index 119 downward, with
            // bit 0 of each digit going to the highest remaining index. So LED n is bit 3 - n % 4
            // of digit n / 4. Example: a last digit of 1 lights only LED 119, and a first digit of
            // 8 lights only LED 0.
            for (int i = 29; i >= 0; --i)
            {
                // One character at a time, so byteValue holds a single hex digit from 0 to 15.
                int byteValue = Convert.ToInt32(hexString.Substring((i * 1), 1), 16);
                for (int j = 0; j < 4; j++)
                {
                    LedStates[ledIndex--].IsOn = (byteValue & (1 << j)) != 0;
                }
            }
        }

        bool mAnyLedsOn = false;
        public bool AnyLedsOn
        {
            get => mAnyLedsOn;
            set
            {
                mAnyLedsOn = value;
                OnPropertyChanged();
            }
        }

        int mLedFlashRate = 0;
        public int LedFlashRate
        {
            get => mLedFlashRate;
            set
            {
                mLedFlashRate = value;
                OnPropertyChanged();
            }
        }

        double mUpperTambourPositionInches = 50.0;
        public double UpperTambourPositionInches
        {
            get => mUpperTambourPositionInches;
            set
            {
                mUpperTambourPositionInches = value;
                OnPropertyChanged();

                // The rectangle height falls as the position rises: 50.0 gives 10.1, and 59.9
                // gives 0.2. It is recomputed only here, not when the height is set directly.
                UpperTambourRectangleHeight = 60.0 - value + 0.1;
            }
        }

        double mUpperTambourRectangleHeight = 10;
        public double UpperTambourRectangleHeight
        {
            get => mUpperTambourRectangleHeight;
            set
            {
                mUpperTambourRectangleHeight = value;
                OnPropertyChanged();
            }
        }

        double mLowerTambourPositionInches = 4.0;
        public double LowerTambourPositionInches
        {
            get => mLowerTambourPositionInches;
            set
            {
                mLowerTambourPositionInches = value;
                OnPropertyChanged();
            }
        }

        bool mPlatterIsLocked = true;

        // Returns true if any of the columnDisplay bins changed, including first call where current location is (0,0)
        private bool MoveToFetchPayloadPosition(string payload)
        {
            bool binMoved = false;

            // DST s1-1c1e0F7d0-18A1E5-0B3A38
            string[] splitPayload = payload.Split(' ');
            int stackIndex = Int32.Parse(splitPayload[1][1].ToString());
            if (stackIndex != CurrentStack)
            {
                binMoved = true;
                CurrentStack = stackIndex;
            }

            int columnIndex = Int32.Parse(splitPayload[1][2].ToString(), System.Globalization.NumberStyles.HexNumber);
            if (columnIndex != CurrentColumn)
            {
                binMoved = true;
                CurrentColumn = columnIndex;
            }

            if (splitPayload.Length > 2)
            {
                double upperTambourInches = BinFetcher.TambourCountsToInches(Convert.ToInt32(splitPayload[2]));
                if (upperTambourInches != UpperTambourPositionInches)
                {
                    binMoved = true;
                    UpperTambourPositionInches = upperTambourInches;
                }
            }

            if (splitPayload.Length > 3)
            {
                double lowerTambourInches = BinFetcher.TambourCountsToInches(Convert.ToInt32(splitPayload[3]));
                if (lowerTambourInches != LowerTambourPositionInches)
                {
                    binMoved = true;
                    LowerTambourPositionInches = lowerTambourInches;
                }
            }

            // Platter locks when the column you request is already selected too..
            PlatterIsLocked = true;

            // The selection is refreshed on every fetch, whether or not anything moved. It becomes
            // null when no loaded ColumnDisplay has the current addresses, and ColumnDisplays must
            // already be set by LoadTambourBins.
            SelectedColumnDisplay = ColumnDisplays.FirstOrDefault(cd => cd.StackAddress == CurrentStack && cd.ColumnAddress == CurrentColumn);

            return binMoved;
        }

        /// <summary>
        /// Every CalibrateModes value needs a case here. IsAnyCalibrationNeeded walks all enum
        /// values, so a value added without a case throws NotImplementedException from any fetch or
        /// status query that checks calibration.
        /// </summary>
        internal bool ModeIsCalibrated(CalibrateCommand.CalibrateModes mode)
        {
            switch (mode)
            {
                case CalibrateCommand.CalibrateModes.Stacks:
                    return !StacksNeedCal;
                case CalibrateCommand.CalibrateModes.Columns:
                    return !ColumnsNeedCal;
                case CalibrateCommand.CalibrateModes.UpperTambour:
                    return !UpperTambourNeedsCal;
                case CalibrateCommand.CalibrateModes.LowerTambour:
                    return !LowerTambourNeedsCal;
                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }

        // NOTE: ONLY for use in tests if needed to simulate
        bool mSimulateCommandTimeout = false;
        public bool SimulateCommandTimeout
        {
            get => mSimulateCommandTimeout;
            set
            {
                mSimulateCommandTimeout = value;
                OnPropertyChanged();
            }
        }

        bool mSimulateCommandErrorResponse = false;
        /// <summary>
        /// Checked after SimulateCommandTimeout, so when both flags are set the timeout wins.
        /// </summary>
        public bool SimulateCommandErrorResponse
        {
            get => mSimulateCommandErrorResponse;
            set
            {
                mSimulateCommandErrorResponse = value;
                OnPropertyChanged();
            }
        }

        bool mSimulateMotorStall = false;
        /// <summary>
        /// Changes the replies only for CalibrateCommand, FetchBinCommand and TestCommand. A
        /// stalled calibration leaves the need-cal flags set.
        /// </summary>
        public bool SimulateMotorStall
        {
            get => mSimulateMotorStall;
            set
            {
                mSimulateMotorStall = value;
                OnPropertyChanged();
            }
        }

        bool mSuppressHwSendLogging = false;
        /// <summary>
        /// Suppresses only the send log line in SendCommandToDevice; replies are unaffected.
        /// </summary>
        public bool SuppressHwSendLogging
        {
            get => mSuppressHwSendLogging;
            set
            {
                mSuppressHwSendLogging = value;
                OnPropertyChanged();
            }
        }

        public bool PlatterIsLocked
        {
            get => mPlatterIsLocked;
            set
            {
                // Notifies only on an actual change, unlike the other setters here. The lock that
                // each fetch sets therefore raises no repeated notifications.
                if (mPlatterIsLocked != value)
                {
                    mPlatterIsLocked = value;
                    OnPropertyChanged();
                }
            }
        }

        bool mStacksNeedCal = false;
        public bool StacksNeedCal
        {
            get => mStacksNeedCal;
            set
            {
                mStacksNeedCal = value;
                OnPropertyChanged();
            }
        }

        bool mColumnsNeedCal = false;
        public bool ColumnsNeedCal
        {
            get => mColumnsNeedCal;
            set
            {
                mColumnsNeedCal = value;
                OnPropertyChanged();
            }
        }

        bool mLowerTambourNeedsCal = false;
        public bool LowerTambourNeedsCal
        {
            get => mLowerTambourNeedsCal;
            set
            {
                mLowerTambourNeedsCal = value;
                OnPropertyChanged();
            }
        }

        bool mUpperTambourNeedsCal = false;
        public bool UpperTambourNeedsCal
        {
            get => mUpperTambourNeedsCal;
            set
            {
                mUpperTambourNeedsCal = value;
                OnPropertyChanged();
            }
        }

        internal bool IsAnyCalibrationNeeded()
        {
            // Stops at the first uncalibrated mode, so the result is true when any of the four
            // need-cal flags is set.
            foreach (CalibrateCommand.CalibrateModes mode in Enum.GetValues(typeof(CalibrateCommand.CalibrateModes)))
            {
                if (!ModeIsCalibrated(mode))
                {
                    return true;
                }
            }
            return false;
        }

        int mSimulateMoveCommandsDelaySeconds = 1;
        /// <summary>
        /// Seconds slept between the first reply and the motion replies when simulating calibrate,
        /// fetch and test commands. It is multiplied by 1000 for Thread.Sleep, and 0 makes those
        /// replies follow at once.
        /// </summary>
        public int SimulateMoveCommandsDelaySeconds
        {
            get => mSimulateMoveCommandsDelaySeconds;
            set
            {
                mSimulateMoveCommandsDelaySeconds = value;
                OnPropertyChanged();
            }
        }

        public event Action<bool> OverrideButtonStateChanged;
        public event Action ConnectionLostEvent;

        public BinFetcher.RotaryTambourBin CurrentPosition { get; set; }

        /// <summary>
        /// The lock guards mCommandIsActive and mCommandQueue together, so checking the flag and
        /// enqueuing cannot interleave with MockCommandDone clearing the flag and dequeuing.
        /// </summary>
        object mCommandActiveLock = new object();
        Queue<IGenericCommandProvider<HardwareCommands>> mCommandQueue = new Queue<IGenericCommandProvider<HardwareCommands>>();
        volatile bool mCommandIsActive = false;
        /// <summary>
        /// Runs at most one command at a time. A call that arrives while a command is active is
        /// queued and later started by MockCommandDone, in arrival order. Each branch below must
        /// end in exactly one MockCommandDone; otherwise the flag stays set and every later command
        /// waits in the queue.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            // Line up provider processing when multiple commands occur
            lock (mCommandActiveLock)
            {
                if (mCommandIsActive)
                {
                    mCommandQueue.Enqueue(provider);
                    return;   // Processed from queue later
                }

                mCommandIsActive = true;
            }

            if (!SuppressHwSendLogging)
            {
                if (provider is AbstractDralaNixCommandProvider commandProvider && commandProvider.LogCommandSend)
                {
                    Common.Log.Write($"Sending {commandProvider.Payload} to DeviceIndex {DeviceIndex}");
                }
            }

            // Timeout simulation sends no reply at all. It waits the provider's own
            // TimeoutMillisecs on a background task and then frees the queue.
            if (SimulateCommandTimeout)
            {
                Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    // Just let it time out
                    Thread.Sleep(provider.TimeoutMillisecs);
                    Common.Log.Write(Common.Log.Type.Debug, $"Simulating command timeout (DeviceIndex {DeviceIndex})");

                    MockCommandDone();
                });
                return;
            }
            else if (SimulateCommandErrorResponse)
            {
                Common.Log.Write(Common.Log.Type.Debug, $"Simulating command error response");
                // This path casts to AbstractDralaNixCommandProvider, so it only handles providers
                // of that type. The reply is the payload with "-E1" appended.
                ProcessMockCommand(provider, ((AbstractDralaNixCommandProvider)provider).Payload + "-E1");
                return;
            }

            // Door status reports open when either the access door or the service door is open.
            if (provider is GetDoorStatusCommand)
            {
                if (DoorOpenSensorState)
                {
                    ProcessMockCommand(provider, $"RDS-DO-P1234-OK");
                    return;
                }
                else
                {
                    ProcessMockCommand(provider, $"RDS-DC-OK");
                    return;
                }
            }
            else if (provider is MoveDoorLatchCommand moveDoorLatchCommand)
            {
                // The OK reply goes out after 10 ms, but the latch itself changes on a separate
                // task after 50 ms when locking and 750 ms when releasing. That task runs outside
                // the queue, so the next command may already be running. Releasing then opens the
                // door through AccessDoorIsLatched unless the door is jammed.
                int reportWaitMilliSec = (moveDoorLatchCommand.IsLocking) ? 50 : 750;

                Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(reportWaitMilliSec);
                    AccessDoorIsLatched = moveDoorLatchCommand.IsLocking;
                });

                ProcessMockCommand(provider, $"{moveDoorLatchCommand.Payload}-OK");
                return;
            }
            else if (provider is GetVersionCommand)
            {
                ProcessMockCommand(provider, $"RVNVer R1000T-3.0P 28-Jul-2022-OK");
                return;
            }
            else if (provider is CalibrateCommand calCommand)
            {
                // With a door open, calibration is answered with -DO and the need-cal flags stay
                // as they are.
                if (DoorOpenSensorState)
                {
                    // Delay off for door interlock simulation
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        ProcessResponse(provider, calCommand.Payload + "-DO-OK");
                        ProcessResponse(provider, "-MC");
                        MockCommandDone();
                        return;
                    });
                    return;
                }

                if (SimulateMotorStall)
                {
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        // NSE (no step error)
                        // NSE-RDX s1-cal error c1e0d1-FF FF
                        Thread.Sleep(10);
                        ProcessResponse(provider, $"{calCommand.Payload}-OK");
                        // One sec after response....
                        Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
                        // Send a few L responses which can't be intercepted
                        ProcessResponse(provider, $"L s2-0000c-2e-:0d1");
                        // Let calling layer know we are ready to continue
                        ProcessResponse(provider, $"MC");
                        MockCommandDone();
                        return;
                    });
                }
                else
                {
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        // CAL(L s1-cal c1e1d1 CC) - 156ms
                        Thread.Sleep(10);
                        ProcessResponse(provider, $"{calCommand.Payload}-OK");

                        Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);

                        // Send a few L responses which can't be intercepted
                        ProcessResponse(provider, $"{CalibrateCommand.GetCommandCode(calCommand.Mode)} c1d1");
                        // Let calling layer know we are ready to continue
                        ProcessResponse(provider, $"MC");

                        // Update 'need cal'
                        switch (calCommand.Mode)
                        {
                            case CalibrateCommand.CalibrateModes.Stacks:
                                StacksNeedCal = false;
                                break;
                            case CalibrateCommand.CalibrateModes.Columns:
                                ColumnsNeedCal = false;
                                break;
                            case CalibrateCommand.CalibrateModes.UpperTambour:
                                UpperTambourNeedsCal = false;
                                break;
                            case CalibrateCommand.CalibrateModes.LowerTambour:
                                LowerTambourNeedsCal = false;
                                break;
                            default:
                                throw new NotImplementedException(calCommand.Mode.ToString());
                        }

                        // Runs after the flag update, so a queued command that starts next already
                        // sees this axis as calibrated.
                        MockCommandDone();

                        return;
                    });
                }
            }
            else if (provider is FetchBinCommand fetchCommand)
            {
                // Fetch checks run in this order: open door, then missing calibration, then stall,
                // then the normal move. With a door open, the reply still carries -CI or -CC,
                // followed by -DO, and nothing moves.
                if (DoorOpenSensorState)
                {
                    // Delay off for door interlock simulation
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        string returnLowLimitSensor = IsAnyCalibrationNeeded() ? "-CI" : "-CC";
                        // FST-DO-CC-OK
                        Thread.Sleep(10);
                        ProcessResponse(provider, $"{fetchCommand.Payload}{returnLowLimitSensor}");
                        ProcessResponse(provider, $"-DO-OK");
                        ProcessResponse(provider, "MC");
                        MockCommandDone();

                        return;
                    });
                    return;
                }

                else if (IsAnyCalibrationNeeded())
                {
                    ProcessMockCommand(provider, $"{fetchCommand.Payload}-CI"); // CalibrationIndeterminant(neither low nor high)
                    return;
                }

                if (SimulateMotorStall)
                {
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        ProcessResponse(provider, $"{fetchCommand.Payload}-CC");
                        ProcessResponse(provider, $"-OK");
                        // One sec after response....
                        Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);
                        // Send a few L responses which can't be intercepted
                        ProcessResponse(provider, $"L s2-0000c-2e-:0d1");
                        // Let calling layer know we are ready to continue
                        ProcessResponse(provider, $"MC");

                        MockCommandDone();
                        return;
                    });
                }
                else
                {
                    Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        // FST s1 c1d4e1-CC-OK
                        Thread.Sleep(10);
                        ProcessResponse(provider, $"{fetchCommand.Payload}-CC");
                        ProcessResponse(provider, $"-OK");
                        // Device ready to move!

                        // Pull device from 0,0,0 to correct position after a second
                        // FST s1 c1d4e0f7-1B38 3A38-CC-OK
                        if (MoveToFetchPayloadPosition(fetchCommand.Payload))
                        {
                            // These commands active after a second....
                            Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);

                            // Send a few L responses which can't be intercepted
                            ProcessResponse(provider, $"T c1e1d1");   // All done (these commands executed very quickly in testing)
                            ProcessResponse(provider, $"TU c1e1d-1");
                            // Motor off responses
                            ProcessResponse(provider, $"S1 c1e0d1");
                            ProcessResponse(provider, $"L c1e1d1");
                        }
                        else
                        {
                            // Fetching the position already reached skips the move delay and the
                            // motion replies; only a short pause comes before MC.
                            Thread.Sleep(15);
                        }

                        // Let calling layer know we are ready to continue
                        ProcessResponse(provider, $"MC");

                        MockCommandDone();
                        return;
                    });
                }
            }
            else if (provider is GetTambourPositionsCommand positionCommand)
            {
                // Positions are sent back as counts in at least four uppercase hex digits, upper
                // tambour first. Example: an upper count of 255 and a lower count of 16 give
                // RTP-TU00FF-TL0010-OK.
                int lowerTambour = BinFetcher.TambourInchesToCount(LowerTambourPositionInches);
                int upperTambour = BinFetcher.TambourInchesToCount(UpperTambourPositionInches);
                ProcessMockCommand(provider, $"RTP-TU{upperTambour:X4}-TL{lowerTambour:X4}-OK");
                return;
            }
            else if (provider is GetStatusAllCommand statusAllCommand)
            {
                // RSA L s2-0000c-2e-:0d1 S1 s2-0000c-2e-:0d1 T c1e1d1 TU c1e1d1 -OK
                Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    // The payload is echoed, followed by one reply per axis in the order L, S1, T,
                    // TU for stacks, columns, lower tambour and upper tambour. The digit after c
                    // is 0 while that axis needs calibration and 1 otherwise.
                    ProcessResponse(provider, statusAllCommand.Payload);

                    ProcessResponse(provider, $"L c{(StacksNeedCal ? 0 : 1)}e0d1");
                    ProcessResponse(provider, $"S1 c{(ColumnsNeedCal ? 0 : 1)}e0d1");
                    ProcessResponse(provider, $"T c{(LowerTambourNeedsCal ? 0 : 1)}e0d1");
                    ProcessResponse(provider, $"TU c{(UpperTambourNeedsCal ? 0 : 1)}e-:9d1");

                    MockCommandDone();
                    return;
                });
            }
            else if (provider is LedsOffCommand ledsOffCommand)
            {
                CurrentLedState = LEDS_ALL_OFF_STRING;
                ProcessMockCommand(provider, $"{ledsOffCommand.Payload}-OK");
                return;
            }
            else if (provider is LedsOnCommand ledsOnCommand)
            {
                // The LED state is the last 30 characters of the payload, so the payload must be
                // at least that long; any leading command text is dropped.
                CurrentLedState = ledsOnCommand.Payload.Substring(ledsOnCommand.Payload.Length - LEDS_ALL_OFF_STRING.Length, LEDS_ALL_OFF_STRING.Length);
                ProcessMockCommand(provider, $"{ledsOnCommand.Payload}-OK");
                return;
            }
            else if (provider is GetStatusCalCommand getStatusCalCommand)
            {
                // One summary for all axes: -CI if any axis needs calibration, -CC otherwise.
                string calCodeString = IsAnyCalibrationNeeded() ? "-CI" : "-CC";
                ProcessMockCommand(provider, "RCS" + calCodeString);
                return;
            }
            else if (provider is LedFlashRateCommand ledFlashRateCommand)
            {
                LedFlashRate = ledFlashRateCommand.FlashRate;
                ProcessMockCommand(provider, $"{ledFlashRateCommand.Payload}-OK");
                return;
            }
            else if (provider is TestCommand testCommand)
            {
                Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    string stackOrColPayload;
                    bool needCal;
                    // Only Stacks and Columns can be tested. They use the same L and S1 prefixes
                    // as the status-all reply, with c0 while that axis needs calibration.
                    switch (testCommand.Mode)
                    {
                        case TestCommand.TestModes.Stacks:
                            stackOrColPayload = "L";
                            needCal = StacksNeedCal;
                            break;
                        case TestCommand.TestModes.Columns:
                            stackOrColPayload = "S1";
                            needCal = ColumnsNeedCal;
                            break;
                        default:
                            throw new NotImplementedException(testCommand.Mode.ToString());
                    }

                    Thread.Sleep(10);
                    ProcessResponse(provider, $"{testCommand.Payload}-OK");

                    ProcessResponse(provider, $"{stackOrColPayload} c{(needCal ? 0 : 1)}d-1");
                    if (SimulateMotorStall)
                    {
                        // A stall adds one extra reply; the delay and MC follow as usual and no
                        // flags change.
                        ProcessResponse(provider, $"{testCommand.Payload}TU s8-0254c0e-<5d1");
                    }

                    Thread.Sleep(SimulateMoveCommandsDelaySeconds * 1000);

                    ProcessResponse(provider, $"-MC");
                    MockCommandDone();

                    return;
                });

                return;
            }
            else if (provider is SetPlatterLockCommand setPlatterLockCommand)
            {
                // Only the lock flag changes here, and the next simulated fetch sets it locked
                // again.
                PlatterIsLocked = setPlatterLockCommand.IsLocking;

                ProcessMockCommand(provider, $"{setPlatterLockCommand.Payload}-OK");
                return;
            }
            else
            {
                // Unrecognized providers get no reply and are finished at once, so the queue keeps
                // moving.
                MockCommandDone();

                return;
            }

            // Clears the flag, finishes the provider and starts the next queued command, all while
            // still holding the lock. Monitor locks are re-entrant, so the nested
            // SendCommandToDevice takes the lock again on this thread and marks itself active
            // before another thread can get in. The synchronous part of that next command,
            // including its logging and dispatch, runs on this thread.
            void MockCommandDone()
            {
                lock (mCommandActiveLock)
                {
                    mCommandIsActive = false;
                    provider.Finished();

                    if (mCommandQueue.Count != 0)
                    {
                        SendCommandToDevice(mCommandQueue.Dequeue());
                    }
                }
                // CanExecute states are refreshed outside the lock, after the next command, if
                // any, has been started.
                mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
            }

            // Used for single-reply commands: waits 10 ms on a background task, delivers the
            // message and then frees the queue.
            void ProcessMockCommand(IGenericCommandProvider<HardwareCommands> target, string message)
            {
                Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    // Give UI time to update before response is handled which can clear an updated status etc..
                    Thread.Sleep(10);

                    ProcessResponse(target, message);
                    MockCommandDone();
                });
            }
        }

        /// <summary>
        /// Returns this only once initialization has succeeded, and null before that; assigning the
        /// property always throws.
        /// </summary>
        public IRotaryTambourController RotaryControlInterface { get => SuccessfulInit ? this : null; set => throw new NotSupportedException(); }
        public OpenAndCloseDoorMonitor DoorController { get; set; }
        public IWebCameraProvider WebCameraInterface { get; set; }

        /// <summary>
        /// Explicit implementation that forwards to the inherited DeviceId.
        /// </summary>
        int IHardwareCommandExecuter.DeviceId => DeviceId;

        /// <summary>
        /// Replies are encoded as ASCII bytes, so any non-ASCII character would reach the provider
        /// as a question mark.
        /// </summary>
        static void ProcessResponse(IGenericCommandProvider<HardwareCommands> target, string message)
        {
            target.ProcessResponse(Encoding.ASCII.GetBytes(message));
        }
    }
}
