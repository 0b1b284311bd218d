using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// Summary shown after the locker door closes and the RFID scan has been analysed: lists the
    /// tools issued and returned in this session and asks the user to accept, rescan or reopen.
    /// The answer goes to the response callback exactly once; an inactivity timeout answers
    /// Timeout (which the locker treats like Accept).
    /// </summary>
    public class LockerSummaryDisplayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Seconds of inactivity before the screen answers Timeout. (Assumed value; the caller
        /// does not pass one.)
        /// </summary>
        public const int SUMMARY_TIMEOUT_SECONDS = 30;

        private Action<LockerSummaryScreenResponses> mResponseCallback;
        private readonly bool mDoorForAudit;
        private LockerSummaryScreenResponses mResponse = LockerSummaryScreenResponses.Timeout;
        private LockerSummaryScreenFilterSelect mSelectedFilter = LockerSummaryScreenFilterSelect.CurrentSessionIssued;
        private List<string> mDisplayedTools;

        public LockerSummaryDisplayVM(IDeviceInfo info, List<WcfToolChangeUpdate> updateList,
            Action<LockerSummaryScreenResponses> responseCallback, bool doorForAudit, bool auditConfirmationsPending)
            : base(GUIStrings.Summary, info, HelpMenuKey.Undefined, false, SUMMARY_TIMEOUT_SECONDS, false, null)
        {
            mResponseCallback = responseCallback;
            mDoorForAudit = doorForAudit;
            AuditConfirmationsPending = auditConfirmationsPending;

            var updates = updateList ?? new List<WcfToolChangeUpdate>();
            IssuedTools = updates.Where(u => (u.IssuedToolChange?.QuantityToIssue ?? 0) > 0).Select(GetToolText).ToList();
            ReturnedTools = updates.Where(u => (u.IssuedToolChange?.QuantityToReturn ?? 0) > 0).Select(GetToolText).ToList();
            // Remaining issued tools would need the employee's whole issued list, which this screen
            // is not given, so only the two session filters are offered.
            FilterOptions = new List<LockerSummaryScreenFilterSelect>
            {
                LockerSummaryScreenFilterSelect.CurrentSessionIssued,
                LockerSummaryScreenFilterSelect.CurrentSessionReturned
            };
            UpdateDisplayedTools();

            AcceptCommand = CreateResponseCommand(ConditionLocations.LockerSummaryUserResponse,
                // During an audit the accept answer is the audit variant, so the locker knows the
                // changes were accepted while the audit was running.
                () => mDoorForAudit ? LockerSummaryScreenResponses.AcceptChangesDuringAudit : LockerSummaryScreenResponses.Accept);
            RescanCommand = CreateResponseCommand(ConditionLocations.LockerSummaryUserResponse, () => LockerSummaryScreenResponses.Rescan);
            ReopenCommand = CreateResponseCommand(ConditionLocations.LockerSummaryUserResponse, () => LockerSummaryScreenResponses.Reopen);

            UserFilterSelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LockerSummaryDisplayVM_UserFilterSelectCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => x is LockerSummaryScreenFilterSelect,
                ExecuteDelegate = x => SelectedFilter = (LockerSummaryScreenFilterSelect)x
            };
        }

        public ICommand AcceptCommand { get; }
        public ICommand RescanCommand { get; }
        public ICommand ReopenCommand { get; }
        public ICommand UserFilterSelectCommand { get; }

        public List<string> IssuedTools { get; }
        public List<string> ReturnedTools { get; }
        public List<LockerSummaryScreenFilterSelect> FilterOptions { get; }
        public bool IsAudit => mDoorForAudit;
        public bool AuditConfirmationsPending { get; }
        public string IssuedCountText => $"{GUIStrings.Issued}: {IssuedTools.Count}";
        public string ReturnedCountText => $"{GUIStrings.Returned}: {ReturnedTools.Count}";

        public LockerSummaryScreenFilterSelect SelectedFilter
        {
            get => mSelectedFilter;
            set
            {
                mSelectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
                UpdateDisplayedTools();
            }
        }

        public List<string> DisplayedTools
        {
            get => mDisplayedTools;
            private set
            {
                mDisplayedTools = value;
                OnPropertyChanged(nameof(DisplayedTools));
            }
        }

        private void UpdateDisplayedTools()
        {
            DisplayedTools = mSelectedFilter == LockerSummaryScreenFilterSelect.CurrentSessionReturned ? ReturnedTools : IssuedTools;
        }

        private static string GetToolText(WcfToolChangeUpdate update)
        {
            var tool = update.ToolChange;
            if (!string.IsNullOrEmpty(tool?.CustomerID)) return tool.CustomerID;
            if (!string.IsNullOrEmpty(tool?.SerialNumber)) return tool.SerialNumber;
            return $"#{update.Id}";
        }

        private ICommand CreateResponseCommand(ConditionLocations location, Func<LockerSummaryScreenResponses> response)
        {
            return new AdvancedCommand(Info.ErrorHandlerFactory, location, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    mResponse = response();
                    FinishType = OverlayFinishTypes.Accept;
                    OnFinished();
                }
            };
        }

        // The summary has no plain cancel; the user must pick one of the answers (or time out).
        protected override bool CancelCommandCanExecute() => false;

        protected override void OnInactivityTimerExpired()
        {
            mResponse = LockerSummaryScreenResponses.Timeout;
            base.OnInactivityTimerExpired();
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            // OnFinished can run more than once (e.g. a late timeout); the answer is sent once.
            var callback = System.Threading.Interlocked.Exchange(ref mResponseCallback, null);
            callback?.Invoke(mResponse);
        }
    }
}
