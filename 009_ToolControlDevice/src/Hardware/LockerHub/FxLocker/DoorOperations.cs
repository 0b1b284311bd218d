/*
 * Opens locker doors one at a time and keeps the top and bottom LED rows of every door in step
 * with requested states, sending every command through SendCommand to the locker hub's
 * door-control interface. OpenDoors walks a sorted queue of addresses, sending each open-latch
 * command only after the previous one reports back, and asks the operator to retry or give up when
 * a send fails. The monitor helpers wrap OpenDoors with a DoorMonitor and, when no error reporter
 * is supplied, a launched highlighter view. LED helpers publish LedUpdateEvent requests, which
 * LedManager routes to one LedMonitor per row; each monitor caches requested against sent states
 * and drains them through a single background send loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>
    /// Holds no static state; the state of each door-opening run lives in the closures of that
    /// call, and LED state lives in LedManager and LedMonitor instances.
    /// </summary>
    public static class DoorOperations
    {
        /// <summary>
        /// Hands a command provider to the hub's door-control interface. When the hardware
        /// interface is not a locker hub main board, it throws a ToolControlException. When the
        /// door-control interface is missing, it does not send the command; instead, after a
        /// half-second pause on a background task, it calls Finished on the provider.
        /// </summary>
        private static void SendCommand(IDeviceInfo info, IHardwareCommandProvider provider)
        {
            var lockerHub = info.HardwareLayer.HardwareInterface as ILockerHubMainHw;

            if (lockerHub != null)
            {
                var dc = lockerHub.HardwareLayer.DoorControlInterface;
                if (dc != null)
                {
                    dc.SendCommandToDevice(provider);
                }
                else
                {
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxLockerHubDoorControlCommand, info, () =>
                    {
                        //ugh, wait a little for recovery
                        Log.Write(Log.Type.Debug, "hardware layer probably recovering, sleep and report timeout");
                        Thread.Sleep(500);
                        provider?.Finished();
                    });
                }
            }
            else
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.FxLockerHubAdapterForDoorControlWrong, ConditionLocations.FxLockerHubSendCommand, null), null);
            }
        }

        /// <summary>
        /// This single-door variant passes its own error reporter. Because a reporter is supplied,
        /// CreateDoorMonitor creates and launches no highlighter, and no wait message is used.
        /// </summary>
        public static void OpenDoorAndMonitor(IDeviceInfo info, int doorAddress, FxUserErrorReportingVM userErrorReporter,
            Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> updateCallback,
            string doorOpenGiveUpTextOverride = null)
        {
            OpenDoorsAndMonitorInternal(info, new List<int> { doorAddress }, null, updateCallback, userErrorReporter: userErrorReporter, doorOpenGiveUpTextOverride: doorOpenGiveUpTextOverride
            );
        }

        /// <summary>
        /// Adapts a condition-code callback to the monitor's update contract. The callback fires
        /// once the open succeeds or the user reports a condition other than Success. Returning
        /// false at that point makes OpenDoorsAndMonitorInternal cancel the monitor; returning true
        /// keeps it running.
        /// </summary>
        public static void OpenDoorAndMonitor(IDeviceInfo info, int doorAddress, string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors, Action<ConditionCodes>
            callback, string doorOpenGiveUpTextOverride = null, AbstractToolDisplay associatedTool = null)
        {
            OpenDoorsAndMonitor(info, new List<int> { doorAddress }, waitMessage,
                (DoorMonitorUpdateInfo update, ItemHighlighterVM _) =>
                {
                    if (update.TaskSuccessful ||
                        update.UserReportedCondition != ConditionCodes.Success)
                    {
                        callback(update.UserReportedCondition);
                        return false;
                    }

                    return true;
                }, selectableErrors, null, doorOpenGiveUpTextOverride: doorOpenGiveUpTextOverride,
                associatedTool: associatedTool);
        }

        /// <summary>
        /// This public multi-door entry always leaves the error reporter null, so a new
        /// FxUserErrorReportingVM and a launched highlighter are created for the given addresses,
        /// wait message and legend.
        /// </summary>
        public static DoorMonitor OpenDoorsAndMonitor(IDeviceInfo info, List<int> doorAddresses, string waitMessage, Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool>
            updateCallback, List<FxDoorOperationCancelReasons> selectableErrors, List<LegendItem> legendItems = null, string doorOpenGiveUpTextOverride = null,
            AbstractToolDisplay associatedTool = null)
        {
            return OpenDoorsAndMonitorInternal(info, doorAddresses, waitMessage, updateCallback, selectableErrors, null, legendItems, doorOpenGiveUpTextOverride,
                associatedTool);
        }

        /// <summary>
        /// Builds the monitor first, then starts the sequential open. Each open update is forwarded
        /// to the caller with TaskSuccessful cleared, carrying the doors opened so far and any
        /// user-reported error; a false return from the caller cancels the monitor. The give-up
        /// text passed on is never null here, so an abandoned failed send always shows a message
        /// before CancelProcess is reported.
        /// </summary>
        private static DoorMonitor OpenDoorsAndMonitorInternal(IDeviceInfo info, List<int> doorAddresses, string waitMessage, Func<DoorMonitorUpdateInfo,
            ItemHighlighterVM, bool> updateCallback, List<FxDoorOperationCancelReasons> selectableErrors = null, FxUserErrorReportingVM userErrorReporter = null,
            List<LegendItem> legendItems = null, string doorOpenGiveUpTextOverride = null, AbstractToolDisplay associatedTool = null)
        {
            var doorMonitor = CreateDoorMonitor();

            OpenDoors(info, doorAddresses, openUpdate =>
            {
                // FinishOverride is switched off only once opening completes or the user reports
                // an error; intermediate progress updates leave it as the monitor was constructed.
                if (openUpdate.TaskSuccessful || openUpdate.UserReportedError != FxDoorOperationCancelReasons.NoError)
                {
                    doorMonitor.FinishOverride = false;
                }

                DoorMonitorUpdateInfo finalInfo = new DoorMonitorUpdateInfo(false, openUpdate.OpenDoors, openUpdate.UserReportedError);

                if (!updateCallback(finalInfo, doorMonitor.DoorHighlighterVM))
                {
                    doorMonitor.Cancel();
                }
            },
            doorOpenGiveUpTextOverride ?? GUIStrings.FxDoorOpenFailedErrorMessage);

            return doorMonitor;

            // This local function is declared after the return statement but is callable above it.
            // If a reporter was supplied, it reuses that reporter and creates no highlighter.
            // Otherwise it creates the reporter, creates a highlighter over the requested doors
            // whose action shows the reporter's options, and launches the highlighter.
            DoorMonitor CreateDoorMonitor()
            {
                ItemHighlighterVM doorHighlighter = null;
                if (userErrorReporter == null)
                {
                    userErrorReporter = new FxUserErrorReportingVM(info, selectableErrors);
                    doorHighlighter = new ItemHighlighterVM(info, doorAddresses, waitMessage, associatedTool,
                        true, legendItems,
                        () => userErrorReporter.ShowUserErrorReportingOptions());

                    doorHighlighter.Launch();
                }

                // The monitor sends through SendCommand. It receives every module item address
                // whose type has an addressable latch, plus the requested door addresses. The cast
                // assumes a locker hub hardware interface, which SendCommand also enforces by
                // throwing.
                return new DoorMonitor(cmd => SendCommand(info, cmd), userErrorReporter, doorHighlighter,
                    (info.HardwareLayer.HardwareInterface as ILockerHubMainHw).FxSetup.SetupInfo
                        .GetListOfModuleItems().Where(item => item.ItemType.HasAddressableLatch()).Select(item => item.Address)
                        .ToList() ?? new List<int>(), doorAddresses, updateCallback, true);
            }
        }

        /// <summary>
        /// Opens doors one by one in ascending address order. SendOpenCommand is passed as each
        /// open-latch command's result callback, and that chaining is what moves on to the next
        /// door. Example: addresses [7, 3] queue as 3, 7. The caller first gets progress with no
        /// open doors and door 3 is sent; then progress [3] and door 7 is sent; then a final
        /// successful update listing [7, 3] in the caller's order.
        /// </summary>
        public static void OpenDoors(IDeviceInfo info, List<int> addressesToOpen, Action<DoorMonitorUpdateInfo> updateCallback, string doorOpenGiveUpText = null)
        {
            var waitingForOpenCommand = new Queue<int>(addressesToOpen.OrderBy(ato => ato));
            // Holds the address whose open command is in flight. Null means nothing has been sent
            // yet, or a retry was chosen, so the next successful pass must not dequeue.
            int? waitingForDoorOpen = null;

            SendOpenCommand();

            void SendOpenCommand(CommandResults result = CommandResults.Success)
            {
                // A failed send leaves the door at the head of the queue and lets the operator
                // choose between retrying and cancelling.
                if (result != CommandResults.Success)
                {
                    //failure to send command, have operator attempt to resolve
                    var errorDialog = new DialogOverlayVM(
                        $"{GUIStrings.OpenError}: {GUIStrings.Door} {waitingForDoorOpen}",
                        info,
                        (r) =>
                        {
                            Log.Write(
                                $"Failed to open door {waitingForDoorOpen}: {result}.  User response to retry: {r}");
                            if (r)
                            {
                                // Clearing the in-flight address makes the success branch skip the
                                // dequeue, so the same head door is sent again.
                                waitingForDoorOpen = null;
                                SendOpenCommand();
                            }
                            else if (string.IsNullOrEmpty(doorOpenGiveUpText))
                            {
                                // When there is no give-up text, cancelling reports CancelProcess
                                // straight away on a background task.
                                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                                {
                                    updateCallback(new DoorMonitorUpdateInfo(false, null,
                                        FxDoorOperationCancelReasons.CancelProcess));
                                });
                            }
                            else
                            {
                                // When give-up text is set, the operator sees that message first,
                                // and CancelProcess is reported only when the message overlay
                                // invokes its action.
                                MessageOverlayVM mess = new MessageOverlayVM(doorOpenGiveUpText, info,
                                    () =>
                                    {
                                        updateCallback(new DoorMonitorUpdateInfo(false, null,
                                            FxDoorOperationCancelReasons.CancelProcess));
                                    });
                                mess.Launch();
                            }
                        }, GUIStrings.Retry, GUIStrings.Cancel);
                    errorDialog.Launch();
                }
                else
                {
                    // Each success pass runs in the background. It first retires the door that
                    // just opened, then either sends the next door or reports completion.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        if (waitingForDoorOpen.HasValue)
                        {
                            //last send worked
                            waitingForOpenCommand.Dequeue();
                        }

                        if (waitingForOpenCommand.Count() != 0)
                        {
                            // Progress lists the requested addresses no longer in the queue, so
                            // the door about to be sent is not yet included.
                            waitingForDoorOpen = waitingForOpenCommand.Peek();
                            //more to send 
                            updateCallback(new DoorMonitorUpdateInfo(false,
                                addressesToOpen.Except(waitingForOpenCommand).ToList()));
                            SendCommand(info, new OpenLatchCommand(waitingForDoorOpen.Value, SendOpenCommand, 4, info.EventManager));
                        }
                        else
                        {
                            // The final update marks the task successful and carries the original
                            // address list.
                            updateCallback(new DoorMonitorUpdateInfo(true, addressesToOpen));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Carries LED requests from the static helpers to any LedManager subscribed on the same
        /// event manager.
        /// </summary>
        public class LedUpdateEvent : CompositePresentationEvent<LedManager.UpdateRequest>
        {
        }

        /// <summary>
        /// Listens to LedUpdateEvent and splits requests between one monitor for the top LED row
        /// and one for the bottom row. Dispose unsubscribes the handler and disposes both monitors.
        /// </summary>
        public class LedManager : IDisposable
        {
            public class UpdateRequest
            {
                public UpdateRequest(int? doorAddress, bool isTop, LedStatesDralaNix requestedState) : this(doorAddress, isTop,
                    requestedState, false)
                {
                }

                /// <summary>
                /// This is a cache-refresh request, and it always targets the top monitor. Off only
                /// has to differ from NoChange to get past the filters, because RequestUpdate
                /// ignores the requested state for cache refreshes.
                /// </summary>
                public UpdateRequest(int? doorAddress) : this(doorAddress, true, LedStatesDralaNix.Off, true)
                {
                }

                private UpdateRequest(int? doorAddress, bool isTop, LedStatesDralaNix requestedState, bool isCacheRefresh = false)
                {
                    DoorAddress = doorAddress;
                    IsTop = isTop;
                    RequestedState = requestedState;
                    IsCacheRefresh = isCacheRefresh;
                }
                public int? DoorAddress { get; }
                public bool IsTop { get; }
                public LedStatesDralaNix RequestedState { get; }
                public bool IsCacheRefresh { get; }
            }

            private readonly IDeviceInfo mInfo;

            private readonly LedMonitor mTopMonitor;
            private readonly LedMonitor mBottomMonitor;
            public LedManager(IDeviceInfo info)
            {
                mInfo = info;
                mTopMonitor = new LedMonitor(info, true);
                mBottomMonitor = new LedMonitor(info, false);
                mInfo.EventManager.GetEvent<LedUpdateEvent>().Subscribe(OnLedUpdateEvent, true);
            }

            public void Dispose()
            {
                mInfo.EventManager.GetEvent<LedUpdateEvent>().Unsubscribe(OnLedUpdateEvent);
                mTopMonitor?.Dispose();
                mBottomMonitor?.Dispose();
            }

            private void OnLedUpdateEvent(UpdateRequest request)
            {
                // NoChange requests are dropped here, and RequestUpdate drops them again.
                if (request.RequestedState == LedStatesDralaNix.NoChange)
                {
                    return;
                }

                if (request.IsTop)
                {
                    mTopMonitor.RequestUpdate(request.DoorAddress, request.RequestedState, request.IsCacheRefresh);
                }
                else
                {
                    mBottomMonitor.RequestUpdate(request.DoorAddress, request.RequestedState, request.IsCacheRefresh);
                }
            }
        }

        /// <summary>
        /// Tracks LED state for one row, top or bottom, across all doors. Requests update a
        /// per-door cache under mLedLock. A single background loop then sends whatever differs from
        /// what was last sent, one command at a time.
        /// </summary>
        public class LedMonitor : IDisposable
        {
            /// <summary>
            /// Holds the requested and last-sent state for one key. A null CurrentState means the
            /// sent state is unknown, so UpdateNeeded stays true until a send records a state.
            /// </summary>
            private class LedStates
            {
                public LedStatesDralaNix RequestedState;
                public LedStatesDralaNix? CurrentState;
                public LedStates(LedStatesDralaNix requestedState, LedStatesDralaNix? currentState = null)
                {
                    RequestedState = requestedState;
                    CurrentState = currentState;
                }
                public bool UpdateNeeded => CurrentState != RequestedState;
            }

            private readonly IDeviceInfo mInfo;
            private readonly object mLedLock = new object();
            private readonly Dictionary<int, LedStates> mLedStates = new Dictionary<int, LedStates>();
            private readonly bool mIsTop;
            private bool mIsDisposed = false;
            /// <summary>
            /// Key for the whole-row entry; a null door address maps to it.
            /// </summary>
            private const int ALL_ADDRESSES_KEY = -1;
            /// <summary>
            /// Set while a send loop is running, so concurrent triggers return instead of starting
            /// a second loop.
            /// </summary>
            private bool mSendActive = false;

            public LedMonitor(IDeviceInfo info, bool isTop)
            {
                mInfo = info;
                mIsTop = isTop;
            }

            public void Dispose()
            {
                mIsDisposed = true;
            }

            /// <summary>
            /// Records a request in the cache and triggers the send loop. Example: with an empty
            /// cache, door 5 Green adds (Green, unknown). A later all-doors Off request clears
            /// everything and adds only the row entry (Off, unknown). A new door 5 Green then
            /// starts with CurrentState Off, copied from the row's requested state.
            /// </summary>
            public void RequestUpdate(int? requestedDoorAddress, LedStatesDralaNix requestedState, bool isCacheUpdate)
            {
                if (requestedState == LedStatesDralaNix.NoChange)
                {
                    return;
                }

                var doorAddress = requestedDoorAddress ?? ALL_ADDRESSES_KEY;
                lock (mLedLock)
                {
                    if (doorAddress == ALL_ADDRESSES_KEY)
                    {
                        // An all-doors request replaces every per-door entry, so the cache is
                        // emptied before the row entry is written.
                        mLedStates.Clear();
                    }

                    if (mLedStates.ContainsKey(doorAddress))
                    {
                        // A cache refresh on a known key forgets the sent state, which forces the
                        // requested state to be sent again.
                        if (isCacheUpdate)
                        {
                            mLedStates[doorAddress].CurrentState = null;
                        }
                        else
                        {
                            mLedStates[doorAddress].RequestedState = requestedState;
                        }
                    }
                    else
                    {
                        // A cache refresh for an unknown door adds an entry only when a row entry
                        // exists and is in sync. An all-doors cache refresh adds nothing, so the
                        // cache stays empty after the clear above.
                        if (isCacheUpdate)
                        {
                            if (mLedStates.ContainsKey(ALL_ADDRESSES_KEY) && doorAddress != ALL_ADDRESSES_KEY)
                            {
                                var allDoorsState = mLedStates[ALL_ADDRESSES_KEY];
                                if (allDoorsState.UpdateNeeded)
                                {
                                    //do not update, this operation would probably be wiped out when cache update comes back
                                }
                                else
                                {
                                    //the all-doors state is in sync, so we can assume the individual should be too
                                    mLedStates.Add(doorAddress, new LedStates(allDoorsState.RequestedState));
                                }
                            }
                        }
                        else
                        {
                            LedStatesDralaNix? allState = null;
                            if (mLedStates.ContainsKey(ALL_ADDRESSES_KEY))
                            {
                                allState = mLedStates[ALL_ADDRESSES_KEY].RequestedState;
                            }

                            // A new door takes the row's requested state as its assumed current
                            // state, or an unknown state when there is no row entry.
                            mLedStates.Add(doorAddress, new LedStates(requestedState, allState));
                        }
                    }
                }

                // Always triggers the loop. If a loop is already running, this call returns at
                // once, and the running loop picks up the change on its next scan.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(SendStateChanges);
            }

            /// <summary>
            /// Claims the single sender slot under the lock, then runs the loop. An exception is
            /// logged and frees the slot, so a later request can start a new loop.
            /// </summary>
            private void SendStateChanges()
            {
                lock (mLedLock)
                {
                    if (mSendActive)
                    {
                        return;
                    }

                    mSendActive = true;
                }

                try
                {
                    ExecuteChanges();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    lock (mLedLock)
                    {
                        mSendActive = false;
                    }
                }

                // Each pass scans the cache under the lock and sends one command outside it. It
                // then waits for the command's result callback and records the sent state under
                // the lock again.
                void ExecuteChanges()
                {
                    bool keepRunning = true;
                    using (var resetEvent = new ManualResetEvent(false))
                    {
                        while (keepRunning)
                        {
                            int doorAddress = ALL_ADDRESSES_KEY;
                            LedStatesDralaNix state = LedStatesDralaNix.NoChange;
                            Action actionOnSend = null;
                            lock (mLedLock)
                            {
                                LedStates all = null;
                                if (mLedStates.ContainsKey(ALL_ADDRESSES_KEY))
                                {
                                    all = mLedStates[ALL_ADDRESSES_KEY];
                                }
                                
                                // The row entry takes priority when it needs sending. After it
                                // goes out, every cached entry is marked with that state, so doors
                                // wanting something different are sent individually on later
                                // passes. Example: with row Off and door 5 Green pending, one row
                                // Off command goes out, then one command for door 5 Green.
                                if (all?.UpdateNeeded == true)
                                {
                                    state = all.RequestedState;
                                    actionOnSend = () =>
                                    {
                                        foreach (var rqstPair in mLedStates)
                                        {
                                            rqstPair.Value.CurrentState = state;
                                        }
                                    };
                                }
                                else
                                {
                                    // Otherwise the first entry needing an update is sent. When
                                    // none remains, the loop ends and frees the slot in the same
                                    // locked scan. A request arriving later therefore finds the
                                    // slot free and starts a new loop.
                                    var nextUpdate = mLedStates.FirstOrDefault(d => d.Value.UpdateNeeded);
                                    if (nextUpdate.Value != null)
                                    {
                                        doorAddress = nextUpdate.Key;
                                        state = nextUpdate.Value.RequestedState;
                                        actionOnSend = () =>
                                        {
                                            // The entry may be gone if an all-doors request
                                            // cleared the cache while the command was in flight.
                                            if (mLedStates.ContainsKey(doorAddress))
                                            {
                                                mLedStates[doorAddress].CurrentState = state;
                                            }
                                        };
                                    }
                                    else
                                    {
                                        keepRunning = false;
                                        mSendActive = false;
                                    }
                                }

                                // Disposal stops the loop at the next scan, even if changes are
                                // still pending.
                                if (mIsDisposed)
                                {
                                    keepRunning = false;
                                    mSendActive = false;
                                }
                            }

                            if (keepRunning)
                            {
                                // Row 1 is the top row and row 2 is the bottom row; the next flag
                                // marks an all-doors command. The reset event blocks this
                                // background thread until the command's result callback fires,
                                // whatever the result, and is then reset for the next pass.
                                SendCommand(mInfo,
                                    new SetLedStateCommand(doorAddress, mIsTop ? 1 : 2, state, result => { resetEvent.Set(); }, doorAddress == ALL_ADDRESSES_KEY, false));
                                resetEvent.WaitOne();
                                resetEvent.Reset();
                                lock (mLedLock)
                                {
                                    actionOnSend?.Invoke();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the whole top row, then the whole bottom row, then runs the callback.
        /// </summary>
        public static void SetAllLeds(IDisplayManagerInfo info, LedStatesDralaNix topState, LedStatesDralaNix bottomState, Action callback)
        {
            SetLed(info, null, topState, () => { SetLed(info, null, bottomState, callback, false); }, true);
        }

        /// <summary>
        /// Publishes this door's top row, then its bottom row, then runs the callback.
        /// </summary>
        public static void SetLeds(IDisplayManagerInfo info, int doorAddress, LedStatesDralaNix topState, LedStatesDralaNix bottomState, Action callback)
        {
            SetLed(info, doorAddress, topState, () => { SetLed(info, doorAddress, bottomState, callback, false); }, true);
        }

        public static void SetLeds(IDisplayManagerInfo info, List<int> doorAddresses, LedStatesDralaNix topState, LedStatesDralaNix bottomState, Action callback, LedStatesDralaNix
            otherDoorsTopState = LedStatesDralaNix.Off, LedStatesDralaNix otherDoorsBottomState = LedStatesDralaNix.Off)
        {
            SetLeds(info, doorAddresses.Select(address => (address, topState, bottomState)).ToList(),
                callback, otherDoorsTopState, otherDoorsBottomState);
        }

        /// <summary>
        /// Sets every door to the other-door states first, then overrides each listed door in list
        /// order, chaining through OnNextState until the queue empties and the callback runs. Each
        /// row's all-doors request clears that monitor's cache. The per-door requests must
        /// therefore be published after the all-doors step, which this order guarantees.
        /// </summary>
        public static void SetLeds(IDisplayManagerInfo info, List<(int address, LedStatesDralaNix top, LedStatesDralaNix bottom)> doorStates, Action callback,
            LedStatesDralaNix otherDoorsTopState = LedStatesDralaNix.Off, LedStatesDralaNix otherDoorsBottomState = LedStatesDralaNix.Off)
        {
            var doorStatesToSet = new Queue<(int address, LedStatesDralaNix top, LedStatesDralaNix bottom)>(doorStates);
            SetAllLeds(info, otherDoorsTopState, otherDoorsBottomState, OnNextState);

            void OnNextState()
            {
                if (doorStatesToSet.Count > 0)
                {
                    var (address, top, bottom) = 
                        doorStatesToSet.Dequeue();
                    SetLeds(info, address, top, bottom, OnNextState);
                }
                else
                {
                    callback?.Invoke();
                }
            }
        }

        public static void TurnOffAllLeds(IDeviceInfo info, Action callback)
        {
            SetAllLeds(info, LedStatesDralaNix.Off, LedStatesDralaNix.Off, callback);
        }

        /// <summary>
        /// Turns both rows off, then blinks the open door's top row red and its bottom row amber.
        /// </summary>
        public static void LedIndicateOpenDoor(IDisplayManagerInfo info, int openDoorAddress, Action callback)
        {
            SetAllLeds(info, LedStatesDralaNix.Off, LedStatesDralaNix.Off,
                () => SetLeds(info, openDoorAddress, LedStatesDralaNix.RedFastBlink, LedStatesDralaNix.AmberFastBlink, callback));
        }

        /// <summary>
        /// Example: for unavailable doors [2, 4], every door is set green on both rows, then doors
        /// 2 and 4 are set amber.
        /// </summary>
        public static void LedIndicateAvailableDoors(IDisplayManagerInfo info, List<int> unavailableDoorAddresses, Action callback)
        {
            SetLeds(info, unavailableDoorAddresses,
                LedStatesDralaNix.AmberSolid, LedStatesDralaNix.AmberSolid, callback,
                LedStatesDralaNix.GreenSolid, LedStatesDralaNix.GreenSolid);
        }

        /// <summary>
        /// Publishes one request, then queues the callback in the background. The callback waits
        /// only for Publish to return, not for the LED command to reach the hardware, because the
        /// monitors send from their own background loop.
        /// </summary>
        private static void SetLed(IDisplayManagerInfo info, int? doorAddress, LedStatesDralaNix state, Action callback, bool isTop)
        {
            info.EventManager.GetEvent<LedUpdateEvent>().Publish(new LedManager.UpdateRequest(doorAddress,  isTop, state));
            if (callback != null)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(callback);
            }
        }
    }
}
