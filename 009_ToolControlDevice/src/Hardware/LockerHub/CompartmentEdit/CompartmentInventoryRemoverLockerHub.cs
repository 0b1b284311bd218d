/*
 * Guides a user through taking a tool out of one locker hub compartment. Start lights the target
 * door's LED, opens and monitors the door with a message to remove the tool and then close the
 * door, and reports the outcome to the caller as a ConditionInfo. Only a cancellation waits for
 * CompartmentManagedDoorCloser to see the door shut; every other result is reported at once. It
 * follows the same steps as the inventory loader and implements the same interface.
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
    public class CompartmentInventoryRemoverLockerHub : ICompartmentInventoryLoader
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly int mTargetCompartmentAddress;
        private readonly ToolDisplay mTargetTool;

        public CompartmentInventoryRemoverLockerHub(IDeviceInfo deviceInfo, int targetCompartmentAddress, ToolDisplay toolBeingRemoved)
        {
            mDeviceInfo = deviceInfo;
            mTargetCompartmentAddress = targetCompartmentAddress;
            mTargetTool = toolBeingRemoved;
        }

        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {
            // Unlike loading, Incomplete_DoorAlreadyOpen is not offered, so there are three
            // reasons when manual cancel is allowed and two when it is not.
            var selectableErrors = new System.Collections.Generic.List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.CancelProcess,
                FxDoorOperationCancelReasons.ManualDoorOpen,
                FxDoorOperationCancelReasons.UserReportedProblem
            };
            if (!allowUserManualCancel)
            {
                selectableErrors.Remove(FxDoorOperationCancelReasons.CancelProcess);
            }
            LedIndicateOpenDoor(mDeviceInfo, mTargetCompartmentAddress,
                () =>
                {
                    ExceptionDisplayHandler(ConditionLocations.CompartmentInventoryRemoverLockerHub1, mDeviceInfo, () =>
                    {
                        // The message joins the two localized strings with ". " so the user sees
                        // both steps in one line.
                        OpenDoorAndMonitor(mDeviceInfo, mTargetCompartmentAddress, GUIStrings.RemoveTool + ". " + GUIStrings.CloseDoor, selectableErrors,
                            (r) =>
                            {
                                ExceptionDisplayHandler(ConditionLocations.CompartmentInventoryRemoverLockerHub2, mDeviceInfo, () =>
                                {
                                    // A cancelled removal still waits for the door to close before
                                    // ProcessCancelled reaches the caller.
                                    if (r == ConditionCodes.ProcessCancelled)
                                    {
                                        new CompartmentManagedDoorCloser(mDeviceInfo).Start(mTargetCompartmentAddress, GUIStrings.CloseDoor, ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentInventoryRemoverLockerHub2, callback);
                                    }
                                    else
                                    {
                                        // Unlike in the loader, a user problem report does not go
                                        // through the door closer here, so it is passed on at once
                                        // along with any other code.
                                        callback(new ToolControlSystem.ConditionInfo(r, ConditionLocations.CompartmentInventoryRemoverLockerHub2));
                                    }
                                },
                                () =>
                                {
                                    callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentInventoryRemoverLockerHub2));
                                });
                            },
                            null, mTargetTool);
                    }, () =>
                    {
                        // Reports DataFailedToSave at location 1 when the outer handler's fallback
                        // runs, before any door result exists.
                        callback?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.DataFailedToSave, ConditionLocations.CompartmentInventoryRemoverLockerHub1));
                    });
                });
        }
    }
}
