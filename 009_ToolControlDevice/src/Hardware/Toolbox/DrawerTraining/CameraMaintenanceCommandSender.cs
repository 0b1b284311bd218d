/*
 * Runs a list of hardware commands on every camera, optionally switching the system into a
 * maintenance mode before and to a chosen mode afterwards. Start checks whether a mode switch is
 * needed, ChangeSystemMode carries out a switch and continues only on success, and
 * SendCommandsToCamera queues the commands for all cameras. Each step continues through a
 * callback, and the single result callback receives either the command result or the first failing
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    class CameraMaintenanceCommandSender
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly IToolboxHAL mHal;
        /// <summary>
        /// Called once per camera, so each camera's queue gets its own list of commands.
        /// </summary>
        private readonly Func<List<IHardwareCommandProvider>> mCommandCreator;
        private readonly bool mAlreadyInMaintenanceMode;
        private readonly bool mUseMaintenanceLocked;
        private readonly bool mSetModeOnExit;
        private readonly SystemModes mExitMode;

        /// <summary>
        /// Holds the command result so it can still be reported after the exit mode change
        /// finishes.
        /// </summary>
        private ConditionInfo mCommandResult;
        private Action<ConditionInfo> mCallback;

        public CameraMaintenanceCommandSender(IDeviceInfo deviceInfo, IToolboxHAL hal, Func<List<IHardwareCommandProvider>> commandCreator, bool alreadyInMaintenanceMode, bool useMaintenanceLocked, bool setModeOnExit, SystemModes exitMode)
        {
            mDeviceInfo = deviceInfo;
            mHal = hal;
            mCommandCreator = commandCreator;
            mAlreadyInMaintenanceMode = alreadyInMaintenanceMode;
            mUseMaintenanceLocked = useMaintenanceLocked;
            mExitMode = exitMode;
            mSetModeOnExit = setModeOnExit;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            // The error handler reads mCallback, which is set as the first step of the body, so
            // exceptions thrown after that point still reach the caller's callback.
            ExceptionHelper.ExceptionHandlerErrorCallback(ConditionLocations.CameraMaintenanceCommandSender_Create, e => mCallback?.Invoke(e), () =>
            {
                mCallback = callback;

                if (mAlreadyInMaintenanceMode)
                {
                    SendCommandsToCamera();
                }
                else
                {
                    // The maintenance variant depends on useMaintenanceLocked; commands are only
                    // sent once the mode change reports Success.
                    ChangeSystemMode(mUseMaintenanceLocked ? SystemModes.MaintenanceLocked : SystemModes.MaintenanceUnlocked, SendCommandsToCamera);
                }
            });
        }

        /// <summary>
        /// A failed mode change stops the chain and reports the failure code with this method's
        /// condition location instead of calling successCallback.
        /// </summary>
        private void ChangeSystemMode(SystemModes newMode, Action successCallback)
        {
            mHal.SetSystemModeManaged(new ToolBoxSecureHelper(mDeviceInfo, newMode, result =>
            {
                if (result == ConditionCodes.Success)
                {
                    successCallback?.Invoke();
                }
                else
                {
                    mCallback?.Invoke(new ConditionInfo(result, ConditionLocations.CameraMaintenanceCommandSender_ChangeSystemMode, null));
                }
            }, false, false));
        }

        private void SendCommandsToCamera()
        {
            // The single result callback runs once, after the queues for all cameras have been
            // handled.
            new MultiHardwareCommandQueues(mHal.CameraSetInterface.Select(cam => new HardwareCommandQueue(cam, ConditionLocations.CameraMaintenanceCommandSender_SendCommandsToCamera, mCommandCreator.Invoke(), 100)).ToList(), result =>
            {
                mCommandResult = result;
                if (mSetModeOnExit)
                {
                    // The exit mode is set whether or not the commands succeeded; if that mode
                    // change fails, the caller gets the mode-change failure instead of the command
                    // result.
                    ChangeSystemMode(mExitMode, () => mCallback?.Invoke(mCommandResult));
                }
                else
                {
                    mCallback?.Invoke(mCommandResult);
                }
            });
        }
    }
}
