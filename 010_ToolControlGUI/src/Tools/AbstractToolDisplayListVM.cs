using Common;
using Database;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractToolDisplayListVM : AbstractToolInventoryListVM<ToolDisplay>
    {
        protected AbstractToolDisplayListVM(IDisplayManagerInfo info, WcfEmployee filteredEmployee, int filteredLocationId, bool supportsEditInstance = false)
            : base(info, filteredEmployee, filteredLocationId, supportsEditInstance)
        {
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            new ToolSearchVM(Tools, mInfo, mode,
                ShowCurrentUser && mode.IsCurrentUserFilterable() ? Employee.Id : (int?)null
                , Employee).Launch();
        }

        protected override List<ToolDisplay> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            return GetAllToolInventory(dbConnection, cache, userDefinedFieldCache, filteredLocationId);
        }

        //filteredEmployeeId should only be used as a filter for issued tools, not alert/managed
        //For example need to 'know' that a tool is alerted/managed even if checked out to someone else
        public static List<ToolDisplay> GetAllToolInventory(DbConnection dbConnection, ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            ToolDisplayGetter tdGetter = new ToolDisplayGetter(dbConnection, cache, userDefinedFieldCache);
            return tdGetter.FilterByLocationId(filteredLocationId, false);
        }


        /*
        * There is also an ItemsViewFilter specified higher up based on if not in master edit mode
        * that elements must meet to be considered for the ViewFilter (exclusively bazaar header, or something else)
        */
        protected override bool ToolsViewFilter(object item)
        {
            if (base.ToolsViewFilter(item))
            {
                AbstractToolDisplay toolDisplay = item as AbstractToolDisplay;
                // With ShowCurrentUser on, only tools issued to that employee show; otherwise
                // every issued or alerted tool shows.
                return ToolDisplayViewFilter(toolDisplay, ShowCurrentUser ? Employee.Id : (int?)null);
            }
            return false;
        }

        public static bool ToolDisplayViewFilter(AbstractToolDisplay toolDisplay, int? employeeIdFilter)
        {
            if (employeeIdFilter != null)
            {
                return toolDisplay.IsIssuedForEmployee((int)employeeIdFilter);
            }
            // With no employee filter, a tool that is alerted but not issued still shows.
            return toolDisplay.IsIssued || toolDisplay.IsStatusAlerted;
        }

        protected override void RefreshSpecialHandler(bool a)
        {
            //We want to only refresh after adding/modifying the new/upsert tool, but this should be fine as a generalized refresh
            IsEmployeeLoggedIn = mInfo.IsEmployeeLoggedIn;
            // Per-user stats are refreshed only while someone is logged in, so they can keep older
            // numbers after logout; the all-users stats are always refreshed.
            if (mInfo.IsEmployeeLoggedIn)
                CurrentUserStats.Refresh(Tools.Where(t => t.IsIssuedForEmployee(Employee.Id)).ToList(), () => VerifyCountGet(Employee?.Id), null);
            AllUsersStats.Refresh(Tools, () => VerifyCountGet(), null);
        }

        /////////////////////////////////////////
        // the updates is the 'id' of the tool //
        /////////////////////////////////////////
        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            ToolDisplayGetter getter = new ToolDisplayGetter(dbConnection, mToolDisplayCache, mInfo.UserDefinedFieldCache);
            foreach (int id in updates)
            {
                ToolDisplay current = Tools.FirstOrDefault(t => t.Id == id);
                // A null result means the tool is gone or not at this location; the handler then
                // treats it as a removal.
                ToolDisplay tool = getter.GetByToolIdAndLocationId(id, mInfo.CurrentLocation.Id); //Tool == null if not found or not in this location
                ToolUpdateHandler(current, tool, true, updateWasManuallyForced);
            }
        }

        protected virtual void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
        {
            // An update removes the old entry and adds a freshly read one instead of editing it in
            // place; this keeps the list to one entry per id.
            if (oldTool != null)
            {
                Tools.Remove(oldTool);
                //This was a delete, executeChangedCallbacks?
                if (newTool == null)
                {
                    // Only a true removal marks the old tool deactivated and runs its callbacks,
                    // so holders of the old object learn it is gone before it is disposed.
                    oldTool.ToolInfo.Deactivated = true;
                    oldTool.ExecuteChangedCallbacks();
                }
                oldTool.Dispose();
            }
            if (newTool != null)
            {
                Tools.Add(newTool);
                AddToolCallbacksWithRefresh(newTool, deferListRefresh);
            }
        }

        protected virtual void AddToolCallbacksWithRefresh(ToolDisplay tool, bool deferListRefresh) { }
    }
}
