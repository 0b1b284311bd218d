/*
 * Keeps the tool list of one location in step with the database and summarises it in two
 * ToolListStats, one for the logged-in employee and one for all users. ShowCurrentUser picks which
 * of the two is shown first. BuildToolsList rebuilds the display cache and replaces the whole
 * list. After that, tool update events, which carry tool ids and arrive on background threads, are
 * either queued while updates are paused or loaded under CollectionLock. Loading goes through the
 * derived type's ToolUpdateHandler and ends with Refresh. Event subscriptions are made in the
 * constructor and removed in Dispose.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractToolInventoryListVM<T_TOOLDISPLAY> : AbstractToolListVM<T_TOOLDISPLAY>, IAbstractToolInventoryListVM, IStatusFilterButtons, IToolGridDevice where T_TOOLDISPLAY : class, IToolDisplay
    {
        private bool mShowCurrentUser;

        /// <summary>
        /// Set whenever the service parameters or status types change, and cleared only when
        /// BuildToolsList creates a new cache, so it marks a cache that may no longer match the
        /// current settings.
        /// </summary>
        protected bool mDisplayCacheInvalid;
        /// <summary>
        /// Null until BuildToolsList first runs; PrimaryHeader uses null-conditional access so it
        /// yields null before then.
        /// </summary>
        protected ToolDisplayCache mToolDisplayCache;

        public WcfEmployee Employee { get; protected set; }

        public ToolListStats CurrentUserStats { get; }
        public ToolListStats AllUsersStats { get; }

        /// <summary>
        /// Besides its own notification, the setter raises change notifications for
        /// CurrentSelectedStats and AltSelectedStats, because both are computed from this flag and
        /// the bindings would otherwise stay stale.
        /// </summary>
        public virtual bool ShowCurrentUser
        {
            get
            {
                //MUST ALSO BE CHECKED BY INHERITING CHILDREN WHEN FILTERING ON EMPLOYEEID
                return mShowCurrentUser;
            }
            set
            {
                if (value != mShowCurrentUser)
                {
                    mShowCurrentUser = value;
                    OnPropertyChanged(nameof(ShowCurrentUser));
                    OnPropertyChanged(nameof(CurrentSelectedStats));
                    OnPropertyChanged(nameof(AltSelectedStats));
                }
            }
        }

        /// <summary>
        /// Null means no employee filter; it is what the parameterless
        /// VerificationOnDemandCandidates passes on.
        /// </summary>
        protected int? GetShownEmployeeId()
        {
            if (!ShowCurrentUser) { return null; }
            return Employee.Id;
        }

        public override string PrimaryHeader => mToolDisplayCache?.PrimaryHeaderGetter?.Invoke();


        #region ==========> Commands <==========

        public ICommand ToggleCurrentUserAllUsersCommand { get; }

        #endregion

        #region ==========> Event Handling <==========

        /// <summary>
        /// Tool ids that arrived while updates were paused; they may contain duplicates, which are
        /// removed when the pause ends.
        /// </summary>
        private readonly List<int> mToolUpdatesPending = new List<int>();
        /// <summary>
        /// Guards both mToolUpdatesPending and mToolUpdatePaused, since events and pause changes
        /// can come from different threads.
        /// </summary>
        private readonly object mToolUpdatePauseLockObject = new object();
        private bool mToolUpdatePaused = false;
        #endregion

        protected AbstractToolInventoryListVM(IDisplayManagerInfo info, WcfEmployee filteredEmployee, int filteredLocationId, bool supportsEditInstance = false)
            : base (info, filteredLocationId, supportsEditInstance)
        {
            CurrentUserStats = new ToolListStats("👤" + GUIStrings.MeShort, null);
            // Only AllUsersStats gets a callback, because NumManagedOutTools forwards
            // AllUsersStats.NumManagedOut and must notify when that count changes.
            AllUsersStats = new ToolListStats("👥" + GUIStrings.AllUsersShort, () => { OnPropertyChanged(nameof(NumManagedOutTools)); });

            Employee = filteredEmployee;

            ToggleCurrentUserAllUsersCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolInventoryListVM, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = (x) => ToggleCurrentUserAllUsersCommandExecute()
            };

            // The command parameter must be a FilterInventoryPreActivateModes value, otherwise the
            // cast in ExecuteDelegate throws.
            ShowInventoryCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolInventoryListVM_ShowInventoryCommand, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = (x) => ShowInventoryCommandExecute((FilterInventoryPreActivateModes)x)
            };

            // These handlers run on background threads, which is why the update path below relies
            // on locks rather than on the UI dispatcher.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdateEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Subscribe(OnCultureUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Subscribe(OnStatusTypeUpdatedEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdatedEvent, ThreadOption.BackgroundThread, true);
        }

        protected override void ToolsViewAddSorts()
        {
            // The sort is added on the UI thread because it changes the view. It is added before
            // the base sorts, so ConditionSort stays the primary sort key.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => { ToolsView.SortDescriptions.Add(new System.ComponentModel.SortDescription("ConditionSort", System.ComponentModel.ListSortDirection.Ascending)); });
            base.ToolsViewAddSorts();
        }


        private void OnServiceParametersUpdatedEvent(WcfServiceParameters newParams)
        {
            // The four settings are compared by value. Any difference only flags the cache;
            // nothing is rebuilt here.
            if (!string.Equals(newParams.UserDefinedFieldTitleTool01, mToolDisplayCache.UserDefinedFieldTitle01)
                || !string.Equals(newParams.UserDefinedFieldTitleTool02, mToolDisplayCache.UserDefinedFieldTitle02)
                || !string.Equals(newParams.ToolDisplayFormattingPrimary, mToolDisplayCache.PrimaryStringFormat)
                || !string.Equals(newParams.ToolDisplayFormattingDetails, mToolDisplayCache.DetailsStringFormat))
            {
                mDisplayCacheInvalid = true;
            }
        }

        private void OnStatusTypeUpdatedEvent(int statusTypeId)
        {
            // Any status type change invalidates the cache, whatever the id.
            mDisplayCacheInvalid = true;
        }

        private void OnCultureUpdated(Languages obj)
        {
            // The labels are re-read from the localized strings so they follow the new culture,
            // keeping the same prefixes used in the constructor.
            CurrentUserStats.DisplayName = "👤" + GUIStrings.MeShort;
            AllUsersStats.DisplayName = "👥" + GUIStrings.AllUsersShort;
        }

        public ToolListStats CurrentSelectedStats => ShowCurrentUser ? CurrentUserStats : AllUsersStats;
        public virtual int CurrentSelectedStatsHeight => 48;
        public ToolListStats AltSelectedStats => ShowCurrentUser ? AllUsersStats : CurrentUserStats;
        public virtual bool AltSelectedStatsCollapsed => false;

        protected virtual void LaunchDeviceStatus() { }
        protected abstract void LaunchToolSearchVM(FilterInventoryPreActivateModes mode);
        public ICommand ShowInventoryCommand { get; }
        protected void ShowInventoryCommandExecute(FilterInventoryPreActivateModes mode)
        {
            Log.Write($"User input, mode: {mode}");
            // When no employee is logged in, NeedsVerifyOrConfirm is not handled here and falls
            // through to LaunchToolSearchVM like any other unlisted mode.
            if (mode == FilterInventoryPreActivateModes.NeedsVerifyOrConfirm && mInfo.IsEmployeeLoggedIn)
            {
                HandleOnDemandConfirmVerificationRequest();
            }
            else if (mode == FilterInventoryPreActivateModes.IssuedConsumables)
            {
                //Do nothing, consumables should always be filter allowed on minimal loaded
            }
            else if (mode == FilterInventoryPreActivateModes.ShowDeviceStatus)
            {
                LaunchDeviceStatus();
            }
            else
            {
                LaunchToolSearchVM(mode);
            }
        }

        protected virtual void LaunchConfirmVerifyWizard() { }
        protected abstract void HandleOnDemandConfirmVerificationRequest();
        
        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing stops the background handlers from touching this instance after it is
            // disposed.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdateEvent);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Unsubscribe(OnCultureUpdated);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Unsubscribe(OnStatusTypeUpdatedEvent);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdatedEvent);
        }

        protected override void BuildToolsList(int filteredLocationId)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolDisplayListVM_BuildToolsList, mInfo, () =>
            {
                List<T_TOOLDISPLAY> allTools;
                using (DbConnection dbe = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbe.Open();
                    // The cache is built from the open connection first, because
                    // GetAllToolDisplays uses it to produce each display.
                    mToolDisplayCache = new ToolDisplayCache(dbe, mInfo.UserDefinedFieldCache);
                    // A fresh cache matches the current settings, so the invalid flag is reset
                    // here.
                    mDisplayCacheInvalid = false;

                    //Needs to be executed on the PresentationDispatcher, which it is, but we need to trigger it manually
                    OnPropertyChanged(nameof(PrimaryHeader));
                    // Derived types decide which tools are loaded; the location id is passed
                    // through unchanged.
                    allTools = GetAllToolDisplays(dbe, mToolDisplayCache, mInfo.UserDefinedFieldCache, filteredLocationId);
                }
                // The list is replaced only after the using block, so the connection is already
                // closed when the collection changes.
                Tools.ClearAndAddRange(allTools);
            }, null);
        }

        protected abstract List<T_TOOLDISPLAY> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId);

        public int NumManagedOutTools => AllUsersStats.NumManagedOut;

        private bool mIsEmployeeLoggedIn;
        public bool IsEmployeeLoggedIn
        {
            // The getter always reads mInfo, so the backing field is used only to detect a change
            // and raise the notification.
            get => mInfo.IsEmployeeLoggedIn; //This depends on EmployeeAccessCache and IsMaintenanceModeActive
            set
            {
                if (mIsEmployeeLoggedIn != value)
                {
                    mIsEmployeeLoggedIn = value;
                    OnPropertyChanged(nameof(IsEmployeeLoggedIn));
                }
            }
        }

        /// <summary>
        /// With the default null, the candidates are counted for all users, not for the shown
        /// employee. Passing an id narrows the count.
        /// </summary>
        protected virtual int VerifyCountGet(int? employeeId = null)
        {
            IEnumerable<T_TOOLDISPLAY> allNeedsVerify = VerificationOnDemandCandidates(employeeId);
            return allNeedsVerify.Count();
        }
        protected abstract IEnumerable<T_TOOLDISPLAY> VerificationOnDemandCandidates(int? employeeId);
        /// <summary>
        /// Follows ShowCurrentUser, unlike VerifyCountGet's default of null.
        /// </summary>
        protected IEnumerable<T_TOOLDISPLAY> VerificationOnDemandCandidates() => VerificationOnDemandCandidates(GetShownEmployeeId());

        /////////////////////////////////////////////////////////////////
        #region Commands
        /////////////////////////////////////////////////////////////////

        private void ToggleCurrentUserAllUsersCommandExecute()
        {
            ShowCurrentUser = !ShowCurrentUser;
            // The view is refreshed on the UI thread so filters that read ShowCurrentUser are
            // applied again after the toggle.
            BaseThreadHelper.RefreshOnUIThread(ToolsView);
        }

        #endregion

        /////////////////////////////////////

        public void UpdateToolUpdatePause(bool isPaused)
        {
            List<int> pendingUpdates;
            lock (mToolUpdatePauseLockObject)
            {
                // Calling with the current state does nothing, so repeated pause or resume calls
                // neither reset nor resend the queue.
                if (mToolUpdatePaused != isPaused)
                {
                    mToolUpdatePaused = isPaused;
                    if (!isPaused && mToolUpdatesPending.Count > 0)
                    {
                        // Duplicates are dropped and a separate list is taken before clearing. For
                        // example, a queue of [5, 7, 5] becomes [5, 7] for the background task,
                        // and the shared list is left empty.
                        pendingUpdates = mToolUpdatesPending.Distinct().ToList();
                        mToolUpdatesPending.Clear();
                        //This will cause us to be not on the UI thread, but doing this work on the UI thread is definitely worse
                        //so just run it in the background
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => OnToolUpdateEvent(pendingUpdates));
                    }
                }
            }
        }

        /// <summary>
        /// Event-driven updates are never treated as manually forced.
        /// </summary>
        protected void OnToolUpdateEvent(List<int> updates) => OnToolUpdateEvent(updates, false);
        protected void OnMasterToolUpdateEvent((List<int> removed, List<int> updated) update)
        {
            // Only the updated ids are reloaded; the removed list is not read here.
            if (update.updated?.Count > 0)
            {
                //through some trickery the [] is 'removed' as the operator changed the mac id instead of the tool id for managed in/out tools
                OnToolUpdateEvent(update.updated);
            }
        }

        //Should be called on some background thread, should not be on UI
        protected void OnToolUpdateEvent(List<int> updates, bool updateWasManuallyForced)
        {
            lock (mToolUpdatePauseLockObject)
            {
                // While paused, the ids are only queued. UpdateToolUpdatePause sends them through
                // this method again when the pause ends.
                if (mToolUpdatePaused)
                {
                    mToolUpdatesPending.AddRange(updates);
                    return;
                }
            }

            // The pause lock is released before this lock is taken. Holding CollectionLock across
            // loading, replacing and Refresh makes concurrent update events apply one at a time.
            lock (CollectionLock)
            {
                using (DbConnection dbeInternal = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbeInternal.Open();
                    ToolUpdateHandler(dbeInternal, updates, updateWasManuallyForced);
                }
                // Refresh runs after the connection is disposed but still inside CollectionLock,
                // so the view sees the completed changes.
                Refresh();
            }
        }

        protected abstract void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced);
    }
}
