/*
 * Runs a diagnostics overlay for a locker hub. The user picks a latch address (typed, clicked in
 * the locker view, or all) and sends door-control commands. Each command's payload, response time
 * and result are appended to the Results text. Commands go to the hardware layer's door control
 * interface, or to a fallback interface that Activate creates. SendCommand and
 * CommandCompleteCallback let only one user command run at a time, using a lock and the
 * CommandActive flag. A separate auto-poll loop first discovers installed latch numbers, then
 * queries door open status and paints open doors. OnFinished undoes what the constructor changes,
 * then invokes the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;
using static GuiShared.Events;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    /// <summary>
    /// Implements IDataErrorInfo so that a binding on AddressTargetManualEntry can show a range
    /// hint when the typed address is rejected.
    /// </summary>
    public class LockerHubDiagnosticsVM : AbstractStandardDeviceOverlayVM, IDataErrorInfo
    {
        #region Addressing Properties

        /// <summary>
        /// The default target is 12. The constructor copies this value into the manual-entry text,
        /// so the typed text and the target start out the same.
        /// </summary>
        private int mIndividualAddressTarget = 12;
        /// <summary>
        /// When true, commands aimed at "all" use mLastReportedLatchNumbers or a broadcast flag
        /// instead of mIndividualAddressTarget.
        /// </summary>
        private bool mTargetAllAddresses;
        private string mAddressTargetManualEntry;
        private string mAddressTargetDisplay;

        public bool TargetAllAddresses
        {
            get
            {
                return mTargetAllAddresses;
            }

            // Refreshes the display and selection, then raises change notices for the two derived
            // flags that read TargetAllAddresses.
            set
            {
                mTargetAllAddresses = value;
                UpdateAddressTargetAndSelectedUiElementDisplay();
                OnPropertyChanged(nameof(TargetAllAddresses));
                OnPropertyChanged(nameof(ShowNeedsDiscoverCommandForOpenDoor));
                OnPropertyChanged(nameof(ShowUnassignedLatchDisablesDoorOpen));
            }
        }

        public string AddressTargetManualEntry
        {
            get
            {
                return mAddressTargetManualEntry;
            }
            
            // The typed text is always stored, so the user's input stays visible. The target
            // changes only when the text parses and ValidateLatchAddress accepts it. For example,
            // "12a" leaves the target as it was.
            set
            {
                mAddressTargetManualEntry = value;

                if (ValidateAddressTargetManualEntry(value, out int target))
                {
                    IndividualAddressTarget = target;
                }

                OnPropertyChanged(nameof(AddressTargetManualEntry));
            }
        }

        public string AddressTargetDisplay
        {
            get
            {
                return mAddressTargetDisplay;
            }

            set
            {
                mAddressTargetDisplay = value; 
                OnPropertyChanged(nameof(AddressTargetDisplay));
            }
        }

        public int IndividualAddressTarget
        {
            get
            {
                return mIndividualAddressTarget; 
            }
            
            // Does not rewrite AddressTargetManualEntry. OnLockerVMDoorSelectedEvent updates the
            // text and the target together by writing their backing fields.
            set
            {
                mIndividualAddressTarget = value;
                UpdateAddressTargetAndSelectedUiElementDisplay();
                OnPropertyChanged(nameof(IndividualAddressTarget));
                OnPropertyChanged(nameof(ShowUnassignedLatchDisablesDoorOpen));
            }
        }
        #endregion

        #region LedState Properties

        /// <summary>
        /// The state is applied only to the bulb chosen by LedBulbTarget. SetLedStateCommandExecute
        /// sends NoChange to the other bulb.
        /// </summary>
        private LedStatesDralaNix mLedTargetState = LedStatesDralaNix.Off;
        public LedStatesDralaNix LedTargetState
        {
            get
            {
                return mLedTargetState;
            }

            set
            {
                mLedTargetState = value;
                OnPropertyChanged(nameof(LedTargetState));
            }
        }

        /// <summary>
        /// Filled once in the constructor from every LedStatesDralaNix value except NoChange.
        /// </summary>
        public List<LedStatesDralaNix> AvailableLedTargetStates { get; } 

        /// <summary>
        /// Holds 1 or 2. ToggleLedBulbTargetCommandExecute flips between the two, and
        /// SetLedStateCommandExecute maps each value to one bulb argument.
        /// </summary>
        private int mLedBulbTarget = 1;
        public int LedBulbTarget
        {
            get
            {
                return mLedBulbTarget;
            }

            set
            {
                mLedBulbTarget = value;
                OnPropertyChanged(nameof(LedBulbTarget));
            }
        }
        #endregion

        #region Misc Properties

        /// <summary>
        /// Set to true in this class only after the confirmation dialog is answered yes. It gates
        /// CanExecute of the address, IP and DHCP commands.
        /// </summary>
        private bool mAdvancedCommandsEnabled = false;
        public bool AdvancedCommandsEnabled
        {
            get
            {
                return mAdvancedCommandsEnabled;
            }

            set
            {
                mAdvancedCommandsEnabled = value;
                OnPropertyChanged(nameof(AdvancedCommandsEnabled));
            }
        }

        private bool mHasDropChuteInterface = false;
        public bool HasDropChuteInterface
        {
            get
            {
                return mHasDropChuteInterface;
            }

            set
            {
                mHasDropChuteInterface = value;
                OnPropertyChanged(nameof(HasDropChuteInterface));
            }
        }

        /// <summary>
        /// SendCommand and CommandCompleteCallback write the backing field under
        /// mCommandLockObject, so no change notice comes from them.
        /// ThreadHelper.RefreshCommandCanExecute re-queries the command states after each
        /// completion.
        /// </summary>
        private bool mCommandActive = false;
        public bool CommandActive
        {
            get
            {
                return mCommandActive;
            }

            set
            {
                mCommandActive = value;
                OnPropertyChanged(nameof(CommandActive));
            }
        }

        /// <summary>
        /// Grows by appending. Only ClearResultsCommand resets it to empty.
        /// </summary>
        private string mResults = "";
        public string Results
        {
            get
            {
                return mResults;
            }

            set
            {
                mResults = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        private bool mOverrideCommandTimeout = false;
        public bool OverrideCommandTimeout
        {
            get
            {
                return mOverrideCommandTimeout;
            }

            set
            {
                mOverrideCommandTimeout = value;
                OnPropertyChanged(nameof(OverrideCommandTimeout));
            }
        }

        /// <summary>
        /// Copied into command.TimeoutMillisecs by SendCommand, but only while
        /// OverrideCommandTimeout is true. Auto-poll commands do not pass through SendCommand, so
        /// the override does not affect them.
        /// </summary>
        private int mOverrideTimeoutMSecs = 2000;
        public int OverrideTimeoutMSecs
        {
            get
            {
                return mOverrideTimeoutMSecs;
            }

            set
            {
                mOverrideTimeoutMSecs = value;
                OnPropertyChanged(nameof(OverrideTimeoutMSecs));
            }
        }

        private bool mAutoPollEnabled = true;
        public bool AutoPollEnabled
        {
            get
            {
                return mAutoPollEnabled;
            }

            // Acts only on a real change. Turning it on starts a poll cycle at once. Turning it
            // off lets any in-flight poll finish; the next OnAutoPollCheck then returns early,
            // which ends the loop.
            set
            {
                if (mAutoPollEnabled != value)
                {
                    mAutoPollEnabled = value;

                    if (value)
                    {
                        OnAutoPollCheck();
                    }

                    OnPropertyChanged(nameof(AutoPollEnabled));
                }
            }
        }
        #endregion

        #region Commands

        public ICommand ToggleLatchTargetModeCommand { get; }
        public ICommand ToggleLedBulbTargetCommand { get; }
        public ICommand EnableAdvancedCommand { get; }
        public ICommand ClearResultsCommand { get; }
        public ICommand ToggleTimeoutOverrideCommand { get; }
        public ICommand SetLedStateCommand { get; }
        public ICommand OpenDoorCommand { get; }
        public ICommand GetFirmwareCommand { get; }
        public ICommand DiscoverLatchesCommand { get; }
        public ICommand GetOpenStatusCommand { get; }
        public ICommand ToggleDoorAutoPollCommand { get; }
        public ICommand ReleaseLockCommand { get; }
        public ICommand AddressSequenceCommand { get; }
        public ICommand AddressSetCommand { get; }
        public ICommand AddressResetCommand { get; }
        public ICommand IPResetCommand { get; }
        public ICommand DhcpResetCommand { get; }
        public ICommand GetLockStatusCommand { get; }
        public ICommand DebugModeCommand { get; }
        public ICommand GetSensorStatusCommand { get; }
        public ICommand OpenChuteCommand { get; }
        public ICommand CloseChuteCommand { get; }
        public ICommand ScanBarcodeCommand { get; }
        public ICommand ActivatePlacementGuideCommand { get; }

        #endregion

        /// <summary>
        /// The hardware monitor cast to FxLockerVM. It is null when the monitor is of another type,
        /// so every use checks for null first.
        /// </summary>
        public FxLockerVM LockerVM { get; }

        private readonly object mCommandLockObject = new object();

        /// <summary>
        /// Invoked with null as the last step of OnFinished.
        /// </summary>
        readonly Action<object> mCallback;
        private readonly ILockerHubMainHw mLockerHubHardware;
        /// <summary>
        /// Serializes changes to mAutoPollWaitingForComplete and
        /// mLastReportedLatchNumbersIsConfirmed. These are touched by OnAutoPollCheck, its result
        /// callbacks and the timer-driven re-checks.
        /// </summary>
        private readonly object mAutoPollEnableLock = new object();
        /// <summary>
        /// Fallback executor stored by the connector callback in Activate. Every executor lookup
        /// prefers the hardware layer's door control interface and uses this one only when that
        /// interface is null. OnFinished disposes it.
        /// </summary>
        private IHardwareCommandExecuter mEmergencyCbiInterface;
        /// <summary>
        /// Remembered so that OnFinished can put the locker view's selection mode back the way it
        /// was.
        /// </summary>
        private readonly bool mLockerVmInitialSelectionEnabledState;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Restarted in SendCommand and stopped in CommandCompleteCallback to measure response
        /// time. Auto-poll commands do not restart it.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();
        /// <summary>
        /// The latch numbers used by "all" commands and by auto-poll. It starts as the locker
        /// view's addressable addresses, and each successful discover replaces it with the distinct
        /// reported numbers.
        /// </summary>
        private List<int> mLastReportedLatchNumbers;
        /// <summary>
        /// Stays false until a discover succeeds. The address-changing commands set it back to
        /// false, which makes auto-poll rediscover before it polls door status again.
        /// </summary>
        private bool mLastReportedLatchNumbersIsConfirmed = false;

        /// <summary>
        /// Indicates whether the running list of latch numbers has been scanned through since the last time
        /// addressing was changed (clears to false anytime latchNumbersList is cleared, sets back to true
        /// when explicit discover command is issued and transaction completes
        /// </summary>
        public bool NoUnassignedLatchesConfirmed
        {
            get
            {
                return mNoUnassignedLatchesConfirmed;
            }

            set
            {
                mNoUnassignedLatchesConfirmed = value;
                OnPropertyChanged(nameof(NoUnassignedLatchesConfirmed));
                OnPropertyChanged(nameof(ShowNeedsDiscoverCommandForOpenDoor));
            }
        }

        /// <summary>
        /// Whether or not to "Disable"/gray open command "to all" addresses and point user to use discover command first
        /// </summary>
        public bool ShowNeedsDiscoverCommandForOpenDoor
        {
            // True only when targeting all, no discover has confirmed that there are no unassigned
            // latches, and no unassigned latch is known either. At startup, all three parts except
            // TargetAllAddresses hold, so switching to all makes this true.
            get
            {
                return !NoUnassignedLatchesConfirmed && TargetAllAddresses && !HasUnassignedLatches;
            }
        }

        /// <summary>
        /// Whether or not to "Disable"/gray open command to all addresses and let user know it will affect latches it can't open
        /// </summary>
        public bool ShowUnassignedLatchDisablesDoorOpen
        {
            // Either term alone is enough. The first term ignores TargetAllAddresses, because the
            // individual target is kept while "all" is selected.
            get
            {
                return IndividualAddressTarget == FxLockerItem.UnassignedAddress || (HasUnassignedLatches && TargetAllAddresses);
            }
        }

        public bool HasUnassignedLatches
        {
            get
            {
                return mHasUnassignedLatches;
            }

            // Also raises ShowUnassignedLatchDisablesDoorOpen, which reads this value.
            set
            {
                mHasUnassignedLatches = value;
                OnPropertyChanged(nameof(HasUnassignedLatches));
                OnPropertyChanged(nameof(ShowUnassignedLatchDisablesDoorOpen));
            }
        }

        private bool mNoUnassignedLatchesConfirmed = false;
        private bool mHasUnassignedLatches = false;
        private bool mAutoPollWaitingForComplete = false;
        /// <summary>
        /// A single frozen brush shared by every open door. Freezing makes it immutable, so WPF
        /// allows it to be used from non-UI threads.
        /// </summary>
        private readonly SolidColorBrush mDoorOpenBrush;

        /// <summary>
        /// Kicks off CBI initialization in the UI if the door control interface is not available
        /// </summary>
        public override void Activate()
        {
            // Starts auto-poll at once when the door control interface exists. Otherwise it first
            // launches a connector overlay, and the poll starts in that overlay's callback if
            // connecting succeeds.
            if (mLockerHubHardware?.HardwareLayer?.DoorControlInterface == null)
            {
                // Uses a fixed default address when any link in the setup chain is null.
                var ipAddress = mLockerHubHardware?.FxSetup?.SetupInfo?.CbiIpAddress ?? "172.17.2.50";  
                // The callback receives the new executor, or null on failure. It stores the result
                // and writes a success or failure line to Results.
                new LockerHubCbiDiagnosticsConnectorVM(ipAddress, r =>
                {
                    mEmergencyCbiInterface = r;
                    if (mEmergencyCbiInterface != null)
                    {
                        Results += $"Cbi board re-initialized at {ipAddress}\n";
                        OnAutoPollCheck();
                    }
                    else
                    {
                        Results += $"Failed to re-initialize Cbi board at {ipAddress}\n";
                    }
                }, mDeviceInfo).Launch();
            }
            else
            {
                OnAutoPollCheck();
            }

            base.Activate();
        }

        /// <summary>
        /// Logs the diagnostics start and publishes the Diagnostics operating mode first.
        /// OnFinished logs the end and publishes Normal.
        /// </summary>
        public LockerHubDiagnosticsVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, Action<object> callback) : base($"{GUIStrings.Diagnostics}: {EnumStrings.LocationTypes_LockerHub}", info)
        {
            mDeviceInfo = info;

            TestInfo = mDeviceInfo.IdAndTimeStamp();

            Log.Write("Launching locker hub diagnostics");

            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(Info.EventInfo, "LockerHub Diagnostics"));

            LockerVM = mDeviceInfo?.HardwareLayer?.HardwareMonitor as FxLockerVM;

            mCallback = callback;

            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);

            mLockerHubHardware = lockerHubHardware;

            // Lists every LED state offered to the user.
            var list = Enum.GetValues(typeof(LedStatesDralaNix)).Cast<LedStatesDralaNix>().ToList();
            list.Remove(LedStatesDralaNix.NoChange); // not a command supported by cbi
            AvailableLedTargetStates = list;

            // Only a note in Results. Activate may still provide a fallback executor that enables
            // the CBI commands.
            if (mLockerHubHardware?.HardwareLayer?.DoorControlInterface == null)
            {
                Results += "Cbi hardware not available\n";
            }

            // Evaluated once here. The chute commands check the hardware layer again in their own
            // CanExecute.
            HasDropChuteInterface = mLockerHubHardware?.HardwareLayer?.DropChuteDoorInterface != null;

            if (!HasDropChuteInterface)
            {
                Results += "Drop chute hardware not available\n";
            }

            #region Command Setup

            // Each AdvancedCommand pairs an execute delegate and a CanExecute delegate with the
            // condition location that its error handler reports. Most door commands share
            // CbiCommandCanExecute.
            SetLedStateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubSetLedCommandCatch) 
            {
                ExecuteDelegate = x => SetLedStateCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            OpenDoorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubOpenDoorCommandCatch)
            {
                ExecuteDelegate = x => OpenDoorCommandExecute(),
                CanExecuteDelegate = x => OpenDoorCommandCanExecute()
            };

            GetFirmwareCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubGetFwCommandCatch)
            {
                ExecuteDelegate = x => GetFirmwareCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            DiscoverLatchesCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubDiscoverLatchesCommandCatch)
            {
                ExecuteDelegate = x => DiscoverLatchesCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            GetOpenStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubGetOpenStatusCommandCatch)
            {
                ExecuteDelegate = x => GetOpenStatusCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            ReleaseLockCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubReleaseLockCommandCatch)
            {
                ExecuteDelegate = x => ReleaseLockCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            ToggleLatchTargetModeCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubToggleLatchTargetCommandCatch)
            {
                ExecuteDelegate = x => ToggleLatchTargetModeCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            ToggleLedBulbTargetCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubToggleLedBulbTargetCommandCatch)
            {
                ExecuteDelegate = x => ToggleLedBulbTargetCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            EnableAdvancedCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubEnableAdvancedCommand)
            {
                ExecuteDelegate = x => EnableAdvancedCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            // Address-changing and network commands also need AdvancedCommandsEnabled.
            AddressSequenceCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAddressSequenceCommandCatch)
            {
                ExecuteDelegate = x => AddressSequenceCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute() && AdvancedCommandsEnabled
            };

            // Also requires an individual target, because it writes one specific address.
            AddressSetCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAddressSetCommandCatch)
            {
                ExecuteDelegate = x => AddressSetCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute() && AdvancedCommandsEnabled && !TargetAllAddresses
            };

            AddressResetCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubAddressResetCommandCatch)
            {
                ExecuteDelegate = x => AddressResetCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute() && AdvancedCommandsEnabled
            };

            DhcpResetCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubDhcpResetCommandCatch)
            {
                ExecuteDelegate = x => DhcpResetCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute() && AdvancedCommandsEnabled
            };

            IPResetCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubPreferencesIpResetFailCatch)
            {
                ExecuteDelegate = x => IPResetCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute() && AdvancedCommandsEnabled
            };

            GetLockStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubGetLockStatusCommandCatch)
            {
                ExecuteDelegate = x => GetLockStatusCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            GetSensorStatusCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubGetSensorStatusCommandCatch)
            {
                ExecuteDelegate = x => GetSensorStatusCommandExecute(),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            // The command parameter must be a bool, because it is cast directly to choose debug on
            // or off.
            DebugModeCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubDebugModeCommandCatch) 
            {
                ExecuteDelegate = x => DebugModeCommandExecute((bool)x),
                CanExecuteDelegate = x => CbiCommandCanExecute()
            };

            ClearResultsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubClearResultsCommandCatch)
            {
                ExecuteDelegate = x => Results = string.Empty,
                CanExecuteDelegate = x => true
            };

            // A successful open sets the door state to open. A failure sets it to null (unknown),
            // and in that state both Open and Close are allowed. The Open check treats null as
            // "not open", and the Close check allows anything except false.
            OpenChuteCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubOpenChuteCommandCatch) 
            {
                ExecuteDelegate = x => 
                {
                    mLockerHubHardware.HardwareLayer.DropChuteDoorInterface.OpenChute(result =>
                    {
                        mIsChuteDoorRunning = false;
                        mIsChuteDoorOpen = result.Condition == ConditionCodes.Success ? true : (bool?)null;
                        ChuteStatus = result.Condition == ConditionCodes.Success ? "Open" : "Opening ... ERROR";
                        ThreadHelper.RefreshCommandCanExecute();
                    });

                    // The busy flag and the "Opening..." text are set after the request is issued.
                    // The completion callback clears the flag and refreshes command states.
                    mIsChuteDoorRunning = true;
                    ChuteStatus = "Opening...";
                },
                CanExecuteDelegate = x => DropChuteRunCommandCanExecute() && !mIsChuteDoorOpen.GetValueOrDefault()
            };

            // Mirrors OpenChuteCommand: success records the door as closed (false), which disables
            // Close; failure records unknown (null).
            CloseChuteCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubCloseChuteCommandCatch)
            {
                ExecuteDelegate = x =>
                {
                    mLockerHubHardware.HardwareLayer.DropChuteDoorInterface.CloseChute(result =>
                    {
                        mIsChuteDoorRunning = false;
                        mIsChuteDoorOpen = result.Condition == ConditionCodes.Success ? false : (bool?)null;
                        ChuteStatus = result.Condition == ConditionCodes.Success ? "Closed" : "Closing ... ERROR";
                        ThreadHelper.RefreshCommandCanExecute();
                    });

                    mIsChuteDoorRunning = true;
                    ChuteStatus = "Closing...";
                },
                CanExecuteDelegate = x => DropChuteRunCommandCanExecute() && mIsChuteDoorOpen != false
            };

            // A null result from the scanner is shown as "TIMEOUT". The busy flag blocks a second
            // scan and the placement guide until the callback runs.
            ScanBarcodeCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubScanBarcodeCommandCatch)
            {
                ExecuteDelegate = x =>
                {
                    mLockerHubHardware.HardwareLayer.DropChuteScannerInterface.ScanBarcode(data =>
                    {
                        mIsScanInProgress = false;
                        ScannedBarcode = data ?? "TIMEOUT";
                        ThreadHelper.RefreshCommandCanExecute();
                    }, 3000);

                    mIsScanInProgress = true;
                    ScannedBarcode = "Scanning...";
                },
                CanExecuteDelegate = x => DropChuteScanCommandCanExecute()
            };

            // Fire-and-forget: it sets no busy flag and has no completion callback.
            ActivatePlacementGuideCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubScanActivatePlacementGuideCommandCatch)
            {
                ExecuteDelegate = x => mLockerHubHardware.HardwareLayer.DropChuteScannerInterface.ActivatePlacementGuide(),
                CanExecuteDelegate = x => DropChuteScanCommandCanExecute()
            };

            // Disabled while a command is running, so the timeout cannot change between sending
            // and completion.
            ToggleTimeoutOverrideCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubToggleTimeoutOverrideCommandCatch)
            {
                ExecuteDelegate = x => OverrideCommandTimeout = !OverrideCommandTimeout,
                CanExecuteDelegate = x => !mCommandActive
            };

            // Always enabled, with a background display handler, so polling can be stopped even
            // while another command is active.
            ToggleDoorAutoPollCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubToggleDoorPollCommandCatch, HandlerType.DisplayOverlay_Background, false)
            {
                ExecuteDelegate = x => ToggleDoorAutoPollCommandExecute(),
                CanExecuteDelegate = x => true
            };

            #endregion

            // Written to the backing field so that the setter's validation and target update do
            // not run during construction.
            mAddressTargetManualEntry = IndividualAddressTarget.ToString();

            if (LockerVM != null)
            {
                // Seeds the "all" list from the configured addressable items, so "all" commands
                // have targets before any discover. mLastReportedLatchNumbersIsConfirmed stays
                // false, so auto-poll still discovers first.
                mLastReportedLatchNumbers = LockerVM.Items.Where(i => i.Addressable).Select(i => i.Address).ToList();
                mLockerVmInitialSelectionEnabledState = LockerVM.SelectionEnabled; 

                // The toggle command only flips the state, so it runs only when selection is off.
                // The original state was saved just above so OnFinished can restore it.
                if (!LockerVM.SelectionEnabled)
                {
                    LockerVM.ToggleEnableSelectCommand.Execute(null);
                }

                // Forces single selection and clears it. From then on, a click in the locker view
                // sets the target through OnLockerVMDoorSelectedEvent.
                LockerVM.IsSingleSelectionMode = true;
                LockerVM.ClearSelectedCommand.Execute(null);
                LockerVM.DoorSelectedEvent += OnLockerVMDoorSelectedEvent;
            }
            else
            {
                mLastReportedLatchNumbers = new List<int>();
            }

            mDoorOpenBrush = new SolidColorBrush(Colors.Yellow);
            mDoorOpenBrush.Freeze();

            // Shows the default target and selects its door, if the locker view has one at that
            // address.
            UpdateAddressTargetAndSelectedUiElementDisplay();

            // Scans are delivered on the UI thread. OnFinished unsubscribes.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceivedEvent, ThreadOption.UIThread, true);
        }

        /// <summary>
        /// Appends the scan value, its source and source id to Results and the log. Exceptions go
        /// through the display handler instead of propagating.
        /// </summary>
        private void OnUserScanReceivedEvent(UserScanData scan)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LockerHubScannerEventReceivedCatch, mDeviceInfo,
                () =>
                {
                    var msg = $"{scan.ScanValue} {GUIStrings.From} {scan.ScanSource} ({scan.SourceId})\n";
                    Results += msg;
                    Log.Write(msg);

                });
        }

        /// <summary>
        /// Always reports success. This overlay has no precondition to check.
        /// </summary>
        public static ConditionInfo PreConditionCheck()
        {
            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.LockerHubDiagnosticsPreCondCheckCatch);
        }

        /// <summary>
        /// Requires that no user command is in flight and that some executor exists, either the
        /// hardware interface or the fallback.
        /// </summary>
        private bool CbiCommandCanExecute()
        {
            return !CommandActive && (mLockerHubHardware?.HardwareLayer?.DoorControlInterface ?? mEmergencyCbiInterface) != null;
        }

        private bool mIsChuteDoorRunning = false;
        private bool? mIsChuteDoorOpen = null;

        /// <summary>
        /// Blocks a new chute move while one is running. The open or closed state is checked
        /// separately by each chute command.
        /// </summary>
        private bool DropChuteRunCommandCanExecute()
        {
            return !mIsChuteDoorRunning && mLockerHubHardware.HardwareLayer.DropChuteDoorInterface != null;
        }

        private bool mIsScanInProgress = false;

        private bool DropChuteScanCommandCanExecute()
        {
            return !mIsScanInProgress && mLockerHubHardware.HardwareLayer.DropChuteScannerInterface != null;
        }

        /// <summary>
        /// Writes the target-all flag, the target and the typed text directly, then refreshes once.
        /// A click therefore bypasses the validating setter and still keeps the three values in
        /// step.
        /// </summary>
        private void OnLockerVMDoorSelectedEvent(int selectedLatchNumber)
        {
            mTargetAllAddresses = false;
            mIndividualAddressTarget = selectedLatchNumber;
            mAddressTargetManualEntry = selectedLatchNumber.ToString();
            UpdateAddressTargetAndSelectedUiElementDisplay();
            OnPropertyChanged(nameof(TargetAllAddresses));
            OnPropertyChanged(nameof(IndividualAddressTarget));
            OnPropertyChanged(nameof(AddressTargetManualEntry));
        }

        /// <summary>
        /// Runs in order: stop receiving scans, stop auto-poll, restore the locker view, dispose
        /// the fallback executor, log the end, return to Normal mode, and only then notify the
        /// caller.
        /// </summary>
        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceivedEvent);

            // Any pending timer re-check, or poll completion, finds auto-poll off and stops
            // scheduling.
            AutoPollEnabled = false;

            if (LockerVM != null)
            {
                LockerVM.DoorSelectedEvent -= OnLockerVMDoorSelectedEvent;
                LockerVM.ClearSelectedCommand.Execute(null);

                // ToggleEnableSelectCommand flips the state, so it runs only if the current state
                // differs from the remembered one.
                if (LockerVM.SelectionEnabled != mLockerVmInitialSelectionEnabledState)
                {
                    LockerVM.ToggleEnableSelectCommand.Execute(null);
                }
            }

            if (mEmergencyCbiInterface != null)
            {
                mEmergencyCbiInterface.Dispose();
                mEmergencyCbiInterface = null;
            }

            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeEnded(Info.EventInfo, "LockerHub Diagnostics"));

            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);

            base.OnFinished();

            mCallback?.Invoke(null);
        }

        #region Command Functions

        private void ToggleLatchTargetModeCommandExecute()
        {
            TargetAllAddresses = !TargetAllAddresses;
        }

        private void ToggleLedBulbTargetCommandExecute()
        {
            // For example, bulb 1 becomes 2 and bulb 2 becomes 1.
            LedBulbTarget = LedBulbTarget == 1 ? 2 : 1;
        }

        private void EnableAdvancedCommandExecute()
        {
            // The answer goes to OnEnableAdvancedCommandAreYouSureResult. The dialog closes on its
            // own after 28 seconds.
            new DialogOverlayVM("*Advanced commands can alter system setup values.  Are you sure you wish to continue?  Your answer will be logged.", 
                mDeviceInfo,
                OnEnableAdvancedCommandAreYouSureResult,
                timeoutSeconds: 28).Launch();
        }

        private void OnEnableAdvancedCommandAreYouSureResult(bool result)
        {
            // Every answer is logged. Only a yes records an event and enables the advanced
            // commands.
            Log.Write($"User response: {result}");

            if (result)
            {
                Log.Write("==== Enabling advanced commands ====");
                mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(mDeviceInfo.EventInfo, "Advanced Commands Enabled"));
                AdvancedCommandsEnabled = true;
            }
        }

        private void SetLedStateCommandExecute()
        {
            // Goes through DoorOperations instead of SendCommand, so no payload line is written
            // and the busy flag is not set here. Completion is always reported as Success. For
            // example, bulb target 2 sends NoChange for bulb 1 and the chosen state for bulb 2.
            if (mTargetAllAddresses)
            {
                DoorOperations.SetAllLeds(
                    Info,
                    mLedBulbTarget == 1 ? mLedTargetState : LedStatesDralaNix.NoChange,
                    mLedBulbTarget == 2 ? mLedTargetState : LedStatesDralaNix.NoChange,
                    () => { StandardCommandCompleteCallback(CommandResults.Success); });
            }
            else
            {
                DoorOperations.SetLeds(
                    Info,
                    mIndividualAddressTarget,
                    mLedBulbTarget == 1 ? mLedTargetState : LedStatesDralaNix.NoChange,
                    mLedBulbTarget == 2 ? mLedTargetState : LedStatesDralaNix.NoChange,
                    () => { StandardCommandCompleteCallback(CommandResults.Success); });
            }
        }

        /// <summary>
        /// OpenDoor enable logic
        /// </summary>
        /// <returns>True if no unassigned latches confirmed and target all is selected, or if target all is not selected</returns>
        private bool OpenDoorCommandCanExecute()
        {
            // The unassigned-address check also applies while "all" is selected, because
            // mIndividualAddressTarget keeps its value. So an unassigned individual target blocks
            // opening in both modes.
            return CbiCommandCanExecute() && ((NoUnassignedLatchesConfirmed || !TargetAllAddresses) && (mIndividualAddressTarget != FxLockerItem.UnassignedAddress));
        }

        private void OpenDoorCommandExecute()
        {
            // In "all" mode, one command carries the whole mLastReportedLatchNumbers list instead
            // of one command per latch.
            SendCommand(
                mTargetAllAddresses ? 
                new OpenLatchCommand(mLastReportedLatchNumbers, StandardCommandCompleteCallback, 4, Info.EventManager) :
                new OpenLatchCommand(mIndividualAddressTarget, StandardCommandCompleteCallback, 4, Info.EventManager)
                );
        }

        private void GetFirmwareCommandExecute()
        {
            // The firmware reply arrives as a string and is shown in full on success.
            SendCommand(new GetFirmwareVersionsCommand(StringResultsCallback, 8000));
        }

        private void DiscoverLatchesCommandExecute()
        {
            // A manual discover goes through SendCommand; the auto-poll discover goes straight to
            // the executor. Both finish in OnDiscoverLatchesCommandCompleted.
            SendCommand(new GetInstalledLatchNumbersCommand(OnDiscoverLatchesCommandCompleted));
        }

        private void OnDiscoverLatchesCommandCompleted(CommandResults result, List<int> latchNumbers)
        {
            // On success, the report is compared with the configured addresses. For example,
            // expected {1,2,3} and reported {2,3,4} give missing 1 and extra 4. An unassigned
            // address in the report blocks opening in "all" mode; otherwise the report confirms
            // there are no unassigned latches.
            if (result == CommandResults.Success)
            {
                mLastReportedLatchNumbers = latchNumbers.Distinct().ToList();

                // The expected set is empty when there is no locker view. Then no address counts
                // as missing, and every reported address counts as extra.
                var expected = LockerVM != null
                    ? LockerVM.Items.Where(i => i.Addressable).Select(i => i.Address)
                    : Enumerable.Empty<int>();
                // Except returns distinct elements, so a latch reported twice is listed only once
                // in these messages.
                var missing = expected.Except(latchNumbers).ToList();
                var extra = latchNumbers.Except(expected).ToList();

                if (missing.Count > 0)
                {
                    Results += $"!!! Missing expected #s: " + string.Join(", ", missing) + "\n";
                }

                if (extra.Count > 0)
                {
                    Results += $"!!! Extra reported #s: " + string.Join(", ", extra) + "\n";
                }

                if (latchNumbers.Contains(FxLockerItem.UnassignedAddress))
                {
                    Results += $"!!! Unassigned address detected\n";

                    NoUnassignedLatchesConfirmed = false;
                    HasUnassignedLatches = true;
                }
                else
                {
                    NoUnassignedLatchesConfirmed = true;
                    HasUnassignedLatches = false;

                    if (missing.Count == 0 && extra.Count == 0)
                    {
                        Results += $"Reported #s match stored configuration\n";
                    }
                }

                // Only the first success after the list became unconfirmed restarts auto-poll.
                // Later manual discovers leave the running poll loop alone.
                if (!mLastReportedLatchNumbersIsConfirmed)
                {
                    Log.Write("Kicking auto-poll after latch number list cache update");

                    lock (mAutoPollEnableLock)
                    {
                        mLastReportedLatchNumbersIsConfirmed = true;

                        // allow the next autopoll iteration
                        mAutoPollWaitingForComplete = false;
                    }

                    // kick off our autopoll loop
                    OnAutoPollCheck();
                }
            }
            else if (!mLastReportedLatchNumbersIsConfirmed)
            {
                lock (mAutoPollEnableLock)
                {
                    // allow the next autopoll iteration to retry the discover
                    mAutoPollWaitingForComplete = false;

                    new OneShotTimer(OnAutoPollCheck, 2000).Start();
                }
            }

            // Runs in every case, including discovers started by auto-poll, so it also clears the
            // busy flag and writes a response-time line.
            CommandCompleteCallback(result, latchNumbers != null ? string.Join(", ", latchNumbers) : "null");
        }

        private void GetOpenStatusCommandExecute()
        {
            // "All" uses the cached latch list and shows the returned list of numbers. A single
            // target returns one bool.
            SendCommand(TargetAllAddresses ? 
                new GetDoorOpenStatusCommand(mLastReportedLatchNumbers, IntListResultsCallback) :
                new GetDoorOpenStatusCommand(IndividualAddressTarget, allCombined: false, BoolResultsCallback) 
            );
        }

        private void ReleaseLockCommandExecute()
        {
            // Passes the individual target together with the target-all flag, so the command
            // itself handles "all" instead of using the cached list.
            SendCommand(new ReleaseLatchLockCommand(IndividualAddressTarget, StandardCommandCompleteCallback, TargetAllAddresses));
        }

        private void ToggleDoorAutoPollCommandExecute()
        {
            AutoPollEnabled = !AutoPollEnabled;
        }
        
        private void OnAutoPollCheck()
        {
            // The check and the set happen under one lock, so at most one auto-poll request is
            // outstanding at a time.
            lock (mAutoPollEnableLock)
            {
                if (mAutoPollWaitingForComplete || !AutoPollEnabled)
                {
                    return;
                }

                mAutoPollWaitingForComplete = true;
            }

            // Sends directly to the executor rather than through SendCommand. Polls therefore
            // ignore CommandActive, use no timeout override and write nothing to Results.
            var commandExec = mLockerHubHardware?.HardwareLayer?.DoorControlInterface ?? mEmergencyCbiInterface;

            if (commandExec != null)
            {
                // Door status is polled only after a confirmed discover. Until then each cycle
                // runs a discover, whose completion restarts the loop.
                if (mLastReportedLatchNumbersIsConfirmed)
                {
                    commandExec.SendCommandToDevice(new GetDoorOpenStatusCommand(mLastReportedLatchNumbers, OnDoorPollResultsCallback)); 
                }
                else
                {
                    Log.Write("Need to discover latch numbers prior to checking door status");

                    commandExec.SendCommandToDevice(new GetInstalledLatchNumbersCommand(OnDiscoverLatchesCommandCompleted));
                }
            }
            else
            {
                // With no executor, the poll slot is released and auto-poll is switched off. The
                // setter does not start a cycle when it is set to false.
                lock (mAutoPollEnableLock)
                {
                    mAutoPollWaitingForComplete = false;
                    AutoPollEnabled = false;
                }

                Results += "No hw available, auto poll disabled\n";
            }
        }

        /// <summary>
        /// Releases the poll slot before anything else. On success, every background is cleared and
        /// only the reported doors are painted; for example, [3, 7] leaves just those two doors
        /// yellow. On failure, one line goes to Results.
        /// </summary>
        private void OnDoorPollResultsCallback(CommandResults result, List<int> openDoors)
        {
            lock (mAutoPollEnableLock)
            {
                mAutoPollWaitingForComplete = false;

                if (result == CommandResults.Success)
                {
                    if (LockerVM != null)
                    {
                        LockerVM.ClearAllBackgroundColors();

                        foreach (var door in openDoors)
                        {
                            LockerVM.SetDoorBackgroundBrush(door, mDoorOpenBrush);
                        }

                        LockerVM.UpdateGroupedButtonSelectors();
                    }
                }
                else
                {
                    Results += $"Door poll failed: {result}\n";
                }

                // Re-armed after both success and failure. The re-check returns early once
                // auto-poll is off.
                new OneShotTimer(OnAutoPollCheck, 2000).Start();
            }
        }

        private void AddressSequenceCommandExecute()
        {
            // Addresses are about to change, so the next auto-poll cycle must rediscover the
            // latches before it polls door status.
            mLastReportedLatchNumbersIsConfirmed = false; 

            SendCommand(
                new SetLatchAddressSequentialCommand(TargetAllAddresses ? 1 : IndividualAddressTarget, StatusCallback, StandardCommandCompleteCallback, false));
        }

        private bool StatusCallback(string status)
        {
            // Streams each progress string from the sequential addressing into Results as it
            // arrives.
            Results += status + "\n";

            return false; // doesn't need to abort, that's not supported
        }

        private void AddressSetCommandExecute()
        {
            // Writing the unassigned address creates an unassigned latch. Setting these flags
            // disables "open all" right away, before any discover.
            if (IndividualAddressTarget == FxLockerItem.UnassignedAddress)
            {
                NoUnassignedLatchesConfirmed = false;
                HasUnassignedLatches = true;
            }

            mLastReportedLatchNumbersIsConfirmed = false;

            SendCommand(new SetLatchAddressCommand(IndividualAddressTarget, StandardCommandCompleteCallback));
        }

        private void AddressResetCommandExecute()
        {
            // After a reset, latches are treated as unassigned until a discover shows otherwise.
            NoUnassignedLatchesConfirmed = false;
            HasUnassignedLatches = true;

            mLastReportedLatchNumbersIsConfirmed = false;

            SendCommand(new ResetLatchAddressCommand(IndividualAddressTarget, StandardCommandCompleteCallback, TargetAllAddresses));
        }

        private void DhcpResetCommandExecute()
        {
            SendCommand(new SetDhcpModeCommand(false, StandardCommandCompleteCallback));
        }

        private void IPResetCommandExecute()
        {
            // If the configured address already equals the fixed default, the user sees a message
            // and nothing is sent.
            if (mLockerHubHardware?.FxSetup?.SetupInfo?.CbiIpAddress == "172.17.2.50")
            {
                new MessageOverlayVM("Hardware is already set for standard IP address (172.17.2.50). No change made.", mDeviceInfo).Launch();
                return;
            }

            // Requires explicit confirmation, and the dialog closes on its own after 28 seconds.
            // Only a yes sends the address change.
            new DialogOverlayVM($"WARNING: An IP address reset must be followed by manual setup of the PC Internal Network. Do not continue unless directed by technical support.",
                mDeviceInfo, 
                result =>
                {
                    if (result)
                    {
                        Log.Write($"IP address changing from {mLockerHubHardware?.FxSetup?.SetupInfo?.CbiIpAddress} => 172.17.2.50");

                        SendCommand(new SetIpAddressCommand("172.17.2.50", results =>
                        {
                            // The result is reported first. Only a successful change rewrites the
                            // stored preferences and reinitializes the hardware layer.
                            StandardCommandCompleteCallback(results);

                            // Update preferences to point to new reset value
                            if (results == CommandResults.Success)
                            {
                                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LockerHubPreferencesIpResetFailCatch, mDeviceInfo,
                                    () =>
                                    {
                                        try
                                        {
                                            // Loads the preferences file for this device's serial
                                            // number, updates the stored CBI address and writes
                                            // the file back. Any failure is logged and rethrown as
                                            // a ToolControlException for the display handler.
                                            var preferences = LockerHubPreferences.LoadFromFile(mDeviceInfo.DeviceParameters.SerialNumber);

                                            preferences.FxConfig.CbiIpAddress = "172.17.2.50";
                                            preferences.WriteToFile();
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Write(ex);
                                            throw new ToolControlException(new ConditionInfo(ConditionCodes.FailedWriteDeviceCommandPreferencesFile, ConditionLocations.LockerHubPreferencesIpResetFailCatch, $"Failed to update preferences file. Contact technical support. {ex.Message}"), ex);
                                        }
                                    });

                                // Ping board with new IP Address
                                mDeviceInfo.HardwareLayer?.Reinitialize(); 
                            }
                        }));
                    }
                }, 
                yesText: GUIStrings.Continue, 
                noText: GUIStrings.Cancel, 
                timeoutSeconds: 28).Launch();
        }
        private void GetLockStatusCommandExecute()
        {
            // Same pattern as GetOpenStatusCommandExecute: "all" uses the cached list, and an
            // individual target returns one bool.
            SendCommand(TargetAllAddresses ?
                new GetDoorLockEnergizedStatusCommand(mLastReportedLatchNumbers, IntListResultsCallback) :
                new GetDoorLockEnergizedStatusCommand(IndividualAddressTarget, allCombined: false, BoolResultsCallback)
            );
        }

        private void GetSensorStatusCommandExecute()
        {
            SendCommand(TargetAllAddresses ?
                new GetExternalSwitchStatusCommand(mLastReportedLatchNumbers, IntListResultsCallback) :
                new GetExternalSwitchStatusCommand(IndividualAddressTarget, allCombined: false, BoolResultsCallback)
            );
        }

        private void DebugModeCommandExecute(bool isDebugOn)
        {
            // The bound parameter decides whether debug mode is turned on or off.
            SendCommand(new SetDebugModeCommand(isDebugOn, StandardCommandCompleteCallback, 10000));
        }

        #endregion

        #region Callbacks

        private void IntListResultsCallback(CommandResults result, List<int> message)
        {
            // A null list is shown as the text "null", so the result line is never empty for this
            // reply type.
            CommandCompleteCallback(result, message != null ? string.Join(", ", message) : "null");
        }

        private void BoolResultsCallback(CommandResults result, bool message)
        {
            CommandCompleteCallback(result, message.ToString());
        }

        private void StringResultsCallback(CommandResults result, string message)
        {
            CommandCompleteCallback(result, message);
        }

        #endregion

        #region InternalHelpers

        /// <summary>
        /// Single entry point for user-issued CBI commands. It uses the hardware interface or the
        /// fallback, and writes a note if neither exists. If another command is active, the new one
        /// is dropped without a message.
        /// </summary>
        private void SendCommand(AbstractDralaNixCommandProvider command)
        {
            var commandExec = mLockerHubHardware?.HardwareLayer?.DoorControlInterface ?? mEmergencyCbiInterface;

            if (commandExec == null)
            {
                Results += "==> Door control interface not available\n";
            }
            else
            {
                // Claims the busy flag and restarts the stopwatch together, under the same lock
                // that CommandCompleteCallback uses to release them.
                lock (mCommandLockObject)
                {
                    if (mCommandActive)
                    {
                        return;
                    }
                    mCommandActive = true;
                    mStopWatch.Restart();
                }

                Results += "==> " + command.Payload + "\n";

                // The override is applied after the payload is logged and before sending, so it
                // replaces the command's own timeout.
                if (OverrideCommandTimeout)
                {
                    command.TimeoutMillisecs = OverrideTimeoutMSecs;
                }

                commandExec.SendCommandToDevice(command);
            }
        }

        private void StandardCommandCompleteCallback(CommandResults result)
        {
            CommandCompleteCallback(result);
        }

        /// <summary>
        /// Releases the busy flag and reads the elapsed time under the lock, then appends the
        /// report. For example, 1234 ms prints "1.23 secs". Success shows the detail text, or the
        /// result name if there is none. Failure shows the result name, then the detail on a new
        /// line.
        /// </summary>
        private void CommandCompleteCallback(CommandResults result, string displayIfSuccess = null)
        {
            long elapsedMilliseconds;
            lock (mCommandLockObject)
            {
                mCommandActive = false;
                mStopWatch.Stop();
                elapsedMilliseconds = mStopWatch.ElapsedMilliseconds;
            }

            Results += $"response time: {elapsedMilliseconds / 1000d:0.00} secs\n";

            if (result == CommandResults.Success)
            {
                Results += displayIfSuccess ?? result.ToString();
            }
            else
            {
                Results += result.ToString() + "\n" + displayIfSuccess;
            }

            Results += "\n";

            // Re-queries every command's CanExecute, so buttons disabled during the command become
            // available again.
            ThreadHelper.RefreshCommandCanExecute();
        }

        /// <summary>
        /// Shows "ALL" or the target number. The locker view's door at the target address is
        /// selected only when that item wraps an FxLockerDoor; otherwise the selection is cleared.
        /// </summary>
        private void UpdateAddressTargetAndSelectedUiElementDisplay()
        {
            AddressTargetDisplay = mTargetAllAddresses ? "ALL" : mIndividualAddressTarget.ToString();

            if (LockerVM != null)
            {
                var selectedLatchItem = mTargetAllAddresses ? null : LockerVM.Items.FirstOrDefault(i => i.Address == mIndividualAddressTarget);

                var doorSelected = false;

                if (selectedLatchItem != null)
                {
                    if (selectedLatchItem.WrappedItem is FxLockerDoor door)
                    {
                        doorSelected = true;

                        // Selects only if the door is not already selected.
                        if (!door.IsSelected)
                        {
                            LockerVM.SelectDoorCommand.Execute(door);
                        }
                    }
                }

                if (!doorSelected)
                {
                    LockerVM.ClearSelectedCommand.Execute(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// The device id and timestamp, captured once when the overlay is constructed.
        /// </summary>
        public string TestInfo { get; }
        public bool DisplayTestInfo => true;

        /// <summary>
        /// Stays "UNKNOWN" until the first chute open or close reports back.
        /// </summary>
        private string mChuteStatus = "UNKNOWN";
        public string ChuteStatus 
        { 
            get
            {
                return mChuteStatus;
            }
            set
            {
                mChuteStatus = value;
                OnPropertyChanged(nameof(ChuteStatus));
            }
        }

        private string mScannedBarcode = "";
        public string ScannedBarcode
        {
            get
            {
                return mScannedBarcode;
            }
            set
            {
                mScannedBarcode = value;
                OnPropertyChanged(nameof(ScannedBarcode));
            }
        }

        /// <summary>
        /// Updated as a side effect of the indexer, which sets it each time
        /// AddressTargetManualEntry is validated.
        /// </summary>
        public string Error { get; set; }

        #region IDataErrorInfo

        public string this[string columnName]
        {
            get
            {
                // Only the manual address entry is validated; every other property reports no
                // error.
                if (columnName != nameof(AddressTargetManualEntry)) return null;

                var valid = ValidateAddressTargetManualEntry(AddressTargetManualEntry, out int _);

                // On failure, returns the accepted range as the hint text.
                Error =  valid ? null : "[1 - 127]";

                return Error;
            }
        }

        #endregion

        /// <summary>
        /// Parses the text and passes the number to ValidateLatchAddress, which signals rejection
        /// by throwing. Any exception counts as invalid. targetInt holds the parsed value even when
        /// it is rejected, so callers use it only when the method returns true.
        /// </summary>
        private bool ValidateAddressTargetManualEntry(string targetString, out int targetInt)
        {
            var valid = false;

            if (int.TryParse(targetString, out targetInt))
            {
                try
                {
                    AbstractDralaNixCommandProvider.ValidateLatchAddress(targetInt, false);
                    valid = true;
                }
                catch (Exception) 
                {
                    // invalid as is, let local default stand
                }
            }

            return valid;
        }
    }
}
