using System;
using System.Collections.Generic;
using Common;
using ToolControlGUI.AdminClient;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// The tool states tab: one sub tab per states report (inventory, in process, maintenance,
    /// issued, status). Only the sub tab shown counts as selected, so only it refreshes.
    /// </summary>
    public class ToolStatesVM : NotifyPropertyChangedBase, IAdminTabItem, IDisposable
    {
        #region DataMembers
        private bool mIsSelected;
        private int mSelectedSubTabIndex;
        #endregion

        public ToolStatesVM(IDisplayManagerInfo info)
        {
            InventoryStates = new ToolInventoryStatesVM(info);
            InProcessStates = new InProcessStatesVM(info);
            MaintenanceStates = new MaintenanceStatesVM(info);
            IssuedStates = new ToolIssuedStatesVM(info);
            StatusStates = new ToolStatusStatesVM(info);
            SubTabs = new List<AbstractReportDisplayVM> { InventoryStates, InProcessStates, MaintenanceStates, IssuedStates, StatusStates };
            UpdateSubTabSelection();
        }

        #region Sub tabs
        public ToolInventoryStatesVM InventoryStates { get; }
        public InProcessStatesVM InProcessStates { get; }
        public MaintenanceStatesVM MaintenanceStates { get; }
        public ToolIssuedStatesVM IssuedStates { get; }
        public ToolStatusStatesVM StatusStates { get; }

        public List<AbstractReportDisplayVM> SubTabs { get; }

        public int SelectedSubTabIndex
        {
            get { return mSelectedSubTabIndex; }
            set
            {
                mSelectedSubTabIndex = value;
                OnPropertyChanged(nameof(SelectedSubTabIndex));
                UpdateSubTabSelection();
            }
        }

        private AbstractReportDisplayVM SelectedSubTab =>
            mSelectedSubTabIndex >= 0 && mSelectedSubTabIndex < SubTabs.Count ? SubTabs[mSelectedSubTabIndex] : null;

        private void UpdateSubTabSelection()
        {
            foreach (var subTab in SubTabs)
            {
                bool shown = subTab == SelectedSubTab;
                subTab.SubTabSelected = shown;
                subTab.IsSelected = shown && mIsSelected;
            }
        }
        #endregion

        #region IAdminTabItem
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                UpdateSubTabSelection();
            }
        }

        public bool IsChanged => false;

        public bool IsChangedWithInfo(out string changeType)
        {
            changeType = null;
            return false;
        }

        public bool IsFiltered => SelectedSubTab?.IsFiltered ?? false;

        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            // The issued tools hot link (from the dashboard's employee chart) opens the issued sub tab.
            if (hotLink.Type == HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut)
                SelectedSubTabIndex = SubTabs.IndexOf(IssuedStates);
            SelectedSubTab?.ExecuteHotLink(hotLink);
        }

        public void ClearFilters()
        {
            SubTabs.ForEach(subTab => subTab.ClearFilters());
        }

        public bool SaveChanges() => true;

        public bool SaveChanges(Action delayedSuccessCallback) => SaveChanges();

        public void ClearChanges()
        {
        }

        public void Dispose()
        {
            SubTabs.ForEach(subTab => subTab.Dispose());
        }
        #endregion
    }
}
