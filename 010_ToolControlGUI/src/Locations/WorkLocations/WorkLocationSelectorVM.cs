/*
 * Drives a level-by-level work location picker over the location tree. Each Refresh loads one
 * parent's children from the database, keeps org and work locations the employee may use, and
 * fills Choices. Picking a work location finishes the overlay through the callback, and picking a
 * valid parent type drills into it. Up, Home and Cancel move to the parent, return to the initial
 * location, or finish with null. A scanned tag can pick a work location directly. When a top level
 * offers nothing selectable, Refresh swaps in a flat list built from the tree root.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectorVM : AbstractWorkLocationSelectorVM, IGenericButtonSelector, IStandardDeviceOverlay<object>
    {
        /// <summary>
        /// Used only to choose the message shown when a level has no choices.
        /// </summary>
        private readonly bool mSelectableWorkLocationsExist;
        private readonly WorkLocationPromptOptions mWorkLocationPromptOptions;
        private readonly Action<LocationTreeDisplay> mWorkLocationCallback;
        private readonly WcfEmployee mEmployee;
        /// <summary>
        /// Counts descents made by picking non-favorite entries. Favorite picks and Home reset it
        /// to 0, and Up lowers it but never below 0. The flat fallback in Refresh applies only
        /// while it is 0.
        /// </summary>
        private int mTreeTraversalDepth;
        /// <summary>
        /// Browsing starts at this location, and Home returns to it. Favorites and the
        /// block-navigation options apply only when refreshing at this id.
        /// </summary>
        private readonly int mInitialLocationId;

        private LocationTreeDisplay mParentLocation;

        public LocationTreeDisplay ParentLocation
        {
            get { return mParentLocation; }
            // Mirrors the parent's name into UserInstructions, but only when the parent actually
            // changes. A null parent clears the instructions.
            private set
            {
                if (mParentLocation != value)
                {
                    mParentLocation = value;
                    UserInstructions = mParentLocation?.Name;
                }
            }
        }

        public WorkLocationSelectorVM(IDisplayManagerInfo info, WcfEmployee employee, int initialLocationId, string promptText, bool selectableWorkLocationsExist,
            bool workOrderEntryEnabled, Action<LocationTreeDisplay> workLocationCallback, Action<string> workOrderCallback,
            WorkLocationPromptOptions workLocationPromptOptions, WorkOrderUiOptions workOrderUiType, bool speakUserPrompt, int inactivityTimeoutSecs)
            : base(info, promptText, speakUserPrompt, workOrderEntryEnabled, workOrderCallback, workOrderUiType,
                  ConditionLocations.WorkLocationSelectorUpExecute, ConditionLocations.WorkLocationSelectorLocation_HomeCommand,
                  ConditionLocations.WorkLocationSelectorSelectExecute, inactivityTimeoutSecs)
        {
            mEmployee = employee;
            mInitialLocationId = initialLocationId;
            mSelectableWorkLocationsExist = selectableWorkLocationsExist;
            mWorkLocationCallback = workLocationCallback;
            mWorkLocationPromptOptions = workLocationPromptOptions;
            // Fills Choices for the first level before the overlay is shown.
            Refresh(mInitialLocationId);
        }

        protected override void SelectCommandExecute(object obj)
        {
            WorkLocationSelectorLocation secl = obj as WorkLocationSelectorLocation;

            LocationTreeDisplay loc = secl.LocationTD;
            Log.Write($"User input: ({loc.LocationType}) {loc.DisplayName}");

            // Example: at depth 2, picking a favorite sets the depth to 0, while picking a normal
            // child sets it to 3. The depth changes even when the pick leads to no refresh.
            if (secl.IsFavorite)
            {
                mTreeTraversalDepth = 0;
            }
            else
            {
                mTreeTraversalDepth++;
            }

            // A work location ends the selection. The return skips the drill-down refresh below.
            if (loc.LocationType == LocationTypes.WorkLocation)
            {
                Finish(() =>
                {
                    mWorkLocationCallback?.Invoke(loc);
                });
                return;
            }

            // Any other type is entered only if it can be a parent of work locations; otherwise
            // the screen stays as it is.
            if (LocationTypes.WorkLocation.IsParentTypeValid(loc.LocationType))
            {
                Refresh(loc.Id);
            }
        }

        protected override bool UpCommandCanExecute()
        {
            // Up is disabled when no parent is shown. It is also disabled on a node whose ParentId
            // equals its own Id, because moving up would only reload the same node.
            return ParentLocation != null && ParentLocation.ParentId != ParentLocation.Id;
        }

        protected override void UpCommandExecute()
        {
            if (mTreeTraversalDepth > 0)
            {
                mTreeTraversalDepth--;
            }
            Refresh(ParentLocation.ParentId);
        }

        protected override bool HomeCommandCanExecute()
        {
            // When upward navigation is blocked, ParentLocation is null at the initial level. Null
            // compares unequal to mInitialLocationId, so Home stays enabled there.
            return ParentLocation?.Id != mInitialLocationId;
        }

        protected override void HomeCommandExecute()
        {
            mTreeTraversalDepth = 0;
            Refresh(mInitialLocationId);
        }

        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            // Cancelling reports null to the callback so the caller can tell it apart from a real
            // choice.
            Finish(() => 
            {
                mWorkLocationCallback?.Invoke(null);
            });
        }

        /// <summary>
        /// Rebuilds Choices for one parent. The steps are: load the parent and the employee's
        /// parent-level permissions, add favorites at the initial level, filter the children, and
        /// possibly fall back to a flat root-wide list. Finally it sets the empty-list message.
        /// </summary>
        private void Refresh(int parentId)
        {
            // Any refresh counts as user activity and clears the previous error text.
            ResetInactivityTimerCommand.Execute(null);
            ErrorDisplayMessage = string.Empty;

            List<IScreenObject> children;
            bool hasSelectableChild;

            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                var ltdb = new LocationTreeDb(conn);
                bool canLoggingParent = false;
                bool canWorkLocationParent = false;

                // special case to either blog going up or skipping over local alternatives when 
                // browsing nearby locations 
                if (mWorkLocationPromptOptions.BlockUpwardTreeNavigation() && parentId == mInitialLocationId)
                {
                    // A null parent hides the Up command. Both parent permissions stay false, so
                    // every child work location needs its own permission check.
                    ParentLocation = null;
                }
                else
                {
                    // canWorkLocationParent (ToolCrudParent on the parent) enables every
                    // non-favorite child work location without checking each one.
                    ParentLocation = ltdb.GetSingleLocationTreeDisplay(parentId);

                    canLoggingParent = ltdb.PermissionCheck(mEmployee.Id, parentId, Permissions.RepairsOnlyParent);
                    canWorkLocationParent = ltdb.PermissionCheck(mEmployee.Id, parentId, Permissions.ToolCrudParent);
                }

                List<LocationTreeDisplay> favorites = null;
                // Favorites are taken from the tree branch of the event's device location. Without
                // event info, the initial location's branch is used, and each favorite's Id2 is
                // resolved to a display.
                if (parentId == mInitialLocationId)
                {
                    // favorites relative ot event's device location
                    favorites = new WcfLocationsFavoritesGetter(conn)
                        .FilterByLocationTreeBranch(Info.EventInfo?.DeviceLocationId??mInitialLocationId)
                        .Select(fav => ltdb.GetSingleLocationTreeDisplay(fav.Id2))
                        .ToList();
                }

                // At the initial level, org children are left out when the options block downward
                // navigation.
                List<LocationTreeDisplay> displays = ltdb.GetChildLocationTreeDisplayNoParent(parentId);
                
                (hasSelectableChild, children) = ProcessRefreshChildren(favorites, displays, canWorkLocationParent, mWorkLocationPromptOptions.BlockDownwardTreeNavigation() && parentId == mInitialLocationId, ltdb);
                
                // Example: at depth 0, the employee has neither parent permission, no child work
                // location is enabled, and a parent exists. The list is then replaced by the flat
                // view under the root location. That view drops the parent permission and the
                // downward block, so each work location is checked on its own.
                if (!canLoggingParent && !canWorkLocationParent && !hasSelectableChild && ParentLocation != null && mTreeTraversalDepth == 0)
                {
                    // there is a parent to navigate to, there are no selectable working locations here and the user is not the subbet of a flat level of search, provide flat level of nearby search
                    displays = TreeBuilder.BuildWorkLocationAltRootFlatView(ltdb.GetWorkLocationRootDisplay(mEmployee.Id));
                    ParentLocation = ltdb.GetSingleLocationTreeDisplay(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);
                    (hasSelectableChild, children) = ProcessRefreshChildren(favorites, displays, false, false, ltdb);
                    
                }
            }

            // Choices is refilled in place, and a property-changed notification is raised so the
            // view rebinds.
            Choices.ClearAndAddRange(children);
            OnPropertyChanged(nameof(Choices));

            OverrideChoicesText = null;
            // The empty-list message has a fixed priority. A work order scan prompt wins over the
            // no-selectable-locations messages, which are worded by LocalOnly. NoWorkLocations is
            // shown only when neither case applies.
            if (Choices.Count == 0)
            {
                if (mWorkOrderEntryEnabled)
                {
                    OverrideChoicesText = GUIStrings.ScanWorkOrder;
                }
                else if (!mSelectableWorkLocationsExist)
                {
                    if (mWorkLocationPromptOptions.LocalOnly())
                    {
                        OverrideChoicesText = GUIStrings.NoSelectableWorkLocations + Environment.NewLine + GUIStrings.LocalWorkLocationSelectionRequired;
                    }
                    else
                    {
                        OverrideChoicesText = GUIStrings.NoSelectableWorkLocations + Environment.NewLine + GUIStrings.WorkLocationSelectionRequired;
                    }
                }
                else
                {
                    OverrideChoicesText = GUIStrings.NoWorkLocations;
                }
            }
        }

        /// <summary>
        /// Builds the screen entries: favorites first, then children, each group sorted by name.
        /// Org locations stay enabled, with their work location count, unless downward navigation
        /// is blocked. Work locations are added only when enabled, and other location types are
        /// dropped. hasSelectableChild becomes true only when a work location is added.
        /// </summary>
        private (bool hasSelectableChild, List<IScreenObject> children) ProcessRefreshChildren(IEnumerable<LocationTreeDisplay> favorites, IEnumerable<LocationTreeDisplay> children, bool canWorkLocationParent, bool blockDownwardNavigation, LocationTreeDb locationTreeDb)
        {
            bool hasSelectableChild = false;
            var newChildren = new List<IScreenObject>();
            void AddLocationTreeDisplaysToWorkLocationSelectorLocationList(IEnumerable<LocationTreeDisplay> displays, bool isFavorite)
            {
                foreach (var ltd in displays.OrderBy(ltd => ltd.Name))
                {
                    switch (ltd.LocationType)
                    {
                        case LocationTypes.OrgLocation:
                            if (!blockDownwardNavigation)
                            {
                                // This count of work locations under the org location is stored on
                                // its entry.
                                int childCount = locationTreeDb.GetCountOfWorkLocationsUnderLocationId(ltd.Id);
                                // Enabled is set on the passed-in display objects themselves, not
                                // on copies made here.
                                ltd.Enabled = true;
                                newChildren.Add(new WorkLocationSelectorLocation(ltd, isFavorite, childCount));
                            }
                            break;
                        case LocationTypes.WorkLocation:
                            // Favorites always get a per-location permission check, even when the
                            // parent permission would cover the children.
                            if (!isFavorite && canWorkLocationParent)
                            {
                                ltd.Enabled = true;
                            }
                            else
                            {
                                ltd.Enabled = locationTreeDb.PermissionCheck(mEmployee.Id, ltd.Id, Permissions.ToolCrudParent);
                            }
                            if (ltd.Enabled)
                            {
                                hasSelectableChild = true;
                                newChildren.Add(new WorkLocationSelectorLocation(ltd, isFavorite, 0));
                            }
                            break;
                    }
                }
            }
            
            if (favorites != null)
            {
                AddLocationTreeDisplaysToWorkLocationSelectorLocationList(favorites, true);
            }
            AddLocationTreeDisplaysToWorkLocationSelectorLocationList(children, false);
            
            return (hasSelectableChild, newChildren);
        }

        
        /// <summary>
        /// Returns true whenever the scan matches a tag, whether the choice is accepted or
        /// rejected, so the scan counts as handled here. It returns false only when no tag matches.
        /// </summary>
        protected override bool HandleScanEvent(UserScanData scan)
        {
            WcfTag tag;
            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                tag = new TagDb(conn).GetByTag(scan.ScanValue);
                if (tag != null)
                {
                    if (tag.LocationId.HasValue)
                    {
                        var loc = new WcfLocationGetter(conn).GetByPrimaryKey(tag.LocationId.Value);

                        if (loc != null)
                        {
                            // Only active work locations can be chosen by scan. Any other location
                            // type, or a deactivated one, is logged and falls through to the
                            // generic invalid-scan error.
                            if (loc.LocationType == LocationTypes.WorkLocation && !loc.Deactivated)
                            {
                                Log.Write($"User selected work location {loc.DisplayName} via tag scan");

                                if (mWorkLocationPromptOptions.LocalOnly())
                                {
                                    // In local-only mode, the scanned location must be among the
                                    // entries currently on screen. A valid work location elsewhere
                                    // in the tree is rejected with its name.
                                    if (!Choices.Any(c => c.Id == tag.LocationId))
                                    {
                                        Log.Write("Non-local work location scanned in local only mode ... reject");
                                        ErrorDisplayMessage = $"{GUIStrings.NonLocalWorkLocationScanBlocked}: {loc.DisplayName}";
                                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PairTagError));
                                        return true;
                                    }
                                }
                                // Uses the same ToolCrudParent check that enables work locations
                                // in the list, so a scan grants no more than browsing does.
                                if (new LocationTreeDb(conn).PermissionCheck(mEmployee.Id, loc.Id, Permissions.ToolCrudParent))
                                {
                                    // The parent logging location id is placed in the display
                                    // handed to the callback.
                                    var parentId = new LocationTreeDb(conn).GetParentLocationLoggingForLocationId(loc.Id);
                                    Finish(() =>
                                    {
                                        mWorkLocationCallback?.Invoke(new LocationTreeDisplay(loc, parentId));
                                    });
                                    return true;
                                }
                                else
                                {
                                    Log.Write("User does not have permissions to the selected work location");
                                    ErrorDisplayMessage = $"{GUIStrings.InsufficientPermissions}: {loc.DisplayName}";
                                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PairTagError));
                                    return true;
                                }
                            }
                            else
                            {
                                Log.Write($"User selected {loc.Id}: {loc.DisplayName} via tag scan, not a valid work location {(loc.Deactivated ? " (DEACTIVATED)" : loc.LocationType.ToString())}");
                            }
                        }
                        else
                        {
                            Log.Write(Log.Type.Warning, $"Expected location for id {tag.LocationId.Value} not found");
                        }
                    }
                    else
                    {
                        Log.Write($"User tag scan does not have associated location: {tag.LogInfo()}");
                    }
                    // Reached by every scan of a known tag that is neither accepted nor rejected
                    // above. This includes a tag without a location, a missing location, and the
                    // wrong type or a deactivated location.
                    ErrorDisplayMessage = GUIStrings.InvalidScanForWorkLocation;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolNotFound));
                    return true;
                }
            }
            return false;
        }

        #region interface properties

        /// <summary>
        /// These explicit interface members expose the base class commands unchanged to callers
        /// that use IStandardDeviceOverlay.
        /// </summary>
        ICommand IStandardDeviceOverlay<object>.FinishCommand => base.FinishCommand;

        ICommand IStandardDeviceOverlay<object>.CancelCommand => base.CancelCommand;

        ICommand IStandardDeviceOverlay<object>.HelpCommand => base.HelpCommand;

        ICommand IStandardDeviceOverlay<object>.QrCommand => base.QrCommand;

        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand => base.DiagnosticsCommand;

        ICommand IStandardDeviceOverlay<object>.SettingsCommand => base.SettingsCommand;

        ICommand IStandardDeviceOverlay<object>.AdvanceCommand => base.AdvanceCommand;

        ICommand IStandardDeviceOverlay<object>.KeyboardCommand => base.KeyboardCommand;
        #endregion
    }
}
