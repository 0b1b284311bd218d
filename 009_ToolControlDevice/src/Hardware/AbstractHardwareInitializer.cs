/*
 * Runs a list of hardware initializers one after another and reports a single combined result.
 * Start queues the factories from GetInitTaskList and calls OnInitializerFinished with nulls to
 * launch the first. Each child's completion or background error comes back to
 * OnInitializerFinished, which records failures, gathers extra conditions, pauses and starts the
 * next. Status text from the running child is forwarded. When the queue is empty, InitCompleted
 * reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    abstract class AbstractHardwareInitializer : IHardwareInitializerExpanded
    {
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Gathers the children's extra conditions plus every failure after the first.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        private readonly ConditionLocations mLocation;
        private Action<ConditionInfo> mCallback;
        /// <summary>
        /// Factories, so each initializer is created only when its turn comes.
        /// </summary>
        private Queue<Func<IHardwareInitializer>> mInitializerQueue;
        private readonly List<ConditionInfo> mInitFailureList = new List<ConditionInfo>();

        protected abstract List<Func<IHardwareInitializer>> GetInitTaskList();

        protected AbstractHardwareInitializer(ConditionLocations location)
        {
            mLocation = location;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            mInitializerQueue = new Queue<Func<IHardwareInitializer>>(GetInitTaskList());
            // With null arguments nothing is recorded. An empty task list goes straight to
            // InitCompleted and reports success.
            OnInitializerFinished(null, null);
        }

        private void OnInitializerFinished(ConditionInfo result, IHardwareInitializer resultsInitializer)
        {
            if (resultsInitializer != null)
            {
                // Unsubscribing stops a finished child's status text from being forwarded.
                resultsInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            }
            if (result != null && result.Condition != ConditionCodes.Success)
            {
                mInitFailureList.Add(result);
            }

            if (resultsInitializer is IHardwareInitializerExpanded exp && exp.AdditionalConditions.Count > 0)
            {
                AdditionalConditions.AddRange(exp.AdditionalConditions);
            }

            if (mInitializerQueue.Count == 0)
            {
                InitCompleted();
                return;
            }

            // Pauses 2000 ms after a failure and 500 ms otherwise, including before the first
            // task, whose result is null. Thread.Sleep blocks whichever thread delivered the
            // previous result.
            if (result != null && result.Condition != ConditionCodes.Success)
            {
                //Sleep for 2 seconds between failed controlboard attempts.
                Thread.Sleep(2000);
            }
            else
            {
                //a little extra delay so the GUI can process updates.
                Thread.Sleep(500);
            }

            var init = mInitializerQueue.Dequeue().Invoke();
            init.StatusUpdated += OnInitializerStatusUpdated;
            // The error path and normal completion both return to OnInitializerFinished with the
            // same child.
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(mLocation, 
                r =>
                {
                    OnInitializerFinished(r, init);
                },
                () =>
                {
                    init.Start(res =>
                    {
                        OnInitializerFinished(res, init);
                    });
                });

        }

        protected virtual void InitCompleted()
        {
            if (mInitFailureList.Count == 0)
            {
                mCallback(new ConditionInfo(ConditionCodes.Success, mLocation, null));
                return;
            }

            if (mInitFailureList.Count == 1)
            {
                mCallback(mInitFailureList[0]);
                return;
            }

            // With three failures, the first is passed to the callback and the other two are added
            // to AdditionalConditions.
            var rv = mInitFailureList[0];
            AdditionalConditions.AddRange(mInitFailureList.Skip(1));
            mCallback(rv);
        }

        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }
    }
}
