/*
 * Wraps one child slot of a parent tool for display: the master tool it calls for, the real tool
 * assigned to it if any, a generic location, minimum and reload quantities, and a condition. Tool
 * data comes from the assigned tool's ToolInfo, so members that read it return null, false, an
 * empty collection or a zero quantity for an empty slot. Property changes raise notifications, and
 * a new Condition also refreshes the base class's condition view value.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.DisplayClasses;
using Database.DisplayClasses;
using Database.Getters;
using ToolControlSystem.Wcf;
using System.Linq;
using Database.Update;
using System;
using Database;
using ToolControlOperations;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ChildDisplay : AbstractToolDisplay, IHotLinkListProvider
    {
        private decimal mMinQuantity;
        public decimal MinQuantity
        {
            get => mMinQuantity;
            set
            {
                // The equality check keeps bindings from being notified when a property is set to
                // the value it already has.
                if (mMinQuantity != value)
                {
                    mMinQuantity = value;
                    OnPropertyChanged(nameof(MinQuantity));
                }
            }
        }

        private decimal? mReloadQuantity;
        public decimal? ReloadQuantity
        {
            get => mReloadQuantity;
            set
            {
                if (mReloadQuantity != value)
                {
                    mReloadQuantity = value;
                    OnPropertyChanged(nameof(ReloadQuantity));
                }
            }
        }

        private ChildConditions mCondition;
        public ChildConditions Condition
        {
            get => mCondition;
            set
            {
                if (mCondition != value)
                {
                    mCondition = value;
                    OnPropertyChanged(nameof(Condition));

                    UpdateConditionViewCondition();
                }
            }
        }

        private string mHomeLocationPath;
        public string HomeLocationPath
        {
            get => mHomeLocationPath;
            set
            {
                if (mHomeLocationPath != value)
                {
                    mHomeLocationPath = value;
                    OnPropertyChanged(nameof(HomeLocationPath));
                }
            }
        }

        private WcfLocationGeneric mLocationGeneric;
        public WcfLocationGeneric LocationGeneric
        {
            get => mLocationGeneric;
            private set
            {
                mLocationGeneric = value;
                OnPropertyChanged(nameof(LocationGeneric));
            }
        }

        private ToolDisplay mAssignedToolDisplay;
        public ToolDisplay AssignedToolDisplay
        {
            get => mAssignedToolDisplay;
            private set
            {
                mAssignedToolDisplay = value;
                OnPropertyChanged(nameof(AssignedToolDisplay));
            }
        }

        private readonly ToolDisplayCache mInfoCache;

        /// <summary>
        /// HomeLocationPath is looked up through the database only when a tool is assigned, so
        /// dbConnection must be open for that call; for an empty slot it stays null.
        /// </summary>
        public ChildDisplay(DbConnection dbConnection, WcfMasterTool masterTool, ToolDisplay assignedTool, WcfLocationGeneric locationGeneric, decimal minQuantity, decimal? reloadQuantity, ChildConditions condition, ToolDisplayCache infoCache)
            : base(infoCache.PrimaryStringFormat, infoCache.DetailsStringFormat)
        {
            MasterTool = masterTool;
            AssignedToolDisplay = assignedTool;
            ToolInfo = assignedTool?.ToolInfo;
            if (assignedTool != null)
                HomeLocationPath = new LocationTreeDb(dbConnection).GetLocationPath(assignedTool.ToolInfo.HomeLocationID, assignedTool.ToolInfo.DeviceLocationID);

            LocationGeneric = locationGeneric;
            // The quantities go straight to the backing fields, so no change notification is
            // raised while constructing.
            mMinQuantity = minQuantity;
            mReloadQuantity = reloadQuantity;
            // Condition goes through its setter so the condition view value is refreshed; if the
            // passed value equals the field's default, the equality check skips that refresh.
            Condition = condition;
            mInfoCache = infoCache;
        }

        /// <summary>
        /// Swaps the tool in the slot along with its ToolInfo; HomeLocationPath is not recomputed
        /// here.
        /// </summary>
        public void SetAssignedTool(ToolDisplay assignedTool)
        {
            AssignedToolDisplay = assignedTool;
            ToolInfo = assignedTool?.ToolInfo;
        }


        #region Base Implementation
        public override string UserDefinedFieldTitle01
        {
            get
            {
                if (ToolInfo != null)
                    return mInfoCache.UserDefinedFieldTitle01;
                else
                    return null;
            }
        }
        public override string UserDefinedFieldTitle02
        {
            get
            {
                if (ToolInfo != null)
                    return mInfoCache.UserDefinedFieldTitle02;
                else
                    return null;
            }
        }
        public override bool IsIssuedForEmployee(int? employeeId = null)
        {
            // An empty slot is never counted as issued; otherwise the assigned tool decides.
            if (AssignedToolDisplay == null)
                return false;

            return AssignedToolDisplay.IsIssuedForEmployee(employeeId);
        }
        #endregion

        /// <summary>
        /// Reads through to the assigned tool and gives a fresh empty read-only collection for an
        /// empty slot; the setter throws because the collection is never stored here.
        /// </summary>
        public override ReadOnlyObservableCollection<Tools.DisplayClasses.ToolStatusDisplay> ToolStatusesCollection { get => AssignedToolDisplay?.ToolStatusesCollection ?? new ReadOnlyObservableCollection<DisplayClasses.ToolStatusDisplay>(new ObservableCollectionRange<ToolStatusDisplay>()); protected set => throw new System.NotSupportedException(); }
        #region Hotlinks
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var items = new List<HotLinkOption>();

            if (ToolInfo == null)
                //cant link to a null tool
                //this will occur if the kit tool does not currently point to a real tool
                return items;

            // The jump link is offered only for a single selection, while the log link is added
            // whenever a tool is assigned; both point at the tool's ID and home location.
            if (isSingleSelection)
                items.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ToolInfo.ID, ToolInfo.HomeLocationID));

            items.Add(new HotLinkOption(HotLinkMenuGroupTypes.Log, HotLinkObjectTypes.Tool, ToolInfo.ID, ToolInfo.HomeLocationID));

            return items;
        }
        #endregion

        public override string IssuedToolDescriptionString => GetDescriptionString();
        private string GetDescriptionString()
        {
            var strList = new List<string>();
            if(LocationGeneric != null)
                strList.Add(LocationGeneric.DisplayName);
            // For example, a location named Bin with quantity 5 gives "Bin, <abbreviation> 5"
            // followed directly by the condition text with no separator; a missing tool counts as
            // quantity 0.
            strList.Add($"{GUIStrings.QuantityAbbrv} {ToolInfo?.Quantity ?? 0}{Condition.GetConditionString()}");

            return string.Join(", ", strList);
        }

        protected override void UpdateConditionViewCondition() => ConditionViewCondition = Condition.GetConditionViewType();
    }
}
