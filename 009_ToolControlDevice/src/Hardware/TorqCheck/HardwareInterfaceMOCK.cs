/*
 * Emulates a TorqCheck device behind IHardwareInterface, so the program can run without a serial
 * port. CommandSend decodes each ASCII command and chooses a canned reply by its prefix. It
 * updates the emulated mode, units and target list for the button and target commands, logs the
 * exchange into Results, and raises MessageReceived from a background task. The simulator window
 * edits the same bound properties, and the "#1" status reply reads them back.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    public class HardwareInterfaceMOCK : NotifyPropertyChangedBase, IHardwareInterface {
        public string TorqueResult { get; set; } = "0";
        public string CurrentTorque { get; set; } = "0";
        public string Result { get; set; } = "";
        public Modes Mode { get; set; } = Modes.Click;

        /// <summary>
        /// Emulated target list, kept sorted by one-based target number; the btarget step and the
        /// constructor's initial selection both depend on that order.
        /// </summary>
        private List<Target> mTargetList = new List<Target> {
            new Target(1,  Units.in_lb, 250,            3  ),
            new Target(16, Units.N_m,   999999m,        0  )
        };

        /// <summary>
        /// Makes the first list entry the current target by copying its number, torque and units
        /// into the status fields.
        /// </summary>
        public HardwareInterfaceMOCK(IDeviceInfo deviceInfo) {
            TargetNum = mTargetList[0].TargetNumberOneIdx;
            TargetValue = mTargetList[0].TorqueValue.ToString();
            Units = mTargetList[0].Units;

            ClearResultsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.HWMOCK_CLEAR_RESULTS, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = (object x) => true,
                ExecuteDelegate = (x) => {
                    Results = string.Empty;
                }
            };
        }

        #region IHardwareInterface
        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        /// <summary>
        /// Every branch assigns a reply, so each command is answered; only commands starting with
        /// "#1" can be left out of the log, when LogStatusCommunication is false.
        /// </summary>
        public void CommandSend(HardwareCommands command, byte[] data) {
            var str = Encoding.ASCII.GetString(data);
            var stat = true;
            string response = null;

            if (str.StartsWith("#1")) {
                // CSTATUS command
                stat = LogStatusCommunication;
                response = GetCurrentStatusResponse();
            } else if (str.StartsWith("ver")) {
                response = "TorqCheck Emulator";
            } else if (str.StartsWith("rmodel")) {
                response = "TCEMULATOR";
            }  else if (str.StartsWith("rserial")) {
                response = "E12345";
            } else {
                // Assume OK for everything else....
                response = "OK";

                if (str.StartsWith("ctarget")) {
                    // Expects "ctarget=number:torque:units:fourth", with the fourth field passed
                    // as Target's last argument; "ctarget=2:100:1:3" drops any target 2 and, since
                    // 100 > 0, adds Target(2, (Units)1, 100, 3).
                    var parts = str.Split('=')[1].Split(':');
                    int targetNum = int.Parse(parts[0]);
                    List<Target> newTargets = mTargetList.Where(t => !(t.TargetNumberOneIdx == targetNum)).ToList();
                    decimal torqueVal = decimal.Parse(parts[1]);

                    // ctarget with a 0 torque value means delete the target...
                    if (torqueVal > 0) newTargets.Add(new Target(targetNum, (Units)int.Parse(parts[2]), torqueVal, int.Parse(parts[3])));
                    mTargetList = newTargets.OrderBy(t => t.TargetNumberOneIdx).ToList();

                    OnPropertyChanged("Targets");

                    // Refreshes the shown torque and units only when the edited target is the
                    // current one; if it was just deleted, UpdateCurrentTarget finds nothing and
                    // the old values stay.
                    if (TargetNum == targetNum) {
                        UpdateCurrentTarget(targetNum);
                    }
                } else if (str.StartsWith("bmode")) {
                    // Steps to the next enum value, falling back to Modes.Track once it passes the
                    // last defined value.
                    Modes nextMode = Mode + 1;
                    if (Enum.IsDefined(typeof(Modes), nextMode)) Mode = nextMode;
                    else Mode = Modes.Track;

                    OnPropertyChanged("Mode");
                } else if (str.StartsWith("bunits")) {
                    // Steps units the same way, falling back to N_m; the stored target's units are
                    // not changed.
                    var nextUnits = Units + 1;
                    if (Enum.IsDefined(typeof(Units), nextUnits)) Units = nextUnits;
                    else Units = Units.N_m;

                    OnPropertyChanged("Units");
                } else if (str.StartsWith("btarget")) {
                    // Picks the next higher target number, wrapping to the first entry; with
                    // targets 1 and 16 and TargetNum 16, none is higher, so target 1 is selected.
                    var next = mTargetList.FirstOrDefault(t => t.TargetNumberOneIdx > TargetNum);

                    if (next != null) UpdateCurrentTarget(next.TargetNumberOneIdx);
                    else UpdateCurrentTarget(mTargetList[0].TargetNumberOneIdx);
                }
            }

            if (stat) ResultsAddCommand(str, response);

            if (response != null) {
                // Delivered after 50 ms on a background task, so the reply arrives separately from
                // the CommandSend call, with CRLF appended.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
                    System.Threading.Thread.Sleep(50);
                    MessageReceived?.Invoke(HardwareCommands.TorqCheckRead, Encoding.ASCII.GetBytes(response + "\r\n"));
                });
            }
        }

        public void Dispose() { }
        #endregion IHardwareInterface

        /// <summary>
        /// Comma-separated status line: the target number is sent zero-based, so TargetNum 1
        /// appears as 0, and Click is sent as 1 or 0, followed by a constant 1.
        /// </summary>
        private string GetCurrentStatusResponse() {
            return $"#1,{TorqueResult}, {CurrentTorque}, {Result}, {TargetValue}, {(Click ? "1" : "0")}, 1, {(int)Units}, {TargetNum-1}, {(int)Mode}  \r\n";
        }

        public string TargetValue { get; set; }
        public bool Click { get; set; }
        public Units Units { get; set; }
        public int TargetNum { get; set; }

        /// <summary>
        /// Ignores numbers not in the list; otherwise copies that target's torque and units and
        /// raises a change notification for each field.
        /// </summary>
        private void UpdateCurrentTarget(int targetNum) {
            var newTargetStatus = mTargetList.FirstOrDefault(t => t.TargetNumberOneIdx == targetNum);

            if (newTargetStatus != null) {
                TargetNum = targetNum;
                OnPropertyChanged("TargetNum");

                TargetValue = newTargetStatus.TorqueValue.ToString();
                OnPropertyChanged("TargetValue");

                Units = newTargetStatus.Units;
                OnPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Serialized target list with a line break after each "},", for display; assignments are
        /// ignored.
        /// </summary>
        public string Targets {
            get {
                var joinDelim = "},\n";
                return TargetSerializer.SerializeToString(mTargetList).Replace("},", joinDelim);
            }
            set { }
        }

        public ICommand ClearResultsCommand { get; }

        private string mResults;
        public string Results {
            get { return mResults; }
            set {
                mResults = value;
                OnPropertyChanged("Results");
            }
        }

        /// <summary>
        /// Appends a UTC timestamp header, the command and, when present, the reply; each += raises
        /// a Results notification.
        /// </summary>
        private void ResultsAddCommand(string command, string response) {
            Results += $"↓↓↓ {DateTime.UtcNow} UTC ↓↓↓\n";
            Results += $"> {command}\n";
            if (response != null) Results += $"{response}\n";
        }

        public bool LogStatusCommunication { get; set; }
    }
}
