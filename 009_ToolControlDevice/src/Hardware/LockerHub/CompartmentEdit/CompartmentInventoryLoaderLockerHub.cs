/*
 * Guides a user through putting a tool into one locker hub compartment. Start lights the target
 * door's LED, then opens and monitors the door with loading instructions, and turns the outcome
 * into a ConditionInfo for the caller. A cancellation or a reported item problem is not reported
 * at once but handed to CompartmentManagedDoorCloser, which reports the same code once the door is
 * shut. Any other result goes straight to the callback. The fallback delegates given to
 * ExceptionDisplayHandler report DataFailedToSave, tagged with the step where they ran.
 */
using System;
using ToolControlDevice.Hardware.Compartments;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static ToolControlDevice.Hardware.LockerHub.FxLocker.DoorOperations;
using static GuiShared.ExceptionHelper;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class CompartmentInventoryLoaderLockerHub : ICompartmentInventoryLoader
    {
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Door address of the compartment being loaded; the same address is used for the LED, the
        /// monitored door and any later door closing.
        /// </summary>
        private readonly int mTargetCompartmentAddress;
        private readonly ToolDisplay mToolBeingLoaded;

        public CompartmentInventoryLoaderLockerHub(IDeviceInfo deviceInfo, int targetCompartmentAddress, ToolDisplay toolBeingLoaded)
        {
            mDeviceInfo = deviceInfo;
            mTargetCompartmentAddress = targetCompartmentAddress;
            mToolBeingLoaded = toolBeingLoaded;
        }

        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {
            // Reasons the user may pick while the door is open; when manual cancel is allowed, all
            // four are offered.
            var selectableErrors = new System.Collections.Generic.List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.CancelProcess,
                FxDoorOperationCancelReasons.Incomplete_DoorAlreadyOpen,
                FxDoorOperationCancelReasons.ManualDoorOpen,
                FxDoorOperationCancelReasons.UserReportedProblem
            };
            // Without manual cancel only three reasons remain, so the user cannot end the process
            // from the door screen.
            if (!allowUserManualCancel)
            {
                selectableErrors.Remove(FxDoorOperationCancelReasons.CancelProcess);
            }
            LedIndicateOpenDoor(mDeviceInfo, mTargetCompartmentAddress,
                () =>
                {
                    ExceptionDisplayHandler(ConditionLocations.CompartmentInventoryLoaderLockerHub1, mDeviceInfo, () =>
                    {
                        OpenDoorAndMonitor(mDeviceInfo, mTargetCompartmentAddress, GUIStrings.LoadCompartmentInventoryInstructions, selectableErrors,
                            (r) =>
                            {
                                ExceptionDisplayHandler(ConditionLocations.CompartmentInventoryLoaderLockerHub2, mDeviceInfo, () =>
                                {
                                    // When the user cancels, the door may still be open. The
                                    // result is reported only after the door closer sees it shut,
                                    // and the code passed on stays ProcessCancelled.
                                    if (r == ConditionCodes.ProcessCancelled)
                                    {
                                        new CompartmentManagedDoorCloser(mDeviceInfo).Start(mTargetCompartmentAddress, GUIStrings.CloseDoor, ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentInventoryLoaderLockerHub3, callback);
                                    }
                                    else if (r == ConditionCodes.UserReportedProblemWithItem)
                                    {
                                        // A reported item problem also waits for the door to shut.
                                        // The closer is given UserReportedProblemWithItem, so
                                        // after a plain close that code, not Success, reaches the
                                        // caller.
                                        new CompartmentManagedDoorCloser(mDeviceInfo).Start(mTargetCompartmentAddress, GUIStrings.CloseDoor, ConditionCodes.UserReportedProblemWithItem, ConditionLocations.CompartmentInventoryLoaderLockerHub4, callback);
                                    }
                                    else
                                    {
                                        // Every other code, including success, is passed on
                                        // unchanged with no wait for the door, tagged with
                                        // location 2.
                                        callback(new ToolControlSystem.ConditionInfo(r, ConditionLocations.CompartmentInventoryLoaderLockerHub2));
                                    }
                                },
                                () =>
                                {
                                    // Fallback of the inner handler: trouble while handling the
                                    // door result is reported as DataFailedToSave at location 2,
                                    // while the outer fallback below uses location 1.
                                    callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentInventoryLoaderLockerHub2));
                                });
                            }, null, mToolBeingLoaded);
                    }, () =>
                    {
                        callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentInventoryLoaderLockerHub1));
                    });
                });
        }
    }
}
