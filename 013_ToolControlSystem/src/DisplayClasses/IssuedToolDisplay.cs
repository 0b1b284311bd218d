/*
 * Wraps an issued-tool record for display, with change-notifying employee, issue time, location,
 * generic location and work order. Issue time and work order fall back to the wrapped record until
 * Update overrides them. A combined location text is built lazily and cached until Update clears
 * it. IsNotUnique compares the wrapped records of two displays to detect matching durable issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    public class IssuedToolDisplay : NotifyPropertyChangedBase
    {
        public WcfIssuedTool IssuedTool { get; }

        private WcfEmployee mEmployee;
        /// <summary>
        /// Null until Update runs; after that the IssuedTime getter stops reading from IssuedTool.
        /// </summary>
        private DateTime? mIssuedTime;
        private WcfLocation mLocation;
        private WcfLocationGeneric mLocationGeneric;
        private string mWorkOrder;
        /// <summary>
        /// Cache for WorkLocationInfoString: null means not yet built, and empty means built with
        /// nothing to show.
        /// </summary>
        private string mWorkLocationInfoString;

        /// <summary>
        /// Resetting WorkLocationInfoString last makes the next read rebuild the text from the new
        /// location, generic and work order.
        /// </summary>
        public void Update(WcfEmployee newEmp, DateTime newIssuedTime, WcfLocation newLocation,
            WcfLocationGeneric newLocationGeneric, string newWorkOrder)
        {
            Employee = newEmp;
            IssuedTime = newIssuedTime;
            Location = newLocation;
            LocationGeneric = newLocationGeneric;
            WorkOrder = newWorkOrder;
            WorkLocationInfoString = null;
        }


        public WcfEmployee Employee
        {
            get => mEmployee;
            private set
            {
                mEmployee = value;
                OnPropertyChanged(nameof(Employee));
            }
        }

        public DateTime IssuedTime
        {
            get => mIssuedTime ?? IssuedTool.IssuedTime;
            set
            {
                mIssuedTime = value;
                OnPropertyChanged(nameof(IssuedTime));
            }
        }

        public WcfLocation Location
        {
            get => mLocation;
            private set
            {
                mLocation = value;
                OnPropertyChanged(nameof(Location));
            }
        }

        public WcfLocationGeneric LocationGeneric
        {
            get => mLocationGeneric;
            private set
            {
                mLocationGeneric = value;
                OnPropertyChanged(nameof(LocationGeneric));
            }
        }
        public string WorkOrder
        {
            // The fallback applies only while mWorkOrder is null, so Update with an empty string
            // still overrides the record's work order.
            get => mWorkOrder ?? IssuedTool.WorkOrder;
            private set
            {
                mWorkOrder = value;
                OnPropertyChanged(nameof(WorkOrder));
            }
        }

        public string WorkLocationInfoString
    {
            get
            {
                if (mWorkLocationInfoString == null)
                {
                    mWorkLocationInfoString = FormatWorkLocationInfoString(Location, LocationGeneric, WorkOrder);
                }
                // Empty text is cached as empty so it is not rebuilt on every read, but callers
                // receive null.
                return mWorkLocationInfoString == string.Empty ? null : mWorkLocationInfoString;
            }
            set
            {
                // Any assigned value is ignored; assigning only clears the cache and raises the
                // notification, so bindings re-read the getter.
                mWorkLocationInfoString = null;
                OnPropertyChanged(nameof(WorkLocationInfoString));
            }
        }

        public static string FormatWorkLocationInfoString(WcfLocation location, WcfLocationGeneric generic, string workOrder)
        {
            return FormatWorkLocationInfoString(location?.DisplayName, generic?.DisplayName, workOrder);
        }

        public static string FormatWorkLocationInfoString(string workLocationName, string genericName, string workOrder)
        {
            // Drops null or whitespace parts and joins the rest with slashes; e.g. ("A", null,
            // "W1") gives "A/W1", and all blank parts give an empty string.
            return string.Join("/", new List<string> { workLocationName, genericName, workOrder }.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        public IssuedToolDisplay(WcfIssuedTool issuedTool, WcfEmployee employee, WcfLocation location = null, WcfLocationGeneric locationGeneric = null)
        {
            IssuedTool = issuedTool;
            Employee = employee;
            Location = location;
            LocationGeneric = locationGeneric;
        }

        public IssuedToolDisplay(WcfIssuedToolDisplay issuedToolDisplay) :
            this(issuedToolDisplay.IssuedTool, issuedToolDisplay.Employee, issuedToolDisplay.Location, issuedToolDisplay.SubLocation)
        {

        }

        /// <summary>
        /// True only when both records are durable and share employee, location, generic id, work
        /// order (null equals null) and the record's issue time; any IssuedTime set through Update
        /// is ignored.
        /// </summary>
        public bool IsNotUnique(IssuedToolDisplay issuedTool)
        {
            if (IssuedTool.IssueBehavior == IssueBehavior.Durable && issuedTool.IssuedTool.IssueBehavior == IssueBehavior.Durable 
                && IssuedTool.EmployeeId == issuedTool.IssuedTool.EmployeeId && IssuedTool.LocationId == issuedTool.IssuedTool.LocationId
                && IssuedTool.GenericId == issuedTool.IssuedTool.GenericId && string.Equals(IssuedTool.WorkOrder, issuedTool.IssuedTool.WorkOrder)  
                && IssuedTool.IssuedTime == issuedTool.IssuedTool.IssuedTime)
            {
                return true;
            }
            return false;
        }
    }
}
