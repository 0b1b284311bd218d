/*
 * Holds the editable details of one location for an editor screen: the location record, plus
 * display values for its home location, responsible employee and template, and, for device
 * locations, the device and an offline-since date. The host calls ChangeSelection or CreateNew.
 * Either one replaces Location, which resets the dirty flag and re-hooks change tracking, then
 * fills the display values from the database through RefreshDisplay on a single opened connection.
 * Commands launch picker overlays, and their callbacks write the chosen id into Location and call
 * SetIsChanged, which raises Changed once per loaded location. A tool update subscription reloads
 * the display when the shown device's tool changes, and Dispose removes that subscription and
 * clears Location.
 */
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using LocEnum = ToolControlSystem.Enums.ConditionLocations;


namespace ToolControlGUI.Locations {

    public class LocationInfoEditorVM : Common.NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable, ILocationChildEditor, ITagEditSupport {

        #region Constructor And Disposable

        /// <summary>
        /// Every command reports through the same error handler factory with overlay handling.
        /// Their CanExecute checks read the flags set by SetupPropertiesForNewSelection or the
        /// loaded location, so they return false until a location has been loaded with permissions.
        /// </summary>
        public LocationInfoEditorVM(IDisplayManagerInfo info) {
            mInfo = info;
            LocationTagEditor = new TagEditor(this, mInfo, clearTagLocation: LocEnum.SelectTag, scanTagLocation: LocEnum.SelectTagNoPower, printTagLocation: LocEnum.LocationBarcodePrint, validateTagLocation: LocEnum.AddAttachment, generateTagLocation: LocEnum.DeleteAttachment);
            ChangeResponsibleEmployeeCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, LocEnum.ResponsibleEmployee, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = x => ChangeResponsibleEmployeeCanExecute(),
                ExecuteDelegate = x => ChangeResponsibleEmployeeExecute()
            };
            ClearResponsibleEmployeeCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, LocEnum.ClearEmployee, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = x => ClearResponsibleEmployeeCanExecute(),
                ExecuteDelegate = x => ClearResponsibleEmployeeExecute()
            };
            ChangeHomeLocationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, LocEnum.ChangeHomeLocation, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = x => ChangeHomeLocationCanExecute(),
                ExecuteDelegate = x => ChangeHomeLocationExecute()
            };
            ChangeTemplateCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, LocEnum.ChangeTemplate, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = x => ChangeTemplateCanExecute(),
                ExecuteDelegate = x => ChangeTemplateExecute()
            };
            ClearTemplateCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, LocEnum.ClearTemplate, HandlerType.DisplayOverlay_UI) {
                CanExecuteDelegate = x => ClearTemplateCanExecute(),
                ExecuteDelegate = x => ClearTemplateExecute()
            };

            // The handler runs on the UI thread, so it can set bound properties directly. Dispose
            // must unsubscribe the same method.
            mInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, Common.EventAggregator.Events.ThreadOption.UIThread);
        }

        public void Dispose() {
            mInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            // Clearing Location hands the last location to RemovePropertyChangeHandler, so its
            // changes no longer reach SetIsChanged.
            Location = null;
        }

        #endregion

        #region Fields and Properties

        readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Dirty flag. Changed fires only when this goes from false to true, and only the Location
        /// setter resets it, so listeners get at most one notification per loaded location.
        /// </summary>
        bool mIsChanged;
        public event Action Changed;
        private void SetIsChanged() {
            if (!mIsChanged) {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        public event Action ConflictingUpdate;

        public ICommand ChangeResponsibleEmployeeCommand { get; }
        public ICommand ClearResponsibleEmployeeCommand { get; }
        public ICommand ChangeHomeLocationCommand { get; }
        public ICommand ChangeTemplateCommand { get; }
        public ICommand ClearTemplateCommand { get; }

        /// <summary>
        /// Set true by CreateNew and false by ChangeSelection.
        /// </summary>
        bool mIsNew;
        public bool IsNew {
            get => mIsNew;
            set {
                if (mIsNew != value) {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        WcfLocation mLocation;
        public WcfLocation Location {
            get => mLocation;
            // The old handler is removed before the swap, and the flag is reset before the new
            // handler is attached, so loading a location never counts as a change. There is no
            // equality check, so assigning the same instance still re-hooks the handler and raises
            // PropertyChanged.
            private set {
                if (mLocation != null) {
                    RemovePropertyChangeHandler(mLocation);
                }
                mLocation = value;
                mIsChanged = false;
                if (mLocation != null) {
                    AddPropertyChangeHandler(mLocation, SetIsChanged);
                }
                OnPropertyChanged(nameof(Location));
            }
        }

        /// <summary>
        /// Picking a home location only updates this display value and marks the editor changed;
        /// this class does not write the pick into Location.
        /// </summary>
        LocationTreeDisplay mHomeLocation;
        public LocationTreeDisplay HomeLocation {
            get => mHomeLocation;
            set {
                mHomeLocation = value;
                OnPropertyChanged(nameof(HomeLocation));
            }
        }
        /// <summary>
        /// Filled from Location.ContactId by RefreshDisplay or by the employee picker; cleared when
        /// the contact is cleared.
        /// </summary>
        IScreenObject mResponsibleEmployee;
        public IScreenObject ResponsibleEmployee {
            get => mResponsibleEmployee;
            set {
                mResponsibleEmployee = value;
                OnPropertyChanged(nameof(ResponsibleEmployee));
            }
        }
        /// <summary>
        /// Display for Location.TemplateId, set the same way as ResponsibleEmployee.
        /// </summary>
        IScreenObject mTemplate;
        public IScreenObject Template {
            get => mTemplate;
            set {
                mTemplate = value;
                OnPropertyChanged(nameof(Template));
            }
        }

        /// <summary>
        /// Only device location types get a device; every other type sets it to null.
        /// </summary>
        WcfDevice mDevice;
        public WcfDevice Device {
            get => mDevice;
            set {
                mDevice = value;
                OnPropertyChanged(nameof(Device));
            }
        }
        public bool LocalGuiIsAdminClient => mInfo.GuiType == GuiTypes.AdminClient;

        /// <summary>
        /// Date of the first tool status entry with StatusID 17 for the device's tool, or null when
        /// there is no device, no tool or no such entry.
        /// </summary>
        DateTime? mDeviceOfflineSince;
        public DateTime? DeviceOfflineSince {
            get => mDeviceOfflineSince;
            set {
                mDeviceOfflineSince = value;
                OnPropertyChanged(nameof(DeviceOfflineSince));
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes; the responsible
        /// employee and template commands use this flag.
        /// </summary>
        bool mCanEditInfo;
        public bool CanEditInfo {
            get => mCanEditInfo;
            set {
                if (mCanEditInfo != value) {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        bool mCanChangeHomeLocation;
        public bool CanChangeHomeLocation {
            get => mCanChangeHomeLocation;
            set {
                if (mCanChangeHomeLocation != value) {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged(nameof(CanChangeHomeLocation));
                }
            }
        }

        /// <summary>
        /// Raw tag permission from GetCanEditTag; CanEditTag combines it with CanEditInfo and the
        /// location type.
        /// </summary>
        bool mCanEditTag;

        /// <summary>
        /// The permissions array is indexed by the permission enum value cast to int, so it must
        /// cover every permission used. A null location or null array turns all three flags off. A
        /// protected location stays unable to change home location even when the permission is
        /// granted.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions) {
            if (Location != null && permissions != null) {
                CanEditInfo = permissions[(int)Location.LocationType.GetCanEditInfoPermission()];
                CanChangeHomeLocation = permissions[(int)Location.LocationType.GetChangeHomeLocationExecutePermission()] && !Location.IsProtectedLocation();
                mCanEditTag = GetCanEditTag(Location.LocationType, permissions);
            } else {
                CanChangeHomeLocation = false;
                CanEditInfo = false;
                mCanEditTag = false;
            }
        }

        /// <summary>
        /// Only RfidCabinet locations can allow tag editing, and only with EditTag. Any location type not
        /// listed throws, so a new LocationTypes value must be added here and in
        /// GetNewHomeLocationPickerVM.
        /// </summary>
        public static bool GetCanEditTag(LocationTypes locType, bool[] permissions) {
            switch (locType) {
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                    return false;
                case LocationTypes.RfidCabinet:
                    return permissions[(int)Permissions.EditTag];
                default:
                    throw new NotImplementedException($"Location type {locType} not implemented");
            }
        }

        #endregion



        #region Refresh

        /// <summary>
        /// The connection must already be open. Passing null permissions keeps the current flags;
        /// the tool update refresh relies on this. Each display value is looked up on its own, and
        /// an absent id yields null.
        /// </summary>
        private void RefreshDisplay(WcfLocation location, System.Data.Common.DbConnection dbConnection, bool[] permissions = null) {
            if (permissions != null) {
                SetupPropertiesForNewSelection(permissions);
            }
            if (location != null) {
                var getter = new WcfLocationGetter(dbConnection);
                // The parent is found by this location's id; CreateNew then overwrites the result
                // with the chosen home location.
                var parentTreeDisplay = getter.GetByChildLocationId(location.Id);
                if (parentTreeDisplay != null) {
                    HomeLocation = new LocationTreeDisplay(parentTreeDisplay);
                } else {
                    HomeLocation = null;
                }
                if (location.ContactId.HasValue) {
                    var employeePicklistDb = new EmployeeDb(dbConnection, false);
                    ResponsibleEmployee = employeePicklistDb.GetById(location.ContactId.Value);
                } else {
                    ResponsibleEmployee = null;
                }
                if (location.TemplateId.HasValue) {
                    var templateDb = new LocationTemplateDb(dbConnection, false);
                    Template = templateDb.GetTemplateNameDisplay(location.TemplateId.Value);
                } else {
                    Template = null;
                }
                // Every caller assigns Location before calling, so Location and the location
                // parameter refer to the same object here.
                if (Location.LocationType.IsDevice()) {
                    var deviceGetter = new WcfDeviceGetter(dbConnection);
                    Device = deviceGetter.GetByInventoryLocationId(Location.Id);
                    if (Device?.ToolId != null) {
                        var parameterGetter = new WcfToolStatusGetter(dbConnection);
                        var values = parameterGetter.FilterByToolId(Device.ToolId.Value);
                        DeviceOfflineSince = values.FirstOrDefault(s => s.StatusID == 17)?.DateApplied;
                    } else {
                        DeviceOfflineSince = null;
                    }
                } else {
                    Device = null;
                    DeviceOfflineSince = null;
                }
            } else {
                HomeLocation = null;
                ResponsibleEmployee = null;
                Template = null;
                Device = null;
                DeviceOfflineSince = null;
            }
            // The tag editor is refreshed last, after Location and every display value have been
            // set.
            LocationTagEditor.Refresh();
        }

        #endregion

        #region InterfaceMethods

        /// <summary>
        /// Location is assigned first, which resets the dirty flag, and then the same object is
        /// refreshed. If the getter returns null, every display value is cleared and all permission
        /// flags turn off.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions) {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                conn.Open();
                var getter = new WcfLocationGetter(conn);
                var fresh = getter.GetByPrimaryKey(id);
                Location = fresh;
                RefreshDisplay(fresh, conn, permissions);
            }
            IsNew = false;
        }

        public void CreateNew(int homeLocationId, bool[] permissions) {
            throw new Exception("Not supported, manager has manual work around");
        }

        /// <summary>
        /// Id -1 marks an unsaved location. GetCurrentId, TagIsValid, the employee picker and
        /// GetNewHomeLocationPickerVM all treat -1 that way.
        /// </summary>
        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions) {
            var newLocation = new WcfLocation(type) { Id = -1 };
            Location = newLocation;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                conn.Open();
                RefreshDisplay(newLocation, conn, permissions);
                var getter = new WcfLocationGetter(conn);
                // Read after RefreshDisplay so the given home location replaces the parent lookup,
                // which cannot find a parent for an unsaved location.
                var fresh = getter.GetByPrimaryKey(homeLocationId);
                if (fresh != null) {
                    HomeLocation = new LocationTreeDisplay(fresh);
                } else {
                    HomeLocation = null;
                }
            }
            IsNew = true;
        }


        #endregion



        #region Events

        /// <summary>
        /// Reloads only when the shown device's tool id is in the list. HomeLocation is saved and
        /// restored around the reload so that an unsaved home location pick survives. No
        /// permissions are passed, so the flags stay as they are.
        /// </summary>
        private void OnToolUpdateEvent(List<int> toolIds) {
            if (Device?.ToolId != null && toolIds.Contains(Device.ToolId.Value)) {
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                    conn.Open();
                    var homeLocation = HomeLocation;
                    RefreshDisplay(Location, conn);
                    HomeLocation = homeLocation;
                }
            }
        }

        #endregion


        #region HomeLocation

        private bool ChangeHomeLocationCanExecute() {
            return CanChangeHomeLocation;
        }


        /// <summary>
        /// ToolCribSub gets its own picker. For an unsaved location (id -1), that picker receives
        /// the current home id in place of the location id, plus true. For example, a new sub crib
        /// under home 12 passes 12, 12, true, while an existing one with id 40 passes 12, 40,
        /// false. The other listed types use the general tree picker with false, and unlisted types
        /// throw.
        /// </summary>
        public static LocationTreePickerOverlayVM GetNewHomeLocationPickerVM(LocationTypes locationType, int currentHomeLocationId, int locationId, IDisplayManagerInfo info, Permissions requiredPermission, Action<LocationTreeDisplay> selectedCallback) {
            switch (locationType) {
                case LocationTypes.ToolCribSub:
                    return new ToolCribSubHomeLocationChangePickerOverlayVM(info, requiredPermission, GUIStrings.SelectHomeLocation, currentHomeLocationId, locationId == -1 ? currentHomeLocationId : locationId, locationId == -1, selectedCallback);
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.LockerHub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                case LocationTypes.RfidCabinet:
                    return new LocationTreePickerOverlayVM(info, requiredPermission, GUIStrings.SelectHomeLocation, currentHomeLocationId, locationId, selectedCallback, false);
                default:
                    throw new NotImplementedException($"location type {locationType} not implemented");
            }
        }

        private  void ChangeHomeLocationExecute() {
            // Needs HomeLocation to be set. The picker filters by the change-home-location
            // permission for this location's type.
            GetNewHomeLocationPickerVM(Location.LocationType, HomeLocation.Id, Location.Id, mInfo, Location.LocationType.GetChangeHomeLocationExecutePermission(), OnHomeLocationPicked).Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection) {
            if (selection != null) {
                // Choosing the current home location again leaves the editor unchanged.
                if (selection.Id != HomeLocation.Id) {
                    HomeLocation = selection;
                    SetIsChanged();
                }
            } else {
                Common.Log.Write("Selection was null");
            }
        }


        #endregion


        #region Tag


        public TagEditor LocationTagEditor { get; }

        /// <summary>
        /// Does nothing when no location is loaded.
        /// </summary>
        public void SetTag(string newTag) {
            var e = mLocation;
            if (e != null) {
                e.Tag = newTag;
            }
        }

        public string GetTag() {
            return mLocation?.Tag;
        }

        public bool TagIsValid(string newTag, System.Data.Common.DbConnection dbConnection, out ValidationError error) {
            // An unsaved or missing location is validated with id -1.
            return Database.Validators.WcfLocationValidator.ValidateTag(newTag, Location?.Id ?? -1, dbConnection, out error);
        }

        // Whoever may edit the info may edit the tag (work locations are picked by scanning it);
        // an RfidCabinet also needs the EditTag permission.
        public bool CanEditTag => CanEditInfo && (mCanEditTag || Location?.LocationType != LocationTypes.RfidCabinet);
        /// <summary>
        /// Prefix that the tag editor uses when it generates a location tag.
        /// </summary>
        public string TagGeneratePrefix => "L";

        /// <summary>
        /// The location shown is the device this client runs on.
        /// </summary>
        public bool IsCurrentDeviceLocation() {
            return mLocation != null && mLocation.Id == mInfo.EventInfo.DeviceLocationId;
        }

        public void PrintTag() {
            // Nothing is printed when the tag is null, empty or whitespace. The label header is
            // the location's display name.
            if (!string.IsNullOrWhiteSpace(mLocation?.Tag)) {
                ToolControlGUI.Printer.BarcodeLabelMaker.Print(mInfo, mLocation.Tag, headerData: mLocation.DisplayName);
            }
        }
        public int GetCurrentId() {
            // Returns -1 when nothing is loaded; an unsaved location also returns -1.
            return Location?.Id ?? -1;
        }
        #endregion


        #region Responsible Employee

        private bool ClearResponsibleEmployeeCanExecute() {
            // Enabled only when an employee is set and the info is editable.
            return mLocation?.ContactId != null && mCanEditInfo;
        }


        private void ClearResponsibleEmployeeExecute() {
            if (Location != null) {
                // The id is cleared on the location, the display is cleared, and the editor is
                // then marked changed explicitly.
                Location.ContactId = null;
            }
            ResponsibleEmployee = null;
            SetIsChanged();
        }
        private bool ChangeResponsibleEmployeeCanExecute() {
            return CanEditInfo;
        }


        private void ChangeResponsibleEmployeeExecute() {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                conn.Open();
                // An unsaved location has no id of its own yet, so eligible employees are looked
                // up for its home location instead, which must therefore be set.
                int locationId = Location.Id == -1 ? HomeLocation.Id : Location.Id;
                var dbAccess = new EmployeeDb(conn, false);
                // Only employees returned for that location are offered, and the current ContactId
                // is passed to the list picker.
                List<NameId> eligibleEmployees = dbAccess.GetEmployeesNameIdWithProfileForLocation(locationId);
                new ToolControlGUI.Shared.SelectorLists.ListPickerOverlayVM(mInfo,
                    $"{GUIStrings.SelectNewValue}: {GUIStrings.ResponsibleEmployee}",
                    eligibleEmployees,
                    Location.ContactId,
                    OnResponsibleEmployeePicked).Launch();
            }
        }


        private void OnResponsibleEmployeePicked(IScreenObject selection) {
            if (selection != null) {
                ResponsibleEmployee = selection;
                // The display value is set first, then the id is written to the location, and
                // SetIsChanged marks the editor dirty explicitly.
                Location.ContactId = selection.Id;
                SetIsChanged();
            } else {
                Common.Log.Write("Selection was null");
            }
        }
        #endregion


        #region Template

        private bool ClearTemplateCanExecute() {
            // Same rule as clearing the employee: a template must be set and the info must be
            // editable.
            return mLocation?.TemplateId != null && mCanEditInfo;
        }


        private void ClearTemplateExecute() {
            if (Location != null) {
                Location.TemplateId = null;
            }
            Template = null;
            SetIsChanged();
        }
        private bool ChangeTemplateCanExecute() {
            return CanEditInfo;
        }


        private void ChangeTemplateExecute() {
            // The overlay lists templates through a templates manager and receives the current
            // TemplateId.
            new ToolControlGUI.AdminClient.ScreenManagerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.Template}", new ToolControlGUI.Locations.Templates.TemplatesManager(mInfo), Location.TemplateId, OnTemplatePicked, mInfo).Launch();
        }
        

        private void OnTemplatePicked(IScreenObject selection) {
            if (selection != null) {
                Template = selection;
                // Mirrors the employee pick: display value, then id, then the explicit dirty mark.
                Location.TemplateId = selection.Id;
                SetIsChanged();
            } else {
                Common.Log.Write("Selection was null");
            }
        }
        #endregion
    }
}
