using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.DisplayClasses;
using Database.Update;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// The profile each group has at the selected location.
    /// </summary>
    public class LocationGroupsVM : AbstractLocationProfilesVM
    {
        public LocationGroupsVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override List<ObjectProfilePicker> GetProfilePickers(DbConnection dbConnection, int locationId, Action isChangedCallback)
        {
            return new GroupsLocationsProfilesDb(dbConnection).GetGroupsProfilePickerForLocation(locationId, mInfo.CurrentEmployee.Id, isChangedCallback);
        }
    }
}
