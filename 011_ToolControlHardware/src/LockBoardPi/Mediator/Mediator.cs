using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.LockBoardPi.CameraSystem;
using ToolControlHardware.LockBoardPi.EthernetSwitch;
using ToolControlHardware.LockBoardPi.IlluminationSystem;
using ToolControlHardware.LockBoardPi.IO_Expander;
using ToolControlHardware.LockBoardPi.LockSystem;
using ToolControlHardware.LockBoardPi.PC_Communication;
using ToolControlHardware.LockBoardPi.PowerSystem;
using ToolControlHardware.LockBoardPi.StatusLeds;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    /// <summary>
    /// This mediator provides sharing between all of the individual hardware areas.
    /// Issues caused by hardware are reported through DisplayLogHelper.  If there is
    /// a problem that needs to be reported outside of the context of the mediator or
    /// a hardware manager to be fed back into the system, that would be done via a
    /// property that would ultimately utilize the NotifyPropertyChanged method. Do not
    /// utilize this mechanism to talk between hardware managers.  Use the mediator.
    /// </summary>
    public abstract class Mediator : INotifyPropertyChanged, IDisposable
    {
        // used in task groups to cancel pending / remaining tasks
        private CancellationTokenSource mConnectTasksCancelToken;

        private const string LOG_PREFIX = "MED";

        /// <summary>
        /// The latest from the DisplayLogHelper. Usually a copy of everything.
        /// </summary>
        public string CommunicationsLog
        {
            get => mCommunicationsLog;
            set
            {
                mCommunicationsLog = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The latest from the power system monitor.
        /// </summary>
        public string PowerSystemManagerDisplay
        {
            get => mPowerSystemManagerDisplay;
            private set
            {
                mPowerSystemManagerDisplay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The current mode. Application mode is used while the lockbox is in normal use.
        /// Boot mode has reduced functionality and exists only to let firmware be updated.
        /// </summary>
        public BootStatusResponse.BootModeStatusValues BootMode { get; private set; } = BootStatusResponse.BootModeStatusValues.BootMode;


#region DECLARATIONS - private

        // perform token activities in locked context
        private readonly object mConnectTokenLock = new object();

        // to be disposed of in the Dispose method
        protected readonly List<Action> mEventDisposalList = new List<Action>();

        // backer for CommunicationsLog
        private string mCommunicationsLog;

        // backer for PowerSystemManagerDisplay
        private string mPowerSystemManagerDisplay;

        // hardware managers
        private PowerSystemManager        mPowerSystemMonitor;
        private IlluminationManager       mIlluminationManager;
        private CameraManager             mCameraManager;
        private LockManager               mLockManager;
        private EnetSwitchManager         mEnetSwitchManager;
        private StatusLedManager          mStatusLedManager;
        private PC_CommunicationManager   mPcCommunicationManager;
        private PCAL6416A                 mIO_3_3_V_Expander;
        private PCAL6416A                 mIO_5_V_Expander;

        // system mode, set by the PC
        // other modes are used during system test and special operations
        private SystemModes mSystemMode;

        // to be overridden as appropriate for the platform
        protected abstract ICommandHandler CreateSoftwareUpdateHandler();
        protected abstract ushort          BootloaderVersionId { get; }
        protected abstract bool            BypassEnetSwitch { get; }
        protected abstract bool            BypassIllumination { get; }
        protected abstract bool            BypassCameras { get; }
        protected abstract bool            ResponsibleForGpioToKillPower { get; }
        protected abstract void            DispatcherInvoke(bool isHighPriority, Action theAction);
        protected abstract void            CreateInterruptHandler( GPIO_Definition pin, Action<bool> callback, bool isActiveLow );
        protected abstract void            GpioControllerInit( );
        protected abstract void            GpioControllerDispose();        
        protected abstract void            InitGpioPin( GPIO_Definition pin, bool isOutput, bool initialOutputIsHigh = false );
        protected abstract void            ChangeGpio( GPIO_Definition pin, bool newState );
        protected abstract bool            ReadGpioPin( GPIO_Definition pin );
        protected abstract ISpiHal         GetSpiProvider();
        protected abstract II2cProvider    GetI2cProvider();
        protected abstract ICommandExchanger CommunicationHardwareLayerGetter();

        #endregion DECLARATIONS - private
        #region METHODS - public

        /// <summary>
        /// This changes the operational mode back and forth between boot and fully
        /// operational modes.
        /// </summary>
        public void BootModeExecute()
        {
            // Toggles between the two modes. Any other value leaves the mode unchanged, but ReInit
            // below still runs.
            switch ( BootMode )
            {
                case BootStatusResponse.BootModeStatusValues.BootMode:
                    BootModeExecute( BootStatusResponse.BootModeStatusValues.ApplicationMode );
                    break;

                case BootStatusResponse.BootModeStatusValues.ApplicationMode:
                    BootModeExecute( BootStatusResponse.BootModeStatusValues.BootMode );
                    break;
            }

            // tell the communications package that it has to clear buffers and
            // reset states for incoming data
            mPcCommunicationManager.ReInit();
        }

        /// <summary>
        /// This changes the boot mode to the state specified. 
        /// </summary>
        public void BootModeExecute( BootStatusResponse.BootModeStatusValues mode )
        {
            // Only ApplicationMode and BootMode change anything. Other values are logged and
            // ignored.
            DisplayLogHelper.Add( LOG_PREFIX, $"Entering {mode}", "-" );

            switch ( mode )
            {
                case BootStatusResponse.BootModeStatusValues.ApplicationMode:

                    BootMode = BootStatusResponse.BootModeStatusValues.ApplicationMode;

                    mCameraManager.SetAllCameras( true );
                    mEnetSwitchManager.WakeSwitch2( null );

                    // Health updates go to the PC only in application mode. Boot mode stops them.
                    mPowerSystemMonitor.HealthSendUpdatesStart(
                        mPcCommunicationManager.CommandSend );

                    // Green blinking marks application mode. Red blinking marks boot mode.
                    mStatusLedManager.ChangeColorMode( StatusLedManager.Colors.Red, StatusLedManager.Modes.Off );
                    mStatusLedManager.ChangeColorMode( StatusLedManager.Colors.Green, StatusLedManager.Modes.Blink );
                    break;

                case BootStatusResponse.BootModeStatusValues.BootMode:

                    BootMode = BootStatusResponse.BootModeStatusValues.BootMode;

                    // Cameras are switched off before being told to sleep.
                    mCameraManager.SetAllCameras( false );
                    mCameraManager.Sleep();
                    mEnetSwitchManager.SleepSwitch2( null );

                    mPowerSystemMonitor.HealthSendUpdatesStop();

                    mStatusLedManager.ChangeColorMode( StatusLedManager.Colors.Red, StatusLedManager.Modes.Blink );
                    mStatusLedManager.ChangeColorMode( StatusLedManager.Colors.Green, StatusLedManager.Modes.Off );
                    break;
            }

            DisplayLogHelper.Add( LOG_PREFIX, $"BOOTMODE={BootMode}", "-" );
        }

        /// <summary>
        /// Always logged. It is sent to the PC only in application mode.
        /// </summary>
        private void ReportErrorState( ReportErrorStateErrors error, byte[] data = null )
        {
            DisplayLogHelper.Add( LOG_PREFIX, $"{nameof( error )}={error}", data, false );

            if ( BootMode == BootStatusResponse.BootModeStatusValues.ApplicationMode )
            {
                // Payload is the error code as its first byte, followed by data if any.
                List<byte> args = new List<byte>() { (byte)error };

                if ( data != null )
                {
                    args.AddRange( data );
                }

                mPcCommunicationManager.CommandSend( HardwareCommands.ReportErrorState,
                    args.ToArray() );
            }
        }

        /// <summary>
        /// Every connection change, including a disconnect, cancels the pending check from the
        /// previous connection. Only one check task is live at a time.
        /// </summary>
        private void OnPcConnectionChangedEvent( bool isConnected )
        {
            DisplayLogHelper.Add( LOG_PREFIX, $"{nameof( isConnected )} = {isConnected}", "-" );

            // tell tasks to stop what they're doing if they are running. overriding of old
            // task group is intentional. there will only be one task group active at a time.
            lock ( mConnectTokenLock )
            {
                mConnectTasksCancelToken?.Cancel();
            }

            // PC connected and we are in application mode
            if ( isConnected && BootMode == BootStatusResponse.BootModeStatusValues.ApplicationMode )
            {
                // A fresh token per connection, so a reconnect within the 1000 ms delay aborts the
                // older task's lock check.
                CancellationTokenSource localConnectTasksCancelToken = new CancellationTokenSource();
                lock ( mConnectTokenLock )
                {
                    mConnectTasksCancelToken = localConnectTasksCancelToken;
                }

                // when the PC connects to us, the PC will require certain tasks to
                // be done right away such as reporting errors, presence (unlocks),
                // notification of some kind of activity, etc... better to not eat
                // up callback time within the connection thread callback.
                Task.Run( () =>
                {
                    // give it a little time to get the first command out the door.
                    Thread.Sleep( 1000 );

                    // Cancellation is only checked once, after the delay. A cancel arriving during
                    // CheckForUnexpectedUnlock does not stop it.
                    bool cancelled = localConnectTasksCancelToken.IsCancellationRequested;

                    if ( cancelled )
                    {
                        // abort session level validation if a new connection occurred
                        DisplayLogHelper.Add( LOG_PREFIX, $"{nameof( OnPcConnectionChangedEvent )}: Aborting cancelled task", "-" );
                    }
                    else
                    {
                        // make sure that we required to be locked or unlocked for session
                        // and take appropriate action if the sensor says something different.
                        mLockManager.CheckForUnexpectedUnlock();
                    }

                    // this task is done, garbage collect
                    lock ( mConnectTokenLock )
                    {
                        // Disposed under the same lock that guards Cancel, so Cancel never runs on
                        // a token being disposed here.
                        localConnectTasksCancelToken.Dispose();

                        // Only clears the field if no newer connection has replaced it. Otherwise
                        // the newer task's token would be lost.
                        if ( localConnectTasksCancelToken == mConnectTasksCancelToken )
                        {
                            mConnectTasksCancelToken = null;
                        }
                    }
                } );
            }
        }

        /// <summary>
        /// Based on the command byte, create the appropriate handler object.  Can also
        /// create objects that spew a bad command back to the PC depending on context.
        /// </summary>
        private ICommandHandler GetCommandHandler( HardwareCommands command )
        {
            ICommandHandler handler = null;

            switch ( command )
            {
                case HardwareCommands.CameraEcho:
                    handler = new CameraEchoHandler();
                    break;

                case HardwareCommands.SetCameraPowerState:
                    handler = new SetCameraPowerStateHandler( mCameraManager );
                    break;

                case HardwareCommands.RequestBatteryControlStatus:
                    handler = new RequestBatteryControlStatusHandler( mPowerSystemMonitor.HealthPollingKick );
                    break;

                case HardwareCommands.GetBootStatus:
                    // BootMode is captured when the handler is created, not when it answers.
                    handler = new GetBootStatusHandler( BootMode, BootloaderVersionId );
                    break;

                case HardwareCommands.BootLoaderExecute:
                    handler = new BootLoaderExecuteHandler( BootModeExecute );
                    break;

                case HardwareCommands.BatteryEjectMode:
                    handler = new BatteryEjectModeHandler( mPowerSystemMonitor.UpdateBatteryEjectMode );
                    break;

                case HardwareCommands.SetLockSwitchCount:
                    handler = new SetLockSwitchCountHandler( mLockManager );
                    break;

                case HardwareCommands.RequestLockStatus:
                    handler = new RequestLockStatusHandler( mLockManager );
                    break;

                case HardwareCommands.LockBox:
                    handler = new LockBoxHandler( mLockManager );
                    break;

                case HardwareCommands.SetSystemLEDs:
                    handler = new SetSystemLedHandler( mIlluminationManager );
                    break;

                case HardwareCommands.SelfUpdate:
                    handler = CreateSoftwareUpdateHandler();
                    break;

                case HardwareCommands.SetSystemMode:
                    handler = new SetSystemModeHandler( OnSystemModeChanged );
                    break;

                case HardwareCommands.SetPowerState:
                    handler = new SetPowerStateHandler(
                        () =>
                        {
                            // the input line that's supposed to kill the power seems to be
                            // problematic on some platforms... there, shutdown (-h) using this
                            // method seems to work good (-h is needed over -P for some reason).
                            if ( ResponsibleForGpioToKillPower )
                            {
                                // The pin is active low, so driving it false asserts the power
                                // kill. GpioInit leaves it high so the board stays powered.
                                ChangeGpio( GPIO_Definition.PowerKill_ActiveLow, false );
                            }
                            else
                            {
                                Process.Start( new ProcessStartInfo( "sudo", "shutdown -h now" ) );
                            }
                        },
                        () =>
                        {
                            // turn off stuff that might draw significant power or resources
                            // above and beyond the normal levels during sleep, hibernation,
                            // and shutdown.  things do happen async so who is going to win
                            // the race isn't known during shut down.
                            mCameraManager?.SetAllCameras( false );
                            // Null-conditional because power-state commands may arrive before or
                            // after these managers exist.
                            mIlluminationManager?.FullPowerDown();
                        } );
                    break;

                case HardwareCommands.ReadChargerRegister:
                    handler = new GetSmbRegisterHandler( mPowerSystemMonitor );
                    break;

                // commands that are known but not handled by this board
                case HardwareCommands.Reserved:
                case HardwareCommands.DrawerROIData:
                case HardwareCommands.TrainDrawerROIs:
                case HardwareCommands.DefineROI:
                case HardwareCommands.BoxStatus:
                case HardwareCommands.CameraHealth:
                case HardwareCommands.LockBoardHealth:
                case HardwareCommands.BadDrawerScanFault:
                case HardwareCommands.TakeImage:
                case HardwareCommands.ArchiveImage:
                case HardwareCommands.SendCalData:
                case HardwareCommands.BurnCameraWindowData:
                case HardwareCommands.SetCameraID:
                case HardwareCommands.SetSystemConfiguration:
                case HardwareCommands.SetCameraDrawerData:
                case HardwareCommands.SetCanvasOffsets:
                case HardwareCommands.ArchiveImageTransferComplete:
                case HardwareCommands.SetAuditImageOptions:
                case HardwareCommands.SetCameraDebugOptions:
                case HardwareCommands.ToolHistogramBitmap:
                case HardwareCommands.SetOperationalOptions:
                case HardwareCommands.ReportCalibrationData:
                case HardwareCommands.ArchiveJPEG:
                case HardwareCommands.SetSerialNumber:
                case HardwareCommands.CameraShutdown:
                case HardwareCommands.HardwareTest:
                case HardwareCommands.SetCutInValues:
                case HardwareCommands.BatteryControlStatusResponse:
                case HardwareCommands.FrontButtonPress:
                case HardwareCommands.DoorStatus:
                case HardwareCommands.RelayState:
                case HardwareCommands.ReportTagData:
                case HardwareCommands.ReportErrorState:
                case HardwareCommands.ReportDewarpTableAverages:
                case HardwareCommands.SendDewarpTableAverages:
                case HardwareCommands.FlashErase:
                case HardwareCommands.FlashProgram:
                case HardwareCommands.ResponseCmd:
                    handler = new ResponseHandler( HardwareResponseCodes.NotSupported );
                    break;

                default:
                    // Command values 0x8059 to 0x805C inclusive report NotSupported. Any other
                    // unlisted value reports BadCommand.
                    if ( (int)command >= 0x8059 && (int)command <= 0x805C )
                    {
                        handler = new ResponseHandler( HardwareResponseCodes.NotSupported );
                    }
                    else
                    {
                        handler = new ResponseHandler( HardwareResponseCodes.BadCommand );
                    }
                    break;
            }

            // if the specific handler won't work in any mode
            if ( handler == null )
            {
                // Only CreateSoftwareUpdateHandler can yield null here. Every other case
                // constructs a handler.
                handler = new ResponseHandler( HardwareResponseCodes.HandlerCreateFailed );
            }
            // if we can get a handler, but it doesn't work in this mode
            else if ( BootMode == BootStatusResponse.BootModeStatusValues.BootMode && !handler.BootModeSupport )
            {
                // In boot mode, handlers that do not declare BootModeSupport are swapped for a
                // NonBootMode response. This includes the NotSupported and BadCommand responders.
                handler = new ResponseHandler( HardwareResponseCodes.NonBootMode );
            }

            return handler;
        }

#endregion METHODS - public
#region Members part of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            // Raised through the platform dispatcher at normal priority. Subscribers run on the
            // dispatcher's thread, not on the thread that set the property.
            DispatcherInvoke( false, () =>
            {
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
            } );
        }

        #endregion Members part of INotifyPropertyChanged
        #region Manager Setup

        // handle further setup tasks once this class is constructed
        // handle object shutdown and disposal
        protected Mediator() { }

        /// <summary>
        /// Returns immediately. Hardware setup continues on a pool thread, so callers cannot assume
        /// any manager exists when this returns.
        /// </summary>
        protected void Initialize()
        {
            // this was all originally synchronous but sometimes delays / race
            // conditions / priority issues were causing hiccups in boot up, so
            // this is put into its own task.
            Task.Run( async () =>
            {
                // An exception thrown by a manager constructor lands in the catch below. It skips
                // every later init, the boot-mode setup and opening the port.
                try
                {
                    // hook up the communications log display
                    DisplayLogHelper.UpdateDisplayCallback = ( update ) => CommunicationsLog = update;

                    DisplayLogHelper.Add( LOG_PREFIX, $"Starting...", "-" );

                    // GPIO must come first: the expander reset lines and every camera and
                    // illumination enable are GPIO outputs.
                    GpioInit();

                    // A fixed 250 ms pause separates GPIO setup from the first I2C access to the
                    // expanders.
                    await Task.Delay( 250 );

                    // these individual inits will start the process up
                    IO_3_3V_Init();
                    IO_5V_Init();

                    // The expanders are created first because the status LED, switch, power,
                    // illumination, lock and camera delegates write through them.
                    StatusLedInit();
                    // Must precede CameraSystemInit, whose post-create step reads
                    // mPcCommunicationManager.CommandSend at that moment.
                    PC_CommunicationsInit();

                    EnetSwitchInit();

                    PowerSystemInit();
                    // Must precede CameraSystemInit, whose front-LED callback uses
                    // mIlluminationManager without a null check.
                    IlluminationSystemInit();
                    LockSystemInit();
                    // Boot mode is applied before the port opens, so the first PC command is
                    // handled in boot mode with cameras off.
                    CameraSystemInit();

                    // explicitly set the mode and call the dependent actions
                    BootModeExecute( BootStatusResponse.BootModeStatusValues.BootMode );

                    // open the port
                    mPcCommunicationManager.Init();
                }
                catch ( Exception e )
                {
                    // Initialization failures are only logged. The port stays closed if anything
                    // above throws.
                    DisplayLogHelper.Add( LOG_PREFIX, $"{e}", "-" );
                }
            } );
        }

        /// <summary>
        /// Common wrapper for carefully constructing each of the managers and reporting
        /// issues.
        /// </summary>
        /// <typeparam name="T">The class that we're working with.</typeparam>
        /// <param name="createManager">The method that locates or builds the object.</param>
        /// <param name="postCreateAction">Extra init needed in some cases.</param>
        /// <param name="title">Title of the display log item.</param>
        /// <returns>The object or null</returns>
        private T InitializerWrapper<T>( Func<T> createManager, Action<T> postCreateAction, string title ) where T : class
        {
            // Constructor exceptions are not caught here and propagate to the caller.
            T mgr = createManager?.Invoke() ?? null;

            try
            {
                // A failing post-create step is logged as an error. The manager is still returned
                // and kept, possibly not connected or started.
                postCreateAction?.Invoke( mgr );
                DisplayLogHelper.Add( title, "INITIALIZED", "-" );
            }
            catch ( Exception e )
            {
                DisplayLogHelper.Add( title, "ERROR = " + e.Message, "-" );
            }

            // A null postCreateAction still logs INITIALIZED.
            return mgr;
        }

        /// <summary>
        /// Partition off the GPIO setup to its own method
        /// </summary>
        private void GpioInit()
        {
            // this must be done before using the state of any gpio inputs or setting any outputs
            GpioControllerInit();

            /*** STATE DIAGRAM CAMERA POWER UP or DOWN ***/

            /*** 2- all sensor loads are removed and power rail is off ***/
            InitGpioPin( GPIO_Definition.IO_3_3V_Int_ActiveLow, false ); // PG
            // Every enable output starts low (off). The active-low PowerKill and reset outputs
            // start high, keeping power on and the expanders out of reset.
            InitGpioPin( GPIO_Definition.Camera1PowerEnable, true, false );
            InitGpioPin( GPIO_Definition.Camera2PowerEnable, true, false );

            /*** 3- turn on buck regulator (power kill), camera and expansion power remain off ***/
            InitGpioPin( GPIO_Definition.PowerKill_ActiveLow, true, true );
            InitGpioPin( GPIO_Definition.Camera3PowerEnable, true, false );
            InitGpioPin( GPIO_Definition.ExpansionPowerEnable, true, false );

            /*** 5- fault status is cleared inputs for use when rails are available ***/
            InitGpioPin( GPIO_Definition.IO_3_3V_Reset_ActiveLow, true, true );

            /*** 6- power on button pushed, detectable but still waiting for main charger ***/
            InitGpioPin( GPIO_Definition.PowerButtonPush_ActiveLow, false );

            /*** 7- charger is fine, some time has elapsed and settings check prior to power on  ***/
            InitGpioPin( GPIO_Definition.Camera4PowerEnable, true, false );
            InitGpioPin( GPIO_Definition.IlluminationPowerEnable, true, false );
            InitGpioPin( GPIO_Definition.Camera6PowerEnable, true, false );

            /*** 8- 5V PG/INT can be reset for use when rails are available ***/
            InitGpioPin( GPIO_Definition.IO_5V_Reset_ActiveLow, true, true );

            /*** 9- board and camera power are on  ***/
            InitGpioPin( GPIO_Definition.DrawerSensor, false ); // DIA
            InitGpioPin( GPIO_Definition.LockSensor, false );
            InitGpioPin( GPIO_Definition.I2C_SMB_Int_ActiveLow, false ); //SMB INTR
            InitGpioPin( GPIO_Definition.Camera5PowerEnable, true, false );

            InitGpioPin( GPIO_Definition.IO_5V_Int_ActiveLow, false );
        }

        /// <summary>
        /// Wrap the 3.3V IO expander creation, co locate auxilary systems
        /// </summary>
        private void IO_3_3V_Init()
        {
            mIO_3_3_V_Expander = InitializerWrapper( () => new PCAL6416A(
                0x21,

                ( newState ) => ChangeGpio( GPIO_Definition.IO_3_3V_Reset_ActiveLow, newState ),
                GetI2cProvider()
            ),
            mgr =>
            {
                // Blocks this init thread until the expander is connected, so the register writes
                // below do not race the connection.
                mgr.Connect().Wait();

                // Each port's output levels are written before its direction is configured, so
                // pins become outputs already at the written level.
                mgr.Output( PCAL6416A.Ports.Port0, 0b00000110 );
                mgr.Configure( PCAL6416A.Ports.Port0, 0b01100000 );
                mgr.Output( PCAL6416A.Ports.Port1, 0b00100000 );
                mgr.Configure( PCAL6416A.Ports.Port1, 0b00010111 );
            }, "IO 3.3V EXPANDER" );
        }

        /// <summary>
        /// Wrap the 5V IO expander creation
        /// </summary>
        private void IO_5V_Init()
        {
            mIO_5_V_Expander = InitializerWrapper( () => new PCAL6416A(
                0x20,

                ( newState ) => ChangeGpio( GPIO_Definition.IO_5V_Reset_ActiveLow, newState ),
                GetI2cProvider()
            ),
            mgr =>
            {
                // Same order as the 3.3V expander: output level first, then direction.
                mgr.Connect().Wait();

                mgr.Output( PCAL6416A.Ports.Port0, 0b00001010 );
                mgr.Configure( PCAL6416A.Ports.Port0, 0b00000000 );
                mgr.Output( PCAL6416A.Ports.Port1, 0b00000000 );
                mgr.Configure( PCAL6416A.Ports.Port1, 0b00000000 );
            }, "IO 5V EXPANDER" );
        }

        /// <summary>
        /// Wrap the LED controller setup
        /// </summary>
        private void StatusLedInit()
        {
            mStatusLedManager = InitializerWrapper( () => new StatusLedManager(
                new Dictionary<StatusLedManager.Colors, Action<bool>>
                {
                    { StatusLedManager.Colors.Red, ( bool newState ) => mIO_3_3_V_Expander?.Change( newState, PCAL6416A.Ports.Port1, 0b01000000, 0b00000000 ) },
                    { StatusLedManager.Colors.Green, ( bool newState ) => mIO_3_3_V_Expander?.Change( newState, PCAL6416A.Ports.Port1, 0b10000000, 0b00000000 ) }
                }
            ),
            mgr =>
            {
                mgr.Start();
            }, "STATUS LEDs" );
        }

        /// <summary>
        /// Wrap the power system setup
        /// </summary>
        private void PowerSystemInit()
        {
            // The SMB interrupt is active low, so the level reader inverts the pin to report true
            // while the interrupt is asserted.
            mPowerSystemMonitor = InitializerWrapper( () => new PowerSystemManager(
                ( update ) => PowerSystemManagerDisplay = update,

                ( cb ) => CreateInterruptHandler( GPIO_Definition.I2C_SMB_Int_ActiveLow, cb, true ),
                () => !ReadGpioPin( GPIO_Definition.I2C_SMB_Int_ActiveLow ),
                () => GetI2cProvider()
            ),
            mgr =>
            {
                // The power system drives its expander bit through a null-conditional call. It is
                // a no-op if the 3.3V expander is null or disposed.
                mgr.Connect( ( newState ) => mIO_3_3_V_Expander?.Change( newState, PCAL6416A.Ports.Port1, 0b00100000, 0b00000000 ) ).Wait();
            }, "POWER" );
        }

        /// <summary>
        /// Wrap the PC communications handling setup
        /// </summary>
        private void PC_CommunicationsInit()
        {
            mPcCommunicationManager = InitializerWrapper( () => new PC_CommunicationManager(
                GetCommandHandler,
                () => CommunicationHardwareLayerGetter()
            ),
            mgr =>
            {
                mgr.ConnectionChangedEvent += OnPcConnectionChangedEvent;
                mEventDisposalList.Add( () => mgr.ConnectionChangedEvent -= OnPcConnectionChangedEvent );
            }, "PC COMMUNICATIONS" );
        }

        /// <summary>
        /// Wrap the ethernet / USB switch setup
        /// </summary>
        private void EnetSwitchInit()
        {
            // Each switch control is inverted: requesting true drives the expander bit low.
            mEnetSwitchManager = InitializerWrapper( () => new EnetSwitchManager(
                ( newState ) => mIO_3_3_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00000010, 0b00000000 ),
                ( newState ) => mIO_3_3_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00001000, 0b00000000 ),
                ( newState ) => mIO_3_3_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00000100, 0b00000000 ),
                ( newState ) => mIO_3_3_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00010000, 0b00000000 ),
                BypassEnetSwitch,
                () => GetSpiProvider()
            ),
            mgr =>
            {
                mgr.Initialize();
            }, "ENET" );
        }

        private void IlluminationSystemInit()
        {
            mIlluminationManager = InitializerWrapper( ( ) => new IlluminationManager(
                ( newState ) => mIO_5_V_Expander?.Change( newState, PCAL6416A.Ports.Port0, 0b01000000, 0b00000000 ),
                ( newState ) => mIO_5_V_Expander?.Change( newState, PCAL6416A.Ports.Port0, 0b10000000, 0b00000000 ),
                ( newState ) => mIO_5_V_Expander?.Change( newState, PCAL6416A.Ports.Port0, 0b00100000, 0b00000000 ),
                ( newState ) => ChangeGpio( GPIO_Definition.IlluminationPowerEnable, newState )
            ),
            mgr =>
            {
                mgr.Initialize(BypassIllumination);
            }, "ILLUMINATION" );
        }

        private void LockSystemInit()
        {
            // No post-create step, so the lock manager is only constructed. Its actions are
            // marshalled to the dispatcher at high priority.
            mLockManager = InitializerWrapper( () => new LockManager(
                ( newState ) => mIO_5_V_Expander?.Change( newState, PCAL6416A.Ports.Port0, 0b00000100, 0b00001000 ),
                ( newState ) => mIO_5_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00010000, 0b00000000 ),
                ( newState ) => mIO_3_3_V_Expander?.Change( newState, PCAL6416A.Ports.Port0, 0b10000000, 0b00000000 ),

                () => ReadGpioPin( GPIO_Definition.LockSensor ),

                () =>
                {
                    DisplayLogHelper.Add( "LOCK DIAGNOSTICS 5V",
                        mIO_5_V_Expander.LogInfo(), "-" );
                    DisplayLogHelper.Add( "LOCK DIAGNOSTICS 3.3V",
                        mIO_3_3_V_Expander.LogInfo(), "-" );
                },

                ( error, data ) => ReportErrorState( error, data ),
                ( cb ) => CreateInterruptHandler( GPIO_Definition.LockSensor, cb, false ),
                ( action ) => DispatcherInvoke( true, () => action.Invoke() )
            ), null, "LOCK" );
        }

        private void CameraSystemInit()
        {
            // The power-enable array order is Camera4, 3, 2, 1, 5, 6. Its position is what
            // CameraManager receives, so reordering changes which camera each index powers.
            mCameraManager = InitializerWrapper( () => new CameraManager(
                ( newState ) => mIO_5_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00000001, 0b00000000 ),
                new Action<bool>[] {
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera4PowerEnable, newState ),
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera3PowerEnable, newState ),
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera2PowerEnable, newState ),
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera1PowerEnable, newState ),
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera5PowerEnable,newState ),
                    ( newState ) => ChangeGpio( GPIO_Definition.Camera6PowerEnable, newState )
                },
                ( newState ) => mIO_5_V_Expander?.Change( !newState, PCAL6416A.Ports.Port0, 0b00000010, 0b00000000 ),
                BypassCameras
            ),
            mgr =>
            {
                // The front-LED lambda reads mIlluminationManager on each call rather than
                // capturing it now.
                mgr.Start( mPcCommunicationManager.CommandSend,
                    ( isOn ) => mIlluminationManager.FrontLeds = isOn );
            }, "CAMERA" );
        }

        public void OnSystemModeChanged( SystemModes mode, Action<HardwareResponseCodes> responseCallback )
        {
            // Stored before the steps run because CameraModeChange reads mSystemMode when its turn
            // comes, not when the list is built.
            mSystemMode = mode;
            List<Action<Action<HardwareResponseCodes>>> actionList;

            // chose the appropriate actions to perform for the change
            switch ( mode )
            {
                case SystemModes.Production:
                case SystemModes.MaintenanceUnlocked:
                    actionList = ProductionMode_GetActionList();
                    break;

                case SystemModes.MaintenanceLocked:
                    actionList = MaintenanceLockedMode_GetActionList();
                    break;

                case SystemModes.Powerdown:
                    actionList = PowerDownMode_GetActionList();
                    break;

                case SystemModes.Sleep:
                    actionList = SleepMode_GetActionList();
                    break;

                case SystemModes.Suspend:
                    actionList = SuspendMode_GetActionList();
                    break;

                default:
                    // An unlisted mode throws to the caller. No response callback is invoked, and
                    // mSystemMode already holds the new value.
                    throw new NotImplementedException( mode.ToString() );
            }

            // convert the <Action> list to a Queue with <Action> items
            Queue<Action<Action<HardwareResponseCodes>>> actionQueue =
                new Queue<Action<Action<HardwareResponseCodes>>>( actionList );

            // let the process a queue handle the rest of this
            ProcessQueue( HardwareResponseCodes.Success, actionQueue, responseCallback );

            return;
        }

        // each of these returns an ordered list of actions that need to be performed in sequence
        // in order to change to that mode. each of the actions passed in the list takes a simple
        // callback method as a parameter.  this will allow for async execution of the mode commands
        // in each of the individual functions and provide a handoff to the next method that is part
        // of the list.

        private List<Action<Action<HardwareResponseCodes>>> ProductionMode_GetActionList() => new List<Action<Action<HardwareResponseCodes>>>
        {
            mCameraManager.Wake,
            mEnetSwitchManager.WakeSwitch2,
            mIlluminationManager.RearOnly,
            CameraModeChange,
            mLockManager.Unlock
        };

        /// <summary>
        /// Order matters. Cameras and switch 2 are woken before locking so cameras can report
        /// position, and illumination goes off last.
        /// </summary>
        private List<Action<Action<HardwareResponseCodes>>> SuspendMode_GetActionList() => new List<Action<Action<HardwareResponseCodes>>>
        {
            // lock and make sure cameras are in their correct position
            // cameras can report correct position with power on and in production
            mCameraManager.Wake,
            mEnetSwitchManager.WakeSwitch2,
            mLockManager.Lock,
            CameraModeChange,

            // turn off illumination to not cook / melt stuff
            mIlluminationManager.AllOff
        };

        /// <summary>
        /// Cameras must be confirmed asleep before switch 2 is put to sleep. Each entry is a
        /// delegate bound to the manager instance held when the list is built.
        /// </summary>
        private List<Action<Action<HardwareResponseCodes>>> SleepMode_GetActionList() => new List<Action<Action<HardwareResponseCodes>>>
        {
            // lock the box
            mLockManager.Lock,

            // put the APD in the right mode
            CameraModeChange,

            // turn off illumination to not cook / melt stuff
            mIlluminationManager.AllOff,

            // power off cameras and ensure that they are truly off before proceeding.
            mCameraManager.WaitForSleep,

            mEnetSwitchManager.SleepSwitch2
        };

        private List<Action<Action<HardwareResponseCodes>>> MaintenanceLockedMode_GetActionList()
            => new List<Action<Action<HardwareResponseCodes>>>
            {
                // wake everything up to ensure that comms can pass through, hopefully
                // this speeds things up a little bit.
                mCameraManager.Wake,
                mEnetSwitchManager.WakeSwitch2,

                // lock up
                mLockManager.Lock,
                CameraModeChange
            };

        /// <summary>
        /// The camera mode change goes first because WaitForPowerDown depends on the cameras having
        /// been told to check temperature and shut down.
        /// </summary>
        private List<Action<Action<HardwareResponseCodes>>> PowerDownMode_GetActionList() => new List<Action<Action<HardwareResponseCodes>>>
        {
            // tell all of the cameras to measure temperature and shut down if too hot.
            CameraModeChange,

            // turn off illumination to not cook / melt stuff
            mIlluminationManager.AllOff,

            // wait for all of the cameras to be powered down. also depends on telling them
            // to detect temperature and shut down.
            mCameraManager.WaitForPowerDown
        };

        /// <summary>
        /// Run the list of actions being passed in that must be performed to change
        /// the operational mode.
        /// </summary>
        private void ProcessQueue( HardwareResponseCodes result, Queue<Action<Action<HardwareResponseCodes>>> actionQueue, Action<HardwareResponseCodes> responseCallback )
        {
            // a single action in the queue completed
            Action<HardwareResponseCodes> conditionalNextStep = ( nextResult ) => ProcessQueue( nextResult, actionQueue, responseCallback );

            // if we are successful and there is something left to be done, get
            // the next action and execute it (often asynchronously)
            if ( result == HardwareResponseCodes.Success && actionQueue.Count > 0 )
            {
                // Runs one step at a time. The next step is dequeued only when the previous one
                // calls back with Success. The first other code is passed straight to
                // responseCallback, and the remaining steps are dropped. A step that never invokes
                // its callback stalls the sequence, and responseCallback is never called.
                Action<Action<HardwareResponseCodes>> nextAction = actionQueue.Dequeue();

                // Each step starts on a pool thread, so a step's own callback may come back on any
                // thread, and the recursion does not build up on one stack.
                Task.Run( () =>
                {
                    try
                    {
                        nextAction( conditionalNextStep );
                    }
                    catch ( Exception e )
                    {
                        DisplayLogHelper.Add( "SYSTEM MODE CHANGE", $"ERROR = {e.Message}", "-" );
                        // Only exceptions thrown synchronously by the step land here. They end the
                        // sequence with StateChangeFailure, and the queued steps are never run.
                        responseCallback( HardwareResponseCodes.StateChangeFailure );
                    }
                } );

                // With Success and an empty queue, responseCallback(Success) runs at once. This is
                // also the path when a mode's action list is empty.
                return;
            }

            // otherwise, we're done. indicate success or failure to the calling module.
            responseCallback( result );
        }

        private void CameraModeChange( Action<HardwareResponseCodes> callback )
        {
            mCameraManager.OnSystemModeChanged( mSystemMode, callback );
        }

        /// <summary>
        /// For use to clean up anything that might need disposing
        /// </summary>
        public virtual void Dispose()
        {
            // Event handlers are detached first so no connection callbacks arrive during teardown.
            mEventDisposalList.ForEach( d => d() );

            if ( mEnetSwitchManager != null )
            {
                mEnetSwitchManager.Dispose();
                mEnetSwitchManager = null;
            }

            // After this the expander fields are null, so any later LED, lock, camera or switch
            // delegate write becomes a no-op instead of touching a disposed expander.
            if ( mIO_3_3_V_Expander != null )
            {
                mIO_3_3_V_Expander.Dispose();
                mIO_3_3_V_Expander = null;
            }

            if ( mIO_5_V_Expander != null )
            {
                mIO_5_V_Expander.Dispose();
                mIO_5_V_Expander = null;
            }

            // these are all things that could be sending commands out
            // and they could be in the middle of being shutdown / shutting
            // down. do this last.

            mLockManager?.Dispose();
            // These may still be sending commands. They are disposed after the expanders and
            // before the GPIO controller they may still drive.
            mCameraManager?.Dispose();
            mPcCommunicationManager?.Dispose();
            mPowerSystemMonitor?.Dispose();
            mStatusLedManager?.Dispose();
            // Last, because managers disposed above may still toggle GPIO while shutting down.
            GpioControllerDispose();
        }

#endregion Manager Setup
    }
}
