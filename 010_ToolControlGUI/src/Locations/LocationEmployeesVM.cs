using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.DisplayClasses;
using Database.Update;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// The profile each employee has at the selected location.
    /// </summary>
    public class LocationEmployeesVM : AbstractLocationProfilesVM
    {
        public LocationEmployeesVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override List<ObjectProfilePicker> GetProfilePickers(DbConnection dbConnection, int locationId, Action isChangedCallback)
        {
            return new EmployeeLocationProfilesDb(dbConnection).GetEmployeesProfilePickerForLocation(locationId, mInfo.CurrentEmployee.Id, isChangedCallback);
        }
    }
}
