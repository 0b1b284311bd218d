using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using GuiShared.Device;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    public class DoorMonitor
    {
        /// <summary>
        /// Construct a new door monitor instance
        /// </summary>
        /// <param name="sendCommand">action to call to send a command to the FX instance's hardware command queue</param>
        /// <param name="userErrorReporter">reporter for use by the user to abort the operation before it completes</param>
        /// <param name="doorHighlighterVM">highlighter to interact with the FX/compartment UI being used to display this operations progress</param>
        /// <param name="doorAddressesToMonitor">door addresses to query</param>
        /// <param name="doorsRequiredToClose">doors required to be closed for the current operation</param>
        /// <param name="updateCallback">callback to call when door status has been updated</param>
        /// <param name="finishOverrideInitialState">initial state of the door monitor's finish override state</param>
        public DoorMonitor(Action<IHardwareCommandProvider> sendCommand, FxUserErrorReportingVM userErrorReporter, ItemHighlighterVM doorHighlighterVM,
                            List<int> doorAddressesToMonitor, List<int> doorsRequiredToClose,
                            Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> updateCallback, bool finishOverrideInitialState = false)
        {
            mSendCommand = sendCommand;
            UserErrorReporter = userErrorReporter;
            DoorHighlighterVM = doorHighlighterVM;
            mDoorAddressesToMonitor = doorAddressesToMonitor;
            mDoorsRequiredToClose = doorsRequiredToClose;
            mUpdateCallback = updateCallback;
            FinishOverride = finishOverrideInitialState;

            //total poll time is equal to (number of compartments + debounce time msec) / 1000, inverse of that result is counts per second. round down to one if necessary
            double countsPerSecond = 1000 / ((mDoorAddressesToMonitor.Count * POLL_DELAY_DURING_DEBOUNCE_MSEC) + 15 + POLL_DELAY_DURING_DEBOUNCE_MSEC);
            // With a 10 ms debounce delay and N addresses, the divisor is 10N + 25 in integer
            // arithmetic. Two doors give 1000 / 45 = 22 reads, and twelve doors give 1000 / 145 =
            // 6 reads. Past 97 addresses the quotient truncates to 0, so the Ceiling never rounds
            // anything up.
            mRequiredDebounceReads = (int)Math.Ceiling(countsPerSecond);
            // Requiring at least two agreeing reads means a single closed poll can never report
            // success. This floor only applies for large door counts.
            if (mRequiredDebounceReads < 2)
            {
                mRequiredDebounceReads = 2;
            }

            // Polling starts from the constructor, so the first update callback can run on a
            // background task before the caller holds the returned instance.
            Start();
        }

        /// <summary>
        /// Gets the door highlighter being used by this door monitor
        /// </summary>
        public ItemHighlighterVM DoorHighlighterVM { get; }

        /// <summary>
        /// Cancels door monitoring which in turn cancels the current operation among other things
        /// </summary>
        public void Cancel()
        {
            mCancelled = true;
        }

        /// <summary>
        /// Property which if true indicates all doors monitored by the door monitor are closed, and have been stable for the required amount of debounce polls
        /// </summary>
        public bool AllDoorsClosedAndStable { get; private set; }

        /// <summary>
        /// Property which if true keeps the door monitor from reporting the doors as closed and stable, even if the door states
        /// have met the condition for debounce
        /// </summary>
        public bool FinishOverride { get; set; }

        /// <summary>
        /// Start the monitoring process. Each poll runs on a background task. The poll delay is short while door closure
        /// is being debounced and longer otherwise.
        /// </summary>
        private void Start()
        {
            // This counter is captured by the local function. It persists across polls because
            // each command completion calls DoMonitoring again rather than looping.
            int consecutiveAllClosedReads = 0;
            // The first call passes Success and a null list, so the first pass always takes the
            // reset branch and only issues the initial query.
            DoMonitoring();

            //monitoring function. checks door state on a background task and invokes the update callback
            void DoMonitoring(CommandResults result = CommandResults.Success, List<int> openDoors = null)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    // A failed command makes its door list untrustworthy. Clearing the list forces
                    // the reset branch and reports null open doors to the callback.
                    if (result != CommandResults.Success)
                    {
                        openDoors = null;
                    }

                    //if any sort of failure is detected while checking doors, clear the bool indicating all doors are closed and set consecutive count to 0
                    if (!FinishOverride && openDoors != null && !openDoors.Any(od => mDoorsRequiredToClose.Contains(od)))
                    {
                        // Once the doors are stable, further closed reads leave the counter where
                        // it is. It only resets when a read shows a required door open, a read
                        // fails, or the override is set.
                        if (!AllDoorsClosedAndStable)
                        {
                            consecutiveAllClosedReads++;
                            // Equality rather than >= is enough because the counter stops
                            // incrementing once AllDoorsClosedAndStable becomes true.
                            if (consecutiveAllClosedReads == mRequiredDebounceReads)
                            {
                                AllDoorsClosedAndStable = true;
                            }
                        }
                    }
                    else
                    {
                        AllDoorsClosedAndStable = false;
                        consecutiveAllClosedReads = 0;
                    }

                    // With no reporter the reason is NoError, so the callback alone decides
                    // whether polling continues.
                    FxDoorOperationCancelReasons userErrorReported = UserErrorReporter?.GetUserReportedError(true) ?? FxDoorOperationCancelReasons.NoError;

                    //if not cancelled, send a door monitor updated event to the automation sequence controller
                    if (!mCancelled && mUpdateCallback(new DoorMonitorUpdateInfo(AllDoorsClosedAndStable, openDoors, userErrorReported), DoorHighlighterVM))
                    {
                        //after debounce has begun, poll only every POLL_DELAY_DURING_DEBOUNCE_MSEC. This is fast enough to detect error conditions
                        //but doesn't hog the USB bus
                        Thread.Sleep(consecutiveAllClosedReads > 0 && !AllDoorsClosedAndStable ? POLL_DELAY_DURING_DEBOUNCE_MSEC : 250);

                        //build addresses to query from door numbers to monitor
                        mSendCommand(new GetDoorOpenStatusCommand(mDoorAddressesToMonitor, DoMonitoring));
                    }
                    else
                    {
                        //hard cancel highlighter animation
                        DoorHighlighterVM?.HardCancel(OverlayFinishTypes.UserCancel);

                        //cancel user error reporter as well to prevent polling after the operation has ended
                        UserErrorReporter?.Cancel();
                    }
                });
            }
        }

        private readonly Action<IHardwareCommandProvider> mSendCommand;
        private readonly List<int> mDoorAddressesToMonitor;
        private readonly List<int> mDoorsRequiredToClose;
        private readonly Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> mUpdateCallback;
        /// <summary>
        /// The monitor calls GetUserReportedError(true) on every poll and Cancel() when it ends.
        /// Replacing this field during monitoring changes which reporter is both queried and
        /// cancelled.
        /// </summary>
        public FxUserErrorReportingVM UserErrorReporter;

        /// <summary>
        /// This is set from another thread and read on the polling task without synchronization. It
        /// takes effect on the next poll, after any command already in flight completes.
        /// </summary>
        private bool mCancelled;

        //number of consecutive all closed door reads required before the doors are considered closed and stable
        private readonly int mRequiredDebounceReads;

        //small delay between door polls during debounce
        private const int POLL_DELAY_DURING_DEBOUNCE_MSEC = 10;
    }

    /// <summary>
    /// Class holding necessary information to return to the queue logic after the door monitor has polled the doors.
    /// </summary>
    public class DoorMonitorUpdateInfo : ILoggable
    {
        /// <summary>
        /// Construct a new doors status update info instance
        /// </summary>
        /// <param name="taskSuccessful">indicates all required doors are closed and stable</param>
        /// <param name="openDoors">list of open doors returned by the current poll command</param>
        /// <param name="userReportedError">user reported error, indicates cancellation after custom logic executes</param>
        public DoorMonitorUpdateInfo(bool taskSuccessful, List<int> openDoors, FxDoorOperationCancelReasons userReportedError = FxDoorOperationCancelReasons.NoError)
        {
            TaskSuccessful = taskSuccessful;
            OpenDoors = openDoors;
            UserReportedError = userReportedError;
        }

        /// <summary>
        /// Property indicating whether all required doors are closed and stable
        /// </summary>
        public bool TaskSuccessful { get; set; }

        /// <summary>
        /// Gets/sets door addresses which are open
        /// </summary>
        public List<int> OpenDoors { get; set; }

        /// <summary>
        /// Gets/sets the (optionally) user reported error
        /// </summary>
        public FxDoorOperationCancelReasons UserReportedError { get; set; }

        /// <summary>
        /// Gets the user reported error code as a condition code
        /// </summary>
        public ConditionCodes UserReportedCondition => FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(UserReportedError);

        /// <summary>
        /// Function to generate, and return a log string reflecting the data stored in this instance
        /// </summary>
        /// <returns>log string for this instance</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(TaskSuccessful)} = {TaskSuccessful}; ");
            // A failed poll reports OpenDoors as null, so it logs as an empty list.
            sb.Append("OpenDoors = " + string.Join(",", OpenDoors ?? Enumerable.Empty<int>()) + "; ");
            sb.Append($"{nameof(UserReportedError)} = {UserReportedError}; ");

            return sb.ToString();
        }
    }
}
