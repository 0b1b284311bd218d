/*
 * Abstract view-model base for one tool row. It holds the tool, pocket, compartment and
 * master-tool records, and raises a property change for each status flag that really changes. Flag
 * setters feed four condition-view values: combined, issued, status and maintenance. Each is
 * rebuilt by ConditionViewHelper.UpdateConditionView from its own subset of flags, with the other
 * inputs forced to false. Grid and detail text come lazily from a ToolDisplayFormatting built in
 * the constructor and are cached in protected fields. The assigned employee is compared with the
 * first id given at construction to raise IsChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Common;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public abstract class AbstractToolDisplay : NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>, IToolDisplayFormatted
    {
        /// <summary>
        /// Built once with this instance and both format strings; it is the only source of the
        /// primary and detail text.
        /// </summary>
        private readonly ToolDisplayFormatting mDisplayFormatting;

        /// <summary>
        /// Each subclass supplies its own titles for the two user-defined fields.
        /// </summary>
        public abstract string UserDefinedFieldTitle01 { get; }
        public abstract string UserDefinedFieldTitle02 { get; }

        /// <summary>
        /// Text caches where null means "not computed yet". Only the primary and detail strings
        /// fall back to the formatter; the issued and status strings are returned exactly as
        /// stored.
        /// </summary>
        protected string mPrimaryGridData;
        protected string mToolDescriptionString;
        protected string mIssuedToolDescriptionString;
        protected string mStatusDescriptionString;

        /// <summary>
        /// The current id is compared against the read-only baseline captured in the constructor to
        /// decide IsChanged.
        /// </summary>
        protected int? mCurrentAssignedEmployeeId;
        protected readonly int? mPrevAssignedEmployeeId;
        
        /// <summary>
        /// The first three flags are set only by UpdateProcessStatusFlags and raise no notification
        /// of their own; only the condition views built from them do.
        /// </summary>
        private bool mIsWaitingForCourier;
        private bool mIsInTransit;
        private bool mIsWaitingForEmployee;
        private bool mIsStatusAlerted;
        private bool mIsStatusIssueLockout;
        private bool mIsIssuedReturnable;
        private bool mIsIssuedNonReturnable;
        private bool mIsMaintenanceAlerted;
        private bool mIsMaintenanceWarned;
        private ConditionViewTypes mConditionViewCondition;
        private ConditionViewTypes mIssuedConditionViewCondition;
        private ConditionViewTypes mStatusConditionViewCondition;
        private ConditionViewTypes mMaintenanceConditionViewCondition;
        protected bool mIsChanged;
        private bool mIsManagedOutOfBox;
        private decimal mQuantityAvailable;
        protected bool mIsIssued;



        /// <summary>
        /// Only the first entry of assignedEmployeeIds is used. For example, [7, 9] sets both
        /// baseline and current to 7, while a null or empty list leaves both null.
        /// </summary>
        protected AbstractToolDisplay(string primaryStringFormat, string detailsStringFormat, List<int> assignedEmployeeIds = null)
        {
            // The formatter gets this instance before any subclass constructor body has run. Text
            // is read from it only later, in the PrimaryGridData and ToolDescriptionString
            // getters.
            mDisplayFormatting = new ToolDisplayFormatting(this, primaryStringFormat, detailsStringFormat);
            if (assignedEmployeeIds?.Count > 0)
            {
                mPrevAssignedEmployeeId = assignedEmployeeIds[0];
                mCurrentAssignedEmployeeId = mPrevAssignedEmployeeId;
            }
        }

        /// <summary>
        /// The ?? assignment caches the first non-null result. If the formatter returns null, it is
        /// asked again on every read.
        /// </summary>
        public string PrimaryGridData => mPrimaryGridData ?? (mPrimaryGridData = mDisplayFormatting.PrimaryGridData);
        public string ToolDescriptionString => mToolDescriptionString ?? (mToolDescriptionString = mDisplayFormatting.DetailsData);

        /// <summary>
        /// Each part goes through RemoveNewLines with replaceWith, and the two are joined with " /
        /// ". A null part adds nothing to the concatenation, so a null primary string yields " / "
        /// followed by the detail text.
        /// </summary>
        public string GetFlattenedPrimaryAndDetailedString(string replaceWith = ", ")
        {
            return PrimaryGridData?.RemoveNewLines(replaceWith) + " / " + ToolDescriptionString?.RemoveNewLines(replaceWith);
        }

        public virtual string IssuedToolDescriptionString => mIssuedToolDescriptionString;
        public virtual string StatusDescriptionString => mStatusDescriptionString;

        public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get;  protected set; }

        /// <summary>
        /// The sort key is derived from ConditionViewCondition, but no separate change notification
        /// is raised for it.
        /// </summary>
        public string ConditionSort => ConditionViewCondition.SortCode();

        /// <summary>
        /// IsChanged is set only when the new value differs from the construction-time baseline,
        /// and nothing here clears it. With baseline 7, setting 9 raises IsChanged, and setting 7
        /// again leaves it true.
        /// </summary>
        public int? AssignedEmployeeId
        {
            get { return mCurrentAssignedEmployeeId; }
            set
            {
                if (value != mPrevAssignedEmployeeId)
                {
                    IsChanged = true;
                }

                mCurrentAssignedEmployeeId = value;
            }
        }
        /// <summary>
        /// A null employeeId is the default argument; each subclass decides how it is treated.
        /// </summary>
        public abstract bool IsIssuedForEmployee(int? employeeId = null);
        
        /// <summary>
        /// A null processStatus makes all three flags false, because null?.Id compared with an int
        /// is false.
        /// </summary>
        protected void UpdateProcessStatusFlags(WcfStatusType processStatus)
        {
            mIsWaitingForCourier        = (processStatus?.Id == (int)ToolStatuses.WaitingForCourier);
            mIsInTransit                = (processStatus?.Id == (int)ToolStatuses.InTransit);
            mIsWaitingForEmployee  = (processStatus?.Id == (int)ToolStatuses.WaitingForEmployee);

            // The combined view and the issued view both read these process flags, so both must be
            // recomputed whenever the flags change.
            UpdateConditionViewCondition();
            UpdateIssuedConditionViewCondition();
        }

        /// <summary>
        /// This flag feeds the combined and status views only. The issued view passes false in its
        /// place.
        /// </summary>
        public bool IsStatusAlerted
        {
            get { return mIsStatusAlerted; }
            protected set
            {
                if (mIsStatusAlerted != value)
                {
                    mIsStatusAlerted = value;
                    OnPropertyChanged(nameof(IsStatusAlerted));
                    UpdateConditionViewCondition();
                    UpdateStatusConditionViewCondition();
                }
            }
        }

        /// <summary>
        /// This flag only notifies; it is not an input to any of the four condition views.
        /// </summary>
        public bool IsStatusIssueLockout
        {
            get { return mIsStatusIssueLockout; }
            protected set
            {
                if (mIsStatusIssueLockout != value)
                {
                    mIsStatusIssueLockout = value;
                    OnPropertyChanged(nameof(IsStatusIssueLockout));
                }
            }
        }

        /// <summary>
        /// Issued flags feed both the combined and the issued view, so both are rebuilt on a
        /// change.
        /// </summary>
        public bool IsIssuedReturnable
        {
            get { return mIsIssuedReturnable; }
            protected set
            {
                if (value != mIsIssuedReturnable)
                {
                    mIsIssuedReturnable = value;
                    OnPropertyChanged(nameof(IsIssuedReturnable));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                }
            }
        }

        public bool IsIssuedNonReturnable
        {
            get { return mIsIssuedNonReturnable; }
            protected set
            {
                if (mIsIssuedNonReturnable != value)
                {
                    mIsIssuedNonReturnable = value;
                    OnPropertyChanged(nameof(IsIssuedNonReturnable));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                }
            }
        }

        /// <summary>
        /// The base combined view passes false in both maintenance positions. Here only the
        /// maintenance view, or an override of UpdateConditionViewCondition, can reflect these two
        /// flags.
        /// </summary>
        public bool IsMaintenanceAlerted
        {
            get { return mIsMaintenanceAlerted; }
            protected set
            {
                if (mIsMaintenanceAlerted != value)
                {
                    mIsMaintenanceAlerted = value;
                    OnPropertyChanged(nameof(IsMaintenanceAlerted));
                    UpdateConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        public bool IsMaintenanceWarned
        {
            get { return mIsMaintenanceWarned; }
            protected set
            {
                if (value != mIsMaintenanceWarned)
                {
                    mIsMaintenanceWarned = value;
                    OnPropertyChanged(nameof(IsMaintenanceWarned));
                    UpdateConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        /// <summary>
        /// Like every setter here, it notifies only when the value actually changes.
        /// </summary>
        public ConditionViewTypes ConditionViewCondition
        {
            get { return mConditionViewCondition; }
            protected set
            {
                if (value != mConditionViewCondition)
                {
                    mConditionViewCondition = value;
                    OnPropertyChanged(nameof(ConditionViewCondition));
                }
            }
        }

        public ConditionViewTypes IssuedConditionViewCondition
        {
            get { return mIssuedConditionViewCondition; }
            protected set
            {
                if (value != mIssuedConditionViewCondition)
                {
                    mIssuedConditionViewCondition = value;
                    OnPropertyChanged(nameof(IssuedConditionViewCondition));
                }
            }
        }

        /// <summary>
        /// Private setter, so only UpdateStatusConditionViewCondition can change this value.
        /// </summary>
        public ConditionViewTypes StatusConditionViewCondition
        {
            get { return mStatusConditionViewCondition; }
            private set
            {
                if (value != mStatusConditionViewCondition)
                {
                    mStatusConditionViewCondition = value;
                    OnPropertyChanged(nameof(StatusConditionViewCondition));
                }
            }
        }

        public ConditionViewTypes MaintenanceConditionViewCondition
        {
            get { return mMaintenanceConditionViewCondition; }
            private set
            {
                if (value != mMaintenanceConditionViewCondition)
                {
                    mMaintenanceConditionViewCondition = value;
                    OnPropertyChanged(nameof(MaintenanceConditionViewCondition));
                }
            }
        }

        /// <summary>
        /// Argument order: status alert, managed-out-of-box, the two issued flags, then the two
        /// slots the maintenance view fills with its flags (false here), then courier, employee and
        /// in-transit. The method is virtual so subclasses can supply their own inputs.
        /// </summary>
        protected virtual void UpdateConditionViewCondition()
        {
            ConditionViewCondition = ConditionViewHelper.UpdateConditionView(IsStatusAlerted, IsManagedOutOfBox, IsIssuedReturnable,
                IsIssuedNonReturnable, false, false, mIsWaitingForCourier, mIsWaitingForEmployee, mIsInTransit);
        }

        /// <summary>
        /// Same inputs as the combined view, except the status alert is forced to false, so a
        /// status alarm never shifts the issued view.
        /// </summary>
        private void UpdateIssuedConditionViewCondition()
        {
            IssuedConditionViewCondition = ConditionViewHelper.UpdateConditionView(false, IsManagedOutOfBox, IsIssuedReturnable,
                IsIssuedNonReturnable, false, false, mIsWaitingForCourier, mIsWaitingForEmployee, mIsInTransit);
        }
        
        /// <summary>
        /// Uses only the status alert and managed-out-of-box; every issued, maintenance and process
        /// input is false.
        /// </summary>
        private void UpdateStatusConditionViewCondition()
        {
            StatusConditionViewCondition = ConditionViewHelper.UpdateConditionView(IsStatusAlerted, IsManagedOutOfBox, false,
                false, false, false, false, false, false);
        }

        /// <summary>
        /// Uses only managed-out-of-box and the two maintenance flags; the status alert is
        /// explicitly false.
        /// </summary>
        private void UpdateMaintenanceConditionViewCondition()
        {
            var isStatusAlerted = false;
            var localIsMaintenanceAlerted = IsMaintenanceAlerted;
            var localIsMaintenanceWarned = IsMaintenanceWarned;

            MaintenanceConditionViewCondition = ConditionViewHelper.UpdateConditionView(isStatusAlerted, IsManagedOutOfBox, false, false,
                localIsMaintenanceAlerted, localIsMaintenanceWarned, false, false, false);
        }

        public bool IsChanged
        {
            protected set
            {
                if (value != mIsChanged)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
            get { return mIsChanged; }
        }

        /// <summary>
        /// Managed-out-of-box is the one input passed to every view, so a change to it rebuilds all
        /// four.
        /// </summary>
        public bool IsManagedOutOfBox
        {
            get { return mIsManagedOutOfBox; }
            protected set
            {
                if (value != mIsManagedOutOfBox)
                {
                    mIsManagedOutOfBox = value;
                    OnPropertyChanged(nameof(IsManagedOutOfBox));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                    UpdateStatusConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        public decimal QuantityAvailable
        {
            get { return mQuantityAvailable; }
            protected set
            {
                if (mQuantityAvailable != value)
                {
                    mQuantityAvailable = value;
                    OnPropertyChanged(nameof(QuantityAvailable));
                }
            }
        }

        /// <summary>
        /// FilterByParent reads ToolInfo; a row with no ToolInfo never matches any parent.
        /// </summary>
        public WcfTool ToolInfo { get; protected set; }
        public WcfPocket PocketInfo { get; protected set; }
        public WcfCompartment CompartmentInfo { get; protected set; }

        /// <summary>
        /// Tolerance and ToleranceSource are both computed from PocketInfo, so both are
        /// re-announced after the pocket is swapped.
        /// </summary>
        public void PocketRefresh(WcfPocket newPocket)
        {
            PocketInfo = newPocket;
            OnPropertyChanged(nameof(Tolerance));
            OnPropertyChanged(nameof(ToleranceSource));
        }

        public int? Drawer => PocketInfo?.Drawer;

        /// <summary>
        /// A drawer number takes priority over the compartment. Drawer 3 gives the drawer
        /// abbreviation followed by 3; with no drawer, the compartment's ToString is used; with
        /// neither, the result is null.
        /// </summary>
        public virtual string LocationInfo
        {
            get
            {
                if (PocketInfo?.Drawer != null)
                {
                    return $"{GUIStrings.DrawerAbbrev} {PocketInfo.Drawer}";
                }
                else if (CompartmentInfo != null)
                {
                    return CompartmentInfo.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// The pocket's own tolerance wins, then the master tool default. If neither is set the
        /// result is null.
        /// </summary>
        public int? Tolerance => PocketInfo?.Tolerance ?? MasterTool?.DefaultTolerance;

        /// <summary>
        /// Mirrors the order in Tolerance: Custom when the pocket sets it, MasterTool when only the
        /// master does, otherwise DeviceDefault, which matches a null Tolerance.
        /// </summary>
        public string ToleranceSource
        {
            get
            {
                if (PocketInfo?.Tolerance != null)
                    return GUIStrings.Custom;
                if (MasterTool?.DefaultTolerance != null)
                    return GUIStrings.MasterTool;
                else
                    return GUIStrings.DeviceDefault;
            }
        }

        public WcfMasterTool MasterTool { get; protected set; }
        public WcfUnit IssueUnit { get; protected set; }

        public virtual bool IsIssued
        {
            get { return mIsIssued; }
            protected set
            {
                if (mIsIssued != value)
                {
                    mIsIssued = value;
                    OnPropertyChanged(nameof(IsIssued));
                }
            }
        }

        public bool IsPersonalTool { get;}
    }

    public static class AbstractToolDisplayExtensions
    {
        public static List<T_TOOLDISPLAY> FilterByParent<T_TOOLDISPLAY>(this IEnumerable<T_TOOLDISPLAY> tools, int parentId)
            where T_TOOLDISPLAY: AbstractToolDisplay
        {
            // Returns a new list. Tools whose ToolInfo is null are dropped, because a null
            // ParentToolID never equals parentId.
            return tools.Where(t => t.ToolInfo?.ParentToolID == parentId).ToList();
        }
    }

}
