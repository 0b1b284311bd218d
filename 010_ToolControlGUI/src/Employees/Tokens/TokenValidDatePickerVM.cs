/*
 * Lets the user pick a validity range for a token in an overlay and returns it through the
 * callback given at construction. The range starts at today's date and ends one year later; Accept
 * passes both dates converted to UTC, Cancel passes two nulls, and each then finishes the overlay.
 */
using System;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Employees.Tokens
{
    public class TokenValidDatePickerVM : AbstractOverlayVM
    {
        #region fields

        /// <summary>
        /// Receives the chosen range on Accept or a null pair on Cancel, in each case before
        /// OnFinished runs.
        /// </summary>
        Action<DateTime?, DateTime?> mCallback;

        DateTime mValidFrom;
        DateTime mValidTo;

        #endregion

        #region Accessors

        public DateTime ValidFrom
        {
            get { return mValidFrom; }
            set
            {
                mValidFrom = value;
                OnPropertyChanged(nameof(ValidFrom));
            }
        }

        public DateTime ValidTo
        {
            get { return mValidTo; }
            set
            {
                mValidTo = value;
                OnPropertyChanged(nameof(ValidTo));
            }
        }

        #endregion

        #region Constructor

        public TokenValidDatePickerVM(IDisplayManagerInfo info, Action<DateTime?, DateTime?> callback) : base(info)
        {
            mCallback = callback;

            // Both defaults are local midnights: opened at 14:30, ValidFrom is 00:00 today and
            // ValidTo is 00:00 on the same day next year.
            ValidFrom = DateTime.Now.Date;
            ValidTo = DateTime.Now.Date.AddYears(1);

            AcceptCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.TokenValidDatePickerAccept, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => AcceptExecute()
            };

            CancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.TokenValidDatePickerCancel, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => CancelExecute()
            };
        }

        #endregion

        #region Menu Commands - Accept

        public System.Windows.Input.ICommand AcceptCommand { get; }

        private void AcceptExecute()
        {
            // The local values are converted to UTC here; at a UTC+2 offset, a local midnight
            // becomes 22:00 UTC on the previous day.
            mCallback(ValidFrom.ToUniversalTime(), ValidTo.ToUniversalTime());

            OnFinished();
        }

        #endregion

        #region Menu Commands - Cancel

        public System.Windows.Input.ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            // Two nulls tell the caller the picker was cancelled.
            mCallback(null, null);

            OnFinished();
        }

        #endregion
    }
}
