/*
 * Provides a bench-test view model for the portal control board: buttons unlock the door, write
 * text to the LCD, request switch states and toggle automatic polling, and outcomes are appended
 * to the Results text. The constructor wraps each action in an AdvancedCommand that is always
 * executable and reports exceptions through the device's error handler as a display overlay, then
 * hooks the numpad, switch-state and user scan events. Dispose is to be called when the screen
 * closes; it unhooks those handlers, turns off webcam debug images and turns auto-polling back on.
 * Board commands go through the door control interface and report back through
 * StandardCommandCompleteCallback, which records only failures.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using System.Windows.Input;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public class PortalCbiDiagnosticsVM : NotifyPropertyChangedBase
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly PortalHardware mPortalHardware;

        private string mResults;
        private bool mEchoHide;
        /// <summary>
        /// By default the LCD command clears the display and enables the numpad, with echo hiding
        /// off.
        /// </summary>
        private bool mClearDisplay = true;
        private bool mEnableNumPad = true;
        private string mLcdText = "";
        private string mSwitchStates = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public PortalCbiDiagnosticsVM(IDeviceInfo deviceInfo, PortalHardware portalHardware)
        {
            mDeviceInfo = deviceInfo;
            mPortalHardware = portalHardware;

            // Each command gets its own ConditionLocation, so a failure overlay identifies which
            // action failed.
            UnlockDoorCommand = new AdvancedCommand(
                mDeviceInfo.ErrorHandlerFactory, 
                ConditionLocations.UnlockDoorCommandFailed,
                HandlerType.DisplayOverlay, 
                true)
            {
                ExecuteDelegate = (x) => { UnlockDoorCommandExecute(); }, 
                CanExecuteDelegate = x => true // Is executable
            };

            SetLcdTextCommand = new AdvancedCommand(
                mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.SetLcdTextCommandFailed,
                HandlerType.DisplayOverlay,
                true)
            {
                ExecuteDelegate = (x) => { SetLcdTextCommandExecute(); },
                CanExecuteDelegate = x => true // Is executable
            };

            PollSwitchesCommand = new AdvancedCommand(
                mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.ControllerBoardCommandFailed,
                HandlerType.DisplayOverlay,
                true)
            {
                ExecuteDelegate = (x) => { PollSwitchesCommandExecute(); },
                CanExecuteDelegate = x => true // Is executable
            };

            // Clears only the text log; no hardware is touched.
            ClearResultsCommand = new AdvancedCommand(
                mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.TestFailed,
                HandlerType.DisplayOverlay,
                true)
            {
                ExecuteDelegate = (x) => { Results = string.Empty; },
                CanExecuteDelegate = x => true // Is executable
            };

            // Toggles through AutoPollEnabled, which writes straight to the hardware setting.
            ToggleAutoPollCommand = new AdvancedCommand(
                mDeviceInfo.ErrorHandlerFactory,
                ConditionLocations.AutoPollModeFailed,
                HandlerType.DisplayOverlay,
                true)
            {
                ExecuteDelegate = (x) => { AutoPollEnabled = !AutoPollEnabled; },
                CanExecuteDelegate = x => true // Is executable
            };

            // Handlers are attached only for interfaces that exist; Dispose checks the same
            // interfaces before detaching.
            if (mPortalHardware != null)
            {
                if (mPortalHardware.HardwareLayer.NumPadInputInterface != null)
                {
                    mPortalHardware.HardwareLayer.NumPadInputInterface.NumPadInputEvent += OnControlBoardNumPadDataReported;
                }

                if (mPortalHardware.HardwareLayer.SwitchReadInterface != null)
                {
                    mPortalHardware.HardwareLayer.SwitchReadInterface.SwitchStatesReportedEvent += OnSwitchStatesReported;
                }
            }

            // Shown when the screen opens, so missing door control is visible before any button is
            // pressed; each door command repeats the note.
            if (mPortalHardware?.HardwareLayer?.DoorControlInterface == null)
            {
                Results += "Door control interface not available\n";
            }

            // Scans arrive on a background thread; the handler appends them to Results.
            mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent, ThreadOption.BackgroundThread, true);
        }

        /// Called to unhook the data received event
        public void Dispose()
        {
            if (mPortalHardware != null)
            {
                if (mPortalHardware.HardwareLayer.NumPadInputInterface != null)
                {
                    mPortalHardware.HardwareLayer.NumPadInputInterface.NumPadInputEvent -= OnControlBoardNumPadDataReported;
                }

                if (mPortalHardware.HardwareLayer.SwitchReadInterface != null)
                {
                    mPortalHardware.HardwareLayer.SwitchReadInterface.SwitchStatesReportedEvent -= OnSwitchStatesReported;
                }


                if (mPortalHardware.HardwareLayer.WebCameraInterface != null)
                {
                    mPortalHardware.HardwareLayer.WebCameraInterface.DebugImageOutEnabled = false;
                }

                // Auto-polling is enabled on close whatever the toggle showed, so leaving the
                // screen with polling off does not keep it off.
                mPortalHardware.AutoPollControlBoardIsEnabled = true;
            }

            mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);
        }

        // *****************************
        // R3 355185 Scaffolding. Start.
        // *****************************

        private void OnUserScanReceivedEvent(UserScanData scan)
        {
            // Each scan adds one line of value, the localized From, the raw ScanSource enum name
            // and the source id, and the same line goes to the log.
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.OnBarCodeReceivedFailed,
                mDeviceInfo, () =>
                {

                    // Add data to diagnostic screen list.
                    var inputDevice = $"{scan.ScanValue} {GUIStrings.From} {scan.ScanSource} ({scan.SourceId})\n";
                    // Results is one growing string; every append goes through the setter so the
                    // view refreshes.
                    Results += inputDevice;

                    // Write data to the log.
                    Log.Write(inputDevice);
                }, null);
        }

        private void OnSwitchStatesReported(PortalSwitchStates state)
        {
            // A report with the door open and the beam not broken shows "Door:OPEN Beam:Ok".
            SwitchStates = $"Door:{(state.FrontDoorSwitchIsOpen ? "OPEN" : "CLOSED")} Beam:{(state.LightBeamSwitchIsBroken ? "Blocked" : "Ok")}";
        }

        // *****************************
        // R3 355185 Scaffolding. End.
        // *****************************

        // ************************************************
        // Results. Start.
        // ************************************************

        private void OnControlBoardNumPadDataReported(string data)
        {
            // Numpad data from the board is added one report per line.
            Results += data + "\n";
        }

        public ICommand ClearResultsCommand { get; }

        public string Results
        {
            get { return mResults; }
            set
            {
                mResults = value;
                OnPropertyChanged("Results");
            }
        }

        // ************************************************
        // Results. End.
        // ************************************************

        // ************************************************
        // Poll Switches. Start.
        // ************************************************
        public ICommand PollSwitchesCommand { get; }

        private void PollSwitchesCommandExecute()
        {
            // The completion callback records only failures; the SwitchStates text is set by
            // OnSwitchStatesReported.
            if (mPortalHardware?.HardwareLayer?.DoorControlInterface != null)
            {
                mPortalHardware.HardwareLayer.DoorControlInterface.SendCommandToDevice(
                    new GetSwitchStatesCommand(StandardCommandCompleteCallback));
            }
            else
            {
                Log.Write("Door control interface not available");
                Results += "Door control interface not available\n";
            }
        }

        // ************************************************
        // Poll Switches. End.
        // ************************************************

        // ************************************************
        // Set LCD Text. Start.
        // ************************************************
        public ICommand SetLcdTextCommand { get; }

        private void SetLcdTextCommandExecute()
        {
            if (mPortalHardware?.HardwareLayer?.DoorControlInterface != null)
            {
                // The text and three options are read when the button is pressed, so edits take
                // effect only on the next send.
                mPortalHardware.HardwareLayer.DoorControlInterface.
                    SendCommandToDevice(new SetLcdTextCommand(
                                LcdText,
                                ClearDisplay,
                                EnableNumPad,
                                EchoHide,
                                StandardCommandCompleteCallback));
            }
            else
            {
                Log.Write("Door control interface not available");
                Results += "Door control interface not available\n";
            }
        }

        public bool ClearDisplay
        {
            get
            {
                return mClearDisplay;
            }

            set
            {
                mClearDisplay = value;
                OnPropertyChanged("ClearDisplay");
            }
        }

        public bool EnableNumPad
        {
            get
            {
                return mEnableNumPad;
            }

            set
            {
                mEnableNumPad = value;
                OnPropertyChanged("EnableNumPad");
            }
        }

        public bool EchoHide
        {
            get
            {
                return mEchoHide;
            }

            set
            {
                mEchoHide = value;
                OnPropertyChanged("EchoHide");
            }
        }

        public string LcdText
        {
            get { return mLcdText; }
            set
            {
                mLcdText = value;
                OnPropertyChanged("LcdText");
            }
        }
        // ************************************************
        // Set LCD Text. End.
        // ************************************************

        // ************************************************
        // Auto Polling.
        // ************************************************

        public ICommand ToggleAutoPollCommand { get; }

        public bool AutoPollEnabled
        {
            get
            {
                // Reads false without hardware; the setter notifies even then, so the toggle's
                // binding refreshes.
                return mPortalHardware?.AutoPollControlBoardIsEnabled ?? false;
            }

            set
            {
                if (mPortalHardware != null)
                {
                    mPortalHardware.AutoPollControlBoardIsEnabled = value;
                }

                OnPropertyChanged("AutoPollEnabled");
            }
        }

        // ************************************************
        // Unlock door. Start.
        // ************************************************
        public ICommand UnlockDoorCommand { get; }

        /// <summary>
        /// Sends the door unlock command when door control exists; otherwise notes the missing
        /// interface in the log and Results.
        /// </summary>
        private void UnlockDoorCommandExecute()
        {
            if (mPortalHardware?.HardwareLayer?.DoorControlInterface != null)
            {
                mPortalHardware.HardwareLayer.DoorControlInterface.
                    SendCommandToDevice(new OpenDoorLockCommand(StandardCommandCompleteCallback));
            }
            else
            {
                Log.Write("Door control interface not available");
                Results += "Door control interface not available\n";
            }
        }
        // ************************************************
        // Unlock Door. End.
        // ************************************************

        private void StandardCommandCompleteCallback(ConditionInfo result)
        {
            // Success adds nothing; a failure appends the condition's DevInfo text on its own
            // line.
            if (result.Condition != ConditionCodes.Success)
            {
                Results += result.DevInfo() + "\n";
            }
        }

        // Switch Polling
        public string SwitchStates
        {
            get { return mSwitchStates; }
            set
            {
                mSwitchStates = value;
                OnPropertyChanged("SwitchStates");
            }
        }
    }
}
