/*
 * Filter on active tool statuses: a tool matches when it has an active status whose type is in the
 * selected set. The constructor chooses the initial set in priority order: first a fixed pair of
 * status types, else every status type, else one type by id. Each of these paths ends in
 * OnStatusTypesSelectedCallback. Modify loads the status types assigned to tools, opens a
 * multi-select with the current choices ticked, and sends the result through the same callback.
 * That callback activates the filter and registers the predicate on a non-empty set, or clears it
 * and removes the predicate on an empty one.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using System.Windows;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayStatusFilter : AbstractFilterCandidate
    {
        /// <summary>
        /// Ids of the selected status types. Each non-empty selection replaces the list wholesale.
        /// </summary>
        private List<int> mStatusTypeIds = new List<int>();
        private readonly IDisplayManagerInfo mInfo;

        public ToolDisplayStatusFilter
            (IFilterManager boss, IDisplayManagerInfo info, int? initialStatusId, bool showConfirmVerify = false, bool showAllStatuses = false)
            : base(boss, info, FilterKeys.StatusTypes, GUIStrings.Status, System.Windows.Media.Brushes.White, "Info_Image", false)
        {
            mInfo = info;

            // This branch returns, so showAllStatuses and initialStatusId are ignored when
            // showConfirmVerify is set.
            if (showConfirmVerify)
            {
                List<IScreenObject> selectableItems = new List<IScreenObject>();

                using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    et.Open();
                    WcfStatusTypeGetter stg = new WcfStatusTypeGetter(et);
                    selectableItems.Add(stg.GetByPrimaryKey(16));
                    selectableItems.Add(stg.GetByPrimaryKey(29));
                }
                
                OnStatusTypesSelectedCallback(selectableItems);

                return;
            }
            
            // This branch also returns early, so initialStatusId applies only when both flags are
            // false.
            if (showAllStatuses)
            {
                List<IScreenObject> selectableItems = new List<IScreenObject>();

                using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    et.Open();
                    WcfStatusTypeGetter stg = new WcfStatusTypeGetter(et);
                    // Every status type is selected, so any tool with at least one active status
                    // matches.
                    selectableItems.AddRange(stg.GetAll());
                }

                OnStatusTypesSelectedCallback(selectableItems);

                return;
            }


            if (initialStatusId != null)
            {
                WcfStatusType initialStatus;
                using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    et.Open();

                    WcfStatusTypeGetter stg = new WcfStatusTypeGetter(et);

                    initialStatus = stg.GetByPrimaryKey((int) initialStatusId);
                }

                // If the lookup returns null, the filter stays inactive with no ids.
                if (initialStatus != null)
                {
                    //Just call the callback function with all selected items.
                    var selectableItems = new List<IScreenObject>() { initialStatus };

                    OnStatusTypesSelectedCallback(selectableItems);
                }
            }
        }

        protected override void ModifyCommandExecute()
        {
            List<WcfStatusType> statusTypes;
            using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                et.Open();
                WcfStatusTypeGetter stg = new WcfStatusTypeGetter(et);
                // Only types assigned to tools are offered, which is a narrower list than the
                // GetAll path in the constructor.
                statusTypes = stg.FilterByAssignedToTools();
            }

            new MultiItemSelectVM(mInfo,
                GUIStrings.FilterBy + " " + GUIStrings.Status,
                statusTypes.Select(st => new SelectableScreenObject( st, mStatusTypeIds.Contains(st.Id))).OrderBy(st => st.DisplayName).ToList(),
                OnStatusTypesSelectedCallback,
                false, true, false, 3, 3).Launch();
        }

        protected override void ClearCommandExecute()
        {
            mStatusTypeIds.Clear();

            base.ClearCommandExecute();
        }

        /// <summary>
        /// For example, choosing two types sets mStatusTypeIds to their two ids and activates the
        /// filter; an empty or null selection clears the ids and removes the predicate.
        /// </summary>
        private void OnStatusTypesSelectedCallback(List<IScreenObject> selectedItems)
        {
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mStatusTypeIds.Clear();

                IsActive = false;
            }
            else
            {
                IsActive = true;

                mStatusTypeIds = selectedItems.Select(t => t.Id).ToList();
            }

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            var toolDisplay = item as DisplayClasses.ToolDisplay;
            // A status counts only while its own IsActive is true. For example, a tool whose only
            // status of a selected type is inactive does not match.
            return toolDisplay != null && mStatusTypeIds.Any(t => toolDisplay.ToolStatusesCollection.Any(ts => ts.StatusType.Id == t && ts.IsActive));
        }
    }
}
