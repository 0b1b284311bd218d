/*
 * Holds the live toolbox hardware interfaces that an Initializer fills in through the public
 * setters, and tears them down again at shutdown. Shutdown normally asks the system-mode interface
 * for Powerdown first. PullThePlugIfNeeded then either cuts camera power and schedules a timed
 * power-off, or reboots the lock board. Each branch hands its completion to
 * FinishDisposeInternalHardware, which disposes and nulls the interfaces and reports through the
 * stored callback. ShutoffCameras follows the same Powerdown-then-dispose pattern but releases
 * only the cameras. Both flows keep their caller's callback in a field, so a second call before
 * the first completes replaces the earlier callback.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.LockBoard_PI;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockStatus;
using GuiShared.Device.Hardware.LockBoard_PI;
using GuiShared.ViewModels;
using Common;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockBoard;
using ToolControlGUI;
using ToolControlHardware.Communication;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware.BatteryStatus;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class HwAbstractionLayer : IToolboxHAL,
        ToolControlDevice.Hardware.BatteryControlBoard.IToolboxHalBatteryControlBoard,
        ToolControlDevice.Hardware.LockBoard.IHalLockBoard,
        ToolControlDevice.Hardware.LockBoard_PI.IHalLockBoard_PI,
        ToolControlDevice.Hardware.CameraBoard.IToolboxHalCameraSet
    {
        /// <summary>
        /// Stored by Shutdown and invoked once, at the end of FinishDisposeInternalHardware, with
        /// the mapped shutdown result.
        /// </summary>
        private Action<ConditionCodes> mDisposeCallback;
        /// <summary>
        /// Seconds handed to PowerOffCommand; a value of zero or less makes PullThePlugIfNeeded
        /// reboot the lock board instead of removing power.
        /// </summary>
        private int mRemovePowerAtShutdownTimeout;
        private WcfDeviceParameters mDeviceParameters;
        /// <summary>
        /// Remembers that the battery interface reported reset support, because DisposeBattery
        /// nulls BatteryStatusInterface and a later reset would otherwise have nothing to ask.
        /// </summary>
        private bool mBatteryInterfaceSupportsResetCached = false;
        private Action<CommandResults> mShutoffCamerasCallback;
        /// <summary>
        /// Keeps the device parameters because ResetBatteryStatusInterface later reads
        /// RechargeableHardwareConfig from them, so this must run before any battery reset.
        /// </summary>
        public IHardwareInitializerExpanded GetInitializer(WcfDeviceParameters deviceParameters, WcfConfig deviceConfig)
        {
            mDeviceParameters = deviceParameters;
            return new Initializer(this, deviceParameters, deviceConfig);
        }
        /// <summary>
        /// The timeout and callback are stored before any command is sent, because
        /// PullThePlugIfNeeded reads them later, when the device responds.
        /// </summary>
        public void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            mRemovePowerAtShutdownTimeout = removePowerSeconds;
            mDisposeCallback = callback;

            // An emergency skips the Powerdown mode command and goes straight to power removal or
            // reboot.
            if (emergencyShutdown)
            {
                Log.Write(Log.Type.Warning, "Emergency shutdown requested, starting hard shutdown");
                PullThePlugIfNeeded(CommandResults.Success);
            }
            else if (SetSystemModeInterface != null)
            {
                // PullThePlugIfNeeded runs as the response whatever the Powerdown result is. That
                // result only decides the outcome in its last branch, where no further command is
                // sent.
                SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(SystemModes.Powerdown, PullThePlugIfNeeded));
            }
            else
            {
                Log.Write(Log.Type.Warning, "No SetSystemModeInterface to send powerdown command, starting hard shutdown");
                PullThePlugIfNeeded(CommandResults.Success);
            }
        }

        
        /// <summary>
        /// Picks the final shutdown action. With a positive timeout and a system power controller,
        /// camera power is cut first and then power-off is scheduled. Otherwise the lock board is
        /// rebooted, or, with no interface at all, disposal finishes locally.
        /// </summary>
        private void PullThePlugIfNeeded(CommandResults result)
        {
            //If still powering down and power-off in configured period
            if (mRemovePowerAtShutdownTimeout > 0 && SystemPowerControllerInterface != null)
            {
                
                // A local function with the callback shape of SetCameraPowerStateCommand, so it
                // can follow the camera power-off. It ignores its argument, so power-off is
                // requested even when camera power-off did not succeed.
                void powerOff(CommandResults a)
                {
                    Log.Write($"Telling system power controller to remove power in {mRemovePowerAtShutdownTimeout} seconds");
                    // OnPlugPullCommandResponse finishes disposal with the PowerOffCommand's
                    // result, not the earlier Powerdown result.
                    SystemPowerControllerInterface.SendCommandToDevice(new PowerOffCommand(mRemovePowerAtShutdownTimeout, OnPlugPullCommandResponse));
                }
                
                if (CameraPowerControllerInterface != null)
                {
                    Log.Write("Telling camera power controller to remove all camera power");
                    CameraPowerControllerInterface.SendCommandToDevice(new SetCameraPowerStateCommand(false, powerOff));
                }
                else
                {
                    powerOff(CommandResults.Success);
                }
            }
            else if (SetSystemModeInterface != null)
            {
                // there is a case where we are not powering down, but don't want to power off, therefore reboot the Lock
                Log.Write("Not powering down ... reboot the Lock Board via the SetSystemModeInterface");
                // Reached when the timeout is zero or less, or when there is no system power
                // controller.
                SetSystemModeInterface.SendCommandToDevice(new RebootCommand(OnRebootCommandResponse));
            }
            else
            {
                // no shutdown and no interface, that would be strange but we can dispose locally
                Log.Write(Log.Type.Warning, "Not powering down and no SetSystemModeInterface to send RebootCommand, just dispose");
                // Passes the incoming result through; for example, a failed Powerdown still
                // reaches the callback as FailedCorrectable.
                FinishDisposeInternalHardware(result);
            }
        }

        private void OnRebootCommandResponse(CommandResults result)
        {
            FinishDisposeInternalHardware(result);
        }
        private void OnPlugPullCommandResponse(CommandResults result)
        {
            FinishDisposeInternalHardware(result);
        }
        /// <summary>
        /// Each interface is checked for null, disposed, then nulled, so a repeated call skips
        /// whatever was already released.
        /// </summary>
        private void FinishDisposeInternalHardware(CommandResults result)
        {
            if (SetSystemModeInterface != null)
            {
                SetSystemModeInterface.Dispose();
                SetSystemModeInterface = null;
            }
            if (StitchedImageProvider != null)
            {
                StitchedImageProvider.Dispose();
                StitchedImageProvider = null;
            }
            if(ToolDetectEventProvider != null)
            {
                ToolDetectEventProvider.Dispose();
                ToolDetectEventProvider = null;
            }
            DisposeCameraSet();
            DisposeBattery();

            // Only CommandResults.Success maps to ConditionCodes.Success; any other result, such
            // as Error, is reported as FailedCorrectable.
            ConditionCodes shutdownResult = (result == CommandResults.Success) ? ConditionCodes.Success : ConditionCodes.FailedCorrectable;
            mDisposeCallback?.Invoke(shutdownResult);
        }

        /// <summary>
        /// Unlike Shutdown, this leaves the system-mode, power and battery interfaces in place and
        /// releases only the camera set.
        /// </summary>
        public void ShutoffCameras(Action<CommandResults> callback)
        {
            mShutoffCamerasCallback = callback;
            if(SetSystemModeInterface != null)
            {
                SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(SystemModes.Powerdown, OnStartCameraShutoffResponse));
            }
            else
            {
                Log.Write(Log.Type.Warning, "No SetSystemModeInterface to send powerdown command, skipping to response");
                OnStartCameraShutoffResponse(CommandResults.Success);
            }
        }

        private void OnStartCameraShutoffResponse(CommandResults result)
        {
            DisposeCameraSet();
            // The cameras are disposed before the callback even when the Powerdown result is a
            // failure, and that result is passed on unchanged.
            mShutoffCamerasCallback?.Invoke(result);
        }

        /// <summary>
        /// Nulling the set after disposal makes a second call, as from ShutoffCameras followed by
        /// Shutdown, a no-op.
        /// </summary>
        private void DisposeCameraSet()
        {
            if (CameraSetInterface != null)
            {
                foreach (var camIface in CameraSetInterface)
                {
                    camIface.Dispose();
                }
                CameraSetInterface = null;
            }
        }

        private void DisposeBattery()
        {
            //if battery control is for power removal, dispose it
            if(SystemPowerControllerInterface != null)
            {
                SystemPowerControllerInterface.Dispose();
                SystemPowerControllerInterface = null;
            }

            // Only cleared, not disposed; from here on ResetBatteryStatusInterface falls back to
            // mBatteryInterfaceSupportsResetCached.
            BatteryStatusInterface = null;
        }

        #region IToolboxHAL implementations
        public List<CameraCalibrationData> CameraCalibrationDataSet { get; set; }

        public IEnumerable<IHardwareCommandExecutorWithErrorEvent> CameraSetInterface{ get; set; }

        public IHardwareCommandExecuter SetSystemModeInterface { get; set; }
        /// <summary>
        /// Hands this object to the helper, which performs the state change against it.
        /// </summary>
        public void SetSystemModeManaged(IToolboxChangeStateTransitionHelper helper)
        {
            helper.ChangeState(this);
        }
        /// <summary>
        /// With no interface, the callback receives Error synchronously on the caller's thread
        /// instead of a device response.
        /// </summary>
        public void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback)
        {
            if (SetSystemModeInterface != null)
            {
                Log.Write($"Setting system mode to {newMode}");
                SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(newMode, callback));
            }
            else
            {
                Log.Write(Log.Type.Error, $"Cannot set system mode to {newMode} because interface is null.  Invoking callback with error.");
                callback?.Invoke(CommandResults.Error);
            }
        }

        public IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }

        public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }

        public IBatteryStatusProvider BatteryStatusInterface { get; set; }

        public IStitchedImageSetProvider StitchedImageProvider { get; set; }

        public IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }

        public IToolDetectionSummaryEventProvider ToolDetectEventProvider { get; set; }

        public ILockStatusProvider LockStatusInterface { get; set; }

        public bool SupportsSetSystemMode { get; set; }

        #endregion IToolboxHAL implementations

        /// <summary>
        /// if the battery interface supports rebuilding the battery status interface after a condition with the battery causes a problem and is cleared, this method
        /// will be called by the GUI.  This method supports rebuilding the battery status interface after an initialization error and upon changing the 
        /// battery configuration.
        /// </summary>
        public void ResetBatteryStatusInterface(Action<ConditionInfo> resultCallback)
        {
            // Example: after one successful reset, DisposeBattery has nulled the interface, so the
            // cached true is used and a second reset is still allowed. Before any reset, with no
            // interface, the cache is false and the call reports FailedNotImplemented.
            bool supportsSystemReset = BatteryStatusInterface?.SupportsBatterySystemReset ?? mBatteryInterfaceSupportsResetCached;

            if (supportsSystemReset)
            {
                Log.Write($"Resetting battery status interface");
                // Set before DisposeBattery, so support is still known once the interface is gone.
                mBatteryInterfaceSupportsResetCached = true;
                DisposeBattery();
                // Blocks the calling thread for five seconds before rebuilding.
                System.Threading.Thread.Sleep(5000); //give the BCB some time to restart
                // The new battery initializer gets this object as its build target and a fresh
                // FirmwareVersions; its result goes straight to resultCallback.
                ToolControlDevice.Hardware.BatteryControlBoard.Initializer battInitializer = new ToolControlDevice.Hardware.BatteryControlBoard.Initializer(this, new FirmwareVersions(), mDeviceParameters.RechargeableHardwareConfig);
                battInitializer.Start(resultCallback);
            }
            else
            {
                Log.Write(Log.Type.Error, $"Resetting battery status interface NOT SUPPORTED");
                resultCallback?.Invoke(new ConditionInfo(ConditionCodes.FailedNotImplemented, ConditionLocations.IToolboxHAL_ResetBatteryStatusInterface));
            }
        }

        /// <summary>
        /// Reports the lock board kind from the runtime type of the camera power controller. It
        /// returns null when that controller is unset or is neither board type.
        /// </summary>
        public string HwInfo
        {
            get
            {
                string ret = null;
                var iface = CameraPowerControllerInterface;
                if(iface is LockBoardHW)
                {
                    ret = "Lockboard: Legacy";
                }
                else if(iface is LockBoardPiHW)
                {
                    ret = "Lockboard: PI";
                }


                return ret;
            }
        }

    }
}
