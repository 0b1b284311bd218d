using System;
using System.Collections.ObjectModel;
using Common;
using Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ClearStatusPromptDisplay : NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>, IDisposable
    {
        #region Private Members

        private ConditionViewTypes mConditionViewCondition;

        #endregion

        #region public methods
        public ClearStatusPromptDisplay(ToolDisplay toolInfo, ToolStatusDisplay statusToPromptForClear, bool userHasClearPermission)
        {
            ToolInfo = toolInfo;
            // The callback is keyed by type name, so removing before adding keeps at most one such
            // callback on the tool. The most recently built prompt for a tool wins.
            ToolInfo.ChangedCallbacks.Remove(GetType().Name);
            ToolInfo.ChangedCallbacks.Add(GetType().Name, OnToolChanged);
            StatusToPromptForClear = statusToPromptForClear;
            // These texts are captured once at construction and do not follow later status
            // changes.
            IssuedToolDescriptionString = StatusToPromptForClear.GetStatusDescriptionString();
            StatusName = StatusToPromptForClear.StatusType.NameText.ToString();
            StatusEmployee = StatusToPromptForClear.Employee?.DisplayName ?? string.Empty;
            HasPermissionToClear = userHasClearPermission;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Display name of the status type.
        /// </summary>
        public string StatusName { get; }

        /// <summary>
        /// Employee assigned to the status
        /// </summary>
        public string StatusEmployee { get; }

        /// <summary>
        /// Indicates if the user has permission to clear
        /// </summary>
        public bool HasPermissionToClear { get; }


        /// <summary>
        /// tool display
        /// </summary>
        public ToolDisplay ToolInfo { get; }

        /// <summary>
        /// The status associated with this status prompt
        /// </summary>
        public ToolStatusDisplay StatusToPromptForClear { get; }


        #endregion
        #region Tool Display Properties

        /// <summary>
        /// Tool description string
        /// </summary>
        public string ToolDescriptionString => ToolInfo.ToolDescriptionString;

        public string IssuedToolDescriptionString { get; }

        /// <summary>
        /// Text for the primeary grid
        /// </summary>
        public string PrimaryGridData => ToolInfo.PrimaryGridData;

        /// <summary>
        /// The location string
        /// </summary>
        public string LocationInfo => ToolInfo.LocationInfo;

        /// <summary>
        /// The condition view
        /// </summary>
        public ConditionViewTypes ConditionViewCondition
        {
            get => mConditionViewCondition;
            private set
            {
                if (value != mConditionViewCondition)
                {
                    mConditionViewCondition = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sort code for the condition view
        /// </summary>
        public string ConditionSort => ConditionViewCondition.SortCode();

        #endregion

        #region Private Methods
        private void OnToolChanged(ToolDisplay tool)
        {
            // The condition view is recomputed from the current status and issue state every time
            // the tool reports a change.
            var alert = StatusToPromptForClear.IsStatusAlerted;
            var returnable = ToolInfo.IsIssuedReturnable;
            var nonReturnable = ToolInfo.IsIssuedNonReturnable;
            ConditionViewCondition = ConditionViewHelper.UpdateConditionView(alert, StatusToPromptForClear.IsManagedOutOfBox, returnable, nonReturnable,
                false, false, false, false, false);
        }

        public void Dispose()
        {
            // Dispose must be called so the tool does not keep invoking this prompt. The callback is
            // removed only while it is still this prompt's, so a newer prompt for the same tool
            // stays hooked.
            if (ToolInfo.ChangedCallbacks.TryGetValue(GetType().Name, out var callback) && callback == OnToolChanged)
            {
                ToolInfo.ChangedCallbacks.Remove(GetType().Name);
            }
        }

        #endregion

        #region IToolDisplay Members

        /// <summary>
        /// This is never assigned here, so it is always false.
        /// </summary>
        public bool IsPersonalTool { get; }

        public ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => ToolInfo.ToolStatusesCollection;

        public int? AssignedEmployeeId => ToolInfo.AssignedEmployeeId;
        #endregion
    }
}
