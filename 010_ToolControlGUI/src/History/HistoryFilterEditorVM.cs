/*
 * An overlay view model edits a history event-stream filter. The user picks the current request or
 * an optional alternative and sets start and end dates. Accept passes a clone of the chosen
 * request, carrying those dates, to the callback, while Cancel passes null. Both paths call
 * OnFinished on the overlay base before the callback. The dates are seeded from the current
 * request only, not from the alternative.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ToolControlGUI.History
{
    public class HistoryFilterEditorVM : AbstractOverlayVM
    {
        readonly Action<WcfDbEventStreamRequest> mCallback;
        readonly WcfDbEventStreamRequest mInitialValues;

        public HistoryFilterEditorVM(IDisplayManagerInfo info, WcfDbEventStreamRequest currentValue, WcfDbEventStreamRequest altValue, Action<WcfDbEventStreamRequest> callback) : base(info)
        {
            mCallback = callback;
            mInitialValues = currentValue;
            this.StartDate = currentValue.StartTime;
            this.EndDate = currentValue.EndTime;
            // Index 0 is always the current request, and index 1 is the alternative when one is
            // given. SelectedChoiceIndex starts at 0.
            ValueChoices = new List<WcfDbEventStreamRequest>() { currentValue };
            if (altValue != null)
            {
                ValueChoices.Add(altValue);
            }

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.HistoryFilterEditorVM_CancelCommand_Execute, GuiShared.HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.CancelExecute()
            };
            AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.HistoryFilterEditorVM_AcceptCommand_Execute, GuiShared.HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.AcceptExecute()
            };
        }

        public List<WcfDbEventStreamRequest> ValueChoices { get; }

        int mSelectedChoiceIndex;
        /// <summary>
        /// This index is not range-checked. AcceptExecute indexes ValueChoices with it, so it must
        /// stay between 0 and ValueChoices.Count - 1.
        /// </summary>
        public int SelectedChoiceIndex
        {
            get { return mSelectedChoiceIndex; }
            set
            {
                mSelectedChoiceIndex = value;
                OnPropertyChanged(nameof(SelectedChoiceIndex));
            }
        }

        DateTime mStartDate;
        public DateTime StartDate
        {
            get { return mStartDate; }
            set
            {
                mStartDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        DateTime mEndDate;
        public DateTime EndDate
        {
            get { return mEndDate; }
            set
            {
                mEndDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }

        void AcceptExecute()
        {
            // Cloning keeps the requests in ValueChoices unchanged when the dates are overwritten.
            // If the alternative is picked, it still gets the editor's dates, which came from the
            // current request unless the user changed them.
            var result = this.ValueChoices[mSelectedChoiceIndex].Clone();
            result.StartTime = this.StartDate;
            result.EndTime = this.EndDate;
            Finish(result);
        }

        void CancelExecute()
        {
            Finish(null);
        }

        /// <summary>
        /// OnFinished runs before the callback. A null callback is skipped, so only OnFinished
        /// runs.
        /// </summary>
        void Finish(WcfDbEventStreamRequest result)
        {
            OnFinished();
            mCallback?.Invoke(result);
        }
    }
}
