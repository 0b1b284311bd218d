/*
 * Backs the location editing screen by combining several child editors, a tool changer for device
 * locations, a tool inventory view and four commands. A tree selection flows through
 * SelectedObjectChanged into SetTabVisibilityForLocation, which sets tab flags and the import
 * tooltip, rebuilds the tool changer and refreshes or clears the inventory. Saving goes through
 * GetUpdate: any pending tool change is sent first, then a WcfLocationUpdate is assembled from the
 * child editors and handed to the callback. IsChanged joins the base change state with the tool
 * changer's state, which RefreshIsChanged keeps current. Tool and master tool update events are
 * subscribed in the constructor and unsubscribed in Dispose.
 */
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.Favorites;
using ToolControlGUI.Locations.ToolQuantityMonitors;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlGUI.Subscriptions;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Importer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ErrorMessageOverlayVM = GuiShared.ViewModels.ErrorMessageOverlayVM;
using LocalizedText = ToolControlSystem.LocalizedText;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Each child editor registered here also receives CreateNew calls when a new location is
    /// started, so an editor that needs the new location's type must implement
    /// ILocationChildEditor.
    /// </summary>
    public class LocationMainEditorVM : AbstractMainEditorVM
    {
        private string mImportToolsToolTip;
        private string mRestoreMessage;
        /// <summary>
        /// Mirrors the tool changer's selected tool display IsChanged and is ORed into IsChanged;
        /// GetUpdate clears it before sending the tool update and sets it again if sending throws.
        /// </summary>
        private bool mIsToolChanged;
        /// <summary>
        /// Stays null unless the selected location is a device whose record points at a tool;
        /// ToolChanger_Dispose returns it to null.
        /// </summary>
        private ToolChangeVM mToolChanger;
        /// <summary>
        /// Set from the location type and client context in
        /// InventoryDisplayRefreshForChangedSelection; it also gates PrintTagsCommand.
        /// </summary>
        private bool mShowInventoryDisplay;
        /// <summary>
        /// Inventory data is only loaded while this is true or when tags are printed, so selections
        /// made while the tab is hidden skip the report query.
        /// </summary>
        private bool mInventoryTabSelected;
        private bool mShowAuditAndQtyTabs;

        /// <summary>
        /// The child editors are built and registered in a fixed order, and the base class walks
        /// them through ChildEditors, for example in OnLocationTypePicked.
        /// </summary>
        public LocationMainEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            #region create editors
            IdCard = new WorkLocations.WorkLocationIdCardVM(info);
            AddChildEditor(IdCard);

            InfoEditor = new LocationInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            EmployeesEditor = new LocationEmployeesVM(info);
            AddChildEditor(EmployeesEditor);

            GroupsEditor = new LocationGroupsVM(info);
            AddChildEditor(GroupsEditor);

            ConfigEditor = new LocationConfigEditorVM(info);
            AddChildEditor(ConfigEditor);

            SubscriptionsEditor = new LocationSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);

            AuditTypesEditor = new LocationAuditTypesEditorVM(info);
            AddChildEditor(AuditTypesEditor);

            QuantityMonitorEditor = new LocationsToolQuantityMonitorEditorVM(info);
            AddChildEditor(QuantityMonitorEditor);

            AttachmentsVM = new LocationAttachmentsVM(info);
            AddChildEditor(AttachmentsVM);

            FavoritesEditor = new FavoritesEditorVM(info);
            AddChildEditor(FavoritesEditor);
            #endregion
            
            // The inventory view is not registered as a child editor, so it takes no part in
            // CreateNew or the update payload; it stays hidden until a selection qualifies.
            InventoryDisplay = new LocalToolStatesVM(info);
            ShowInventoryDisplay = false;

            // Each command is given its own condition location, so a failure is reported as an
            // overlay that names the command it came from.
            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LocationMainEditorVM_DiagnosticsCommand, GuiShared.HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = x => DiagnosticsCommandExecute(),
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute()
            };

            ImportToolsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LocationMainEditorVM_ImportToolsCommand, GuiShared.HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = x => ImportToolsCommandExecute(),
                CanExecuteDelegate = x => ImportToolsCommandCanExecute()
            };

            ToolCribSeatCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LocationMainEditorVM_ToolCribSeatCommand, GuiShared.HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = x => ToolCribSeatCommandExecute(),
                CanExecuteDelegate = x => ToolCribSeatCommandCanExecute()
            };

            PrintTagsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LocationMainEditorVM_PrintTagsCommand, GuiShared.HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = x => PrintTagsCommandExecute(),
                CanExecuteDelegate = x => PrintTagsCommandCanExecute()
            };
            // Both handlers run on a background thread and only act when the update touches the
            // tool shown in the tool changer.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdated, ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdated, ThreadOption.BackgroundThread, true);
        }
        /// <summary>
        /// The tool changer is disposed before the events are unsubscribed, which detaches its
        /// change callbacks and property handlers from the selected tool display.
        /// </summary>
        public override void Dispose()
        {
            InventoryDisplay?.Dispose();
            ToolChanger_Dispose();

            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdated);
            base.Dispose();
        }

        public WorkLocations.WorkLocationIdCardVM IdCard { get; }

        public LocationInfoEditorVM InfoEditor { get; }

        public LocationEmployeesVM EmployeesEditor { get; }

        public LocationGroupsVM GroupsEditor { get; }

        public LocationConfigEditorVM ConfigEditor { get; }

        public LocationSubscriptionsVM SubscriptionsEditor { get; }

        public LocationAuditTypesEditorVM AuditTypesEditor { get; }

        public LocationsToolQuantityMonitorEditorVM QuantityMonitorEditor { get; }

        /// <summary>
        /// PropertyChanged is raised only when the text actually changes; it is empty for location
        /// types that cannot import.
        /// </summary>
        public string ImportToolsToolTip
        {
            get => mImportToolsToolTip;
            private set
            {
                if (mImportToolsToolTip != value)
                {
                    mImportToolsToolTip = value;
                    OnPropertyChanged(nameof(ImportToolsToolTip));
                }
            }
        }

        /// <summary>
        /// Unlike the tooltip, every set raises PropertyChanged, even when the text is the same.
        /// </summary>
        public string RestoreMessage
        {
            get => mRestoreMessage;
            set
            {
                mRestoreMessage = value;
                OnPropertyChanged(nameof(RestoreMessage));
            }
        }


        /// <summary>
        /// The tool changer is rebuilt from the current location first, which drops unsaved tool
        /// edits and resets mIsToolChanged through RefreshIsChanged; the base class then clears the
        /// other editors.
        /// </summary>
        public override void ClearChanges()
        {
            ToolChangerRefresh(IdCard.Location);
            base.ClearChanges();
        }

        /// <summary>
        /// A pending tool change is sent on its own before the location part; when only the tool
        /// changed, the callback still receives null because the check below uses base.IsChanged.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            if (mIsToolChanged)
            {
                if (ToolChanger?.SelectedToolDisplay != null)
                {
                    // The inventory location of the device this client runs on; it stays null when
                    // no device record exists for the current device.
                    int? localInventoryId;
                    using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        connection.Open();
                        localInventoryId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
                    }

                    // Cleared before the updater runs so a successful send leaves no pending tool
                    // change; the catch sets it again so the edit still counts as unsaved and can
                    // be retried.
                    mIsToolChanged = false;
                    try
                    {
                        ToolChangeUpdaterFactory.ExecuteUpdater(Info,
                            ToolChanger.SelectedToolDisplay.WcfUpdate(DateTime.UtcNow, Info.CurrentEmployee),
                            ToolChanger.SelectedToolDisplay.ToolInfo.DeviceLocationID, localInventoryId);
                    }
                    catch
                    {
                        mIsToolChanged = true;
                        throw;
                    }
                }
            }
            // base.IsChanged leaves out the tool changer, so tool edits never produce a location
            // updater.
            if (base.IsChanged)
            {
                // Each child editor adds its own section, and the parent id comes from the home
                // location chosen in the info editor, or null when none is set.
                var data = new WcfLocationUpdate
                {
                    Location = InfoEditor.Location,
                    ParentId = InfoEditor.HomeLocation?.Id,
                    EmployeeProfiles = EmployeesEditor.GetUpdateData(),
                    GroupProfiles = GroupsEditor.GetUpdateData(),
                    Configuration = ConfigEditor.GetUpdateData(),
                    AuditTypeIds = AuditTypesEditor.GetUpdateData(),
                    ToolQuantityMonitors = QuantityMonitorEditor.GetUpdate(),
                    LocationFavoriteIds = FavoritesEditor.GetUpdate()
                };
                callback(new LocationGuiUpdater(data, false, Info.UserDefinedFieldCache));
            }
            else
            {
                callback(null);
            }
        }

        /// <summary>
        /// Only the location record is sent, with Deactivated set to true for a delete and false
        /// for a restore; no profiles, configuration or monitors are included.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            var updateData = new WcfLocationUpdate
            {
                Location = InfoEditor.Location
            };
            updateData.Location.Deactivated = !restore;
            return new LocationGuiUpdater(updateData, false, Info.UserDefinedFieldCache);
        }

        /// <summary>
        /// Tells you which kinds of location the user can create under a given
        /// location, based on permissions associated with the user's profile &amp;
        /// whose profile the user is selecting in.<br/>
        /// NOTE: Hardwired limitation! Current version only supports one or two
        /// types of location created at a time, in any possible situation.
        /// </summary>
        /// <param name="locType">The type of location under which you want to
        /// create a new location.</param>
        /// <param name="locationId">The ID of the location under which you want
        /// to create a new location.</param>
        /// <param name="employeeId">The ID of the user doing the creation.</param>
        /// <param name="dbConnection">The database connection we're going to
        /// fetch permission data from, so we can put the current-most-up-to-date
        /// data locations methods.</param>
        /// <returns></returns>
        public static List<LocationTypes> TypesUserCanCreateUnderLocationType(LocationTypes locType,
            int locationId, int employeeId, DbConnection dbConnection)
        {
            // Starts empty, so any location type that allows no children returns an empty list
            // instead of null.
            var toReturn = new List<LocationTypes>();

            // Every permission check is made for the given employee against the given location id
            // through this tree access.
            var treeDb = new Database.Update.LocationTreeDb(dbConnection);
            // OrgLocation parents can yield zero, one or two types depending on the two permission
            // checks; every other known type yields at most one, and an unknown type throws.
            switch (locType)
            {
                // A crib, sub-crib or portal parent yields ToolCribSub only when the employee
                // holds CreateGroup there.
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                    if (treeDb.PermissionCheck(employeeId, locationId, Permissions.CreateGroup))
                    {
                        // Sub-cribs can be made inside these locations, depending on the permission.
                        toReturn.Add(LocationTypes.ToolCribSub);
                    }
                    break;
                // The two checks are independent; for example, CreateOrgLocation without
                // CreateWorkplace yields only OrgLocation, and both permissions yield OrgLocation
                // followed by WorkLocation.
                case LocationTypes.OrgLocation:
                    if (treeDb.PermissionCheck(employeeId, locationId, Permissions.CreateOrgLocation))
                    {
                        // Org location with create permission.
                        toReturn.Add(LocationTypes.OrgLocation);
                    }
                    if (treeDb.PermissionCheck(employeeId, locationId, Permissions.CreateWorkplace))
                    {
                        // Work location with create permission.
                        toReturn.Add(LocationTypes.WorkLocation);
                    }
                    break;
                // Work locations and devices cannot hold new locations, so these return an empty
                // list whatever permissions are held.
                case LocationTypes.WorkLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.KeylessEntry:
                case LocationTypes.RotaryTambour:
                    break;
                default:
                    throw new NotImplementedException(locType.ToString());
            }
            return toReturn;
        }
        /// <summary>
        /// A null id, a missing record or a deactivated location all return an empty list; for a
        /// null record the comparison with false fails, so the type switch is never reached.
        /// </summary>
        public static List<LocationTypes> TypesUserCanCreateUnderLocation(int? locationId,
            int employeeId, DbConnection dbConnection)
        {
            if (locationId != null)
            {
                var locGetter = new WcfLocationGetter(dbConnection);
                var unfetched = locGetter.GetByPrimaryKey(locationId.Value);
                // Comparing with false also blocks the call when no record was found, because the
                // null-conditional yields null.
                if (unfetched?.Deactivated == false)
                {
                    return TypesUserCanCreateUnderLocationType(unfetched.LocationType,
                        locationId.Value, employeeId, dbConnection);
                }
            }
            return new List<LocationTypes>();
        }

        /// <summary>
        /// The connection is opened and disposed before any overlay is launched, so no database
        /// connection stays open while the user picks a type.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            List<LocationTypes> possibleCreateTypes;
            using (var dbc = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbc.Open();
                possibleCreateTypes = TypesUserCanCreateUnderLocation(previouslySelectedItemId,
                    Info.CurrentEmployee.Id, dbc);
            }

            // Zero types comes both from unsupported parent types and from missing permissions, so
            // the message names both reasons.
            if (possibleCreateTypes.Count == 0)
            {
                new MessageOverlayVM(LocalizedText.GUIStrings.NotSupported
                    + " / " + LocalizedText.GUIStrings.InsufficientPermissions, Info).Launch();
            }
            else if (possibleCreateTypes.Count == 1)
            {
                // An empty list is returned for a null id, so a single type means the id is set
                // and Value is safe here.
                OnLocationTypePicked(possibleCreateTypes[0], previouslySelectedItemId.Value, OnCreateNewResult);
            }
            else if (possibleCreateTypes.Count == 2)
            {
                // Two types are only ever returned for an OrgLocation parent, as OrgLocation and
                // WorkLocation, so the dialog maps true to OrgLocation and false to WorkLocation.
                new DialogOverlayVM(LocalizedText.GUIStrings.NewItemTypeSelectPrompt, Info,
                    x => OnLocationTypePicked(x ? LocationTypes.OrgLocation : LocationTypes.WorkLocation,
                    previouslySelectedItemId.Value, OnCreateNewResult),
                    LocalizedEnums.EnumStrings.LocationTypes_OrgLocation,
                    LocalizedEnums.EnumStrings.LocationTypes_WorkLocation).Launch();
            }
            else
            {
                new MessageOverlayVM(LocalizedText.GUIStrings.NotSupported, Info).Launch();
            }
        }

        /// <summary>
        /// Fire off new location creation on the new tab we should show for the new location type the user picked.
        /// </summary>
        /// <param name="newLocationType"></param>
        /// <param name="parentLocationId"></param>
        /// <param name="OnCreateNewResult"></param>
        private void OnLocationTypePicked(LocationTypes newLocationType, int parentLocationId, Action<bool> OnCreateNewResult)
        {
            Common.Log.Write(string.Format("User selected type: {0} under parent id {1}", newLocationType, parentLocationId));
            // Location-aware editors receive the new type together with the home id and
            // permissions, while the others receive only the home id and permissions.
            CreateNewItem(parentLocationId, (homeLocationId, permissions)
                => {
                    foreach (var editor in ChildEditors)
                    {
                        if (editor is ILocationChildEditor tEditor)
                        {
                            tEditor.CreateNew(newLocationType, homeLocationId, permissions);
                        }
                        else
                        {
                            editor.CreateNew(homeLocationId, permissions);
                        }
                    }
                    //Tabs become invalid if you save then make a new or not-type-Group location.
                    SetTabVisibilityForLocation(-1, newLocationType);
                }
            );
            OnCreateNewResult(true);
        }

        /// <summary>
        /// A null selection maps to -1, the same value used for an unsaved new location, which
        /// makes ToolChangerRefresh dispose the tool changer.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            if (newSelection == null)
            {
                return -1;
            }
            return newSelection.Id;
        }

        /// <summary>
        /// Protected locations can never be added or removed; otherwise the permission for the
        /// location's type is looked up in the permission array, and without permissions or a
        /// location the answer is false.
        /// </summary>
        public override bool CanAddRemoveSelectedItem()
        {
            if (mPermissions != null && InfoEditor?.Location != null)
            {
                if (InfoEditor.Location.IsProtectedLocation())
                {
                    return false;
                }
                else
                {
                    return mPermissions[(int)InfoEditor.Location.LocationType.GetPermissionToAddOrRemoveLocationType()];
                }
            }
            return false;
        }

        /// <summary>
        /// Attachments follow the location of the selected tree node; any other selection clears
        /// them and leaves the tab state as it was, and the base class is told about the selection
        /// last.
        /// </summary>
        public override void SelectedObjectChanged(IScreenObject newSelection)
        {
            if (newSelection is LocationTreeNode tNode)
            {
                AttachmentsVM.SelectedObjectChanged(tNode.Location);
                SetTabVisibilityForLocation(tNode.Location.Id, tNode.Location.LocationType);
            }
            else
            {
                AttachmentsVM.SelectedObjectChanged(null);
            }

            base.SelectedObjectChanged(newSelection);
        }


        /// <summary>
        /// Work locations and keyless entries hide the audit and quantity tabs; an unknown type
        /// throws.
        /// </summary>
        public static bool GetShowAuditAndQtyTabsForLocationType(LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.WorkLocation:
                case LocationTypes.KeylessEntry:
                    return false;
                case LocationTypes.ToolCribSub:
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.ToolCrib:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                case LocationTypes.OrgLocation:
                    return true;
                default:
                    throw new NotImplementedException(locType.ToString());
            }
        }

        /// <summary>
        /// Importing is offered as a foam file for optical tool boxes and as tools for cribs,
        /// portals, cabinets, hubs and tambours; for example, a ToolCrib gets the import and tools
        /// strings joined by a colon.
        /// </summary>
        public static string GetImportToolsToolTipForLocationType(LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.ToolCribSub:
                case LocationTypes.WorkLocation:
                case LocationTypes.OrgLocation:
                case LocationTypes.KeylessEntry:
                    return string.Empty;
                case LocationTypes.OpticalToolBox:
                    return $"{LocalizedText.GUIStrings.Import}: {LocalizedText.GUIStrings.FoamFile}";
                case LocationTypes.RfidCabinet:
                case LocationTypes.LockerHub:
                case LocationTypes.ToolCrib:
                case LocationTypes.Portal:
                case LocationTypes.RotaryTambour:
                    return $"{LocalizedText.GUIStrings.Import}: {LocalizedText.GUIStrings.Tools}";
                default:
                    throw new NotImplementedException(locType.ToString());
            }
        }

        /// <summary>
        /// The tab flags and texts come first; then the tool changer and the inventory refresh,
        /// each of which may query the database.
        /// </summary>
        private void SetTabVisibilityForLocation(int locationId, LocationTypes locationType)
        {
            ShowAuditAndQtyTabs = GetShowAuditAndQtyTabsForLocationType(locationType);

            ImportToolsToolTip = GetImportToolsToolTipForLocationType(locationType);

            RestoreMessage = locationType.IsDevice() ? LocalizedText.GUIStrings.ReactivateDeviceMessage : LocalizedText.GUIStrings.Reactivate;

            ToolChangerRefresh(locationId, locationType);

            InventoryDisplayRefreshForChangedSelection(locationId, locationType);
        }

        /// <summary>
        /// The event carries the ids of updated tools, and the tool changer reloads only when the
        /// tool it shows is among them.
        /// </summary>
        private void OnToolUpdated(List<int> obj)
        {
            if (ToolChanger?.SelectedToolDisplay != null && obj.Contains(ToolChanger.SelectedToolDisplay.Id))
            {
                UpdateToolChanger();
            }
        }

        /// <summary>
        /// Only the tools list is used; the defaults list is ignored, and a null tools list does
        /// nothing.
        /// </summary>
        private void OnMasterToolUpdated((List<int> tools, List<int> defaults) update)
        {
            if (update.tools != null)
            {
                int? masterToolId = ToolChanger?.SelectedToolDisplay?.MasterTool.Id;
                if (masterToolId != null && update.tools.Contains(masterToolId.Value))
                {
                    UpdateToolChanger();
                }
            }
        }

        /// <summary>
        /// When the user has unsaved tool edits, a dialog asks before reloading: a false answer
        /// (the second option) reloads and discards the edits, while a true answer keeps them.
        /// </summary>
        private void UpdateToolChanger()
        {
            if (mIsToolChanged)
            {
                new DialogOverlayVM(LocalizedText.GUIStrings.UpdateWhileEditing, Info, (answer) =>{ if(!answer) { ToolChangerRefresh(IdCard.Location); } },
                    LocalizedText.GUIStrings.UpdateWhileEditingYes, LocalizedText.GUIStrings.UpdateWhileEditingNo).Launch();
            }
            else
            {
                ToolChangerRefresh(IdCard.Location);
            }
        }

        /// <summary>
        /// Without a location there is nothing to show, so the tool changer is disposed, which also
        /// clears mIsToolChanged.
        /// </summary>
        private void ToolChangerRefresh(WcfLocation location)
        {
            if (location != null)
            {
                ToolChangerRefresh(location.Id, location.LocationType);
            }
            else
            {
                ToolChanger_Dispose();
            }
        }

        private void InventoryDisplayRefreshForChangedSelection(int locationId, LocationTypes locationType)
        {
            // The inventory shows only for locations that can hold tools, and then only on the
            // local client, on the device location the client was opened in, or on a sub-crib whose
            // device ancestor is that device.
            ShowInventoryDisplay = locationType.IsValidToolHome() && (
                Info.GuiType == GuiTypes.ToolCrib // if it's the local gui
                || Info.EventInfo?.DeviceLocationId == locationId // or the location we opened in is this location
                || (locationType == LocationTypes.ToolCribSub && LocationIdIsChildOfId(locationId, Info.EventInfo?.DeviceLocationId ?? -2))); // or its a group and this is a child group
            // Data loads only while the tab is visible and selected; otherwise the previous
            // location's rows are cleared, and LoadInventoryData fills the view when the tab is
            // opened later.
            if (InventoryTabSelected && ShowInventoryDisplay)
            {
                InventoryDisplay.UpdateReportData(locationId, locationType, false);
            }
            else
            {
                InventoryDisplay.ClearReportData();
            }
        }

        /// <summary>
        /// Opens its own connection and compares the child's device ancestor with the given id; for
        /// example, a sub-crib under device 7 matches when parentId is 7.
        /// </summary>
        private bool LocationIdIsChildOfId(int childId, int parentId)
        {
            using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                return new Database.Update.LocationTreeDb(connection).GetDeviceAncestorId(childId) == parentId;
            }
        }

        /// <summary>
        /// Update ToolChanger to match our currently selected tool 
        /// (be it new selection or new data).
        /// </summary>
        private void ToolChangerRefresh(int id, LocationTypes type)
        {
            // Non-device locations and the -1 used for unsaved locations both dispose the tool
            // changer.
            if (type.IsDevice() && id != -1)
            {
                var connection = DalFactory.GetDbConnection(Info.DbConnectionString);
                if (connection != null)
                {
                    using (connection)
                    {
                        connection.Open();
                        WcfDevice deviceRecord = new WcfDeviceGetter(connection).GetByInventoryLocationId(id);
                        // A device with no assigned tool has nothing to change, so the tool
                        // changer is removed instead of showing a stale tool.
                        if (deviceRecord == null || deviceRecord.ToolId == null)
                        {
                            ToolChanger_Dispose();
                            return;
                        }
                        var toolDisplay = new ToolDisplayGetter(connection, Info.UserDefinedFieldCache).GetByPrimaryKey(deviceRecord.ToolId ?? -1);
                        // An existing tool changer is reused, and the callback and property
                        // handler are detached from its old tool display so edits there no longer
                        // mark this editor as changed.
                        if (ToolChanger == null)
                        {
                            ToolChanger = new ToolChangeVM(Info, Info.CurrentEmployee, true, true, true, false);
                        }
                        else
                        {
                            if (ToolChanger.SelectedToolDisplay != null)
                            {
                                ToolChanger.SelectedToolDisplay.ChangedCallbacks.Remove("LocationMainEditorVM");
                                RemovePropertyChangeHandler(ToolChanger.SelectedToolDisplay);
                            }
                        }
                        ToolChanger.SelectedToolChanged(toolDisplay);
                        // The named callback lets ToolChanger_Dispose and later refreshes remove
                        // exactly this subscription again.
                        toolDisplay.ChangedCallbacks.Add("LocationMainEditorVM", (t) => ToolChanger?.Refresh());
                        // Each property change on the tool display recomputes mIsToolChanged, and
                        // the call after it syncs the flag for the newly loaded tool.
                        AddPropertyChangeHandler(ToolChanger.SelectedToolDisplay, RefreshIsChanged);
                        RefreshIsChanged();
                    }
                }
            }
            else
            {
                ToolChanger_Dispose();
            }
        }

        /// <summary>
        /// FireChanged is raised only when the combined state goes from unchanged to changed, while
        /// PropertyChanged for IsChanged is raised on every call, including when the state goes
        /// back to unchanged.
        /// </summary>
        private void RefreshIsChanged()
        {
            bool wasChanged = IsChanged;
            mIsToolChanged = ToolChanger?.SelectedToolDisplay?.IsChanged == true;
            if (!wasChanged && IsChanged)
            {
                FireChanged();
            }
            OnPropertyChanged(nameof(IsChanged));
        }
        /// <summary>
        /// Setting the value reaches only the base state; mIsToolChanged changes only through
        /// RefreshIsChanged and GetUpdate.
        /// </summary>
        public override bool IsChanged
        {
            get
            {
                return base.IsChanged || mIsToolChanged;
            }
            set
            {
                base.IsChanged = value;
            }
        }

        public ToolChangeVM ToolChanger
        {
            get
            {
                return mToolChanger;
            }
            set
            {
                mToolChanger = value;
                OnPropertyChanged(nameof(ToolChanger));
            }
        }

        public LocalToolStatesVM InventoryDisplay { get; }

        public bool ShowInventoryDisplay
        {
            get => mShowInventoryDisplay;
            set
            {
                mShowInventoryDisplay = value;
                OnPropertyChanged(nameof(ShowInventoryDisplay));
            }
        }

        /// <summary>
        /// Selecting the tab starts a background load; deselecting it keeps the loaded data.
        /// </summary>
        public bool InventoryTabSelected
        {
            get => mInventoryTabSelected;
            set
            {
                if (mInventoryTabSelected != value)
                {
                    mInventoryTabSelected = value;
                    OnPropertyChanged(nameof(InventoryTabSelected));
                    if (value)
                    {
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => LoadInventoryData());
                    }
                }
            }
        }

        /// <summary>
        /// The load is skipped when the view already shows the current location, so selecting the
        /// tab again does not query a second time.
        /// </summary>
        private void LoadInventoryData()
        {
            if (IdCard?.Location != null && InventoryDisplay.CurrentLocationId != IdCard.Location.Id)
            {
                InventoryDisplay.UpdateReportData(IdCard.Location.Id, IdCard.Location.LocationType, false);
            }
        }

        /// <summary>
        /// Handlers and the named callback are detached before the tool changer is disposed; after
        /// it is set to null, RefreshIsChanged clears mIsToolChanged.
        /// </summary>
        private void ToolChanger_Dispose()
        {
            if (ToolChanger != null)
            {
                if (ToolChanger?.SelectedToolDisplay != null)
                {
                    RemovePropertyChangeHandler(ToolChanger.SelectedToolDisplay);
                }
                ToolChanger.SelectedToolDisplay?.ChangedCallbacks.Remove("LocationMainEditorVM");
                ToolChanger.Dispose();
                ToolChanger = null;
                RefreshIsChanged();
            }
        }
        
        public bool ShowAuditAndQtyTabs
        {
            get => mShowAuditAndQtyTabs;
            set
            {
                mShowAuditAndQtyTabs = value;
                OnPropertyChanged(nameof(ShowAuditAndQtyTabs));
            }
        }


        public ICommand DiagnosticsCommand { get; }

        /// <summary>
        /// Diagnostics open for the selected id held by the base class.
        /// </summary>
        private void DiagnosticsCommandExecute()
        {
            new DiagnosticsOverlayVM(Info, mSelectedId).Launch();
        }
        /// <summary>
        /// Enabled only with the diagnostics permission, on a device location, in the local crib
        /// client.
        /// </summary>
        private bool DiagnosticsCommandCanExecute()
        {
            return (mPermissions?[(int)Permissions.DeviceServiceDiagnostics] ?? false)
                && InfoEditor.Location?.LocationType.IsDevice() == true
                && Info.GuiType == GuiTypes.ToolCrib;
        }

        public ICommand ImportToolsCommand { get; }

        /// <summary>
        /// Checks run in order: a service connection is required unless the location is this
        /// client's own device, unsaved changes block the import, optical tool boxes import a foam
        /// file for their device serial, and every other location uses the tool importer.
        /// </summary>
        private void ImportToolsCommandExecute()
        {
            if (Info.ServiceInterface == null && !InfoEditor.IsCurrentDeviceLocation())
            {
                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.SolutionRequired, ConditionLocations.LocationMainEditorVM_ImportToolsCommand),
                    Info, null, LocalizedText.GUIStrings.ServiceConnectionRequired).Launch();
            }
            else if (IsChanged)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.UnsavedChanges, ConditionLocations.LocationMainEditorVM_ImportToolsCommand),
                    Info, null, LocalizedText.GUIStrings.SaveClearChangesToContinue).Launch();
            }
            else if (InfoEditor.Location?.LocationType == LocationTypes.OpticalToolBox)
            {
                new ImportNewFoamFileOverlayVM(Info, InfoEditor.Device.SerialNumber, InfoEditor.Location).CheckPermissionsAndLaunch(mPermissions);
            }
            else
            {
                new ToolImporter(InfoEditor.Location.Id, Info).StartImportProcessWithPermissionsCheck(mPermissions);
            }
        }

        /// <summary>
        /// Enabling depends only on the location type; permission checks happen when the import
        /// starts.
        /// </summary>
        private bool ImportToolsCommandCanExecute()
        {
            return InfoEditor.Location?.LocationType.CanImportTools() == true;
        }

        public ICommand ToolCribSeatCommand { get; }

        /// <summary>
        /// The seat manager opens for the selected id held by the base class.
        /// </summary>
        private void ToolCribSeatCommandExecute()
        {
            new SeatManager(Info, mSelectedId).Launch();
        }

        /// <summary>
        /// Requires the attendant permission, a ToolCrib location and the local crib client.
        /// </summary>
        private bool ToolCribSeatCommandCanExecute()
        {
            return (mPermissions?[(int)Permissions.LocationDeviceAttendant] ?? false)
                && InfoEditor.Location?.LocationType == LocationTypes.ToolCrib
                && Info.GuiType == GuiTypes.ToolCrib;
        }

        public ICommand PrintTagsCommand { get; }

        /// <summary>
        /// Inventory data is loaded first so tags match the current location even when the
        /// inventory tab was never opened.
        /// </summary>
        private void PrintTagsCommandExecute()
        {
            LoadInventoryData();
            InventoryDisplay?.PrintTagsCommand.Execute(null);
        }

        /// <summary>
        /// Tags can be printed only while the inventory is shown for this location and the
        /// inventory view allows printing.
        /// </summary>
        private bool PrintTagsCommandCanExecute()
        {
            return ShowInventoryDisplay && InventoryDisplay.PrintTagsCommand.CanExecute(null);
        }

        public LocationAttachmentsVM AttachmentsVM { get; }
        public FavoritesEditorVM FavoritesEditor { get; }
    }
}
