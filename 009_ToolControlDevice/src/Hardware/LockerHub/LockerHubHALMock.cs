/*
 * Simulates a locker hub's latch controller in memory. Command providers come in through
 * SendCommandToDevice, are matched by type, and are run against a list of LatchMock objects.
 * Replies go back as ASCII lines through the provider's ProcessResponse, followed by Finished.
 * Only one command is processed at a time: a lock-guarded flag is set on entry, later commands
 * wait in a queue, and SendCommandFinished clears the flag and starts the next queued command. The
 * latch list is rebuilt from an FxLockerVM after a successful init or a simulator training event.
 * Door changes made outside a running command are forwarded through DoorStateChangedEvent, and
 * public flags let a tester force disconnects, timeouts and unassigned-latch reports.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.Mocks;
using static GuiShared.Events;
using GuiShared.ViewModels;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.LockerHub
{
    /// <summary>
    /// Acts as the door-control executer and the door-state provider for the locker hub, but hands
    /// itself out through those interfaces only after a successful init.
    /// </summary>
    public class LockerHubHALMock : AbstractHALMock, ILockerHubHAL, IHardwareCommandExecuter, IDisposable, IFxDoorStateChangeProvider
    {
        #region Properties

        /// <summary>
        /// Built from the compartment displays of the current FxSetup. Its items' wrapped LatchMock
        /// objects become Latches, so replacing it has no effect on Latches until they are rebuilt.
        /// </summary>
        public FxLockerVM LockerVM { get; private set; }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Raised only by the SimulateSocketDisconnect setter, and only when that flag goes from
        /// false to true.
        /// </summary>
        public event Action ConnectionLostEvent;

        /// <summary>
        /// Arguments are the latch address and whether its door is now open. The event is raised on
        /// a background task from OnLatchDoorOpenChanged.
        /// </summary>
        public event Action<int, bool> DoorStateChangedEvent;

        #region Hardware Interface Fields

        //shared
        private DropChuteDoorControllerMock mDropChuteDoorInterface;
        /// <summary>
        /// Both drop chute fields stay null unless GetInitializer finds a ChuteDropOffDoor module
        /// item in the setup. In that case the DropChute properties fall back to their null or
        /// default values.
        /// </summary>
        private IDropChuteScanner mDropChuteScannerInterface;

        /// <summary>
        /// These four fields back the public simulation switches further down, whose setters raise
        /// property change notifications.
        /// </summary>
        private bool mSimulateSocketDisconnect = false;
        private bool mSimulateCommandTimeout = false;
        private bool mSuppressHwSendLogging = false;
        private bool mReportUnassignedLatch = false;
        /// <summary>
        /// Kept so that Dispose can unsubscribe from the same event manager and so the view model
        /// can be rebuilt later from the same device info.
        /// </summary>
        private readonly IDeviceInfo mDeviceInfoFull;
        /// <summary>
        /// Refreshed on every init and on every simulator trigger event. A null setup produces a
        /// view model with null compartment displays.
        /// </summary>
        private FxSetupDisplay mFxSetup;

        #endregion Hardware Interface Fields

        public string CbiVersion { get; set; } = "Emulator";

        /// <summary>
        /// When true, handlers add bracketed notification lines such as "&lt;Latch 5 Present&gt;"
        /// beside the plain replies, and latch door changes are forwarded. SetDebugModeCommand
        /// changes it at run time.
        /// </summary>
        public bool IsDebugMode = true;

        /// <summary>
        /// Guards mCommandIsActive and mCommandQueue together, so the busy check and the enqueue
        /// happen as one step.
        /// </summary>
        private readonly object mCommandActiveLock = new object();

        /// <summary>
        /// Volatile because OnLatchDoorOpenChanged reads it from latch event threads without taking
        /// mCommandActiveLock.
        /// </summary>
        private volatile bool mCommandIsActive;
        /// <summary>
        /// Holds commands that arrive while another one is running, in arrival order.
        /// SendCommandFinished removes and starts one entry per finished command.
        /// </summary>
        private readonly Queue<IGenericCommandProvider<HardwareCommands>> mCommandQueue = new Queue<IGenericCommandProvider<HardwareCommands>>();

        #endregion Fields
        
        #region Public Commands

        /// <summary>
        /// Bound by the simulator UI; runs OpenAllDoorsCommandExecute and can always execute.
        /// </summary>
        public ICommand OpenAllDoorsCommand { get; }

        public ICommand CloseAllDoorsCommand { get; }

        #endregion Public Commands

        #region C'Tor

        /// <summary>
        /// Subscribes to the simulator training event on a background thread; Dispose removes this
        /// subscription. Errors raised by the two door commands are routed through the error
        /// handler factory with a background overlay.
        /// </summary>
        public LockerHubHALMock(IDeviceInfo info, bool simulateInitWithWait) : base(info, simulateInitWithWait)
        {
            mDeviceInfoFull = info;
            info.EventManager.GetEvent<SimulatorDrawerTrainingInfoEvent>().Subscribe(OnSimulatorTriggerEvent, ThreadOption.BackgroundThread, true);
            AdvancedCommand openAllDoor = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OpenAllLockerCommand, HandlerType.DisplayOverlay_Background);
            openAllDoor.CanExecuteDelegate = x => true;
            openAllDoor.ExecuteDelegate = x => OpenAllDoorsCommandExecute();
            OpenAllDoorsCommand = openAllDoor;

            AdvancedCommand closeAllDoor =
            new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CloseAllLockerCommand, HandlerType.DisplayOverlay_Background);
            closeAllDoor.CanExecuteDelegate = x => true;
            closeAllDoor.ExecuteDelegate = x => CloseAllDoorsCommandExecute();
            CloseAllDoorsCommand = closeAllDoor;
        }

        /// <summary>
        /// The mode argument is not used. Handlers are first detached from the current latches so
        /// the old mocks stop calling back. The setup is then read from the live hardware
        /// interface, and the view model and latch list are rebuilt without waiting for an init.
        /// </summary>
        private void OnSimulatorTriggerEvent(DrawerSignatureCollectionModes simulatedMode)
        {
            DisposeLatches();

            mFxSetup = (mDeviceInfoFull.HardwareLayer.HardwareInterface as ILockerHubMainHw).FxSetup;
            LockerVM = new FxLockerVM(mDeviceInfoFull, mFxSetup?.CompartmentDisplays, true);
            OnPropertyChanged(nameof(LockerVM));

            // Only view model items whose wrapped item is a LatchMock become latches. Other
            // compartment items are dropped.
            Latches = LockerVM.Items.Select(i => i.WrappedItem as LatchMock).Where(lm => lm != null).ToList();
            Latches.ForEach(i => i.DoorOpenChanged += OnLatchDoorOpenChanged);

            OnPropertyChanged(nameof(Latches));
        }

        #endregion C'Tor

        #region Initialization

        /// <summary>
        /// Extends the base list of selectable init outcomes with maintenance and the PLC XML
        /// install failure, so a tester can pick either.
        /// </summary>
        protected override List<ConditionCodes> GetAvailableInitializeConditions()
        {
            var availableConditions = base.GetAvailableInitializeConditions();
            availableConditions.Add(ConditionCodes.maintenance);
            availableConditions.Add(ConditionCodes.failed_to_install_xml_from_local_machine_to_plc);

            return availableConditions;
        }

        /// <summary>
        /// Reloads the setup file for the device serial number before reading hw.FxSetup, so the
        /// view model reflects the file on disk. Latches are not built here;
        /// InitializerUtilityCallback builds them once the init result is known.
        /// </summary>
        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            InitializerFxSetup.ReloadFromFile(deviceInfo.Device.SerialNumber, deviceInfo, hw);

            mFxSetup = hw.FxSetup;

            LockerVM = new FxLockerVM(mDeviceInfoFull, mFxSetup?.CompartmentDisplays, true);
            OnPropertyChanged(nameof(LockerVM));

            // If configuration is new, or latch configuration file not installed, force a maintenance init
            if (mFxSetup?.SetupInfo?.ModuleItems == null)
            {
                // Forces maintenance when the setup has no module items.
                // InitializeResultWasSuccess treats maintenance as success, so latches are still
                // built after such an init.
                SelectedInitResult = ConditionCodes.maintenance;
            }

            // Any null step in the chain gives false, so no drop chute mocks are created.
            bool chuteExists = mFxSetup?.SetupInfo?.ModuleItems?.Any(i => i.ItemType == FxModuleItemTypes.ChuteDropOffDoor) ?? false;

            if (chuteExists)
            {
                mDropChuteDoorInterface = new DropChuteDoorControllerMock();
                mDropChuteScannerInterface = new DropChuteScannerControllerMock();
                // The scanner mock is initialised here, while the door controller mock needs no
                // init call.
                mDropChuteScannerInterface.Init();
            }

            // Delegates to the base class's parameterless initializer, which runs the simulated
            // init and later calls InitializerUtilityCallback.
            return GetInitializer(); // returning hw init
        }

        /// <summary>
        /// Returns a mock initializer whose callback only clears SimulateSocketDisconnect, so
        /// commands stop failing immediately once recovery has run.
        /// </summary>
        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new HardwareInitializerMock(
                                     false,
                                     10,
                                     null,
                                     null,
                                     (x) =>
                                     {
                                         SimulateSocketDisconnect = false;
                                     },
                                     "Simulating Door Control Hardware recovery init");
        }

        /// <summary>
        /// Maintenance counts as a success, so DoorStateChangeInterface and DoorControlInterface
        /// are handed out for maintenance inits too.
        /// </summary>
        protected override bool InitializeResultWasSuccess()
        {
            return (SelectedInitResult == ConditionCodes.Success) || (SelectedInitResult == ConditionCodes.maintenance);
        }

        /// <summary>
        /// Runs after the simulated init finishes. On success the latch list is built from LockerVM
        /// and each latch is wired to OnLatchDoorOpenChanged. On failure it is replaced by an empty
        /// list, so later commands see no latches instead of a null list.
        /// </summary>
        protected override void InitializerUtilityCallback(ConditionInfo result)
        {
            if (SuccessfulInit)
            {
                // Simulating device "turn on" (power on machine etc), something that the user would do before an init
                //Note: After a device init, the device stops simulating turning off and on during communication
                SimulateSocketDisconnect = false;

                // Requires LockerVM to have been built by GetInitializer or by a trigger event
                // before a successful init completes.
                Latches = LockerVM.Items.Select(i => i.WrappedItem as LatchMock).Where(lm => lm != null).ToList();
                Latches.ForEach(i => i.DoorOpenChanged += OnLatchDoorOpenChanged);
            }
            else
            {
                Latches = new List<LatchMock>();
            }

            OnPropertyChanged(nameof(Latches));
        }

        /// <summary>
        /// Returns early while a command runs, because the command handlers poll door state and
        /// report openings themselves. Otherwise, in debug mode, it forwards a closing door, or an
        /// opening whose key is unlocked while the solenoid is not energized. For example, a
        /// closing latch at address 4 raises (4, false), while a door opened with the solenoid
        /// energized raises nothing.
        /// </summary>
        private void OnLatchDoorOpenChanged(LatchMock latch)
        {
            // Block event while simulator is processing command
            if (mCommandIsActive) return;

            if (IsDebugMode && (!latch.IsDoorOpen || (latch.IsKeyUnlocked && !latch.IsSolenoidEnergized)))
            {
                // Raised on a background task so the latch mock's own handler returns without
                // waiting for event subscribers.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => { DoorStateChangedEvent?.Invoke(latch.Address, latch.IsDoorOpen); });
            }
        }

        #endregion Initialization

        #region Latch Simulation Actions / Latch Commands

        /// <summary>
        /// Null until the first trigger event or init callback. Command handlers search it by
        /// address, and several latches may share one address.
        /// </summary>
        public List<LatchMock> Latches { get; private set; }

        #endregion Latch Simulation Actions / Latch Commands

        #region HW COMM

        /// <summary>
        /// Entry point for every command. The busy flag is tested and set under the lock, and a
        /// busy mock queues the provider and returns. Each branch below ends in
        /// SendCommandFinished, either directly or through SendOkResponse or SendErrorResponse. A
        /// branch that skipped it would leave the flag set, and every later command would stay in
        /// the queue. Most branches run on background tasks, so this method usually returns before
        /// the reply is sent.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            lock (mCommandActiveLock)
            {
                if (mCommandIsActive)
                {
                    Log.Write(Log.Type.Warning, $"Got request send command {provider.GetHardwareCommand()} to mock device while waiting for previous command response ... queue the command");
                    // The queued command is started later, from SendCommandFinished, on the thread
                    // that finishes the current command.
                    mCommandQueue.Enqueue(provider);
                    return;
                }
                else
                {
                    mCommandIsActive = true;
                }
            }

            // Only DralaNix providers that request send logging are logged, and never while
            // SuppressHwSendLogging is set.
            if (!SuppressHwSendLogging && provider is AbstractDralaNixCommandProvider acp && acp.LogCommandSend)
                Log.Write($"Sending {acp.Payload}");

            //Simulate command timeout if configured (ie, cable pulled TCP/IP closed)
            if (SimulateCommandTimeout)
            {
                // Blocks the calling thread for the provider's full timeout, then finishes without
                // sending any response bytes. Both the simulated timeout and the simulated
                // disconnect are checked before the command type is looked at.
                Thread.Sleep(provider.TimeoutMillisecs);
                Log.Write(Log.Type.Warning, "Simulating command timeout");
                SendCommandFinished(provider);
                return;
            }

            //Simulate socket disconnect if configured (ie, no network cable)
            if (SimulateSocketDisconnect)
            {
                // Finishes at once with no response, unlike the timeout case, which waits first.
                Log.Write(Log.Type.Warning, "Simulating socket disconnect (immediate failure)");
                SendCommandFinished(provider);
                return;
            }

            // Pattern cases are tried in order against the runtime type, and the first match
            // handles the command.
            switch (provider)
            {
                case SetDebugModeCommand setDebugModeCommand:

                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        // The flag changes before OK is sent, so the OK and every later command
                        // already follow the new mode.
                        IsDebugMode = setDebugModeCommand.IsDebugMode;
                        SendOkResponse(provider);
                    });

                    break;

                // Lists distinct, live latches with assigned addresses. The unassigned address is
                // reported once at the end if a live latch has it or ReportUnassignedLatch is set.
                // For example, live latches at 3, 3 and 7 plus one unassigned give "<Latch 3
                // Present>", "<Latch 7 Present>", the unassigned line, and then OK. Outside debug
                // mode only OK is sent.
                case GetInstalledLatchNumbersCommand _:

                    //Simulate the time it takes to respond since all known latches are probed
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        List<int> addresses = Latches.Where(i => i.Address != FxLockerItem.UnassignedAddress && !i.IsDead).Select(i => i.Address).Distinct().ToList();
                        bool unassignedLatchExists = ReportUnassignedLatch || Latches.Any(i => i.Address == FxLockerItem.UnassignedAddress && !i.IsDead);

                        if (IsDebugMode)
                        {
                            foreach (int address in addresses)
                            {
                                Thread.Sleep(10);
                                SendResponse(provider, $"<Latch {address} Present>");
                            }

                            if (unassignedLatchExists)
                            {
                                Thread.Sleep(10);
                                SendResponse(provider, $"<Latch {FxLockerItem.UnassignedAddress} Present>");
                            }
                        }

                        SendOkResponse(provider);
                    });

                    break;

                case GetFirmwareVersionsCommand _:

                    // In debug mode it sends three fixed version lines and then one line per
                    // distinct live assigned latch, 10 ms apart, before OK.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        if (IsDebugMode)
                        {
                            Thread.Sleep(10);
                            SendResponse(provider, "<CBI V01.10>");

                            Thread.Sleep(10);
                            SendResponse(provider, "<I2C 01 V01.00>");

                            Thread.Sleep(10);
                            SendResponse(provider, "<I2C 02 V01.00>");

                            foreach (int address in Latches.Where(i => i.Address != FxLockerItem.UnassignedAddress && !i.IsDead).Select(i => i.Address).Distinct().ToList())
                            {
                                Thread.Sleep(10);
                                SendResponse(provider, $"<Latch {address} v1.01>");
                            }
                        }

                        SendOkResponse(provider);
                    });

                    break;

                // Opens one address or all addresses. Latches that share an address are energized
                // and watched as a group, and each address gets a "LON n DO" or "LON n DC" reply.
                case OpenLatchCommand openLatchCommand:

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        List<int> openedLatches = new List<int>();
                        if (openLatchCommand.AllAddresses)
                        {
                            // Includes the unassigned address and skips dead latches, with
                            // addresses processed in ascending order.
                            List<int> onlineAddresses = Latches.Where(i => !i.IsDead).Select(i => i.Address).Distinct().OrderBy(s => s).ToList();

                            foreach (int address in onlineAddresses)
                            {
                                List<LatchMock> matchingLatches = Latches.Where(i => i.Address == address && !i.IsDead).ToList();
                                // Acts only when some latch at the address has a closed door. It
                                // energizes them, polls every 400 ms until all are open or
                                // TimeoutSeconds elapses, then de-energizes them. For example,
                                // with a TimeoutSeconds of 5 and a door still closed after 5 s,
                                // the reply is "LON 4 DC".
                                if (matchingLatches.Any(ml => !ml.IsDoorOpen))
                                {
                                    // all latches with matching address try to open
                                    matchingLatches.ForEach(i =>
                                    {
                                        i.IsSolenoidEnergized = true;
                                        i.Led1State = LedStatesDralaNix.RedSolid;
                                    });
                                    TimeSpan waitTime = TimeSpan.FromSeconds(openLatchCommand.TimeoutSeconds);
                                    bool openResult = Task.Run(delegate
                                    {
                                        while (matchingLatches.Any(ml => !ml.IsDoorOpen))
                                        {
                                            Thread.Sleep(400);
                                        }
                                    }
                                        ).Wait(waitTime);

                                    // latches stop trying to open, stop red solid light
                                    matchingLatches.ForEach(i => 
                                    {
                                        i.IsSolenoidEnergized = false;
                                        i.Led1State = LedStatesDralaNix.Off;
                                    }
                                        );

                                    if (openResult)
                                    {
                                        openedLatches.Add(address);
                                        // Successfully opened addresses are held for 800 ms before
                                        // the reply, and are then collected for the debug "Door
                                        // Opened" notices sent after the loop.
                                        Thread.Sleep(800); // this is simulation the time latch takes to lock once door is open
                                    }
                                    SendResponse(provider, $"LON {address} {(openResult ? "DO" : "DC")}");
                                }
                                else
                                {
                                    // Doors already open at this address get an immediate "DO"
                                    // without energizing, and are not added to openedLatches.
                                    Thread.Sleep(50);
                                    SendResponse(provider, $"LON {address} DO");
                                }
                            }

                            // Sends a notice after 600 ms only for opened addresses whose first
                            // latch in the full list still has its door open. The unassigned
                            // address waits an extra 800 ms when other addresses were opened as
                            // well.
                            if (IsDebugMode && openedLatches.Count > 0)
                            {
                                Thread.Sleep(600);
                                foreach (int opened in openedLatches)
                                {
                                    if (Latches.First(i => i.Address == opened).IsDoorOpen)
                                    {
                                        if (opened == FxLockerItem.UnassignedAddress && openedLatches.Count > 1)
                                        {
                                            Thread.Sleep(800); //card detection time + this is simulation the time latch takes to lock once door is open
                                        }
                                        SendResponse(provider, $"<Door Opened Latch {opened}>");
                                    }
                                }
                            }

                            // The all-address path ends without an OK line; the per-address LON
                            // lines are the whole reply.
                            SendCommandFinished(provider);
                        }
                        else
                        {
                            // Single-address path; dead latches are treated as absent.
                            List<LatchMock> targetLatches = Latches.Where(i => i.Address == openLatchCommand.Address && !i.IsDead).ToList();
                            if (targetLatches.Count == 0)
                            {
                                // No live latch answers this address, so the reply is "e" plus a
                                // debug timeout notice.
                                SendResponse(provider, "e");

                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<I2C LON Response Timeout Latch {openLatchCommand.Address}>");
                                }

                                SendCommandFinished(provider);
                            }
                            else
                            {
                                Thread.Sleep(10);

                                if (openLatchCommand.TimeoutSeconds == 0) //we're assuming that this initiated from a maintenance latch queue load operation
                                {
                                    // With a zero timeout the solenoids stay energized after the
                                    // OK. Only ReleaseLatchLockCommand de-energizes them again.
                                    targetLatches.ForEach(i =>
                                    {
                                        i.IsSolenoidEnergized = true;

                                        //simulate that when no door is open
                                        i.Led1State = LedStatesDralaNix.Off;
                                    });
                                    
                                    SendOkResponse(provider);  //original response to command received                                                                      
                                }
                                else
                                {

                                    // If every door is already open, nothing is energized and the
                                    // reply is "LON n DO" right away.
                                    if (targetLatches.All(i => i.IsDoorOpen))
                                    {
                                        targetLatches.ForEach(i =>
                                        {
                                            //simulate that when a door is open
                                            i.Led1State = LedStatesDralaNix.Off;
                                        });
                                        SendResponse(provider, $"LON {openLatchCommand.Address} DO");
                                        SendCommandFinished(provider);
                                    }
                                    else
                                    {
                                        targetLatches.ForEach(i =>
                                        {
                                            i.IsSolenoidEnergized = true;
                                            i.Led1State = LedStatesDralaNix.RedSolid;
                                        });
                                        // The wait returns true only if every target door is open
                                        // before TimeoutSeconds runs out. It returns false on
                                        // timeout, which gives "DC".
                                        bool wasOpen = WaitForDoorState(() => targetLatches.Any(ml => !ml.IsDoorOpen), openLatchCommand.TimeoutSeconds);
                                        if (wasOpen)
                                        {
                                            //simulate longer detect card time or final lock process
                                            Thread.Sleep(800);
                                        }
                                        targetLatches.ForEach(i =>
                                        {
                                            i.IsSolenoidEnergized = false;
                                            i.Led1State = LedStatesDralaNix.Off;
                                        });


                                        SendResponse(provider, $"LON {openLatchCommand.Address} {(wasOpen ? "DO" : "DC")}");
                                        // The Door Opened notice goes out only in debug mode and
                                        // only after a successful open.
                                        if (IsDebugMode & wasOpen)
                                        {
                                            SendResponse(provider, $"<Door Opened Latch {openLatchCommand.Address}>");
                                        }
                                        SendCommandFinished(provider);
                                    }

                                }
                            }
                        }
                    });

                    break;

                case GetDoorOpenStatusCommand getDoorOpenStatusCommand:

                    // Unlike the open command, this reads door state from all latches, dead ones
                    // included.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        if (getDoorOpenStatusCommand.AllAddresses)
                        {
                            Thread.Sleep(15);
                            if (getDoorOpenStatusCommand.IsCombinedResult)
                            {
                                // The combined form answers with one line: DO if any latch door is
                                // open, otherwise DC.
                                SendResponse(provider, $"RDS {(Latches.Any(i => i.IsDoorOpen) ? "DO" : "DC")}");
                            }
                            else
                            {
                                List<int> onlineAddresses = Latches.Select(i => i.Address).Distinct().OrderBy(s => s).ToList();
                                foreach (int address in onlineAddresses)
                                {
                                    // An assigned address shared by several latches gets no line
                                    // at all. For the unassigned address the first latch's state
                                    // is reported. For example, latches at 2 (closed), 5 and 5
                                    // give only "RDS 2 DC".
                                    List<LatchMock> onlineLatches = Latches.Where(s => s.Address == address).ToList();

                                    //There should only be one 127 latch - if there's more than one there would be no way to determine
                                    //which latch this success response is entirely for
                                    if (onlineLatches.Count == 1 || address == FxLockerItem.UnassignedAddress)
                                    {
                                        Thread.Sleep(10);
                                        SendResponse(provider, $"RDS {address} {(onlineLatches.First().IsDoorOpen ? "DO" : "DC")}");
                                    }
                                }
                            }

                            SendCommandFinished(provider);
                        }
                        else
                        {
                            // The first latch with the address answers, with a bare "DO" or "DC"
                            // and no RDS prefix. A missing address gives "e".
                            LatchMock latch = Latches.FirstOrDefault(i => i.Address == getDoorOpenStatusCommand.Address);
                            if (latch == null)
                            {
                                SendResponse(provider, "e");

                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<I2C RDS Response Timeout Latch {getDoorOpenStatusCommand.Address}>");
                                }
                            }
                            else
                            {
                                SendResponse(provider, $"{(latch.IsDoorOpen ? "DO" : "DC")}");
                            }

                            SendCommandFinished(provider);
                        }
                    });

                    break;

                // De-energizes solenoids without touching LEDs or doors. Dead latches are
                // included, and an address with no latch gives "e" plus a debug timeout notice.
                case ReleaseLatchLockCommand releaseLatchLockCommand:
                    //simulate that door has been opened and latch has locked
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        if (releaseLatchLockCommand.AllAddresses)
                        {
                            foreach (var latch in Latches)
                            {
                                latch.IsSolenoidEnergized = false;
                            }
                            SendOkResponse(provider);
                        }
                        else
                        {
                            List<LatchMock> latches = Latches.Where(i => i.Address == releaseLatchLockCommand.Address).ToList();
                            if (latches.Count > 0)
                            {
                                foreach (var latch in latches)
                                {
                                    latch.IsSolenoidEnergized = false;
                                }
                                SendOkResponse(provider);
                            }
                            else
                            {
                                SendResponse(provider, "e");

                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<I2C LOF Response Timeout Latch {releaseLatchLockCommand.Address}>");
                                }

                                SendCommandFinished(provider);
                            }
                        }
                    });
                    break;

                case ResetLatchAddressCommand resetLatchAddressCommand:

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        // Read before any address is changed, so "Added" for the unassigned
                        // address is only reported when this reset creates the first unassigned
                        // latch.
                        bool unassignedLatchExists = Latches.Any(i => i.Address == FxLockerItem.UnassignedAddress);
                        if (resetLatchAddressCommand.IsAllAddresses)
                        {
                            // Assume this is always successful, even if there are no latches online
                            SendResponse(provider, "OK");

                            // Every assigned latch, dead or not, is moved to the unassigned
                            // address. For example, latches at 2, 2 and 9 with none unassigned
                            // give "OK", "<Latch 2 Removed>", "<Latch 9 Removed>" and the
                            // unassigned "Added" notice.
                            List<LatchMock> targetLatches = Latches.Where(i => i.Address != FxLockerItem.UnassignedAddress).ToList();
                            List<int> onlineAddresses = targetLatches.Select(i => i.Address).Distinct().ToList();

                            foreach (LatchMock targetLatch in targetLatches)
                            {
                                targetLatch.Address = FxLockerItem.UnassignedAddress;
                            }

                            if (IsDebugMode)
                            {
                                foreach (int removedAddress in onlineAddresses.Where(i => i != FxLockerItem.UnassignedAddress))
                                {
                                    Thread.Sleep(10);
                                    SendResponse(provider, $"<Latch {removedAddress} Removed>");
                                }
                                if (!unassignedLatchExists && onlineAddresses.Count > 0)
                                {
                                    Thread.Sleep(10);
                                    SendResponse(provider, $"<Latch {FxLockerItem.UnassignedAddress} Added>");
                                }
                            }

                            // Finishes directly after the early OK, so no second OK is sent.
                            SendCommandFinished(provider);
                        }
                        else
                        {
                            // Resetting the unassigned address itself is rejected with "e" and, in
                            // debug mode, a syntax notice.
                            if (resetLatchAddressCommand.Address == FxLockerItem.UnassignedAddress)
                            {
                                // Not allowed to reset unassigned latch
                                SendResponse(provider, "e");

                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<Command Syntax>"); // unassigned not allowed on command
                                }
                                SendCommandFinished(provider);
                            }
                            else
                            {
                                List<LatchMock> targetLatches = Latches.Where(i => i.Address == resetLatchAddressCommand.Address).ToList();
                                if (targetLatches.Count > 0)
                                {
                                    foreach (LatchMock targetLatch in targetLatches)
                                    {
                                        targetLatch.Address = FxLockerItem.UnassignedAddress;
                                    }

                                    SendResponse(provider, "OK");

                                    if (IsDebugMode)
                                    {
                                        SendResponse(provider, $"<Latch {resetLatchAddressCommand.Address} Removed>");

                                        if (!unassignedLatchExists)
                                        {
                                            Thread.Sleep(10);
                                            SendResponse(provider, $"<Latch {FxLockerItem.UnassignedAddress} Added>");
                                        }
                                    }
                                    SendCommandFinished(provider);
                                }
                                else // timeout
                                {
                                    // An assigned address with no latch gives a debug timeout
                                    // notice, and then "e" through SendErrorResponse.
                                    if (IsDebugMode)
                                    {
                                        SendResponse(provider, $"<I2C ADD RST Response Timeout Address {resetLatchAddressCommand.Address}>");
                                    }

                                    SendErrorResponse(provider);
                                }
                            }
                        }
                    });

                    break;

                // Assigns one address to latches that currently hold the unassigned address. Any
                // existing latch at the target address, dead ones included, makes it fail with a
                // duplicate notice and "e".
                case SetLatchAddressCommand setLatchAddressCommand:

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        int targetAddress = setLatchAddressCommand.Address;

                        if (Latches.Any(i => i.Address == targetAddress))
                        {
                            if (IsDebugMode)
                            {
                                //Simulate communication error on duplicate address
                                SendResponse(provider, $"<I2C {targetAddress} Duplicate Address>");
                            }

                            SendErrorResponse(provider);
                        }
                        else
                        {
                            //Set latch address option - assumes a card door open near address 127
                            List<LatchMock> targetLatches = Latches.Where(i => i.Address == FxLockerItem.UnassignedAddress).ToList();
                            if (targetLatches.Count == 0)
                            {
                                //Simulate comm timeout when no reader card door is open
                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<I2C ADD SET Response Timeout Address {FxLockerItem.UnassignedAddress}");
                                }

                                // With no unassigned latch, the reply is still OK, preceded by a
                                // timeout notice in debug mode.
                                SendOkResponse(provider); //original response to command received
                            }
                            else
                            {
                                //Simulate the time user takes to open card access door and read card
                                WaitForDoorState(() => targetLatches.All(ml => ml.IsDoorOpen), 9);

                                // The wait ends as soon as any target door is closed, or after 9
                                // s, and its result is not used. Every closed target at that
                                // moment takes the address, so if all doors are already closed
                                // they all take it at once.
                                List<LatchMock> closedDoorLatches = targetLatches.Where(i => !i.IsDoorOpen).ToList();
                                if (closedDoorLatches.Count > 0)
                                {
                                    if (IsDebugMode)
                                    {
                                        SendResponse(provider, $"<Address {targetAddress} Assigned>");
                                        Thread.Sleep(10);
                                    }
                                    closedDoorLatches.ForEach(i => i.Address = targetAddress);
                                    SendResponse(provider, "OK");
                                    Thread.Sleep(10);
                                    // On success two OK lines are sent, and in debug mode they are
                                    // framed by Assigned and Added notices.
                                    SendResponse(provider, "OK");

                                    if (IsDebugMode)
                                    {
                                        Thread.Sleep(10);
                                        SendResponse(provider, $"<Latch {targetAddress} Added>");

                                        // "Removed" for the unassigned address is reported only
                                        // when no latch holds it any more.
                                        if (Latches.Count(i => i.Address == FxLockerItem.UnassignedAddress) == 0)
                                        {
                                            Thread.Sleep(10);
                                            SendResponse(provider, $"<Latch {FxLockerItem.UnassignedAddress} Removed>");
                                        }
                                    }
                                    SendCommandFinished(provider);
                                }
                                else // Timeout
                                {
                                    if (IsDebugMode)
                                    {
                                        SendResponse(provider, $"<Door Close Wait Timeout>");
                                    }

                                    // When every target door stays open for 9 s, the reply is a
                                    // wait timeout notice followed by OK, and no address changes.
                                    SendOkResponse(provider);
                                }
                            }
                        }
                    });

                    break;

                // Hands out consecutive addresses, starting at StartingAddress, to unassigned
                // latches as their doors close, skipping addresses already in use. For example,
                // starting at 10 with two unassigned latches closed one after the other and 11
                // already taken, the latches get 10 and 12 and 11 is reported Present.
                case SetLatchAddressSequentialCommand setLatchAddressSeqCommand:

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        int address = setLatchAddressSeqCommand.StartingAddress;
                        int targetAddress = address;

                        if (Latches.Any(i => i.Address == targetAddress))
                        {
                            if (IsDebugMode)
                            {
                                //Simulate communication error on duplicate address
                                SendResponse(provider, $"<I2C {targetAddress} Duplicate Address>");
                            }

                            SendErrorResponse(provider);
                        }
                        else
                        {
                            //Set many addresses option - assumes a card door open near address 127
                            List<LatchMock> targetLatches = Latches.Where(i => i.Address == FxLockerItem.UnassignedAddress).ToList();

                            if (targetLatches.Count == 0)
                            {
                                //Simulate comm timeout when no reader card door is open
                                if (IsDebugMode)
                                {
                                    SendResponse(provider, $"<I2C ADD SEQ Response Timeout Address {FxLockerItem.UnassignedAddress}>");
                                }

                                SendOkResponse(provider); //original response to command received
                            }
                            else
                            {

                                List<int> availableAddresses = new List<int>();

                                // Stops when all targets have an address, when the next address
                                // would reach the unassigned address, or when no door closes
                                // within 12 s.
                                while ((targetLatches.Count > 0) && targetAddress < FxLockerItem.UnassignedAddress)
                                {
                                    //Simulate the time user to open card access door, read card, and close door
                                    WaitForDoorState(() => targetLatches.All(ml => ml.IsDoorOpen), 12);
                                    List<LatchMock> closedDoorLatches = targetLatches.Where(i => !i.IsDoorOpen).ToList();
                                    if (closedDoorLatches.Count > 0)
                                    {
                                        availableAddresses.Add(targetAddress);
                                        if (IsDebugMode)
                                        {
                                            SendResponse(provider, $"<Address {targetAddress} Assigned>");
                                            Thread.Sleep(10);
                                        }
                                        // All latches found closed in one round get the same
                                        // address and leave the target list.
                                        foreach (LatchMock latch in closedDoorLatches)
                                        {
                                            targetLatches.Remove(latch);
                                            latch.Address = targetAddress;
                                        }
                                    }
                                    else // Timeout
                                    {
                                        if (IsDebugMode)
                                        {
                                            SendResponse(provider, $"<Door Close Wait Timeout>");
                                            Thread.Sleep(10);
                                        }
                                        break;
                                    }

                                    ++targetAddress;
                                    if (targetLatches.Count == 0)
                                    {
                                        // Sent whether or not debug mode is on, once the last
                                        // target has been assigned.
                                        SendResponse(provider, $"<I2C ADD SEQ Response Timeout Address {FxLockerItem.UnassignedAddress}>");
                                    }
                                    else
                                    {
                                        // Skips addresses held by any latch, dead ones included,
                                        // without going past the unassigned address.
                                        while (Latches.Any(i => i.Address == targetAddress) && targetAddress < FxLockerItem.UnassignedAddress)
                                        {
                                            if (IsDebugMode)
                                            {
                                                SendResponse(provider, $"<Latch {targetAddress} Present>");
                                            }
                                            ++targetAddress;
                                        }
                                    }
                                }
                                // A single OK follows the whole sequence, even when it stopped
                                // early on a door wait timeout.
                                SendResponse(provider, "OK");
                                Thread.Sleep(10);
                                if (IsDebugMode)
                                {
                                    foreach (int avail in availableAddresses)
                                    {
                                        SendResponse(provider, $"<Latch {avail} Added>");
                                    }
                                    if (targetLatches.Count == 0)
                                    {
                                        SendResponse(provider, $"<Latch {FxLockerItem.UnassignedAddress} Removed>");
                                    }
                                }
                                SendCommandFinished(provider);
                            }
                        }
                    });
                    break;

                case SetIpAddressCommand _:
                    // Changes nothing in the mock; it only answers OK.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => SendOkResponse(provider));
                    break;

                // These commands change no state and get no response bytes; they are only marked
                // finished.
                case GetExternalSwitchStatusCommand _:
                case ChangeLatchAddressCommand _:
                case GetButtonBarStatusCommand _:
                case GetCanBusPowerStatusCommand _:
                case GetDoorLockEnergizedStatusCommand _:
                case GetTcpParametersCommand _:
                case ResetTcpToDefaultCommand _:
                case SetDhcpHostNameCommand _:
                case SetDhcpModeCommand _:
                case SetPushButtonLedModeCommand _:
                    SendCommandFinished(provider);
                    break;

                // AllLeds leaves setState false, so that form always answers "e". Otherwise the
                // reply is OK if at least one live latch was visited, and "e" if none matched or
                // all were dead.
                case SetLedStateCommand setLedStateCommand:

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        bool setState = false;
                        if (!setLedStateCommand.AllLeds)
                        {
                            if (setLedStateCommand.AllAddresses)
                            {
                                foreach (LatchMock targetLatch in Latches)
                                {
                                    setState |= SetLedState(targetLatch, setLedStateCommand.LedNumber, setLedStateCommand.LedState);
                                }
                            }
                            else
                            {
                                foreach (LatchMock targetLatch in Latches.Where(i => i.Address == setLedStateCommand.Address))
                                {
                                    setState |= SetLedState(targetLatch, setLedStateCommand.LedNumber, setLedStateCommand.LedState);
                                }
                            }
                        }
                        if (setState)
                        {
                            SendOkResponse(provider);
                        }
                        else
                        {
                            SendErrorResponse(provider);
                        }
                    });
                    break;

                default:
                    // Unknown command types finish with no response.
                    SendCommandFinished(provider);
                    break;
            }

        }

        /// <summary>
        /// Returns false only for a dead latch. An Off state, or an LED number other than 1 or 2,
        /// changes nothing but still counts as success.
        /// </summary>
        private static bool SetLedState(LatchMock latch, int ledNumber, LedStatesDralaNix ledState)
        {
            if (latch.IsDead) return false;

            if(ledState != LedStatesDralaNix.Off)
            {
                if (ledNumber == 1)
                {
                    latch.Led1State = ledState;
                }
                else if (ledNumber == 2)
                {
                    latch.Led2State = ledState;
                }
            }

            return true;
        }

        /// <summary>
        /// Appends a carriage return and encodes as ASCII. It runs on the caller's thread and does
        /// not finish the command.
        /// </summary>
        private static void SendResponse(IGenericCommandProvider<HardwareCommands> target, string message)
        {
            target.ProcessResponse(Encoding.ASCII.GetBytes(message + "\r"));
        }

        /// <summary>
        /// Sends "OK" and then finishes on a new background task after 25 ms. It returns at once,
        /// so callers must not finish the command themselves as well.
        /// </summary>
        private void SendOkResponse(IGenericCommandProvider<HardwareCommands> provider)
        {
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Thread.Sleep(25);
                SendResponse(provider, "OK");
                SendCommandFinished(provider);
            });
        }

        /// <summary>
        /// Same pattern as SendOkResponse, but sends "e" after 10 ms.
        /// </summary>
        private void SendErrorResponse(IGenericCommandProvider<HardwareCommands> provider)
        {
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Thread.Sleep(10);
                SendResponse(provider, "e");
                SendCommandFinished(provider);
            });
        }

        /// <summary>
        /// The queued command starts while the lock is still held. C# locks are reentrant on the
        /// same thread, so the nested SendCommandToDevice marks the mock busy again before any
        /// other caller can take the lock.
        /// </summary>
        private void SendCommandFinished(IGenericCommandProvider<HardwareCommands> provider)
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

            // Runs after the lock is released so UI commands can re-check whether they may
            // execute.
            ThreadHelper.RefreshCommandCanExecute();
        }

        /// <summary>
        /// Returns true if the condition turns false before the timeout, and false if it stays
        /// true. A background task checks the condition every 400 ms. For example, with a timeout
        /// of 9 and the condition turning false at 3 s, it returns true within about 400 ms of that
        /// point. A condition that is false at the start returns almost at once.
        /// </summary>
        private static bool WaitForDoorState(Func<bool> waitIfTrueAction, int timeoutSeconds)
        {
            bool result = false;
            using (var resetEvent = new ManualResetEvent(false))
            {
                var waitTime = TimeSpan.FromSeconds(timeoutSeconds);
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    try
                    {
                        // The event is disposed when the using block ends, which closes the handle
                        // and stops this loop. A Set after disposal throws, and the catch below
                        // logs the exception.
                        while (!resetEvent.SafeWaitHandle.IsClosed)
                        {
                            if (waitIfTrueAction.Invoke())
                            {
                                Thread.Sleep(400);
                            }
                            else
                            {
                                resetEvent.Set();
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                });

                result = resetEvent.WaitOne(waitTime);
            }

            return result;
        }
        #endregion HW COMM

        #region Misc Functions

        /// <summary>
        /// Detaches from the simulator event and from every latch before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            Log.Write("Mock Dispose");
            mDeviceInfoFull.EventManager.GetEvent<SimulatorDrawerTrainingInfoEvent>().Unsubscribe(OnSimulatorTriggerEvent);
            DisposeLatches();
            base.Dispose();
        }

        private void DisposeLatches()
        {
            // Safe to call before Latches exists; it simply does nothing then.
            Latches?.ForEach(i => i.DoorOpenChanged -= OnLatchDoorOpenChanged);
        }

        /// <summary>
        /// Runs the key toggle on every latch whose key is locked, then after 100 ms runs it on
        /// every latch whose key is unlocked at that point. Does nothing while Latches is null.
        /// </summary>
        private void OpenAllDoorsCommandExecute()
        {
            if (Latches != null)
            {
                Latches.ForEach(i =>
                {
                    if (!i.IsKeyUnlocked)
                        i.ToggleLatchKeyStateCommand.Execute(null);
                });
                Thread.Sleep(100);
                Latches.ForEach(i =>
                {
                    if (i.IsKeyUnlocked)
                        i.ToggleLatchKeyStateCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// For each latch, runs the key toggle if the key is unlocked, then runs the latch's close
        /// command.
        /// </summary>
        private void CloseAllDoorsCommandExecute()
        {
            Latches?.ForEach(i =>
            {
                if (i.IsKeyUnlocked)
                    i.ToggleLatchKeyStateCommand.Execute(null);
                i.CloseLatchCommand.Execute(null);
            });
        }

        #endregion Misc Functions
        #region Properties

        #region ILockerHubHAL

        /// <summary>
        /// Returns this mock only after an init that counted as successful; before that, callers
        /// get null. The setter always throws.
        /// </summary>
        public IFxDoorStateChangeProvider DoorStateChangeInterface
        {
            get { return base.SuccessfulInit ? this : null; }
            set { throw new NotSupportedException(); }
        }

        public IHardwareCommandExecuter DoorControlInterface
        {
            get { return base.SuccessfulInit ? this : null; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Null if the init failed or the setup had no chute door.
        /// </summary>
        public IDropChuteDoors DropChuteDoorInterface
        {
            get { return base.SuccessfulInit ? mDropChuteDoorInterface : null; }
            set { throw new NotSupportedException(); }
        }

        public IDropChuteScanner DropChuteScannerInterface
        {
            get { return base.SuccessfulInit ? mDropChuteScannerInterface : null; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Explicit interface forwarding to the base class shutdown.
        /// </summary>
        void ILockerHubHAL.Shutdown(Action<ConditionCodes> callback)
        {
            base.Shutdown(callback);
        }

        /// <summary>
        /// Exposes the base device id through the executer interface.
        /// </summary>
        int IHardwareCommandExecuter.DeviceId
        {
            get { return base.DeviceId; }
        }

        #endregion ILockerHubHAL

        #region Hardware Interface Properties

        /// <summary>
        /// When no chute exists these error switches read false and ignore writes.
        /// </summary>
        public bool DropChuteErrorOnOpen { get => mDropChuteDoorInterface?.ErrorOnOpen ?? false; set { if (mDropChuteDoorInterface != null) mDropChuteDoorInterface.ErrorOnOpen = value; } }
        public bool DropChuteErrorOnClose { get => mDropChuteDoorInterface?.ErrorOnClose ?? false; set { if (mDropChuteDoorInterface != null) mDropChuteDoorInterface.ErrorOnClose = value; } }
        /// <summary>
        /// Reads "NOT SUPPORTED" when no scanner mock exists. Blank or whitespace input is stored
        /// as null, and the change notice is raised even when there is no scanner.
        /// </summary>
        public string DropChuteBarcode
        {
            get
            {
                return (mDropChuteScannerInterface is DropChuteScannerControllerMock scanner) ? scanner.BarcodeToScan : "NOT SUPPORTED";
            }
            set
            {
                if (mDropChuteScannerInterface is DropChuteScannerControllerMock chuteDropChuteScanner)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        chuteDropChuteScanner.BarcodeToScan = null; // explicitly null for clarity
                    }
                    else
                    {
                        chuteDropChuteScanner.BarcodeToScan = value;
                    }
                }
                OnPropertyChanged(nameof(DropChuteBarcode));
            }
        }

        /// <summary>
        /// The event is raised before the field is set, and only on a false-to-true change; equal
        /// values do nothing. While set, every command finishes immediately with no reply.
        /// Successful inits and the recovery initializer clear it.
        /// </summary>
        public bool SimulateSocketDisconnect
        {
            get => mSimulateSocketDisconnect;
            set
            {
                if (mSimulateSocketDisconnect != value)
                {
                    if (value)
                    {
                        Log.Write("emulator - reporting socket disconnect event");
                        ConnectionLostEvent?.Invoke();
                    }

                    mSimulateSocketDisconnect = value;
                    OnPropertyChanged(nameof(SimulateSocketDisconnect));
                }
            }
        }

        /// <summary>
        /// While set, each command blocks its caller for the provider's timeout and then finishes
        /// with no reply. It is checked before the disconnect switch, so it wins when both are set.
        /// </summary>
        public bool SimulateCommandTimeout
        {
            get => mSimulateCommandTimeout;
            set
            {
                mSimulateCommandTimeout = value;
                OnPropertyChanged(nameof(SimulateCommandTimeout));
            }
        }

        /// <summary>
        /// Silences only the "Sending" log line written for DralaNix providers, not the warning
        /// logs.
        /// </summary>
        public bool SuppressHwSendLogging
        { 
            get => mSuppressHwSendLogging;
            set
            {
                mSuppressHwSendLogging = value;
                OnPropertyChanged(nameof(SuppressHwSendLogging));
            } 
        }

        /// <summary>
        /// Makes the installed-latch query report the unassigned address in debug mode, even when
        /// no live latch holds it.
        /// </summary>
        public bool ReportUnassignedLatch
        { 
            get => mReportUnassignedLatch;
            set
            {
                mReportUnassignedLatch = value;
                OnPropertyChanged(nameof(ReportUnassignedLatch));
            }
        }

        #endregion Hardware Interface Properties

        #endregion Properties
    }
}
