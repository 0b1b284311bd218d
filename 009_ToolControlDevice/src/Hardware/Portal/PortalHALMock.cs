/*
 * Emulates a portal's control board, RFID tag reader, andon lights, numeric keypad, door and
 * light-beam switches and front badge scanner, so the system can run without the hardware.
 * Control-board commands are handled one at a time: each is answered on a background task after a
 * short delay, and commands that arrive while one is active wait in a FIFO queue until the active
 * one completes. User actions from the emulator screen (key presses, switch toggles) only latch
 * state, which the next PortalControlRead poll reports, one item per poll. Tag reads return the
 * tags of tools marked to be scanned, and error flags make reader or board calls fail once, or
 * every time when StickyErrors is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ToolControlGUI.HardwareInterfaces.WebCam;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Shared;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware.Interfaces;


namespace ToolControlDevice.Hardware.Portal
{
    public class PortalHALMock : AbstractHALMockWithWebCam, IPortalHAL, IPortalControlCommandExecutor, ITagReader, IPortalAndonController, INumPadInputEventProvider, IPortalSwitchReadEventProvider, IHardwareCommandExecuter
    {
        /// <summary>
        /// Receives the AbstractPortalControlCommand overload of SendCommandToDevice; it is built
        /// with this instance and disposed in Dispose.
        /// </summary>
        private readonly PortalCommandQueue mPortalCommandQueue;
        private string mConfigurationString;

        /// <summary>
        /// Guards mCommandIsActive and mCommandQueue together, so a command cannot be started and
        /// queued at the same moment. Monitor locks are re-entrant, which lets a completion call
        /// start the next queued command while still holding the lock.
        /// </summary>
        private readonly object mCommandActiveLock = new object();
        /// <summary>
        /// Providers that arrived while another command was active, run in arrival order as each
        /// active command completes.
        /// </summary>
        private readonly System.Collections.Generic.Queue<IGenericCommandProvider<HardwareCommands>> mCommandQueue = new System.Collections.Generic.Queue<IGenericCommandProvider<HardwareCommands>>();
        private volatile bool mCommandIsActive;

        public string Model { get; } = "Portal Emulator";
        public int MilliSecsToScan { get; set; } = 2000;

        /// <summary>
        /// Restarted by every command that is not failed by CbiWillFail; if no command arrives for
        /// 60000 ms it fires and the emulator acts as if the board had restarted.
        /// </summary>
        private OneShotTimer mControlBoardHeartbeatTimer;

        public event Action ConnectionLostEvent;


        //  Switch emulator variables
        private bool mSwitchEventLatched = false;

        //  NumPad emulator variables
        private readonly string DefaultLcdText = "                      DralaNix (c) 2001      DRALANIX _                         ";
        /// <summary>
        /// Set when ENT accepts the typed digits; the next PortalControlRead delivers
        /// mLatchedUserEnteredNumPadBuffer through NumPadInputEvent.
        /// </summary>
        private bool mKeyPadTextInputLatched;
        /// <summary>
        /// Set when a function key is pressed; the next PortalControlRead delivers
        /// mLatchedUserEnteredFunctionKey through NumPadInputEvent.
        /// </summary>
        private bool mKeyPadFunctionInputLatched;
        /// <summary>
        /// Together with mReportInfo, makes the first two PortalControlRead polls after a heartbeat
        /// timeout report a link event and then a version event.
        /// </summary>
        private bool mReportLink = false;
        private bool mReportInfo = false;
        private bool mIsKeyBypassed;
        private bool mFrontDoorIsLocked = true;
        private bool mFrontDoorSwitchIsOpen;
        private bool mLightBeamSwitchIsBlocked;
        

        //  Access keypad emulator variables
        private bool mBypassDualBadgeScannerCheck = true;
        /// <summary>
        /// When set, keypad digits echo on the LCD as '*' while the real characters still go into
        /// the input buffer.
        /// </summary>
        private bool mHideKeyPadEcho;
        private bool mNumPadInputIsEnabled;
        private string mLcdDisplayedText;
        /// <summary>
        /// Digits typed since input was enabled, limited to 14 characters by
        /// KeyPadPressCommandExecute.
        /// </summary>
        private string mUserEnteredNumPadBuffer = string.Empty;
        private string mLatchedUserEnteredNumPadBuffer = string.Empty;
        private string mLatchedUserEnteredFunctionKey = string.Empty;
        private bool mAndonRedLightIsActive;
        private bool mAndonOrangeLightIsActive;
        private bool mAndonGreenLightIsActive;


        //  Tag emulator
        private string mFrontDoorBadgeScannerText = string.Empty;

        /// <summary>
        /// Tools with RFID tags at this device's location; a tool's WillScanPortal flag decides
        /// whether ReadTags reports its tag.
        /// </summary>
        private ObservableCollectionRange<TagEmulatorDataDisplay> mToolData;
        private bool mAutoSetScanEmployeeIssuedTools;

        /// <summary>
        /// When false, each simulated error flag clears itself after causing one failure; when
        /// true, the flags stay set and every call fails.
        /// </summary>
        private bool mStickyErrors;
        private bool mRfidReaderWillFail;
        private bool mRfidReaderTimeout;
        
        private bool mCbiWillFail;

        /// <summary>
        /// Configuration is stored before the tool list is loaded and the commands are built. The
        /// heartbeat handler is run once at the end so the LCD holds the default text and the link
        /// and version reports are pending for the first polls.
        /// </summary>
        public PortalHALMock(IDeviceInfo info, bool simulateInitWithWait) : base(info, simulateInitWithWait, 2)
        {
            mDeviceInfo = info;

            mPortalCommandQueue = new PortalCommandQueue(this);

            // A missing device, parameter set or reader config gives null here, which
            // SetConfiguration replaces with serialized default reader settings.
            SetConfiguration(info?.DeviceParameters?.RfidReaderConfig);
            
            LoadToolDataForDisplay();


            FrontDoorToggleStateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandToggleCycleCap, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => FrontDoorToggleStateCommandExecute()
            };

            FrontDoorToggleKeyOverrideCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandToggleToggleKeyOverride, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => FrontDoorToggleKeyOverrideCommandExecute()
            };

            KeyPadPressCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandKeyPad, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => KeyPadPressCommandExecute((string)x)
            };

            LightBeamSwitchToggleStateCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandLightBeamSwitchStateToggle, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => LightBeamSwitchToggleStateCommandExecute()
            };
            
            SendFrontBadgeScanCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandSendFrontBadgeScan, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = x => SendFrontBadgeScanCommandCanExecute(),
                ExecuteDelegate = x => SendFrontBadgeScanCommandExecute()
            };

            ClearWillScanAllToolsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandClearWillScanAllTools, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearWillScanAllToolsCommandExecute()
            };
            SetWillScanAllEmployeeIssuedToolsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandSetWillScanAllEmpIssuedTools, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetWillScanAllEmployeeIssuedToolsCommandExecute()
            };
            SetWillScanAllIssuedToolsCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.PortalEmulator_CommandSetWillScanAllIssuedTools, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetWillScanAllIssuedToolsCommandExecute()
            };

            // Created before the direct call on the next line, because that handler calls Stop on
            // this timer.
            mControlBoardHeartbeatTimer = new OneShotTimer(OnControlBoardHeartbeatTimerElapsed, 60000);
            OnControlBoardHeartbeatTimerElapsed();

            // Both handlers run on a background thread and are unsubscribed in Dispose.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Subscribe(OnSimulatorTriggerEvent, ThreadOption.BackgroundThread, true);
            mDeviceInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent, ThreadOption.BackgroundThread, true);
        }


        protected override List<ConditionCodes> GetAvailableInitializeConditions()
        {
            // Adds the portal-specific failure to the outcomes the tester can choose for the
            // simulated initialization.
            List<ConditionCodes> toReturn = base.GetAvailableInitializeConditions();
            toReturn.Add(ConditionCodes.InitializePortalFailure);

            return toReturn;
        }
        
        /// <summary>
        /// Writes are ignored unless the device is initializing, so the setting cannot change once
        /// the portal is running.
        /// </summary>
        public bool BypassDualBadgeScannerCheck
        {
            get => mBypassDualBadgeScannerCheck;
            set
            {
                if (IsInitializing)
                {
                    mBypassDualBadgeScannerCheck = value;
                    OnPropertyChanged(nameof(BypassDualBadgeScannerCheck));
                }
            }
        }

        /// <summary>
        /// A chosen InitializePortalFailure still counts as a successful initialization, so the
        /// interface properties below return this instance for that outcome as well.
        /// </summary>
        protected override bool InitializeResultWasSuccess() => SelectedInitResult == ConditionCodes.Success || SelectedInitResult == ConditionCodes.InitializePortalFailure;

        private void OnCurrentEmployeeUpdatedEvent(WcfEmployee emp)
        {
            // A null employee or an employee id of -1 reloads the tool list from the database,
            // which resets every scan flag.
            if (emp == null || emp.Id == -1)
            {
                LoadToolDataForDisplay();
            }
            else if(AutoSetScanEmployeeIssuedTools)
            {
                // With auto-set enabled, each tool's scan flag is set to whether it is issued to
                // the new employee, so tools issued to someone else are cleared.
                foreach (TagEmulatorDataDisplay tToolData in ToolData)
                {
                    if (tToolData.mToolData.IsIssuedForEmployee(emp.Id))
                    {
                        tToolData.WillScanPortal = true;
                    }
                    else
                    {
                        tToolData.WillScanPortal = false;
                    }
                }
            }
        }

        /// <summary>
        /// Acts as a board restart after 60 s without commands: queues the link and version
        /// reports, rewrites the LCD from empty with the default text and turns keypad input off.
        /// </summary>
        private void OnControlBoardHeartbeatTimerElapsed()
        {
            mControlBoardHeartbeatTimer.Stop();

            mReportLink = true;
            mReportInfo = true;

            LcdDisplayedText = string.Empty;
            // Characters go through AddCharToLcdText with auto line feed, so the text wraps onto
            // the emulated 20-character rows.
            for (int i = 0; i < DefaultLcdText.Length; i++)
            {
                AddCharToLcdText(DefaultLcdText[i], true);
            }

            NumPadInputIsEnabled = false;
        }

        /// <summary>
        /// Disposes the command queue and timer and unsubscribes both event handlers before the
        /// base class cleans up its own resources.
        /// </summary>
        public override void Dispose()
        {
            Log.Write("Mock Dispose");

            mPortalCommandQueue.Dispose();
            if (mControlBoardHeartbeatTimer != null)
            {
                mControlBoardHeartbeatTimer.Dispose();
                mControlBoardHeartbeatTimer = null;
            }

            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Unsubscribe(OnSimulatorTriggerEvent);
            mDeviceInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);

            base.Dispose();
        }

        public event Action<string> NumPadInputEvent;
        public event Action<PortalSwitchStates> SwitchStatesReportedEvent;

        private void OnSimulatorTriggerEvent(DrawerSignatureCollectionModes obj)
        {
        }

        #region  =====  Implement the Interface  =====

        public IPortalControlCommandExecutor DoorControlInterface
        {
            // Every sub-interface is this same object, exposed only after a successful
            // initialization; callers get null otherwise and cannot replace it.
            get => SuccessfulInit ? this : null;
            set => throw new NotSupportedException();
        }

        public ITagReader TagReaderInterface
        {
            get => SuccessfulInit ? this : null;   
            set => throw new NotSupportedException();
        }

        public IPortalAndonController AndonInterface
        {
            get => SuccessfulInit ? this : null;   
            set => throw new NotSupportedException();
        }

        public INumPadInputEventProvider NumPadInputInterface
        {
            get => SuccessfulInit ? this : null;   
            set => throw new NotSupportedException();
        }

        public IPortalSwitchReadEventProvider SwitchReadInterface
        {
            get => SuccessfulInit ? this : null;   
            set => throw new NotSupportedException();
        }

        public string GetConfigurationString()
        {
            return mConfigurationString;
        }

        public void SendCommandToDevice(AbstractPortalControlCommand portalCommand)
        {
            mPortalCommandQueue.CommandRequest(portalCommand);
        }

        /// <summary>
        /// Only one command is processed at a time. If one is active the provider is queued and the
        /// call returns at once; otherwise this call marks itself active and handles the command,
        /// and the completion path dequeues and starts the next one.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            lock (mCommandActiveLock)
            {
                if (mCommandIsActive)
                {
                    mCommandQueue.Enqueue(provider);
                    return;
                }
                else
                {
                    mCommandIsActive = true;
                }
            }

            // Simulated board failure: the provider waits its whole timeout and is finished
            // without a response, as if the board never answered.
            if (CbiWillFail)
            {
                if (!StickyErrors)
                {
                    CbiWillFail = false;
                }

                Thread.Sleep(provider.TimeoutMillisecs);

                lock (mCommandActiveLock)
                {
                    mCommandIsActive = false;
                    provider.Finished();


                    // The next queued command is started here as well, so one failed command does
                    // not stall the queue.
                    if (mCommandQueue.Count > 0)
                    {
                        SendCommandToDevice(mCommandQueue.Dequeue());
                    }
                }
                return;
            }
            
            // Any command that reaches the board counts as a heartbeat and pushes the simulated
            // restart back another 60 s.
            mControlBoardHeartbeatTimer.Reset();

            HardwareCommands command = provider.GetHardwareCommand();
            // A read poll reports at most one pending item, in this order of priority: link,
            // version, function key, typed text, switch states, or nothing. For example, if a
            // function key and a switch change are both latched, the first poll delivers the key
            // and the second the switch states.
            if (command == HardwareCommands.PortalControlRead)
            {
                if (mReportLink)
                {
                    mReportLink = false;
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        Log.Write("Portal Mock reporting LNK event");
                        ReportCommandCompelted(provider);
                    });
                }
                else if (mReportInfo)
                {
                    mReportInfo = false;
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        Log.Write("Portal Mock reporting version HM60tMC1 event");
                        ReportCommandCompelted(provider);
                    });
                }
                else if (mKeyPadFunctionInputLatched)
                {
                    mKeyPadFunctionInputLatched = false;
                    
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        
                        // Both latched buffers are cleared after a function key is delivered, so
                        // typed digits latched earlier are dropped rather than reported by a later
                        // poll.
                        NumPadInputEvent?.Invoke(mLatchedUserEnteredFunctionKey);
                        mLatchedUserEnteredNumPadBuffer = string.Empty;
                        mLatchedUserEnteredFunctionKey = string.Empty;

                        ReportCommandCompelted(provider);
                    });
                }
                else if (mKeyPadTextInputLatched)
                {
                    mKeyPadTextInputLatched = false;

                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        
                        NumPadInputEvent?.Invoke(mLatchedUserEnteredNumPadBuffer);
                        mLatchedUserEnteredNumPadBuffer = string.Empty;

                        ReportCommandCompelted(provider);
                    });
                }
                else if (mSwitchEventLatched)
                {
                    mSwitchEventLatched = false;

                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);

                        // Reports the current switch states at the moment of the poll, not the
                        // states at the moment the change was latched.
                        SwitchStatesReportedEvent?.Invoke(new PortalSwitchStates()
                        {
                            FrontDoorSwitchIsOpen = FrontDoorSwitchIsOpen,
                            LightBeamSwitchIsBroken = LightBeamSwitchIsBlocked
                        });

                        ReportCommandCompelted(provider);
                    });
                }
                else
                {
                    // With nothing pending the poll is answered empty, as the board does.
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        Thread.Sleep(10);
                        ReportCommandCompelted(provider);
                    });
                }
            }
            else if (command == HardwareCommands.PortalControlSendRequest)
            {
                // Send requests need no emulated effect and are only answered after the usual 10
                // ms.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    ReportCommandCompelted(provider);
                });
            }
            else if(command == HardwareCommands.PortalControlSend)
            {
                // The payload is scanned byte by byte from offset 8 with the top bit of each byte
                // masked off. Known control bytes change emulator state or skip their parameter
                // bytes; any other byte is printed on the LCD as a character. Scanning stops after
                // a byte of 3 or at the end of the payload.
                byte[] commandPayload = provider.GetCommandPayload();

                // First 8 bytes are a header we will discard
                int index = 8;
                bool printStringTagFound = false;

                while (index < commandPayload.Length && !printStringTagFound)
                {
                    byte tag = (commandPayload[index++] &= 0b01111111);
                    
                    switch (tag)
                    {
                        // A byte of 28 followed by 48 and then 49 unlocks the front door for 8
                        // seconds on a background task; 28 followed by 48 and another value does
                        // nothing but consume the two bytes.
                        case 28:
                        {
                            byte textType = (byte) (commandPayload[index++] & 0b01111111);
                            // When the second byte is not 48, only that byte is consumed and the
                            // byte after it is read as the next tag.
                            if (textType != 48)
                            {
                                continue;
                            }

                            byte fontType = (byte) (commandPayload[index++] & 0b01111111);
                            if (fontType == 49)
                            {
                                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                {
                                    FrontDoorIsLocked = false;
                                    Thread.Sleep(8000);
                                    FrontDoorIsLocked = true;
                                });
                            }

                            continue;
                        }

                        // Makes the next read poll report the current switch states even when
                        // neither switch has changed.
                        case 30:
                        {
                            mSwitchEventLatched = true;
                            continue;
                        }

                        // Consumes the next two bytes without acting on them.
                        case 19:
                        {
                            index += 2;
                            continue;
                        }

                        // Consumes the next byte without acting on them.
                        case 26:
                        {
                            index++;
                            continue;
                        }

                        case 12:
                        {
                            //  LCD mode IS NOT cleared when the text is cleared
                            LcdDisplayedText = string.Empty;
                            // Clearing the text also turns the '*' echo off, so keypad digits are
                            // shown as typed until a byte of 11 arrives.
                            mHideKeyPadEcho = false;
                            continue;
                        }

                        case 11:
                        {
                            mHideKeyPadEcho = true;
                            continue;
                        }

                        case 9:
                        {
                            // Enables keypad input; pressing ENT or a function key disables it
                            // again.
                            NumPadInputIsEnabled = true;
                            continue;
                        }

                        case 3:
                        {
                            // The loop condition then ends the scan, so any bytes after this one
                            // are not printed.
                            printStringTagFound = true;
                            continue;
                        }

                        // These values are ignored without consuming any following bytes, and they
                        // are not printed.
                        case 14:
                        case 15:
                        case 17:
                        case 22:
                        case 29:
                        case 31:
                        {
                            continue;
                        }
                    }
                    
                    //  We found text to print in the LCD
                    AddCharToLcdText((char)tag, true);
                }

                // The board is answered after the payload has been applied, so the LCD and state
                // changes are already visible when the caller is told the command finished.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    ReportCommandCompelted(provider);
                });
            }
        }

        /// <summary>
        /// Frees the board for the next command, gives the provider a one-byte response of 6 and
        /// finishes it, then starts the oldest queued command. All of this happens under the lock
        /// so a new caller cannot slip in between.
        /// </summary>
        private void ReportCommandCompelted(IGenericCommandProvider<HardwareCommands> provider)
        {
            lock (mCommandActiveLock)
            {
                mCommandIsActive = false;
                provider.ProcessResponse(new byte[] { 6 });
                provider.Finished();

                if (mCommandQueue.Count > 0)
                {
                    SendCommandToDevice(mCommandQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Fails through ThrowIfReaderError before any delay, otherwise waits the full read time as
        /// a real scan would. It then returns either null for a simulated timeout or the tags of
        /// all tools marked WillScanPortal.
        /// </summary>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            ThrowIfReaderError();

            Thread.Sleep(millisecToRead);
            
            if (RfidReaderTimeout)
            {
                Log.Write(Log.Type.Warning, "Emulator requested RFID reader timeout (return null on ReadTags() request)");
                if (!StickyErrors)
                {
                    RfidReaderTimeout = false;
                }

                // Add a small delay because the real HAL is over a serial port, and we don't want the polling thread spinning at a huge rate
                Thread.Sleep(2000);
                
                // A null result stands for a read timeout; callers get no tag set at all rather
                // than an empty one.
                return null;
            }

            // Tools with a null tag are skipped, and tags are listed in the order of ToolData,
            // absent tools first.
            return new RfidReadSet(mToolData.Where(td => td.WillScanPortal && td.Tag != null).Select(td => td.Tag).ToList());
        }

        public string GetReaderInfo()
        {
            ThrowIfReaderError();
            return "This is a software simulated RFID tag reader";
        }

        public void ConfigureRegion()
        {
            ThrowIfReaderError();
        }

        /// <summary>
        /// Also runs from the constructor, where the reader error flag is still false. A null
        /// string is replaced by the serialized default Impinj settings, so GetConfigurationString
        /// never returns null after construction.
        /// </summary>
        public void SetConfiguration(string serializedConfigString)
        {
            ThrowIfReaderError();

            if (serializedConfigString == null)
            {
                Log.Write("Emulator received null config string, manually creating default values");
                serializedConfigString = ImpinjReaderSettingsSerializer.SerializeToString(ImpinjReaderSettings.GetDefaultReaderSettings());
            }

            mConfigurationString = serializedConfigString;
        }

        public void SetGpOutput(int portNumber, bool state)
        {
            ThrowIfReaderError();
        }

        /// <summary>
        /// The interface gives only green and red, so orange is always switched off here.
        /// </summary>
        public void SetAndonLightState(bool greenIsOn, bool redIsOn)
        {
            ThrowIfReaderError();
            
            AndonGreenLightIsActive = greenIsOn;
            AndonRedLightIsActive = redIsOn;
            AndonOrangeLightIsActive = false;
        }

        #endregion


        #region Access Cabinet Emulator

        #region Front Door Access Control Device Properties

        /// <summary>
        /// Set only by the timed unlock started from a send payload; it stays false for 8 seconds
        /// and then locks again.
        /// </summary>
        public bool FrontDoorIsLocked
        {
            get => mFrontDoorIsLocked;
            private set
            {
                mFrontDoorIsLocked = value;
                OnPropertyChanged(nameof(FrontDoorIsLocked));
            }
        }

        public ICommand FrontDoorToggleKeyOverrideCommand { get; }
        private void FrontDoorToggleKeyOverrideCommandExecute()
        {
            IsKeyBypassed = !IsKeyBypassed;
        }

        public bool IsKeyBypassed
        {
            get => mIsKeyBypassed;
            set
            {
                mIsKeyBypassed = value;
                OnPropertyChanged(nameof(IsKeyBypassed));
            }
        }

        public ICommand FrontDoorToggleStateCommand { get; }
        /// <summary>
        /// Closing is always allowed; opening is allowed only while the door is unlocked or the key
        /// override is on. A locked door without the override leaves the switch closed.
        /// </summary>
        private void FrontDoorToggleStateCommandExecute()
        {
            if (FrontDoorSwitchIsOpen)
            {
                FrontDoorSwitchIsOpen = false;
                return;
            }

            if (!FrontDoorIsLocked || IsKeyBypassed)
            {
                FrontDoorSwitchIsOpen = true;
            }
        }

        /// <summary>
        /// Only a real change latches a switch event, so setting the same value twice leads to one
        /// report, not two.
        /// </summary>
        public bool FrontDoorSwitchIsOpen
        {
            get => mFrontDoorSwitchIsOpen;
            set
            {
                if (value != mFrontDoorSwitchIsOpen)
                {
                    mSwitchEventLatched = true;
                    mFrontDoorSwitchIsOpen = value;
                    OnPropertyChanged(nameof(FrontDoorSwitchIsOpen));
                }
            }
        }

        public ICommand LightBeamSwitchToggleStateCommand { get; }
        private void LightBeamSwitchToggleStateCommandExecute()
        {
            LightBeamSwitchIsBlocked = !LightBeamSwitchIsBlocked;
        }
        /// <summary>
        /// Same latching rule as the door switch: only an actual change queues a report for the
        /// next read poll.
        /// </summary>
        public bool LightBeamSwitchIsBlocked
        {
            get => mLightBeamSwitchIsBlocked;
            set 
            {
                if (value != mLightBeamSwitchIsBlocked)
                {
                    mSwitchEventLatched = true;
                    mLightBeamSwitchIsBlocked = value;
                    OnPropertyChanged(nameof(LightBeamSwitchIsBlocked));
                }
            }
        }
        
        #endregion


        #region Access NumPad Device Properties

        /// <summary>
        /// Button captions as shown on the emulator keypad; KeyPadPressCommandExecute decides the
        /// key type from this text (digits, "-", "/", "BS", "ENT", anything else is a function
        /// key).
        /// </summary>
        public List<string> KeyPadButtons { get; } = new List<string>() { "1","2","3","XA","XB",
                                                                          "4","5","6","XC","XD",
                                                                          "7","8","9","XE","XF",
                                                                          "BS","0","ENT","XG","XH",
                                                                          "-","/","XI","XJ",
                                                                          "XK","XL","XM","XN",
                                                                          "XO","XP"};

        public ICommand KeyPadPressCommand { get; }
        /// <summary>
        /// Digits and "-" or "/" are added only while input is enabled, the buffer holds fewer than
        /// 14 characters and the current LCD row has room. ENT latches the buffer for the next poll
        /// and disables input.
        /// </summary>
        private void KeyPadPressCommandExecute(string buttonText)
        {
            // Simulated board failure swallows the key press, so nothing is echoed or latched.
            if (CbiWillFail)
            {
                if (!StickyErrors)
                {
                    CbiWillFail = false;
                }

                return;
            }

            // Check if this button was a text backspace
            if (buttonText == "BS")
            {
                // Backspace removes one character from both the LCD and the buffer, so the LCD
                // echo and the buffer stay the same length.
                if (NumPadInputIsEnabled && mUserEnteredNumPadBuffer.Length > 0)
                {
                    LcdDisplayedText = DeleteCharsFromEnd(LcdDisplayedText, 1);
                    mUserEnteredNumPadBuffer = DeleteCharsFromEnd(mUserEnteredNumPadBuffer, 1);
                }
            }

            // Check if the user pressed enter
            else if (buttonText == "ENT")
            {
                if (NumPadInputIsEnabled)
                {
                    // The buffer is moved to the latched copy and cleared, so new typing cannot
                    // change what the next poll reports.
                    mLatchedUserEnteredNumPadBuffer = mUserEnteredNumPadBuffer;
                    mUserEnteredNumPadBuffer = string.Empty;

                    mKeyPadTextInputLatched = true;
                    NumPadInputIsEnabled = false;
                }
            }

            // Check if this button was a numeric key or a '-/'
            else if (int.TryParse(buttonText, out _) || buttonText == "-" || buttonText == "/")
            {
                // The 14-character limit is checked before the LCD row limit; a row-full refusal
                // from AddCharToLcdText also leaves the buffer unchanged.
                if (NumPadInputIsEnabled && mUserEnteredNumPadBuffer.Length < 14)
                {
                    // Auto line feed is off for keypad echo, so typing stops at the end of the
                    // current LCD row instead of wrapping.
                    if (AddCharToLcdText(mHideKeyPadEcho ? '*' : buttonText[0], false))
                    {
                        mUserEnteredNumPadBuffer += buttonText;
                    }
                }
            }
            
            // This button was a function key (like 'XA', 'XB', 'XC'->..->'XP')
            else
            {
                // A function key discards any typed digits and is reported on the next poll
                // regardless of whether input was enabled.
                mUserEnteredNumPadBuffer = string.Empty;

                mKeyPadFunctionInputLatched = true;
                mLatchedUserEnteredFunctionKey = buttonText;
                NumPadInputIsEnabled = false;
            }
        }

        /// <summary>
        /// A trailing newline is removed along with the requested characters. For example, "12\n"
        /// with numChars 1 has 2 characters cut, giving "1".
        /// </summary>
        private string DeleteCharsFromEnd(string text, int numChars)
        {
            if (text.EndsWith("\n"))
            {
                numChars++;
            }

            return text.Substring(0, text.Length - numChars);
        }

        public bool NumPadInputIsEnabled
        {
            get => mNumPadInputIsEnabled;
            private set
            {
                mNumPadInputIsEnabled = value;
                OnPropertyChanged(nameof(NumPadInputIsEnabled));
            }
        }

        public string LcdDisplayedText
        {
            get => mLcdDisplayedText;
            private set
            {
                mLcdDisplayedText = value;
                OnPropertyChanged(nameof(LcdDisplayedText));
            }
        }

        /// <summary>
        /// Returns true if character was sucessfully added, otherwise false if it was too long </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        private bool AddCharToLcdText(char character, bool autoLineFeed = true)
        {
            // The LCD is modelled as 4 rows of 20 characters with a newline between rows: 20 + 1 +
            // 20 + 1 + 20 + 1 + 20 = 83 characters. A row is full at lengths 20, 41 and 62. With
            // auto line feed a newline is added before the character, for example length 20
            // becomes 22. Without it the character is refused.
            const int emulatorMaxCharacters = 83;
            if (LcdDisplayedText.Length == emulatorMaxCharacters)
            {
                return false;
            }

            if (LcdDisplayedText.Length == 20 || LcdDisplayedText.Length == 41 || LcdDisplayedText.Length == 62)
            {
                if (autoLineFeed)
                {
                    LcdDisplayedText += "\n";
                    LcdDisplayedText += character.ToString();
                    return true;
                }
                else
                {
                    return false;  
                }
            }

            LcdDisplayedText += character.ToString();
            return true;
        }

        #endregion


        #region Access Andon Lights Device Properties

        public bool AndonRedLightIsActive
        {
            get => mAndonRedLightIsActive;
            private set
            {
                mAndonRedLightIsActive = value;
                OnPropertyChanged(nameof(AndonRedLightIsActive));
            }
        }
        public bool AndonOrangeLightIsActive
        {
            get => mAndonOrangeLightIsActive;
            private set
            {
                mAndonOrangeLightIsActive = value;
                OnPropertyChanged(nameof(AndonOrangeLightIsActive));
            }
        }
        public bool AndonGreenLightIsActive
        {
            get => mAndonGreenLightIsActive;
            private set
            {
                mAndonGreenLightIsActive = value;
                OnPropertyChanged(nameof(AndonGreenLightIsActive));
            }
        }

        #endregion


        #region RFID Tag Emulator Device Properties

        public ICommand SendFrontBadgeScanCommand { get; }
        private bool SendFrontBadgeScanCommandCanExecute()
        {
            return !string.IsNullOrEmpty(FrontDoorBadgeScannerText);
        }
        private void SendFrontBadgeScanCommandExecute()
        {
            string barcodeData = FrontDoorBadgeScannerText;
            Log.Write("Emulating front door badge scan: " + barcodeData);

            // The clear event is published before the scan so listeners drop earlier scan data
            // first; the text box is emptied afterwards, which disables the command until new text
            // is typed.
            mDeviceInfo.EventManager.GetEvent<UserScanClearDataEvent>().Publish(false);
            mDeviceInfo.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(barcodeData, UserScanSources.RfIdeasBadgeReader, 0, false));

            FrontDoorBadgeScannerText = string.Empty;
        }   

        public string FrontDoorBadgeScannerText
        {
            get => mFrontDoorBadgeScannerText;
            set
            {
                mFrontDoorBadgeScannerText = value;
                OnPropertyChanged(nameof(FrontDoorBadgeScannerText));
            }
        }



        public ObservableCollectionRange<TagEmulatorDataDisplay> ToolData
        {
            get => mToolData;
            private set
            {
                mToolData = value;
                OnPropertyChanged(nameof(ToolData));
            }
        }
 
        /// <summary>
        /// Reads this location's tools from the database and keeps only those with a tag, absent
        /// tools first and then by display name. Every scan flag starts false, which is why
        /// reloading also clears all marks.
        /// </summary>
        private void LoadToolDataForDisplay()
        {
            List<ToolDisplay> tools;
            using (DbConnection tDc = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                tDc.Open();
                tools = new ToolDisplayGetter(tDc, mDeviceInfo.UserDefinedFieldCache).FilterByLocationId(mDeviceInfo.DeviceLocation.Id, false);
            }

            ToolData = new ObservableCollectionRange<TagEmulatorDataDisplay>(tools
                                                                           .Where(t => t.ToolInfo.Tag != null)
                                                                           .Select(t => new TagEmulatorDataDisplay(t, mDeviceInfo.IsEmployeeLoggedIn? (int?)mDeviceInfo.CurrentEmployee.Id : null, false))
                                                                           .OrderByDescending(c => c.IsAbsent).ThenBy(c => c.DisplayName)
                                                                           .ToList());
        }

        public ICommand ClearWillScanAllToolsCommand { get; }
        private void ClearWillScanAllToolsCommandExecute()
        {
            foreach (TagEmulatorDataDisplay toolData in ToolData)
            {
                toolData.WillScanPortal = false;
            }
        }

        public ICommand SetWillScanAllIssuedToolsCommand { get; }
        /// <summary>
        /// Marks every absent tool for scanning and leaves the flags of present tools unchanged.
        /// </summary>
        private void SetWillScanAllIssuedToolsCommandExecute()
        {
            foreach (TagEmulatorDataDisplay toolData in ToolData)
            {
                if (toolData.IsAbsent)
                {
                    toolData.WillScanPortal = true;
                }
            }
        }

        public ICommand SetWillScanAllEmployeeIssuedToolsCommand { get; }
        /// <summary>
        /// Marks tools issued to the current employee and leaves every other tool's flag as it was,
        /// unlike the employee-change handler, which also clears the rest.
        /// </summary>
        private void SetWillScanAllEmployeeIssuedToolsCommandExecute()
        {
            foreach (TagEmulatorDataDisplay toolData in ToolData)
            {
                if (toolData.mToolData.IsIssuedForEmployee(mDeviceInfo.CurrentEmployee.Id))
                {
                    toolData.WillScanPortal = true;
                }
            }
        }

        /// <summary>
        /// When true, each employee change sets the scan marks to exactly that employee's issued
        /// tools.
        /// </summary>
        public bool AutoSetScanEmployeeIssuedTools
        {
            get => mAutoSetScanEmployeeIssuedTools;
            set
            {
                mAutoSetScanEmployeeIssuedTools = value;
                OnPropertyChanged(nameof(AutoSetScanEmployeeIssuedTools));
            }
        }

        #endregion


        #region Error Simulation Properties

        public bool StickyErrors
        {
            get => mStickyErrors;
            set
            {
                if (mStickyErrors != value)
                {
                    mStickyErrors = value;
                    OnPropertyChanged(nameof(StickyErrors));
                }
            }
        }

        /// <summary>
        /// Called at the start of every reader operation. It throws a plain Exception while
        /// RfidReaderWillFail is set, clearing the flag first unless errors are sticky, so a
        /// non-sticky failure affects only one call.
        /// </summary>
        private void ThrowIfReaderError()
        {
            if (RfidReaderWillFail)
            {
                if (!StickyErrors)
                {
                    RfidReaderWillFail = false;
                }

                throw new Exception("Emulator requested failure on RFID reader module access");
            }
        }
        public bool RfidReaderWillFail
        {
            get => mRfidReaderWillFail;
            set
            {
                if (mRfidReaderWillFail != value)
                {
                    mRfidReaderWillFail = value;
                    OnPropertyChanged(nameof(RfidReaderWillFail));
                }
            }
        }

        /// <summary>
        /// Read by ReadTags after its scan delay; a non-sticky timeout is cleared after one null
        /// result.
        /// </summary>
        public bool RfidReaderTimeout
        {
            get => mRfidReaderTimeout;
            set
            {
                if (mRfidReaderTimeout != value)
                {
                    mRfidReaderTimeout = value;
                    OnPropertyChanged(nameof(RfidReaderTimeout));
                }
            }
        }

        /// <summary>
        /// Makes the next board command wait out its timeout without a response, and drops keypad
        /// presses while set. Both paths clear the flag after one use unless errors are sticky.
        /// </summary>
        public bool CbiWillFail
        {
            get => mCbiWillFail;
            set
            {
                if (mCbiWillFail != value)
                {
                    mCbiWillFail = value;
                    OnPropertyChanged(nameof(CbiWillFail));
                }
            }
        }
        #endregion

        #endregion
    }
}
