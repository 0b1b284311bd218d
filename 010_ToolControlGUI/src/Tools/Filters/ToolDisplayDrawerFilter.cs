/*
 * Filter on tool drawer number. Modify offers drawers 1 to 16 in a multi-select with the current
 * choices ticked, and the chosen ids become the set the predicate matches against. An empty
 * selection deactivates the filter and removes the predicate; a non-empty one activates it and
 * registers the predicate. The constructor can preselect a single drawer.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using Database;
using GuiShared;
using ToolControlSystem;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayDrawerFilter : AbstractFilterCandidate
    {
        private List<int> mDrawers = new List<int>();
        private readonly IDisplayManagerInfo mInfo;

        public ToolDisplayDrawerFilter
            (IFilterManager boss, IDisplayManagerInfo info, int? initialDrawer)
            : base(boss, info, FilterKeys.Drawer, GUIStrings.Drawer, System.Windows.Media.Brushes.White, "Drawer_Image", false)
        {
            mInfo = info;

            if (initialDrawer != null)
            {
                // The drawer number is wrapped in a NameId so it passes through the same callback
                // as a dialog selection; for example, 3 becomes NameId(3, "3").
                OnDrawersSelectedCallback(new List<IScreenObject>() { new NameId((int) initialDrawer, ((int) initialDrawer).ToString()) });
            }
        }

        protected override void ModifyCommandExecute()
        {
            int maxDrawers = 16;

            using (DbConnection et = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                et.Open();
            }

            List<SelectableScreenObject> drawerObjects = new List<SelectableScreenObject>();

            // One entry is built per drawer from 1 to maxDrawers inclusive, and each is ticked if
            // it is already in mDrawers.
            for (int i = 1; i <= maxDrawers; i++)
            {
                var item = new SelectableScreenObject(new NameId(i, i.ToString()), mDrawers.Contains(i));
                drawerObjects.Add(item);
            }

            new MultiItemSelectVM(mInfo,
                GUIStrings.FilterBy + " " + GUIStrings.Drawer,
                drawerObjects,
                OnDrawersSelectedCallback,
                false, true, false, 4, 3).Launch();
        }

        protected override void ClearCommandExecute()
        {
            mDrawers.Clear();

            base.ClearCommandExecute();
        }

        private void OnDrawersSelectedCallback(List<IScreenObject> selectedItems)
        {
            // IsActive is set rather than toggled, so repeated non-empty selections keep the
            // filter on and call AddFilter again each time.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mDrawers.Clear();

                IsActive = false;
            }
            else
            {
                IsActive = true;

                mDrawers = selectedItems.Select(t => t.Id).ToList();
            }

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            var toolDisplay = item as DisplayClasses.ToolDisplay;
            // A tool matches when its Drawer equals any selected drawer, so an empty set matches
            // nothing.
            return toolDisplay != null && mDrawers.Any(dwr => toolDisplay.Drawer == dwr);
        }
    }
}
