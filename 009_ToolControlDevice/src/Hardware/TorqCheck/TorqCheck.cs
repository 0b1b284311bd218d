/*
 * Drives a TorqCheck device, real or emulated, through the inherited command executor.
 * Construction logs the version, model and serial, then starts a loop that sends a status command,
 * passes each result to the AutoSelector and CurrentStatusUpdated, and polls again 100 ms later.
 * Incoming data is treated as a live reading, a reply to the active command, or unexpected data. A
 * reply that needs an unlock runs the hello/unlock handshake and resends the command. Mode and
 * target changes are queued as selectors, and LoadTargets writes the target slots one after
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.TorqCheck {
    public class TorqCheck : AbstractHardwareCommandExecutor {
        private readonly AutoSelector mAutoSelector;
        private SimulatorWindow mSimulatorWindow;

        private TorqCheck(IDeviceInfo info, IHardwareInterface hwInterface) : 
            base(hwInterface, "TorqCheck", 2, 0, true) {
            // With the emulator, also opens its simulator window, built inside the error-handler
            // factory call.
            if (hwInterface is HardwareInterfaceMOCK mockHw) {
                info.ErrorHandlerFactory.Invoke(() => {
                    mSimulatorWindow = new SimulatorWindow(mockHw);
                    mSimulatorWindow.Show();
                }, ToolControlSystem.Enums.ConditionLocations.TORQUE_SIMULATOR_FACTORY);
            }

            // Created before polling starts so that the first status callbacks already reach it.
            mAutoSelector = new AutoSelector(this);

            LogInfo();
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(this.StartStatusMonitor);
        }

        public override void Dispose() {
            // Clearing the flag ends polling: the next status callback still reschedules, but
            // MonitorCurrentStatus then sends nothing.
            IsMonitoringStatus = false;

            if (mSimulatorWindow != null) {
                // The window is closed on the UI thread, and any error from closing it is logged,
                // not thrown.
                ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() => {
                    try {
                        mSimulatorWindow?.Close();
                        mSimulatorWindow = null;
                    } catch (Exception e) {
                        Log.Write(e);
                    }
                });
            }

            base.Dispose();
        }

        public static TorqCheck Create(IDeviceInfo info, int comPort) {
            var isEmulator = false;

            // Asks only when the hardware layer reports simulated hardware or a debugger is
            // attached; otherwise the real interface is used, for example "COM3" for comPort 3.
            if ((info.HardwareLayer?.IsSimulatedHardware ?? false) || System.Diagnostics.Debugger.IsAttached) {
                using (var resetEvent = new ManualResetEvent(false)) {
                    var overlay = new DialogOverlayVM(
                        "Use TorqCheck emulator?", 
                        info, 
                        ans => {
                            isEmulator = ans;
                            resetEvent.Set();
                        }, 
                        "Emulator", 
                        "Real Hardware"
                    );
                    overlay.Launch();
                    // Blocks the calling thread until the dialog answer sets the event; true
                    // selects the emulator.
                    resetEvent.WaitOne();
                }
            }

            return new TorqCheck(info, isEmulator ? new HardwareInterfaceMOCK(info) : new HardwareInterface($"COM{comPort}"));
        }

        public event Action<string> UnexpectedData;
        public event Action<string> Reading;

        #region AbstractHardwareCommandExecutor
        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload) {
            var str = Encoding.ASCII.GetString(payload).Replace("\0", "");

            // Data starting with two spaces, or with a newline and two spaces, is a live reading:
            // it goes to Reading and is not matched to the active command.
            if (str.StartsWith("  ") || str.StartsWith("\n  ")) {
                Reading?.Invoke(str);
                Log.Write("READING: " + str);

                return;
            }

            // Anything that is not a BaseCommand, including no match at all, is reported as
            // unexpected data with a "!" prefix.
            IGenericCommandProvider<HardwareCommands> activeCommand = ProcessResponse(payload, false);
            if (activeCommand is BaseCommand baseCmd) {
                // Unlock the port...
                if (baseCmd.NeedsUnlock) {
                    // After the handshake, the same command is resent whatever the handshake's
                    // result.
                    Unlock((result, response) => {
                        SendCommandToDevice(activeCommand);
                    });

                    return;
                }

                // Status polls are left out here so the 100 ms loop does not fill the log.
                if (!(activeCommand is CurrentStatusCommand)) {
                    Log.Write($"{Encoding.ASCII.GetString(activeCommand.GetCommandPayload())}: {str}");
                }
            } else {
                UnexpectedData?.Invoke("!" + str);
                Log.Write(Log.Type.Error, "UNEXPECTED DATA: " + str);
            }
        }
        #endregion AbstractHardwareCommandExecutor

        #region Status Monitoring
        public void StartStatusMonitor() {
            // The flag keeps a second call from starting a parallel poll loop while one is
            // running.
            if (!IsMonitoringStatus) {
                IsMonitoringStatus = true;
                MonitorCurrentStatus();
            }
        }

        public void StopStatusMonitor() {
            IsMonitoringStatus = false;
        }

        public bool IsMonitoringStatus { get; private set; }

        public event Action<CurrentStatus> CurrentStatusUpdated;

        private void MonitorCurrentStatus() {
            if (IsMonitoringStatus) {
                SendCommandToDevice(
                    new CurrentStatusCommand((result, status) => {
                        try {
                            mAutoSelector?.OnCurrentStatusUpdate(status);
                            CurrentStatusUpdated?.Invoke(status);
                        } catch (Exception e) {
                            Log.Write(e);
                        } finally {
                            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
                                Thread.Sleep(100);
                                MonitorCurrentStatus();
                            });
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Each command is sent from the previous one's callback, so version, model and serial are
        /// gathered in order; a null reply is logged as the result name, and tabs, newlines,
        /// carriage returns and nulls are stripped from the single log line.
        /// </summary>
        private void LogInfo() {
            StringBuilder info = new StringBuilder();
            SendCommandToDevice(new VersionCommand((result, response) => {
                info.Append("Ver="+(response ?? result.ToString()) + ";");
                SendCommandToDevice(new ReturnModelCommand((modelResult, model) => {
                    info.Append("Model=" + (model ?? modelResult.ToString()) + ";");
                    SendCommandToDevice(new ReturnSerialNumberCommand((serialResult, serial) => {
                        info.Append("Serial=" + (serial ?? serialResult.ToString()) + ";");
                        Log.Write(Regex.Replace(info.ToString(), @"\t|\n|\r|\0", ""));
                    }));
                }));
            }));
        }

        /// <summary>
        /// The hello reply is passed to CommUnlockCommand; a failed hello goes straight to the
        /// callback, and no unlock is sent.
        /// </summary>
        private void Unlock(Action<CommandResults, string> resultCallback) {
            Log.Write("UNLOCKING... (step 1 of 2)");
            
            SendCommandToDevice(new BaseCommand("hello", 2000, (result, response) => {
                if (result != CommandResults.Success) {
                    resultCallback?.Invoke(result, response);
                    return;
                }

                Log.Write("UNLOCKING... (step 2 of 2)");
                SendCommandToDevice(new CommUnlockCommand(response, resultCallback));
            }));
        }
        #endregion Status Monitoring

        #region Commanding
        public void SetMode(Modes mode, Action<CommandResults, string> callback) {
            // Queues a ModeSelector in the AutoSelector, which receives every status update from
            // the poll loop.
            mAutoSelector.AddSelector(new ModeSelector(mode, callback));
        }

        public void SetTarget(int target, Action<CommandResults, string> callback) {
            mAutoSelector.AddSelector(new TargetSelector(target, callback));
        }

        public void LoadTargets(List<Target> targets, Action<int, string> callback) {
            var targetNum = 0;
            Action<CommandResults, string> configureNextTarget = null;

            // The first call, with target 0, reports nothing and sends target 1; each later reply
            // reports (number, response), or the failed result plus a newline, then sends the
            // next, so targets 1 to 14 are written before (-1, "") ends the chain; a failure does
            // not stop it.
            configureNextTarget = (result, response) => {
                if (result != CommandResults.Success) {
                    callback?.Invoke(targetNum, $"{result}{Environment.NewLine}");
                } else if (targetNum != 0) {
                    callback?.Invoke(targetNum, response);
                }

                targetNum++;

                if (targetNum < 15) {
                    var target = targets?.FirstOrDefault(t => t.TargetNumberOneIdx == targetNum);
                    // A missing target is sent as zero torque in N_m, which the emulator treats as
                    // deleting that slot.
                    SendCommandToDevice(new ConfigTargetCommand(target ?? new Target(targetNum, Units.N_m, 0m, 1), configureNextTarget));
                    return;
                }

                callback?.Invoke(-1, string.Empty);
            };

            configureNextTarget(CommandResults.Success, string.Empty);
        }
        #endregion Commanding
    }
}
