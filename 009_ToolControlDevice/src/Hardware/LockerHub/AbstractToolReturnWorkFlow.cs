using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub
{
    /// <summary>
    /// Base class to manage the series of calls to do some activity on the user board, then the cabinet
    /// </summary>
    public abstract class AbstractToolReturnWorkFlow
    {
        public const int SELECT_SCREEN_TIMEOUT_SECONDS = 15;
        private const TipProcessTransitions DEFAULT_END_OF_PROCESS_TYPE = TipProcessTransitions.Logout;

        #region Members
        protected readonly IDeviceInfo mInfo;
        private TipProcessTransitions mEndOfProcessType = DEFAULT_END_OF_PROCESS_TYPE;

        AbstractOverlayBaseVM mBackgroundOverlay;
        Queue<Action> mTaskList;

        #endregion

        #region Constructors

        protected AbstractToolReturnWorkFlow(IDeviceInfo info)
        {
            mInfo = info;
        }

        #endregion

        #region Properties

        protected List<Action> GetCurrentTaskList()
        {
            return this.mTaskList.ToList();
        }

        #endregion

        #region Functions
        public void Start()
        {            
            var procedure = MakeTaskList();
            if (CheckForUnexpectedOpenDoorsAtStart)
            {
                // The open-door check runs before any workflow task.
                procedure.Insert(0, UnexpectedOpenDoorCheck);
            }
            mTaskList = new Queue<Action>(procedure);
            // The overlay stays up until OnWorkFlowCompleted cancels it.
            mBackgroundOverlay = PleaseWaitVM.PleaseWaitBackgroundCover(GUIStrings.PleaseWait, mInfo);
            this.NextTask();
        }

        protected void LaunchSummaryScreenAndWait(Func<(Func<bool> PostRetrieveComplete, Action ContinueDelivery), AbstractOverlayBaseVM> summaryScreenGetter)
        {
            // The default is reset on every launch. Only PostRetrieveComplete switches the ending
            // to Continue.
            mEndOfProcessType = DEFAULT_END_OF_PROCESS_TYPE;

            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                var result = summaryScreenGetter.Invoke((PostRetrieveComplete: () =>
                {
                    mEndOfProcessType = TipProcessTransitions.Continue;
                    return true;
                }, ContinueDelivery: () =>
                {
                    try
                    {
                        // The event may already be disposed if the wait timed out and the using
                        // block exited. The empty catch absorbs that case.
                        resetEvent.Set();
                    }
                    catch { }

                }));

                // This waits for the screen's remaining inactivity time plus 10 seconds of margin.
                // Example: 15 seconds left gives 25000 ms.
                int totalTime = (result.InactivityTimeoutSecsLeft + 10) * 1000;
                result.Launch();

                // The result of WaitOne is ignored, so a timeout carries on the same way as a
                // completed signal.
                resetEvent.WaitOne(totalTime);
            }
        }
                

        protected void ServiceExceptionHandler(ConditionCodes conditionCode, ConditionLocations location)
        {
            // A setup format error always ends with Continue instead of a cart sync.
            if(conditionCode == ConditionCodes.FxSetupFormatError)
            {
                mEndOfProcessType = TipProcessTransitions.Continue;
            }

            if (mEndOfProcessType == TipProcessTransitions.Continue)
            {
                // Continue endings are reported as a user cancel. Otherwise the user is forced
                // through a cart sync.
                NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, location, null));
            }
            else
            {
                NextTask(new ConditionInfo(ConditionCodes.ShoppingCartSyncRequired, location, null));
            }
        }


        /// <summary>
        /// Run the next task in the task list
        /// </summary>
        /// <param name="result">Logs errors and determines if progress to next task</param>
        /// <param name="errorIndicatesCancellation">If there is a non-zero result code,
        /// this treats it as a cancel operation</param>
        protected void NextTask(ConditionInfo result=null, bool errorIndicatesCancellation=true)
        {
            void CompleteWorkflow()
            {
                RestoreDeviceToDefaultState(OnWorkFlowCompleted);
            }


            // Any non-Success result ends the workflow and skips the remaining queued tasks.
            if (result != null && result.Condition != ConditionCodes.Success)
            {
                Log.Write(result.DevInfo());


                if (errorIndicatesCancellation)
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Invalid));
                }

                switch (result.Condition)
                {
                    case ConditionCodes.ShoppingCartSyncRequired:
                        //COM_ERR_2: Shopping cart must be synchronized to the cabinet. Login again (logout first) and retry the operation
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.FAIL));
                        break;
                    case ConditionCodes.BagRestockRequestSent:
                        //USER_MSG_0: Bag restock request has been sent.
                        DeviceStatusHelper.UpdateDeviceStatusState(
                                    currentStateShouldHaveStatus: true, statusType: ToolStatuses.RestockBagTagDrawer,
                                    info: mInfo, deviceToolId: mInfo.Device.ToolId.Value, logCurrentEmployee: true,
                                    systemNotes: null);
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, "Bag restock reqest submitted"));
                        break;
                    case ConditionCodes.ProcessCancelled:
                        break;
                    case ConditionCodes.NoBagAvailable:
                    case ConditionCodes.DoorOpenAtStart:
                    default:
                        //COM_ERR_0: A system error has occurred. Open door. Remove any tools from the locker. Make a note of the error. Call Technical Support if assistance is needed.
                        DeviceStatusHelper.UpdateDeviceStatusState(
                            currentStateShouldHaveStatus: true, statusType: ToolStatuses.DeviceHardwareError,
                            info: mInfo, deviceToolId: mInfo.Device.ToolId.Value, logCurrentEmployee: true,
                            systemNotes: null);
                        mInfo.EventManager.GetEvent<Events.LockerHubUserErrorReportedEvent>().Publish(new object());
                        //USER_MSG_1: Locker Error: 
                        //The system has encountered a problem and cannot complete the request.
                        //Note any messages on the door and call Technical Support for assistance.
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                        
                        break;
                }
            
                // Even after an error, the device is returned to its default state before
                // completion is reported.
                CompleteWorkflow();
                return;
            }

            // Tasks run one at a time. Each task must call NextTask, directly or via a callback,
            // or the workflow stalls.
            if (mTaskList.Count > 0)
            {
                var nextTask = mTaskList.Dequeue();
                nextTask();
            }
            else
            {
                CompleteWorkflow();
            }
        }

        protected virtual void RestoreDeviceToDefaultState(Action callback)
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.FxRestoreDefaultStateAfterTransaction, mInfo, action: () =>
            {
                if (this.mInfo.HardwareLayer?.HardwareInterface is RotaryTambourHardware tambour)
                {
                    // A tambour returns to its default state first, then all LEDs are turned off.
                    TambourOperations.ReturnToDefaultState(mInfo, tambour);
                }
                DoorOperations.TurnOffAllLeds(mInfo, callback);
            }, 
            exceptionCallback: callback);
        }

        protected virtual void OnWorkFlowCompleted()
        {
            mBackgroundOverlay?.HardCancel(OverlayFinishTypes.HardCancel);
            mInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Publish(mEndOfProcessType);
        }

        protected virtual void GeneralTaskLaunchErrorHandler()
        {
            NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.AbstractToolReturnWorkFlow_GeneralTaskLaunchErrorHandler));
        }

        protected void AlterTaskList(List<Action> newTaskList)
        {
            // This replaces the remaining tasks and drops any that were still queued.
            mTaskList = new Queue<Action>(newTaskList);
        }

        protected void MakeUserCloseDoorThenProceed(int openDoorAddress, string userMessage,  ConditionCodes codeIfSuccess, ConditionLocations location, AbstractToolDisplay associatedTool = null,
            Action<ConditionInfo> nextTaskOverride = null)
        {
            DoorOperations.LedIndicateOpenDoor(mInfo, openDoorAddress, () =>
            {
                DoorOperations.OpenDoorsAndMonitor(mInfo, new() { openDoorAddress }, $"{userMessage} (#{openDoorAddress})",
                    updateCallback: (DoorMonitorUpdateInfo update, ItemHighlighterVM _) =>
                    {
                        // The callback keeps monitoring, returning true, until the task succeeds
                        // or the user reports an error. Returning false stops the monitor.
                        if (update.TaskSuccessful || update.UserReportedError != FxDoorOperationCancelReasons.NoError)
                        {
                            // When the user reports no error, codeIfSuccess is used, which lets a
                            // successful close carry a chosen condition.
                            var resultCode = update.UserReportedCondition == ConditionCodes.Success ? codeIfSuccess : update.UserReportedCondition;

                            var taskResult = new ConditionInfo(resultCode, location);
                            // An override takes over the continuation, so NextTask is not called
                            // here.
                            if (nextTaskOverride != null)
                            {
                                nextTaskOverride(taskResult);
                            }
                            else
                            {
                                NextTask(taskResult);
                            }

                            return false;
                        }
                        return true;
                    }, selectableErrors: new() { FxDoorOperationCancelReasons.DoorWontOpen, FxDoorOperationCancelReasons.DoorWontClose },
                    associatedTool: associatedTool);
            });
        }

        #endregion

        #region Abstract Functions


        /// <summary>
        /// Need to pass a list so that this can be called after injecting options
        /// </summary>
        /// <returns></returns>
        protected abstract List<Action> MakeTaskList();

        #endregion

        #region Search for unexpected open doors
        private void UnexpectedOpenDoorCheck()
        {
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(
                location: ConditionLocations.FxOpenDoorCheckAtDeliveryStart,
                errorCallback: (r) => NextTask(r),
                action: () =>
                {
                    if (this.mInfo.HardwareLayer.HardwareInterface is ILockerHubMainHw main && main.FxSetup != null
                             && main.HardwareLayer.DoorControlInterface != null)
                    {
                        // Only items with an addressable latch are polled for door state.
                        var doors = main.FxSetup.SetupInfo.GetListOfModuleItems().Where(item => item.ItemType.HasAddressableLatch()).Select(item => item.Address).ToList() ?? new List<int>(0);
                        // With no latched doors, or no door controller or setup, the check is
                        // skipped.
                        if (doors.Count > 0)
                        {
                            // The workflow resumes in OnDoorOpenCheckStatusResponse.
                            main.HardwareLayer.DoorControlInterface.SendCommandToDevice(new CommandsDralaNix.GetDoorOpenStatusCommand(doors, OnDoorOpenCheckStatusResponse));
                            return;
                        }
                        else
                        {
                            NextTask();
                            return;
                        }
                    }
                    else
                    {
                        NextTask();
                        return;
                    }
                });
        }

        private void OnDoorOpenCheckStatusResponse(CommandResults results, List<int> list)
        {
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(
                                location: ConditionLocations.FxOpenDoorCheckAtDeliveryStartResults,
                                errorCallback: (r) => NextTask(r),
                                action: () =>
                                {
                                    if (results == CommandResults.Success)
                                    {
                                        // Any door reported open stops the workflow with
                                        // DoorOpenAtStart once the user closes the message.
                                        if (list.Count > 0)
                                        {
                                            var errorCode = new ConditionInfo(ConditionCodes.DoorOpenAtStart, ConditionLocations.FxOpenDoorCheckAtDeliveryStartResults, string.Join(", ", list));
                                            Log.Write(Log.Type.Warning, $"Doors {string.Join(", ", list)} reported open unexpectedly, alerting user");
                                            // VM auto launches 
                                            new ErrorMessageOverlayVM(errorCode, mInfo, () => NextTask(errorCode),
                                                LocalizedText.GUIStrings.LockerHubUnexpectedDoorsOpenDetectedErrorMsg + "\n" +
                                                string.Join(", ", list) + "\n" + LocalizedText.GUIStrings.CorrectErrorAndRestart).Launch();
                                            return;
                                        }

                                        Log.Write("All doors reported closed");
                                        NextTask();
                                        return;
                                    }
                                    else
                                    {
                                        // If the status query did not succeed, the workflow ends
                                        // as a communication error.
                                        NextTask(new ConditionInfo(ConditionCodes.CommunicationError, ConditionLocations.FxOpenDoorCheckAtDeliveryStartResults));
                                        return;
                                    }

                                });

        }
        #endregion

        /// <summary>
        /// Subclasses can override this to skip the open-door check at the start.
        /// </summary>
        protected virtual bool CheckForUnexpectedOpenDoorsAtStart => true;
    }
}
