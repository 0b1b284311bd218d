using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using Database.ChangeLogging;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient {

    /// <summary>
    /// Shared base for admin tabs: wires the command buttons, filter text with a one-second
    /// debounce, the show-deactivated toggle and selection handling around a details editor
    /// supplied through the config.
    /// </summary>
    public abstract class AbstractAdminDisplayManager : NotifyPropertyChangedBase, IBasicScreenNavigation, IAdminTabItem, IDisposable {

        protected IDisplayManagerInfo mInfo;
        private OneShotTimer mFilterDelayTimer;

        /// <summary>
        /// True, the tab has add and remove capabilities,
        /// false, the tab could have only add capabilities but not remove
        /// </summary>
        protected Permissions mAddPermission;

        protected bool mAllowEdits;
        private readonly bool mSupportsAddNew;

        #region Input

        /// <summary>
        /// Condition to run when SelectedScreenObject is changed
        /// </summary>
        protected ConditionLocations ConditionLocation_SelectedObjectChanged {
            get;
        }

        /// <summary>
        /// Condition to run when saving the current data
        /// </summary>
        protected ConditionLocations ConditionLocation_ExecuteSave {
            get;
        }

        /// <summary>
        /// The condition to run when deleting current data
        /// </summary>
        protected ConditionLocations ConditionLocation_DeleteIfTrue {
            get;
        }

        #endregion Input

        private ToolControlSystem.Interfaces.IScreenObject mSelectedScreenObject;
        private readonly object mSelectedScreenObjectLock = new object();

        private bool mDoNotHandleSelectedScreenObjectChanges;

        protected bool mCanAddItem;
        protected bool mCanRemoveItem;

        #region Protected Constructor

        /// <summary>
        /// Create instance of display manager.
        /// </summary>
        /// <param name="saveLocation">The condition to run when saving the current data</param>
        /// <param name="selectedChangedLocation">Condition to run when SelectedScreenObject is changed</param>
        /// <param name="deleteLocation">The condition to run when deleting current data</param>
        /// <param name="info">Main application information</param>
        /// <param name="config">Additional configuration information unique for each tab<param>
        /// <param name="allowEdits">True, editing is allowed</param>
        protected AbstractAdminDisplayManager(
            IDisplayManagerInfo info,
            AdminDisplayManagerConfig config,
            ConditionLocations saveLocation,
            ConditionLocations clearLocation,
            ConditionLocations newLocation,
            ConditionLocations deleteLocation,
            ConditionLocations selectedChangedLocation,
            ConditionLocations restoreLocation,
            ConditionLocations? importLocation = null,
            bool allowEdits = true) {

            mInfo = info;

            // Typing restarts this one-shot timer, so the list view refreshes only once input has
            // paused for 1000 ms rather than on every keystroke.
            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);

            #region Save condition locations

            mAllowEdits = allowEdits;
            mSupportsAddNew = config.SupportsAddNew;
            mAddPermission = config.AddPermission;
            ConditionLocation_SelectedObjectChanged = selectedChangedLocation;
            ConditionLocation_ExecuteSave = saveLocation;
            ConditionLocation_DeleteIfTrue = deleteLocation;

            #endregion Save condition locations

            #region Top Buttons

            SaveCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, saveLocation) {
                ExecuteDelegate = x => { ExecuteSave(); },
                CanExecuteDelegate = x => { return EditCommandCanExecute(CanExecuteSaveClear); }
            };

            ClearCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, clearLocation) {
                ExecuteDelegate = x => { ExecuteClear(); },
                CanExecuteDelegate = x => { return CanExecuteSaveClear(); }
            };

            NewCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, newLocation) {
                ExecuteDelegate = x => { ExecuteNew(); },
                CanExecuteDelegate = x => { return EditCommandCanExecute(CanExecuteNew); }
            };

            DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, deleteLocation) {
                ExecuteDelegate = x => { ExecuteDelete(); },
                CanExecuteDelegate = x => { return EditCommandCanExecute(CanExecuteDelete); }
            };

            RestoreCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, restoreLocation) {
                ExecuteDelegate = x => { ExecuteRestore(); },
                CanExecuteDelegate = x => { return EditCommandCanExecute(CanExecuteRestore); }
            };

            ImportCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, importLocation ?? ConditionLocations.DM_ImportCommand) {
                ExecuteDelegate = x => { ExecuteImport(); },
                CanExecuteDelegate = x => { return EditCommandCanExecute(CanExecuteImport); }
            };

            #endregion Top Buttons

            #region Filters and detail area

            ClearFilterTextCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.DM_ClearFilterTextCommand) {
                ExecuteDelegate = x => { ExecuteClearFilterText(); },
                CanExecuteDelegate = x => { return CanExecuteClearFilterText(); }
            };

            DetailsControl = config.DetailsControl;

            SupportsDeactivated = config.SupportsDeactivate;
            // Deactivated items can only be toggled into view when the tab supports them and edits
            // are allowed; if either is false the checkbox stays fixed.
            AllowToggleShowDeactivated = SupportsDeactivated && mAllowEdits;

            FilterDropDownChoices = config.FilterChoices;

            #endregion Filters and detail area

            #region Permissions checks

            // The permission check opens a database connection, so it runs only for tabs that
            // support adding; otherwise adding stays off without any database access.
            if (mSupportsAddNew) {
                // This is evaluated once at construction, so a permission change made later is not
                // seen until the tab is rebuilt.
                mCanAddItem = CanUserAddNew();
            } else {
                mCanAddItem = false;
            }
            #endregion
        }

        #endregion Protected Constructor

        public abstract void ExecuteHotLink(HotLinkNavigationInfo hotLink);

        /// <summary>
        /// Filter delay timer expired. Now we refresh filter.
        /// </summary>
        private void OnFilterDelayTimerExpired() {
            // The view is copied to a local first because the view can be unset (null) from
            // outside while this timer callback runs.
            var view = ScreenObjectCollectionView;

            if(view != null) {
                view.RefreshOnUIThread();
            }

            FilterChanged();
        }

        #region View Model

        /// <threadsafety static="true" instance="false"/>
        protected virtual Permissions GetAddPermission() {
            return mAddPermission;
        }

        /// <summary>
        /// Determines if the CurrentEmployee has permissions to add new items.
        /// </summary>
        /// <returns>True if the user has permissions to add new items, false otherwise.</returns>
        protected virtual bool CanUserAddNew() {
            // A new connection is opened and disposed for each check; the result only says whether
            // the current employee holds the add permission.
            using(DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                connection.Open();
                LocationTreeDb ltDb = new LocationTreeDb(connection);

                return ltDb.PermissionCheck(mInfo.CurrentEmployee.Id, GetAddPermission());
            }
        }

        #region Properties set only, not UI elements

        /// <summary>
        /// Used to determine if this tab is selected
        /// </summary>
        public virtual bool IsSelected { get; set; }

        /// <summary>
        /// The next change should scroll
        /// </summary>
        public virtual bool ScrollNextChange { get; set; }

        #endregion

        protected virtual void FilterChoiceIndexChanged(int newIndex) {
            ScreenObjectCollectionView.RefreshOnUIThread();
        }

        protected virtual void FilterTextChanged(string newText) {
            mFilterDelayTimer.Start();
        }

        #region Detail Property-like properties

        protected void OnDetailsControlChanged() {
            IsChanged = true;
        }

        protected void OnDetailsControlConflictingUpdate() {
            Log.Write(Log.Type.Information, "Conflicting change event received, clearing changes and notifying user");
            ClearChanges();

            new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo).Launch();
        }

        #endregion Detail Property-like properties

        #region ICommands

        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand NewCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand RestoreCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ClearFilterTextCommand { get; }

        #endregion ICommands

        #endregion View Model properties

        #region Model properties

        #region Item Selection

        /// <summary>
        /// Details data binds at this field, are you sure you want to use this?
        /// </summary>
        /// <threadsafety static="true" instance="false"/>
        public ToolControlSystem.Interfaces.IScreenObject SelectedScreenObject {
            get { return mSelectedScreenObject; }
            set {
                // The field is assigned before the suppression check, so even a suppressed set
                // still updates the stored value.
                mSelectedScreenObject = value;

                if(mDoNotHandleSelectedScreenObjectChanges) {
                    return;
                }

                OnPropertyChanged("SelectedScreenObject");

                // Detail loading runs in the background, which means several selections can
                // overlap; each task compares its captured value with the latest field value.
                ThreadHelper.BackgroundTaskWithDisplayHandler(
                    ConditionLocation_SelectedObjectChanged,
                    mInfo,
                    () => {
                        // The lock serializes detail updates, so two background selections never
                        // call OnSelectedScreenObjectChanged at the same time.
                        lock(mSelectedScreenObjectLock) {
                            //need to check if the selected screen object was already set to something else
                            //(confusing, I know)
                            //b/c of the ExceptionDisplayHandler, at this point in time, this tab might not be selected,
                            //in this case, we will still get here after the listed ObjectUpdateEvent
                            //for our current SelectedScreenObject but we don't want to go into DetailsControl.SelectedObjectChanged
                            //for the current SelectedObject b/c nothing will be displayed and it will cause some weird logic

                            if(mSelectedScreenObject != value || mCreatingNewItem || ItemIsNew) {
                                return;
                            }

                            OnSelectedScreenObjectChanged(value);

                            // Remove rights are recomputed per selection; with no details editor
                            // the value falls back to false.
                            mCanRemoveItem = DetailsControl?.CanAddRemoveSelectedItem() ?? false;
                        }

                        // This sits outside the lock so the button states refresh even when the
                        // task returned early.
                        ThreadHelper.RefreshCommandCanExecute();
                    }
                );
            }
        }

        /// <summary>
        /// Helper to change the SelectedScreenObject property while ignoring the related side-effects (the property setter SetterHandler mechanism).
        /// Sometimes we don't want the side effects that modifying the property has through it's setter handler.  For example, let's say we want to set it to null,
        /// just to clear it visually, but we don't want to run the SetterHandler (b/c we may do that under different circumstances.
        /// 
        /// </summary>
        /// <remarks>
        /// Called 'Defer' b/c when called, the inline actionsWhileSuspended is run, then the SelectedScreenObject setter is forced to be run.  Not that the SelectedScreenObject setter
        /// might be where the side effects occur.
        /// </remarks>
        /// <param name="actionsWhileSuspended">An Action to be run after side effects of setting the property are disabled.  This will typically be simple things that would not normally
        /// be done b/c the side-effects would disrupt them.</param>
        /// <param name="kickTheScreenObject">In the rare case that the object that was passed to the SelectedScreenObject setter has not yet been picked up by the setter, something
        /// different happens.  It's possible this doesn't happen as often as we think, b/c to be here, we kinda had to go through the SelectedScreenObject setter (just by the fact that
        /// we needed to call it).  But it will exist.</param>
        protected void DeferSelectedScreenObjectSetterHandler(Action actionsWhileSuspended, Func<bool> kickTheScreenObject = null) {

            // The previous flag is saved and restored rather than cleared, so nested deferred
            // calls do not re-enable handling too early.
            var currentSetting = mDoNotHandleSelectedScreenObjectChanges;
            mDoNotHandleSelectedScreenObjectChanges = true;

            try {
                actionsWhileSuspended.Invoke();

            } finally {
                mDoNotHandleSelectedScreenObjectChanges = currentSetting;
            }

            //this isn't the same as just calling "SelectedScreenObject = value;", if the values are the same, it won't go through the property setter,
            //so although it looks like NOP code, it isn't
            var kickSelectedScrenObject = kickTheScreenObject?.Invoke() ?? true;

            if(kickSelectedScrenObject) {
                // Assigning the property directly forces the setter to run even when the value is
                // unchanged, which replays the side effects that were skipped.
                SelectedScreenObject = mSelectedScreenObject;
            }
        }

        /// <summary>
        /// When a SelectedScreenObject is selected, this is called AFTER we yield back to the UI thread.  
        /// This means that it may not be ready to be used immediately, even though the property has been set.
        /// </summary>
        /// <param name="value">The new value of the SelectedScreenObject</param>
        protected virtual void OnSelectedScreenObjectChanged(ToolControlSystem.Interfaces.IScreenObject value) {
            Log.Write("Selected screen object changed to " + value?.Id + "/" + value?.DisplayName);

            DetailsControl?.SelectedObjectChanged(value);
        }

        /// <summary>
        /// Used to hook the list of items in this tab to whatever is showing them
        /// </summary>
        public ICollectionView ScreenObjectCollectionView { get; set; }

        #endregion Item Selection

        #region Details area

        private AbstractMainEditorVM mDetailsControl;

        public AbstractMainEditorVM DetailsControl {
            get {
                return mDetailsControl;
            }

            protected set {
                // Handlers are removed from the old editor before replacing it, so a discarded
                // editor cannot keep marking this tab as changed.
                if(DetailsControl != null) {
                    DetailsControl.Changed -= OnDetailsControlChanged;
                    DetailsControl.ConflictingUpdate -= OnDetailsControlConflictingUpdate;
                }

                mDetailsControl = value;

                if(DetailsControl != null) {
                    DetailsControl.Changed += OnDetailsControlChanged;
                    DetailsControl.ConflictingUpdate += OnDetailsControlConflictingUpdate;
                }

                OnPropertyChanged("DetailsControl");
            }
        }

        #endregion Details area

        #region Show Deactivated checkbox

        private bool mShowDeactivated;

        public bool ShowDeactivated {
            get {
                return mShowDeactivated;
            }

            set {
                if(mShowDeactivated != value) {
                    mShowDeactivated = value;
                    OnPropertyChanged("ShowDeactivated");

                    // The filter state and view refresh happen off the calling thread, and refresh
                    // is only triggered by an actual change of value.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                        () => {
                            FilterChanged();
                            OnShowDeactivatedChanged();
                        });
                }
            }
        }

        protected virtual void OnShowDeactivatedChanged() {
            ScreenObjectCollectionView.RefreshOnUIThread();
        }

        public bool SupportsDeactivated { get; }
        public bool AllowToggleShowDeactivated { get; }

        #endregion Show Deactivated checkbox

        #region Filter Text

        protected MultiTermFilter mMultiFilter;

        private string mFilterText = String.Empty;

        public virtual bool SupportsSearch { get; } = true;

        public string FilterText {
            get {
                return mFilterText;
            }

            set {
                mFilterText = value;
                OnPropertyChanged("FilterText");

                // The filter object is rebuilt before the debounce starts, so the timer callback
                // filters with the latest terms.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                    () => {
                        MultiFilterUpdate();
                        FilterTextChanged(value);
                    });
            }
        }

        /// <summary>
        /// Internal helper used to update mMultiFilter when the search data changes.
        /// 
        /// This allows the user to type a search string with capital letters for US-Local and remote users.  Atm, we ignore case for all users.
        ///
        /// This variable is populated when the user types a search string, and can then be used (in OnFilterDelayTimerExpired() and in VM
        /// that contains multi-term search filters (currently only  RestClientVM), for determining if a item should be included in 
        /// the filtered list.
        /// </summary>
        private void MultiFilterUpdate() {

            // The filter object is created lazily on the first text change and reused afterwards.
            if(mMultiFilter == null) {
                mMultiFilter = new MultiTermFilter(mFilterText);

            } else {
                mMultiFilter.Refresh(mFilterText);
            }
        }

        /// <summary>
        /// When you just wanna wipe out the searchText including setting the mMultiFilter filter to a 
        /// cleared state.
        /// 
        /// </summary>
        /// <param name="filterText"></param>
        protected void SetFilterTextWithoutDelay(string filterText) {
            // This bypasses the property setter, so neither the background task nor the one-second
            // delay is used and the view refreshes at once.
            mFilterText = filterText;
            OnPropertyChanged("FilterText");

            MultiFilterUpdate();
            OnFilterDelayTimerExpired();
        }

        #endregion Filter Text

        #region Filter Drop Down

        public List<string> FilterDropDownChoices { get; }

        protected int mSelectedFilterChoiceIndex;

        public int SelectedFilterChoiceIndex {
            get {
                return mSelectedFilterChoiceIndex;
            }

            set {
                mSelectedFilterChoiceIndex = value;
                OnPropertyChanged("SelectedFilterChoiceIndex");

                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                    () => {
                        FilterChoiceIndexChanged(value);
                    });
            }
        }

        #endregion Filter Drop Down

        #region Visual red, 'something is wrong' only indicators

        /// <summary>
        /// Bound by the xaml to allow/deny things like the Delete button's enabling, when the user is doing something to a new item
        /// </summary>
        private bool mItemIsNew;

        public bool ItemIsNew {
            get {
                return mItemIsNew;
            }

            protected set {
                if(mItemIsNew != value) {
                    mItemIsNew = value;
                    OnPropertyChanged("ItemIsNew");
                }
            }
        }

        private bool mIsChanged;
        public bool IsChanged {
            get {
                return mIsChanged;
            }

            set {
                if(mIsChanged != value) {
                    mIsChanged = value;
                    OnPropertyChanged("IsChanged");

                    // Can-execute is refreshed because the Save, Clear, New and Delete buttons
                    // depend on this flag.
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }


        public virtual bool IsChangedWithInfo(out string changeType) {
            changeType = null;

            return IsChanged;
        }

        private bool mIsFiltered;
        public bool IsFiltered {
            get {
                return mIsFiltered;
            }

            set {
                if(mIsFiltered != value) {
                    mIsFiltered = value;
                    OnPropertyChanged("IsFiltered");
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        #endregion Visual red indicators

        #region Filter Text Visual State

        private bool mFilterTextDisabled;
        public bool FilterTextDisabled {
            get {
                return mFilterTextDisabled;
            }

            set {
                if(mFilterTextDisabled != value) {
                    mFilterTextDisabled = value;
                    OnPropertyChanged("FilterTextDisabled");
                }
            }
        }

        #endregion Filter Text Visual State

        /// <inheritDoc />
        /// threadsafety static="true" instance="false"
        public bool DisableInternalNavigationIfChanged {
            get {
                //This widget supports 'changes' exist and we are switching items
                return true;
            }
        }

        #endregion Model properties

        #region Other View Model functions

        #region Filter state

        protected virtual void FilterChanged() {
            // Any non-blank text or showing deactivated items counts as filtered; for example "  "
            // with ShowDeactivated false gives false.
            IsFiltered = !String.IsNullOrWhiteSpace(FilterText) || ShowDeactivated;
        }

        public virtual void ClearFilters() {
            ExecuteClearFilterText();
            ShowDeactivated = false;
        }

        #endregion Filter state

        #region Manage the top buttons

        public virtual bool SaveChanges() {
            //ExecuteSave does almost exactly the same thing as this, except that there we need to have a can execute check to determine if the user
            //has 'IsChanged'  Here we just skip it, because for the cases that this is being used for, no 'IsChanged' will have occurred
            //it is 'ok' to bake it here, but would need to be passed in if any more properties needed configured later on
            return ExceptionHelper.ExceptionDisplayHandler<bool?>(
                ConditionLocation_ExecuteSave,
                mInfo,
                () => {
                    DetailsControl.GetUpdate(this.GetUpdateCallback);

                    return true;
                }).GetValueOrDefault();
        }

        /// <remarks>this isn't async, only the optional delayedSuccessCallback might be.
        /// </remarks>
        public virtual bool SaveChanges(Action delayedSuccessCallback) {
            return SaveChanges();
        }

        public void ClearChanges() {
            ExecuteClear();
        }

        #region Save Button

        protected void SendUpdateToService(IGuiUpdaterManager update) {
            update.SendUpdateToService(mInfo);
        }

        private bool CanExecuteSaveClear() {
            return DetailsControl != null && DetailsControl.IsChanged;
        }

        protected virtual void ExecuteSave() {
            DetailsControl.GetUpdate(this.GetUpdateCallback);
        }

        public virtual void GetUpdateCallback(IGuiUpdaterManager update) {
            // A null update means there was nothing to send; the changed flag is cleared and
            // nothing is logged.
            if(update == null) {
                IsChanged = false;
                return;
            }

            // Validation runs before IsChanged is cleared, so a validation exception leaves the
            // tab marked as changed.
            update.ValidateUpdate(mInfo);

            IsChanged = false;

            try {
                SendUpdateToService(update);

            } catch(Exception) {
                // The flag is set back so the user's edits still count as unsaved when the service
                // call fails, then the exception is rethrown.
                IsChanged = true;
                throw;
            }

            // Logging happens only after a successful send; -1 is passed as is, and the time is
            // recorded in UTC.
            var logInfo = new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow);
            update.ManageUpdate(logInfo, mInfo.EventManager);
        }

        #endregion Save Button

        #region Clear Button

        protected virtual void ExecuteClear() {
            ItemIsNew = false;
            DetailsControl.ClearChanges();
            IsChanged = false;
        }

        #endregion Clear Button

        #region New Button

        /// <summary>
        /// We use IsChanged to track that a user made a change to something, and if they are trying to do anything that
        /// would make them lose their changes, we ask them if they're okay with that. This function is values that are
        /// fixed at UI creation time as well as values that are updated when the IsChanged value changes.
        /// This function was primarily created to allow distinct Changed Icons per UI type.
        /// </summary>
        /// <returns>true if the UI is not changed, false otherwise.</returns>
        protected virtual bool CanExecuteNew() {
            // New stays disabled while there are unsaved edits, while deactivated items are shown,
            // or without add rights.
            return DetailsControl != null && !DetailsControl.IsChanged && !ShowDeactivated && mCanAddItem;
        }

        /// <summary>
        /// Indicates that we're in the middle of creating a new item, or if subclasses are doing something
        /// special like launching an overlay before calling CreateNewItem, atm that includes setting to true
        /// right before the Overlay is sampled, and setting to false inside OnCreateNewResult().
        /// </summary>
        protected volatile bool mCreatingNewItem;

        private void ExecuteNew() {
            var prevVariant = SelectedScreenObject?.Id;

            // This flag is set before selection is cleared, so the background selection task skips
            // detail loading during creation.
            mCreatingNewItem = true;
            SelectedScreenObject = null;
            mCanRemoveItem = false;

            // The previous selection id is passed on so the editor can use it as a starting point.
            DetailsControl.CreateNewItem(OnCreateNewResult, prevVariant);
        }

        /// <summary>
        /// CreateNewItem already handles the GUI portion of New, this is just a callback for the subclass to do whatever else internal logic to do after CreateNewItem is invoked.
        /// </summary>
        /// <param name="result"></param>
        protected virtual void OnCreateNewResult(bool result) {
            Log.Write($"Input: result {result}");

            if(result) {

                ItemIsNew = true;
                IsChanged = true;

            }

            // This is cleared whether or not creation succeeded.
            mCreatingNewItem = false;
        }
        #endregion New Button

        #region Delete Button

        protected virtual bool CanExecuteDelete() {
            return DetailsControl != null
                    && !DetailsControl.IsChanged
                    && !ShowDeactivated
                    && SelectedScreenObject != null
                    && mCanRemoveItem;

        }

        private void ExecuteDelete() {
            IGuiUpdaterManager deleteUpdate = DetailsControl.GetUpdateForDeleteOrRestore(false);

            // The delete update is built before the dialog opens, so the confirmation acts on the
            // item that was selected when Delete was pressed.
            new DialogOverlayVM(String.Format(GUIStrings.DeleteConfirm, SelectedScreenObject?.DisplayName ?? ""), mInfo, x => DeleteIfTrue(x, deleteUpdate), messageFontSize: 28).Launch();
        }

        protected virtual void DeleteIfTrue(bool answer, IGuiUpdaterManager update) {
            Log.Write($"Input: answer {answer}");

            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocation_DeleteIfTrue,
                mInfo,
                () => {
                    if(answer) {
                        update.ValidateUpdate(mInfo);

                        var savedSelectedScreenObject = SelectedScreenObject;
                        // Selection is cleared before the send; if the send fails it is restored
                        // and the edits are dropped before rethrowing.
                        SelectedScreenObject = null;

                        try {
                            SendUpdateToService(update);

                        } catch(Exception) {
                            SelectedScreenObject = savedSelectedScreenObject;
                            DetailsControl.ClearChanges();
                            IsChanged = false;
                            throw;
                        }

                    } else {
                        DetailsControl.ClearChanges();
                    }

                    IsChanged = false;
            });
        }
        #endregion Delete Button

        #region Restore Button

        protected virtual bool CanExecuteRestore() {
            // Restore is offered only while deactivated items are shown, which is the opposite of
            // the Delete rule.
            return ShowDeactivated && SelectedScreenObject != null && mCanRemoveItem;
        }

        private void ExecuteRestore() {
            SendUpdateToService(DetailsControl.GetUpdateForDeleteOrRestore(true));
        }

        #endregion Restore Button

        #region Import Button

        protected virtual bool CanExecuteImport() {
            return false;
        }

        protected virtual void ExecuteImport() { }

        #endregion Import Button

        #region Clear Filter Text Button

        protected virtual bool CanExecuteClearFilterText() {
            return !String.IsNullOrEmpty(FilterText);
        }

        protected virtual void ExecuteClearFilterText() {
            FilterText = null;
        }

        #endregion Clear Filter Text Button

        /// <summary>
        /// Checks whether or not edits are globally available as well as on the given command
        /// </summary>
        /// <param name="specificCanExecute">A function that determines if the specific command can execute.</param>
        /// <returns>True if the command can execute, false otherwise.</returns>
        private bool EditCommandCanExecute(Func<bool> specificCanExecute) {
            // The global edit flag gates every edit command; Clear does not pass through this
            // check.
            return mAllowEdits && specificCanExecute != null && specificCanExecute();
        }

        #endregion Other View Model functions

        /// <summary>
        /// Users of this VM are expected to Dispose() when things are changed,
        /// or at program shutdown.
        /// </summary>
        public virtual void Dispose() {

            if(mFilterDelayTimer != null) {
                mFilterDelayTimer?.Dispose();
                mFilterDelayTimer = null;
            }

            // The property is nulled through its setter first so the event handlers are detached
            // before the editor is disposed.
            if(DetailsControl != null) {
                var dc = DetailsControl;
                DetailsControl = null;

                dc.Dispose();
            }
        }

        #endregion
    }
}
