using System;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Shows the title and the initializer's status messages while a hardware initializer runs.
    /// The initializer starts once, on the first activation; the overlay closes before the callback
    /// gets the result.
    /// </summary>
    public class HardwareInitializerOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly IHardwareInitializer mInitializer;
        private readonly Action<ConditionInfo> mCallback;
        private int mStarted;
        private string mStatus;

        public HardwareInitializerOverlayVM(IHardwareInitializer initializer, Action<ConditionInfo> callback, string title,
            string serialNumber, IDisplayManagerBase info)
            : base(info)
        {
            mInitializer = initializer;
            mCallback = callback;
            Title = title;
            SerialNumber = serialNumber;
        }

        public string Title { get; }

        public string SerialNumber { get; }

        /// <summary>
        /// Last status message reported by the initializer.
        /// </summary>
        public string Status
        {
            get { return mStatus; }
            private set
            {
                mStatus = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public override void Activate()
        {
            base.Activate();

            if (System.Threading.Interlocked.Exchange(ref mStarted, 1) == 0)
            {
                mInitializer.StatusUpdated += OnStatusUpdated;
                mInitializer.Start(OnInitializerFinished);
            }
        }

        private void OnStatusUpdated(string status)
        {
            Log.Write($"{Title} ({SerialNumber}): {status}");
            Status = status;
        }

        private void OnInitializerFinished(ConditionInfo result)
        {
            mInitializer.StatusUpdated -= OnStatusUpdated;
            FinishType = result?.Condition == ConditionCodes.Success ? OverlayFinishTypes.Accept : OverlayFinishTypes.HardCancel;
            OnFinished();
            mCallback?.Invoke(result);
        }
    }
}
