/*
 * Simulates a hardware layer so the program can run without real devices: it stands in for
 * initialization, shutdown and an optional battery system. A test user picks the init result and
 * any extra condition codes while IsInitializing is true. GetInitializer then builds a
 * HardwareInitializerMock that later calls InitializeResult and
 * InitializeAdditionalConditionsResult back to report those choices. InitializeResult ends the
 * init phase, which freezes the choices. Subclasses can override the condition list, the details
 * string, the success test and the shutdown delay.
 */
using Common;
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Mocks
{
    public abstract class AbstractHALMock : NotifyPropertyChangedBase, IDisposable
    {
        protected IDeviceInfoBase mDeviceInfo;
        /// <summary>
        /// Starts true, so a result can be picked before the first GetInitializer call.
        /// </summary>
        bool mIsInitializing = true;
        bool mSuccessfulInit = false;
        ConditionCodes mSelectedInitResult;
        private readonly bool mSimulateInitWithWait;
        /// <summary>
        /// Never null: the constructor replaces a null argument with an empty list.
        /// </summary>
        private readonly List<ConditionCodes> mSelectedInitAdditionalConditions;

        protected AbstractHALMock(IDeviceInfoBase deviceInfo, bool simulateInitWithWait = true, ConditionCodes initializeResult = ConditionCodes.Success, List<ConditionCodes> initializeAdditionalResults = null, AbstractBatterySystemSimulatorVM batterySystem = null)
        {
            mDeviceInfo = deviceInfo;
            mSimulateInitWithWait = simulateInitWithWait;
            mSelectedInitResult = initializeResult;
            mSelectedInitAdditionalConditions = initializeAdditionalResults ?? new List<ConditionCodes>();
            InitConditions = GetAvailableInitializeConditions();
            BatterySystem = batterySystem;
        }
        /// <summary>
        /// Sets BatterySystem to null after disposing it, so a second Dispose call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if(this.BatterySystem != null)
            {
                BatterySystem.Dispose();
                BatterySystem = null;
            }
        }
        protected virtual List<ConditionCodes> GetAvailableInitializeConditions()
        {
            return new List<ConditionCodes>() { ConditionCodes.Success, ConditionCodes.UPS_BATTERY_ERROR, ConditionCodes.EXT_BATTERY_ERROR };
        }
        public bool IsInitializing
        {
            get { return mIsInitializing; }
            set
            {
                mIsInitializing = value;
                OnPropertyChanged();
            }
        }
        public bool SuccessfulInit
        {
            get
            {
                return this.mSuccessfulInit;
            }
            set
            {
                this.mSuccessfulInit = value;
                OnPropertyChanged();
            }
        }

        public List<ConditionCodes> InitConditions { get; }
        /// <summary>
        /// A new value is kept only while IsInitializing is true; once InitializeResult has run,
        /// writes are ignored and raise no change notification.
        /// </summary>
        public ConditionCodes SelectedInitResult
        {
            get { return mSelectedInitResult; }
            set
            {
                if (mSelectedInitResult != value)
                {
                    if (IsInitializing)
                    {
                        mSelectedInitResult = value;
                        OnPropertyChanged();
                    }
                }
            }
        }
        protected virtual string GetInitDetailsString() { return null; }
        /// <summary>
        /// Sets IsInitializing back to true, so the selected result can be changed again until the
        /// initializer calls back; the wait value passed is 5 when waiting is simulated, else 0.
        /// </summary>
        protected IHardwareInitializerExpanded GetInitializer()
        {
            IsInitializing = true;
            return new HardwareInitializerMock(true, mSimulateInitWithWait ? 5 : 0, InitializeResult, InitializeAdditionalConditionsResult, InitializerUtilityCallback, "Simulating HW init", GetInitDetailsString());
        }
        protected virtual void InitializerUtilityCallback(ConditionInfo result) { }

        /// <summary>
        /// Callback for the initializer mock. It closes the init phase first, so later selection
        /// changes are blocked, then records whether the selected result counts as success.
        /// </summary>
        private ConditionCodes InitializeResult()
        {
            IsInitializing = false;
            Log.Write($"Returning simulated hardware initialize result of {SelectedInitResult}");
            SuccessfulInit = InitializeResultWasSuccess();
            return SelectedInitResult;
        }
        protected virtual bool InitializeResultWasSuccess() => SelectedInitResult == ConditionCodes.Success;

        private List<ConditionCodes> InitializeAdditionalConditionsResult()
        {
            Log.Write($"Returning simulated hardware initialize additional conditions of {String.Join(",", mSelectedInitAdditionalConditions)}");
            // Returns the same list instance that ChangeAdditionalInitConditions edits, not a
            // copy.
            return mSelectedInitAdditionalConditions;
        }
        /// <summary>
        /// Ignored once initialization has finished; Remove on a code that is not in the list does
        /// nothing.
        /// </summary>
        protected void ChangeAdditionalInitConditions(bool isAdding, ConditionCodes additionalCondition)
        {
            if (IsInitializing)
            {
                if (isAdding)
                {
                    mSelectedInitAdditionalConditions.Add(additionalCondition);
                }
                else
                {
                    mSelectedInitAdditionalConditions.Remove(additionalCondition);
                }
            }
        }
        protected virtual int ShutdownMockDelayMilliSecs { get { return 0; } }
        /// <summary>
        /// Returns at once; the optional delay and the Success callback run on a background task.
        /// </summary>
        public void Shutdown(Action<ConditionCodes> callback)
        {
            Log.Write("Mock Shutdown");

            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                if (ShutdownMockDelayMilliSecs > 0)
                    Thread.Sleep(ShutdownMockDelayMilliSecs);
                callback(ConditionCodes.Success);
            });
        }

        public AbstractBatterySystemSimulatorVM BatterySystem { get; private set; }

        /// <summary>
        /// Returns false when there is no BatterySystem (the null falls back to true, which is
        /// negated), while a battery reset is active, or after a battery init error.
        /// </summary>
        protected bool BatterySystemValidForReturn()
        {
            return !(BatterySystem?.BatteryResetActive ?? true) && !mBatterySystemInitError;
        }
        protected bool mBatterySystemInitError = false;
        public int DeviceId { get => 0; }
    }
}
