/*
 * Walks a set of cameras through first-time setup one slot at a time, reporting progress through
 * StatusUpdated and the final ConditionInfo through the callback given to Start. Start shuts the
 * cameras off through the hardware layer, cuts all camera power and waits for it to settle. It
 * then opens a HardwareInterface listener on every camera slot and powers on only the current
 * target slot, beginning with Master. The first listener to report a connection is run through a
 * CameraBoard.Initializer, then sent the system configuration and the target slot's camera ID,
 * after which that camera is powered off and the next slot is powered on. Each step is an
 * asynchronous callback that chains the next, and any failure or timeout goes to FinishProcess;
 * the run succeeds once the Caboose slot has been completed.
 */
using System;
using System.Collections.Generic;

using Common;

using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;

using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Toolbox.Configuration;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;


namespace ToolControlDevice.Hardware.Toolbox
{
    public class Configurator : IHardwareInitializer
    {
        private readonly List<HardwareInterface> mCamHardwareInterfaceList = new List<HardwareInterface>();		// All the hardware Interfaces for all cameras in system
        private Action<ConditionInfo> mResultCallback;												// Final result callback for the camera connection process.	
        private readonly IToolboxHAL mHwLayer;														// HW Layer for connecting.

        private TimerWithStatusUpdate mTimeoutTimer;											    // Tracks timeout for connecting and other wait times.
        private readonly FirmwareVersions mFirmwareVersions;												// Info on current FW version for upgrade if necessary.
        private HardwareInterface mCurrentActiveHardwareInterface;										// Camera hardware Interface we're currently trying to connect or set.
        private CameraHardwareSlots mSlotToRecreate;												// Identifies the Camera slot to recreate after intermediate steps.
        private readonly ConfigurationSelectionData mConfigurationData;

        // These are all made per camera connect / check / firmware update
        private CameraHardwareSlots mCurrentTargetHardwareSlot;

        /// <summary>
        /// Camera wrapper built from the initializer's hardware interface; it carries the system
        /// config and ID commands and is disposed and set to null as soon as the ID command
        /// answers.
        /// </summary>
        private CameraHW mConnectedCameraHw;
        /// <summary>
        /// Set while a CameraBoard.Initializer is running so that further connection events, from
        /// this or any other slot, are ignored until its result arrives; Start clears it.
        /// </summary>
        private bool mInitializeInProgress;

        public event Action<string> StatusUpdated;

        /// <summary>
        /// Only stores its arguments and creates the timer and firmware info; nothing talks to
        /// hardware until Start is called. The target slot begins at Master.
        /// </summary>
        public Configurator( IToolboxHAL hwLayer, ConfigurationSelectionData config )
        {
            mConfigurationData = config;
            mHwLayer = hwLayer;
            mTimeoutTimer = new TimerWithStatusUpdate();
            mFirmwareVersions = new FirmwareVersions();
            mCurrentTargetHardwareSlot = CameraHardwareSlots.Master;
        }

        /// <summary>
        /// The callback receives the ConditionInfo handed to FinishProcess when the run ends in
        /// success, failure or timeout. Returns right after requesting the shutoff; everything else
        /// continues in hardware and timer callbacks.
        /// </summary>
        public void Start( Action<ConditionInfo> callback )
        {
            Log.Write( "Starting configurator: " + this.mConfigurationData.LogInfo() );
            this.mResultCallback = callback;
            this.mInitializeInProgress = false;
            this.DisposeCameras();
        }

        /// <summary>
        /// Shared end point: disposes the timer and nulls it, disposes each listener still in the
        /// list, then reports the condition as a status string before invoking the result callback.
        /// Interfaces already removed in OnSendCameraIdToConnectedCameraResult are not disposed
        /// here.
        /// </summary>
        private void FinishProcess( ConditionInfo result )
        {
            if(null != this.mTimeoutTimer)
            {
                this.mTimeoutTimer.Dispose();
                this.mTimeoutTimer = null;
            }

            foreach( HardwareInterface entry in this.mCamHardwareInterfaceList )
            {
                entry.Dispose();
            }

            this.StatusUpdated?.Invoke( result.Condition.ToString() );
            this.mResultCallback?.Invoke( result );
        }

        private void DisposeCameras()
        {
            Log.Write( "Disposing active camera set" );
            this.StatusUpdated?.Invoke( GUIStrings.Preparing + ": " + GUIStrings.Camera + " (" +
                                           GUIStrings.All + ")" );
            this.mHwLayer.ShutoffCameras( this.OnDisposeCamerasResult );
        }

        /// <summary>
        /// The shutoff result is only logged; the power-off step runs whatever it was.
        /// </summary>
        private void OnDisposeCamerasResult( CommandResults result )
        {
            Log.Write( result );
            this.TurnOffAllCameras();
        }

        private void TurnOffAllCameras()
        {
            Log.Write( "Turning off all cameras. " );
            this.StatusUpdated?.Invoke( GUIStrings.Shutdown + " " + GUIStrings.Camera + " (" + GUIStrings.All + ")" );
            this.mHwLayer.CameraPowerControllerInterface.SendCommandToDevice(
                new SetCameraPowerStateCommand( false, this.OnTurnOffAllCamerasResult ) );
        }

        /// <summary>
        /// On success waits 8 seconds before any listener is created so the cameras are fully
        /// unpowered; a failed power-off ends the run with CameraPowerShutoffError.
        /// </summary>
        private void OnTurnOffAllCamerasResult( CommandResults result )
        {
            this.StatusUpdated?.Invoke( result.ToString() );

            if(result == CommandResults.Success)
            {
                const int WAIT_TIMEOUT_OFF_SECS = 8;
                Log.Write(
                    $"Waiting {WAIT_TIMEOUT_OFF_SECS} seconds for power to settle." );
                this.mTimeoutTimer.StartTimer( WAIT_TIMEOUT_OFF_SECS,
                                               GUIStrings.Waiting,
                                               ( m ) => { this.StatusUpdated?.Invoke( m ); },
                                               OnPowerOffWaitExpired );
            }
            else
            {
                this.FinishProcess( new ConditionInfo( ConditionCodes.CameraPowerShutoffError,
                                                       ConditionLocations.Configurator ) );
            }
        }

        private void OnPowerOffWaitExpired()
        {
            this.ListenToAllCameraSlots();
        }

        /// <summary>
        /// Creates one listener for every value of CameraHardwareSlots, including slots beyond
        /// NumCameras, and only then powers on the first target, so the listener is already waiting
        /// when that camera comes up.
        /// </summary>
        private void ListenToAllCameraSlots()
        {
            foreach (CameraHardwareSlots slot in Enum.GetValues( typeof( CameraHardwareSlots ) ))
            {
                this.InitCameraSlotListener( slot );
            }

            this.TurnOnCurrentCamera();
        }

        /// <summary>
        /// Subscribes before StartConnecting so a connection reported right away is not missed, and
        /// keeps the interface in the list so FinishProcess can dispose it.
        /// </summary>
        private void InitCameraSlotListener( CameraHardwareSlots slot )
        {
            HardwareInterface hwInterface = new HardwareInterface( slot );
            hwInterface.ConnectionChangedEvent += this.OnCameraHwConnectionChangedEvent;
            hwInterface.StartConnecting();
            this.mCamHardwareInterfaceList.Add( hwInterface );
        }

        /// <summary>
        /// Starts the 10-second connect timer before sending the power-on command. A successful
        /// power-on does nothing more; progress continues from OnCameraHwConnectionChangedEvent, or
        /// from OnCameraConnectWaitExpired if no camera connects in time.
        /// </summary>
        private void TurnOnCurrentCamera()
        {
            const int CAMERA_CONNECT_TIMEOUT_SECS = 10;
            Log.Write(
                $"Waiting {CAMERA_CONNECT_TIMEOUT_SECS} seconds for camera {( int )this.mCurrentTargetHardwareSlot} to connect" );
            this.mTimeoutTimer.StartTimer( CAMERA_CONNECT_TIMEOUT_SECS,
                                           GUIStrings.Waiting + ": " + GUIStrings.Camera + " " +
                                               ( int )this.mCurrentTargetHardwareSlot + " " +
                                               GUIStrings.Connecting,
                                           ( m ) => { this.StatusUpdated?.Invoke( m ); },
                                           OnCameraConnectWaitExpired );
            this.mHwLayer.CameraPowerControllerInterface.SendCommandToDevice( new SetCameraPowerStateCommand(
                                                                                      this.mConfigurationData
                                                                                          .CameraConfig,
                                                                                      this
                                                                                          .mCurrentTargetHardwareSlot,
                                                                                      true,
                                                                                          this
                                                                                          .OnTurnOnCurrentCameraResult ) );
        }

        /// <summary>
        /// Fires when no listener reports a connection within 10 seconds of the power-on; the
        /// condition names the target slot.
        /// </summary>
        private void OnCameraConnectWaitExpired()
        {
            this.FinishProcess( new ConditionInfo( ConditionCodes.CameraFirstTimeConnectTimeout,
                                                   ConditionLocations.Camera,
                                                   this.mCurrentTargetHardwareSlot.ToString() ) );
        }

        /// <summary>
        /// Only failure is handled here: the connect timer is stopped so it cannot end the run a
        /// second time, and the run ends with Fail for the target slot.
        /// </summary>
        private void OnTurnOnCurrentCameraResult( CommandResults result )
        {
            if(result != CommandResults.Success)
            {
                mTimeoutTimer.StopTimer();
                this.StatusUpdated?.Invoke( result.ToString() );
                this.FinishProcess( new ConditionInfo( ConditionCodes.Fail,
                                                       ConditionLocations.Camera,
                                                       this.mCurrentTargetHardwareSlot.ToString() ) );
            }
        }

        /// <summary>
        /// Takes the first interface that reports connected while no initializer is running. It
        /// uses the sender whichever slot it listens on, while the camera ID written later is
        /// mCurrentTargetHardwareSlot. Disconnect events are ignored. Stopping the timer here keeps
        /// OnCameraConnectWaitExpired from ending the run while the initializer works.
        /// </summary>
        private void OnCameraHwConnectionChangedEvent( object sender, bool isConnected )
        {
            if(isConnected && !this.mInitializeInProgress)
            {
                this.mTimeoutTimer.StopTimer();
                this.mInitializeInProgress = true;
                this.mCurrentActiveHardwareInterface = sender as HardwareInterface;
                CameraBoard.Initializer firmwareUpdateProcess = new CameraBoard.Initializer( this.mFirmwareVersions,
                                                                     mCurrentActiveHardwareInterface,
                                                                     false,
                                                                     20 );
                firmwareUpdateProcess.StatusUpdatedAlt += this.OnCameraInitializerStatusUpdated;
                firmwareUpdateProcess.Start( this.OnCameraInitializationResult );
            }
        }

        private void OnCameraInitializerStatusUpdated( string status, CameraHardwareSlots sender )
        {
            this.StatusUpdated?.Invoke( status );
        }

        /// <summary>
        /// Builds CameraHW from the initializer's interface and assigned slot before disposing the
        /// initializer, using -1 as the board version when no health info is available. On failure
        /// the initializer's condition code is kept, but the location becomes CameraInitializer.
        /// </summary>
        private void OnCameraInitializationResult( ConditionInfo result, CameraBoard.Initializer sender )
        {
            this.mInitializeInProgress = false;
            // Unsubscribed before disposal so the finished initializer no longer holds this
            // handler.
            sender.StatusUpdatedAlt -= ( this.OnCameraInitializerStatusUpdated );
            this.mConnectedCameraHw = new CameraHW(
                                  sender.HardwareInterface,
                                  ( int )sender.AssignedCameraSlot,
                                  sender.HealthInfo?.BoardVersion ?? -1 );

            // Regardless, this object is used and we're done with it, so dispose it
            sender.Dispose();

            if(result.Condition == ConditionCodes.Success)
            {
                this.SendSystemConfigToConnectedCamera();
            }
            else
            {
                this.FinishProcess( new ConditionInfo( result.Condition,
                                                       ConditionLocations.CameraInitializer,
                                                       this.mCurrentTargetHardwareSlot.ToString() ) );
            }
        }

        /// <summary>
        /// Sends the camera count, drawer count and one-indexed drawer positions from the selection
        /// data; success moves on to SendCameraIdToConnectedCamera.
        /// </summary>
        private void SendSystemConfigToConnectedCamera()
        {
            this.StatusUpdated?.Invoke( GUIStrings.Set + " " + GUIStrings.SystemConfiguration + ": " +
                                           GUIStrings.Camera + " " + this.mCurrentTargetHardwareSlot );
            this.mConnectedCameraHw.SendCommandToDevice( new SetCameraSystemConfigCommand(
                                                             this.mConfigurationData
                                                                 .NumCameras,
                                                             this.mConfigurationData
                                                                 .NumDrawers,
                                                             this.mConfigurationData
                                                                 .DrawerPositionsOneIndexed,
                                                             this
                                                                 .OnSendSystemConfigToConnectedCameraResult ) );
        }

        private void OnSendSystemConfigToConnectedCameraResult( CommandResults result )
        {
            if(result == CommandResults.Success)
            {
                this.SendCameraIdToConnectedCamera();
            }
            else
            {
                this.FinishProcess( new ConditionInfo( ConditionCodes.Fail,
                                                       ConditionLocations.CameraSystemConfig,
                                                       this.mCurrentTargetHardwareSlot.ToString() ) );
            }
        }

        /// <summary>
        /// Writes the target slot as the camera's ID; success leads to powering that camera off.
        /// </summary>
        private void SendCameraIdToConnectedCamera()
        {
            this.StatusUpdated?.Invoke( GUIStrings.Set + " " + GUIStrings.Camera + " # " +
                                           this.mCurrentTargetHardwareSlot );
            this.mConnectedCameraHw.SendCommandToDevice( new SetCameraIdCommand( this.mCurrentTargetHardwareSlot,
                                                                                 0,
                                                                                 this
                                                                                     .OnSendCameraIdToConnectedCameraResult ) );
        }

        /// <summary>
        /// Cleanup runs before the result is checked. The slot of the interface in use is saved,
        /// the interface is taken out of the list so FinishProcess won't dispose it, and the
        /// CameraHW is released. The saved slot gets a fresh listener in
        /// CheckForAllCamerasFinished.
        /// </summary>
        private void OnSendCameraIdToConnectedCameraResult( CommandResults result )
        {
            this.mSlotToRecreate = this.mCurrentActiveHardwareInterface.CameraSlot;
            this.mCamHardwareInterfaceList.Remove( this.mCurrentActiveHardwareInterface );
            this.mConnectedCameraHw.Dispose();
            this.mConnectedCameraHw = null;

            if(result == CommandResults.Success)
            {
                this.TurnOffCurrentCamera();
            }
            else
            {
                this.FinishProcess( new ConditionInfo( ConditionCodes.Fail,
                                                       ConditionLocations.CameraIdAssignment,
                                                       this.mCurrentTargetHardwareSlot.ToString() ) );
            }
        }

        private void TurnOffCurrentCamera()
        {
            this.StatusUpdated?.Invoke( GUIStrings.Shutdown + " " + GUIStrings.Camera + " " +
                                           ( int )this.mCurrentTargetHardwareSlot );
            this.mHwLayer.CameraPowerControllerInterface.SendCommandToDevice(
                new SetCameraPowerStateCommand( this.mConfigurationData.CameraConfig,
                                                this.mCurrentTargetHardwareSlot,
                                                false,
                                                this.OnTurnOffCurrentCameraResult ) );
        }

        /// <summary>
        /// Waits 8 seconds after a successful single power-off before moving on, the same settle
        /// time used after turning all cameras off.
        /// </summary>
        private void OnTurnOffCurrentCameraResult( CommandResults result )
        {
            if(result == CommandResults.Success)
            {
                const int WAIT_TIMEOUT_OFF_SECS = 8;
                this.mTimeoutTimer.StartTimer( WAIT_TIMEOUT_OFF_SECS,
                                               GUIStrings.Waiting,
                                               ( m ) => { this.StatusUpdated?.Invoke( m ); },
                                               OnSinglePowerOffWaitExpired );
            }
            else
            {
                this.FinishProcess( new ConditionInfo( ConditionCodes.Fail,
                                                       ConditionLocations.CameraPowerController,
                                                       this.mCurrentTargetHardwareSlot.ToString() ) );
            }
        }

        private void OnSinglePowerOffWaitExpired()
        {
            this.CheckForAllCamerasFinished();
        }

        /// <summary>
        /// Ends the run with Success once the Caboose slot has been configured. Otherwise it
        /// restores a listener for the slot just used, advances the target and powers it on,
        /// repeating the cycle from TurnOnCurrentCamera.
        /// </summary>
        private void CheckForAllCamerasFinished()
        {
            if(this.mCurrentTargetHardwareSlot == CameraHardwareSlots.Caboose)
            {
                FinishProcess( new ConditionInfo( ConditionCodes.Success,
                                                  ConditionLocations.Configurator ) );
            }
            else
            {
                // Trigger the off Camera's listener
                this.InitCameraSlotListener( this.mSlotToRecreate );

                // Make the next camera current.
                if(( int )this.mCurrentTargetHardwareSlot == ( this.mConfigurationData.NumCameras - 1 ))
                {
                    // With NumCameras 3, a target whose integer value is 2 is the last numbered
                    // camera, so Caboose comes next; a target of 1 instead moves to 2 in the else
                    // branch.
                    this.mCurrentTargetHardwareSlot = CameraHardwareSlots.Caboose;
                }
                else
                {
                    this.mCurrentTargetHardwareSlot =
                        ( CameraHardwareSlots )( ( int )this.mCurrentTargetHardwareSlot + 1 );
                }

                // Then turn it on
                this.TurnOnCurrentCamera();
            }
        }
    }
}
