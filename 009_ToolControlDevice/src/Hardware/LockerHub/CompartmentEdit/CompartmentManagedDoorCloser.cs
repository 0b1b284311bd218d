/*
 * Waits for a user to close one open locker hub compartment door and then reports a chosen
 * condition. Start lights that door's LED and then monitors the door with a message that names it.
 * The update handler sends a result to the callback once the door task succeeds or the user flags
 * a reason. The loader and remover use it after a cancellation, so their caller hears back only
 * after the door is shut.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

using static GuiShared.ExceptionHelper;
using static ToolControlDevice.Hardware.LockerHub.FxLocker.DoorOperations;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class CompartmentManagedDoorCloser
    {
        private readonly IDeviceInfo mDeviceInfo;

        public CompartmentManagedDoorCloser(IDeviceInfo deviceInfo)
        {
            mDeviceInfo = deviceInfo;
        }

        /// <summary>
        /// codeIfSuccess is what a plain close reports, and location tags that result; failures use
        /// this class's own locations. associatedTool is handed to the door monitor unchanged.
        /// </summary>
        public void Start(int openDoorAddress, string userMessage, ConditionCodes codeIfSuccess, ConditionLocations location, 
            Action<ConditionInfo> callback, AbstractToolDisplay associatedTool = null)
        {
            LedIndicateOpenDoor(mDeviceInfo, openDoorAddress, 
                () =>
                {
                    ExceptionDisplayHandler(ConditionLocations.CompartmentManagedDoorCloser1, mDeviceInfo, () =>
                    {
                        OpenDoorsAndMonitor(mDeviceInfo, new List<int>() { openDoorAddress },
                            $"{userMessage} (#{openDoorAddress})", (update, highlighter) =>
                            {
                                try
                                {
                                    if (update.TaskSuccessful || update.UserReportedError != FxDoorOperationCancelReasons.NoError)
                                    {
                                        // NoError means a plain close, which reports
                                        // codeIfSuccess. Any other code reported by the user
                                        // replaces it, for example a problem report instead of
                                        // ProcessCancelled.
                                        ConditionCodes code = update.UserReportedCondition;
                                        var condition = new ToolControlSystem.ConditionInfo(
                                            code == ConditionCodes.Success ? codeIfSuccess : code,
                                            location);
                                        callback?.Invoke(condition);
                                        return false;
                                    }
                                    // Neither a completed task nor a user reason yet: no result is
                                    // sent, and true is returned to the monitor.
                                    return true;
                                }
                                catch (Exception _e)
                                {
                                    Log.Write(_e);
                                    callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentManagedDoorCloser2));
                                    return false;
                                }
                            }, new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.ManualDoorOpen, FxDoorOperationCancelReasons.UserReportedProblem },
                            null, null, associatedTool);
                    }, () =>
                    {
                        callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentManagedDoorCloser1));
                    });
                });
        }
    }
}
