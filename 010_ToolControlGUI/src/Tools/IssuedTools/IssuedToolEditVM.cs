/*
 * Edits an existing tool issue (employee, issue date and time in a chosen time zone, work location
 * and work order) and writes the result back through the tool on Finish. The constructor uses one
 * database connection to build the employee list. It narrows that list by the tool's required
 * certifications when the home location supports them, and by the current user's ToolIssue
 * permission on each employee's home location. The issue's own employee is always kept selectable.
 * The time and location fields are then seeded from the stored issue. EditWorkLocationCommand
 * opens a work-location picker whose result replaces the location fields, and FinishCommandExecute
 * validates the time before calling IssuedToolUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.IssuedTools
{
    public class IssuedToolEditVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly ToolDisplay mTool;

        public IssuedToolDisplay IssuedTool => mTool.IssuedTool;

        private bool mCanEditInfo;
        public bool CanEditInfo 
        { 
            get => mCanEditInfo; 
            set 
            { 
                if(mCanEditInfo != value) {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo)); 
                }
            } 
        }

        #region Constructor

        /// <summary>
        /// Unless the caller passes false, the issue time controls are shown; the value is only
        /// stored for binding.
        /// </summary>
        public IssuedToolEditVM(IDisplayManagerInfo info, ToolDisplay tool, bool showIssuedTimeControls = true)
            : base( GUIStrings.Issued, info, HelpMenuKey.Undefined, false, 0, false, null)
        {
            mInfo = info;
            mTool = tool;
            CanEditInfo = true;
            mShowIssuedTimeControls = showIssuedTimeControls;
            DateTime selectedTimeUtc;

            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var empGetter = new EmployeeDb(conn, false);

                // A null list means no certification filter applies. A non-null list holds the
                // employees who have every required certification. For example, holders {1,2,3} of
                // one certification and {2,3,4} of another give {2,3}.
                List<int> empIdsWithAllCerts = null;
                if (tool.HomeLocation.LocationType.SupportsCertification())
                {
                    List<WcfIdRelation> requiredCerts = tool.RequiredCertifications(new MasterTools_CertificationsGetter(conn));
                    EmployeeCertificationsGetter eceGetter = new EmployeeCertificationsGetter(conn);
                    foreach (var cert in requiredCerts)
                    {
                        //filter out employees without the required certs
                        ShowCertifiedEmployeesNote = true;
                        var empIdsWithCert = eceGetter.FilterByCertificationId(cert.Id2).Select(ec => ec.Id1);
                        if (empIdsWithAllCerts == null)
                            empIdsWithAllCerts = empIdsWithCert.ToList();
                        else
                            empIdsWithAllCerts = empIdsWithAllCerts.Intersect(empIdsWithCert).ToList();
                    }
                }
                List<WcfEmployee> allEmployees = empGetter.GetListOfAll();
                List<WcfEmployee> employees = new List<WcfEmployee>();
                // If certifications are required but nobody holds all of them, the list stays
                // empty here. The issue's employee is still added below.
                if (empIdsWithAllCerts == null  ||  empIdsWithAllCerts.Any())
                {
                    LocationTreeDb locationTreeDb = new LocationTreeDb(conn);
                    //filter out duplicates of temp issue employees and apply certification filtering
                    foreach (var group in allEmployees.Where(e => e.Deactivated == false && (empIdsWithAllCerts?.Contains(e.Id) ?? true))
                                                      .GroupBy(x => x.HomeLocationId))
                        if (locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, group.Key, Permissions.ToolIssue))
                            foreach (var emp in group)
                                employees.Add(emp);
                }

                // If the issue's employee was filtered out (deactivated, uncertified or outside
                // the user's permission), it is appended so the selection can still show it.
                SelectedEmployee = employees.FirstOrDefault(e => e.Id == IssuedTool.Employee.Id);
                if (SelectedEmployee == null)
                {
                    employees.Add(IssuedTool.Employee);
                    SelectedEmployee = IssuedTool.Employee;
                }
                // An EmployeeId that differs from the selected employee and is not yet listed is
                // added from the unfiltered list. The value -1 skips this step.
                if (IssuedTool.IssuedTool.EmployeeId != -1  &&  !employees.Any(e => e.Id == IssuedTool.IssuedTool.EmployeeId))
                {
                    WcfEmployee tempEmp = allEmployees.FirstOrDefault(e => e.Id == IssuedTool.IssuedTool.EmployeeId);
                    if (tempEmp != null)
                        employees.Add(tempEmp);
                }
                // The list is sorted after the extra entries are appended, so they fall into name
                // order with the rest.
                Employees = employees.OrderBy(e => e.DisplayName).ToList();
            }
            SystemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            SelectedTimeZone = TimeZoneInfo.Local;
            // This holds the stored UTC issue time converted to the local zone. Its date and
            // time-of-day parts seed the two pickers.
            selectedTimeUtc = TimeZoneInfo.ConvertTimeFromUtc(IssuedTool.IssuedTime, SelectedTimeZone);
            SelectedDate = selectedTimeUtc.Date;
            SelectedTimeOfDay = selectedTimeUtc.TimeOfDay;
            SelectedLocation = IssuedTool.Location;
            SelectedWorkLocationGeneric = IssuedTool.LocationGeneric;
            SelectedWorkOrder = IssuedTool.IssuedTool.WorkOrder;

            // The command runs only when the listed connection, database and web-update conditions
            // hold. It is enabled whenever CanEditInfo is true.
            EditWorkLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ConnectionReady | ConditionLocations.Database | ConditionLocations.CheckNoWebUpdatesPending)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => EditWorkLocationCommandExecute()
            };
        }
        #endregion
        #region Employees

        public List<WcfEmployee> Employees { get; }

        private WcfEmployee mSelectedEmployee;
        public WcfEmployee SelectedEmployee
        {
            get => mSelectedEmployee;
            set
            {
                mSelectedEmployee = value;
                OnPropertyChanged(nameof(SelectedEmployee));
            }
        }

        private bool mShowCertifiedEmployeesNote;
        public bool ShowCertifiedEmployeesNote
        {
            get { return mShowCertifiedEmployeesNote; }
            set
            {
                mShowCertifiedEmployeesNote = value;
                OnPropertyChanged(nameof(ShowCertifiedEmployeesNote));
            }
        }
        #endregion
        #region Issue Time

        private bool mShowIssuedTimeControls;
        public bool ShowIssuedTimeControls 
        { 
            get => mShowIssuedTimeControls; 
            set { mShowIssuedTimeControls = value; OnPropertyChanged(nameof(ShowIssuedTimeControls)); }
        }

        private DateTime mSelectedDate;
        public DateTime SelectedDate
        {
            get => mSelectedDate;
            set { mSelectedDate = value; OnPropertyChanged(nameof(SelectedDate)); }
        }

        private TimeSpan mSelectedTimeOfDay;
        public TimeSpan SelectedTimeOfDay
        {
            get => mSelectedTimeOfDay;
            set
            {
                // TotalMinutes is fractional, so a change of seconds alone still counts as a
                // change.
                if (value.TotalMinutes != mSelectedTimeOfDay.TotalMinutes)
                {
                    mSelectedTimeOfDay = value;
                    OnPropertyChanged(nameof(SelectedTimeOfDay));
                }
            }
        }

        public ReadOnlyCollection<TimeZoneInfo> SystemTimeZones { get; }

        private TimeZoneInfo mSelectedTimeZone;
        public TimeZoneInfo SelectedTimeZone 
        {
            get => mSelectedTimeZone;
            set
            {
                if (mSelectedTimeZone != value)
                {
                    mSelectedTimeZone = value;
                    OnPropertyChanged(nameof(SelectedTimeZone));
                }
            }
        }

        /// <summary>
        /// Joins the picked date and time of day, reads them as wall-clock time in the selected
        /// zone, and converts that to UTC. For example, 14:30:00 in a UTC+2 zone gives 12:30:00 UTC
        /// on the same day. Any time part in SelectedDate is dropped by the string round trip. The
        /// result is null when the time is out of range or conversion fails.
        /// </summary>
        private DateTime? GetSelectedDateTimeUtc()
        {
            DateTime? selectedTimeUtc = null;
            try
            {
                string dateStr = SelectedDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                string timeStr = SelectedTimeOfDay.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                DateTime selectedLocalTime = DateTime.ParseExact(dateStr + " " + timeStr, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // ParseExact yields an unspecified Kind, so the conversion uses the selected zone.
                // It throws for a wall-clock time the zone skips, which the catch turns into null.
                selectedTimeUtc = TimeZoneInfo.ConvertTimeToUtc(selectedLocalTime, mSelectedTimeZone);

                //add some sanity/paranoia checking
                if (selectedTimeUtc > DateTime.UtcNow  ||  selectedTimeUtc <= new DateTime(2000, 1, 1))
                    selectedTimeUtc = null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return selectedTimeUtc;
        }
        #endregion
        #region Location

        private WcfLocation mSelectedLocation;
        public WcfLocation SelectedLocation 
        { 
            get => mSelectedLocation;
            private set { mSelectedLocation = value; OnPropertyChanged(nameof(SelectedLocation)); }
        }

        private WcfLocationGeneric mSelectedWorkLocationGeneric;
        public WcfLocationGeneric SelectedWorkLocationGeneric
        {
            get { return mSelectedWorkLocationGeneric; }
            private set { mSelectedWorkLocationGeneric = value; OnPropertyChanged(nameof(SelectedWorkLocationGeneric)); }
        }

        private string mSelectedWorkOrder;
        public string SelectedWorkOrder 
        { 
            get => mSelectedWorkOrder;
            private set { mSelectedWorkOrder = value; OnPropertyChanged(nameof(SelectedWorkOrder)); }
        }

        private string mSelectedWorkLocationInfoString;
        public string SelectedWorkLocationInfoString
        {
            get
            {
                // The text is built lazily from the three location fields and cached. An empty
                // result is reported as null, so bindings see no text.
                if (mSelectedWorkLocationInfoString == null)
                    mSelectedWorkLocationInfoString = IssuedToolDisplay.FormatWorkLocationInfoString(SelectedLocation, SelectedWorkLocationGeneric, SelectedWorkOrder);
                if (mSelectedWorkLocationInfoString == string.Empty) return null;
                return mSelectedWorkLocationInfoString;
            }
            set
            {
                // The assigned value is ignored. Any assignment clears the cache and raises the
                // change, so the next read rebuilds the text.
                mSelectedWorkLocationInfoString = null;
                OnPropertyChanged(nameof(SelectedWorkLocationInfoString));
            }
        }

        public ICommand EditWorkLocationCommand { get; }
        /// <summary>
        /// Looks up the tool's own device location. It then finds the admin ancestor of the issue's
        /// location, or of the tool's location when the issue has none, and passes both to the
        /// picker.
        /// </summary>
        public void EditWorkLocationCommandExecute()
        {
            int toolLocationId;
            int adminAncestorId;

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                //get the tool's assigned location
                WcfToolGetter toolGetter = new WcfToolGetter(conn);
                WcfTool tool = toolGetter.GetByPrimaryKey(IssuedTool.IssuedTool.ToolId);
                toolLocationId = tool.DeviceLocationID;

                LocationTreeDb ltDb = new LocationTreeDb(conn);
                adminAncestorId = ltDb.GetAdminAncestorId(IssuedTool.Location?.Id ?? toolLocationId);
            }

            new WorkLocationSelectManager(mInfo, toolLocationId, mInfo.CurrentEmployee, adminAncestorId, OnWorkLocationSelectComplete, true);
        }

        private void OnWorkLocationSelectComplete(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation,
                                                  WcfLocationGeneric locationGeneric, string workOrder)
        {
            // A null employee is treated as cancel and leaves every field unchanged. Otherwise the
            // returned employee is not used, so SelectedEmployee keeps its value.
            if (employee != null)
            {
                SelectedLocation = workLocation;
                SelectedWorkLocationGeneric = locationGeneric;
                SelectedWorkOrder = workOrder;
                // The cached text is cleared only after all three fields change, so the rebuilt
                // string reflects the new location.
                SelectedWorkLocationInfoString = null;
            }
        }
        #endregion

        protected override bool FinishCommandCanExecute()
        {
            return CanEditInfo;
        }

        protected override void FinishCommandExecute()
        {
            //required input
            DateTime? selectedTimeUtc = GetSelectedDateTimeUtc();
            // On an invalid time the user sees a message and the overlay stays open, with nothing
            // written.
            if (selectedTimeUtc == null)
            {
                new MessageOverlayVM(GUIStrings.Time + ": " + GUIStrings.Invalid, mInfo).Launch();
                return;
            }

            // The update is applied before OnFinished, so the overlay closes only after the new
            // values have been handed to the tool.
            mTool.IssuedToolUpdate(SelectedEmployee, selectedTimeUtc.Value, SelectedLocation, SelectedWorkLocationGeneric, SelectedWorkOrder);
            OnFinished();
        }
    }
}
