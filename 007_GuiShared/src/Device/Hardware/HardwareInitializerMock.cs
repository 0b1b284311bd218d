/*
 * Simulates hardware initialization on a background task. Start counts down for a configured
 * number of seconds, raising StatusUpdated about once per second. It then works out a result
 * condition and reports it through the supplied callback. The result comes from a caller-supplied
 * getter if one is given, otherwise from the fixed success flag. An optional utility callback sees
 * the result first and can replace it by throwing a ToolControlException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.Device.Hardware.Interfaces;

namespace GuiShared.Device.Hardware
{
    public class HardwareInitializerMock : IHardwareInitializerExpanded
    {
        private readonly bool mInitWillSucceed;
        private readonly Action<ConditionInfo> mMockUtilityCallback;
        private readonly Func<ConditionCodes> mResultGetter;
        private readonly Func<List<ConditionCodes>> mAdditionalConditionsGetter;
        private readonly int mInitDelaySeconds;
        private readonly string mStatusBaseMessage;
        private readonly string mResultDetailsString;
        /// <summary>
        /// Starts empty and is replaced, not appended to, on each Start that has an
        /// additional-conditions getter; each entry carries the MockUtility location and the same
        /// details string.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; private set; } = new List<ConditionInfo>();
        

        public HardwareInitializerMock(bool initWillSucceed, int initDelaySeconds = 5, Func<ConditionCodes> resultGetter = null, Func<List<ConditionCodes>> additionalConditionsGetter = null,  Action<ConditionInfo> mockUtilityCallback = null, string statusBaseMessage = "Simulating HW init", string resultDetailsString = null)
        {
            mInitWillSucceed = initWillSucceed;
            mMockUtilityCallback = mockUtilityCallback;
            mInitDelaySeconds = initDelaySeconds;
            mResultGetter = resultGetter;
            mAdditionalConditionsGetter = additionalConditionsGetter;
            mStatusBaseMessage = statusBaseMessage;
            mResultDetailsString = resultDetailsString;
        }
        
        public void Start(Action<ConditionInfo> callback)
        {
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(ConditionLocations.HardwareInitializerMock, callback, () =>
            {
                // Counts down from the delay: for example, 3 gives messages ending ": 3", ": 2",
                // ": 1" about a second apart, while zero or a negative delay skips the wait and
                // sends no status.
                for (int i = mInitDelaySeconds; i > 0; i--)
                {
                    StatusUpdated?.Invoke($"{mStatusBaseMessage}: {i}");
                    System.Threading.Thread.Sleep(1000);
                }

                if (mAdditionalConditionsGetter != null)
                {
                    AdditionalConditions = mAdditionalConditionsGetter.Invoke().Select(r => new ConditionInfo(r, ConditionLocations.MockUtility, mResultDetailsString)).ToList();
                }
                ConditionCodes result;
                
                // A result getter overrides initWillSucceed entirely.
                if (mResultGetter != null)
                {
                    result = mResultGetter.Invoke();
                }
                else
                {
                    result = mInitWillSucceed ? ConditionCodes.Success : ConditionCodes.HardwareInitializerMockInitFailure;
                }

                try
                {
                    mMockUtilityCallback?.Invoke(new ConditionInfo(result, ConditionLocations.MockUtility, mResultDetailsString));
                }
                catch (ToolControlException ex)
                {
                    // A throwing utility callback substitutes its exception's condition code for
                    // the result; other exception types are not caught here.
                    result = ex.Condition.Condition;
                }

                // The final report uses the MockUtility location and the same details string as
                // the utility callback.
                callback?.Invoke(new ConditionInfo(result, ConditionLocations.MockUtility, mResultDetailsString));
            });
        }

        public event Action<string> StatusUpdated;
    }
}
