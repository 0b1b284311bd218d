/*
 * Wraps one tool-status alert for display: the tool, status, device location, employee and set
 * time. Details joins the exposed names into a two-line caption. GetHotLinkOptions builds the
 * context-menu entries from the stored ids.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace Database.DisplayClasses
{
    public class AlertDisplay : IHotLinkListProvider
    {
        /// <summary>
        /// Stored as given; SetTimeLocal converts it on every read.
        /// </summary>
        private readonly DateTime mSetTime;
        private readonly int      mToolId;
        private readonly int?     mEmployeeId;
        private readonly bool     mLocationIdIsNotDeviceLocation;

        public AlertDisplay
        (
            int toolId,
            string partNumber,
            int statusId,
            string statusName,
            int deviceLocationId,
            string deviceName,
            int? employeeId,
            string employeeName,
            DateTime setTime,
         bool locationIdIsNotDeviceLocation)
        {
            mToolId = toolId;
            PartNumber = partNumber;
            StatusId = statusId;
            StatusName = statusName;
            DeviceLocationId = deviceLocationId;
            DeviceLocationName = deviceName;
            mEmployeeId = employeeId;
            EmployeeName = employeeName;
            mSetTime = setTime;
            mLocationIdIsNotDeviceLocation = locationIdIsNotDeviceLocation;
        }

        public string DeviceLocationName { get; }

        public string EmployeeName { get; }

        public string PartNumber { get; }

        public int StatusId { get; }

        public int DeviceLocationId { get; }

        /// <summary>
        /// The first line holds the status name, the part number and the location name in
        /// parentheses. The second holds the employee name, then the local set time after "@", in
        /// DateTime's default string form for the current culture.
        /// </summary>
        public string Details => $"{StatusName}: {PartNumber} ({DeviceLocationName})\n{EmployeeName} @ {SetTimeLocal}";

        /// <summary>
        /// ToLocalTime treats a value of Unspecified kind as UTC and leaves a value of Local kind
        /// unchanged.
        /// </summary>
        public DateTime SetTimeLocal => mSetTime.ToLocalTime();

        public string StatusName { get; }

        /// <summary>
        /// Jump links to the tool, its location and, when known, its employee are added only for a
        /// single selection. The five tool actions follow in every case, so the list has 8, 7 or 5
        /// entries.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId));
                options.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, DeviceLocationId, DeviceLocationId));
                // Alerts with no employee get no employee jump link.
                if (mEmployeeId.HasValue)
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, mEmployeeId.Value));
            }

            // Passes -1 as homeLocationId together with this alert's StatusId.
            options.Add(new ClearToolStatusHotLinkOption(mToolId, homeLocationId: -1, statusId: StatusId));
            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Alert, HotLinkObjectTypes.Tool, mToolId));
            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Reminder, HotLinkObjectTypes.Tool, mToolId));
            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.IssueCart, HotLinkObjectTypes.Tool, mToolId));
            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Place, HotLinkObjectTypes.Tool, mToolId));

            return options;
        }
    }
}
