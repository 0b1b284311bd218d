/*
 * Runs the stored automations against pending event log entries and keeps per-compartment event
 * timestamps current. ProcessPendingEventLogs pulls event logs in batches. For each log it tests
 * every automation registered for the log's action with ConditionalEvaluator. It merges the
 * matching actions into one WcfToolChangeUpdate in ExecuteActionLists, and for compartment events
 * it records the event time in UpdateCompartmentEventEntry. The automation lookup, the
 * tool-to-master-tool map and the master-tool-to-category map each sit behind their own lock and
 * are reloaded or cleared when the event manager publishes update events. Per-event caches of
 * statuses, assignees and overdue maintenance are reset for every log and filled only when a
 * conditional asks for them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static Common.Log;
using static GuiShared.Events;

namespace GuiShared.Automations
{
    /// <summary>
    /// The main purposes of this class are to (1) watch EventLogs for relevant events and execute actions on them, and (2) to watch status and conditional changes to update compartment event times if such a thing is relevant
    /// </summary>
    public class AutomationEngine : IDisposable
    {
        #region Fields and Constructor
        readonly IDeviceInfoBase mInfo;
        readonly object mAutomationsLock = new object();
        /// <summary>
        /// Automations grouped by TriggerAction; indexing with an action that has no automations
        /// yields an empty sequence rather than throwing. The whole lookup is replaced under
        /// mAutomationsLock and is never changed in place.
        /// </summary>
        ILookup<LogActions, WcfAutomation> mAutomations;
        /// <summary>
        /// Set once from the location type; when true, AutomationsPresent stays true even with zero
        /// automations, so compartment event times are still processed.
        /// </summary>
        readonly bool mProcessCompartmentEventAutomations;
        /// <summary>
        /// The log being processed; ConditionalEvaluator and the three lazy cache properties read
        /// its ToolId, so it must be assigned before any of them run.
        /// </summary>
        WcfEventLog mCurrentEventLog;
        
        readonly object mToolIdToMasterToolIdDictionaryLock = new object();
        /// <summary>
        /// Maps every tool id to its master tool id; it is rebuilt in full from the database and
        /// never updated entry by entry.
        /// </summary>
        readonly Dictionary<int, int> mToolIdToMasterToolIdDictionary = new Dictionary<int, int>();

        readonly object mMasterToolToCategoryDictionaryLock = new object();
        /// <summary>
        /// Category ids per master tool id, filled on first request for each id and emptied on any
        /// category update.
        /// </summary>
        readonly Dictionary<int, List<int>> mMasterToolToCategoryDictionary = new Dictionary<int, List<int>>();

        /// <summary>
        /// Overdue maintenance rows for the current tool paired with their master maintenance; null
        /// means not yet loaded for the current log.
        /// </summary>
        List<(WcfToolMaintenance ToolMaintenance, WcfMasterMaintenance MasterMaintenance)> mToolMaintenanceOverdueCache;

        /// <summary>
        /// Status ids on the current tool; null until StatusIdCache is first read for the current
        /// log.
        /// </summary>
        List<int> mStatusIdCache;

        /// <summary>
        /// Employee ids assigned to the current tool; null until AssignedEmpIdCache is first read
        /// for the current log.
        /// </summary>
        List<int> mAssignedEmpIdCache;

        /// <summary>
        /// Loads the automations and the tool map before subscribing. The handlers run on
        /// background threads, which is why each shared map is guarded by its own lock.
        /// </summary>
        public AutomationEngine( IDeviceInfoBase info )
        {
            mInfo = info;
            mProcessCompartmentEventAutomations = info.DeviceLocation.LocationType.HasCompartments();
            LoadAutomations();

            mInfo.EventManager.GetEvent<Events.AutomationUpdateEvent>().Subscribe( LoadAutomation, ThreadOption.BackgroundThread, true );

            LoadToolIdToMasterToolIdDictionary();
            mInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Subscribe( OnMasterToolUpdateEvent, ThreadOption.BackgroundThread, true );
            mInfo.EventManager.GetEvent<Events.CategoryUpdateEvent>().Subscribe( OnCategoryUpdated, ThreadOption.BackgroundThread, true );
        }

        /// <summary>
        /// Only detaches the three event handlers; the in-memory maps stay as they are.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.AutomationUpdateEvent>().Unsubscribe( LoadAutomation );

            mInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Unsubscribe( OnMasterToolUpdateEvent );

            mInfo.EventManager.GetEvent<Events.CategoryUpdateEvent>().Unsubscribe( OnCategoryUpdated );
        }

        /// <summary>
        /// The database read happens while the lock is held, so a concurrent
        /// ProcessPendingEventLogs waits for the complete new lookup instead of seeing a partial
        /// one.
        /// </summary>
        private void LoadAutomations()
        {
            lock (mAutomationsLock)
            {
                List<WcfAutomation> automations = new List<WcfAutomation>();
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    automations = new WcfAutomationGetter(conn).GetAll();
                }

                AutomationsPresent = mProcessCompartmentEventAutomations || automations.Any(); //Performance speed UP!

                mAutomations = automations.ToLookup(a => a.TriggerAction);
            }
        }

        /// <summary>
        /// Applies a change to one automation without reloading the rest. Example: loaded ids 1, 2,
        /// 3 and an update for 2 that no longer exists in the database leaves 1 and 3; if 2 still
        /// exists, its fresh copy replaces the old one.
        /// </summary>
        private void LoadAutomation( int id )
        {
            lock (mAutomationsLock)
            {
                // Flattens the grouped lookup back into a plain list, falling back to an empty
                // list when no lookup exists.
                var automations = mAutomations?.SelectMany(a => a).ToList() ?? new List<WcfAutomation>();

                WcfAutomation automation = null;
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    automation = new WcfAutomationGetter(conn).GetByPrimaryKey(id);
                }

                // Removing before adding keeps an edited automation from appearing twice,
                // including when its TriggerAction changed and it now belongs to a different
                // group.
                automations.RemoveAll(auto => auto.Id == id);
                if (automation != null)
                    automations.Add(automation);

                AutomationsPresent = mProcessCompartmentEventAutomations || automations.Any(); //Performance speed UP!

                mAutomations = automations.ToLookup(a => a.TriggerAction);
            }
        }

        public bool AutomationsPresent { get; private set; }
        #endregion

        #region Dictionary/Cache Handling
        /// <summary>
        /// The lists of updated and deleted ids are ignored; any master tool change triggers a full
        /// rebuild.
        /// </summary>
        private void OnMasterToolUpdateEvent( (List<int> Updates, List<int> Deletions) update )
        {
            LoadToolIdToMasterToolIdDictionary();
        }

        /// <summary>
        /// The lock is held across the clear and the database read, so ConditionalEvaluator never
        /// looks up a master tool id in a half-filled map.
        /// </summary>
        private void LoadToolIdToMasterToolIdDictionary()
        {
            lock (mToolIdToMasterToolIdDictionaryLock)
            {
                mToolIdToMasterToolIdDictionary.Clear();
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    List<WcfTool> tools = new WcfToolGetter(conn).GetAll();
                    foreach (WcfTool tool in tools)
                        mToolIdToMasterToolIdDictionary.Add(tool.ID, tool.MasterToolID);
                }
            }
        }
        #endregion

        #region Worker
        /// <summary>
        /// Drains the automation queue batch by batch. The loop ends only when
        /// GetNextAutomationBatch returns an empty list, so each log must be marked complete in the
        /// finally block for later batches to move on. The null start value forces the first fetch.
        /// </summary>
        public void ProcessPendingEventLogs()
        {
            // With no automations and no compartment processing, pending logs are left untouched
            // and are not marked complete.
            if( !AutomationsPresent )
                return;
                
            //get all of the eventlogs that we didn't have time to get to
            List<WcfEventLog> eventLogs = null;
            while (eventLogs == null || eventLogs.Any())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    eventLogs = new EventLogDb(conn, false).GetNextAutomationBatch();
                }

                foreach (WcfEventLog eventLog in eventLogs)
                {
                    try
                    {
                        // Resetting the caches here keeps statuses, assignees or maintenance from
                        // the previous log from being reused for a different tool.
                        mCurrentEventLog = eventLog;
                        mStatusIdCache = null;
                        mAssignedEmpIdCache = null;
                        mToolMaintenanceOverdueCache = null;

                        List<AutomationAction> execs;
                        // The lock stays held while conditionals run, including any database
                        // queries made by the caches, so an automation reload waits until this
                        // log's evaluation ends.
                        lock( mAutomationsLock )
                            execs = mAutomations[eventLog.Action].Where( item => ConditionalEvaluator( item.AutomationConditional, eventLog ) )
                                                                .Select( item => item.AutomationAction )
                                                                .ToList();

                        // Nothing is written for the tool when no automation's conditional
                        // matched.
                        if ( execs.Any() )
                            ExecuteActionLists( mInfo, eventLog, execs );

                        //process the compartment event times towards the end, because it is the slower running process
                        //ex. Removal Event time ... to compare "previous event"
                        if ( mProcessCompartmentEventAutomations && eventLog.Action.IsCompartmentEvent() ) //assuming that only the compartment events are valid for this
                            UpdateCompartmentEventEntry( mInfo, eventLog );
                    }
                    catch ( Exception ex )
                    {
                        // The error is logged and the finally block still marks the log complete,
                        // so a log that keeps throwing is not fetched again.
                        Write( Common.Log.Type.Error, $"{eventLog.LogInfo()}: {ex}" );
                    }
                    finally
                    {
                        //need to remove it from pending list if we got everything we needed or the event wasn't eligible for automations in the first place
                        //if we got gotten an unexpected exception, also need to RDU the database so no existing picture of the processed/unprocessed items will be wrong
                        //avoid scenario where we would otherwise keep going around in circles on unprocessable events
                        using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();
                            new EventLogDb(conn, false).SetAutomationComplete(eventLog.ID);
                        }
                    }
                }
            }
        }
        #endregion

        #region Caches
        /// <summary>
        /// Loads every maintenance overdue as of local DateTime.Now and keeps those of the current
        /// tool. Each kept row is paired with its master maintenance through one primary-key query
        /// per row. The result is reused for the rest of the current log.
        /// </summary>
        public List<(WcfToolMaintenance ToolMaintenance, WcfMasterMaintenance MasterMaintenance)> ToolMaintenanceOverdueCache
        {
            get
            {
                if ( mToolMaintenanceOverdueCache == null )
                {
                    using( DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        var toolMaintenances = new WcfToolMaintenanceGetter(conn).FilterByOverdueMaintenances(DateTime.Now);
                        var masterMaintenanceGetter = new WcfMasterMaintenanceGetter(conn);
                        mToolMaintenanceOverdueCache
                            = toolMaintenances.Where(tm => tm.ToolId == mCurrentEventLog.ToolId.Value)
                                              .Select(tm => (tm, masterMaintenanceGetter.GetByPrimaryKey(tm.MasterMaintenanceId)))
                                              .ToList();
                    }
                }
                return mToolMaintenanceOverdueCache;
            }
        }

        /// <summary>
        /// A current log without a ToolId queries with -1.
        /// </summary>
        public List<int> StatusIdCache
        {
            get
            {
                if ( mStatusIdCache == null )
                {
                    using ( DbConnection conn = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
                    {
                        conn.Open();
                        mStatusIdCache = new WcfToolStatusGetter( conn ).FilterByToolId( mCurrentEventLog.ToolId.GetValueOrDefault(-1) ).Select( ts => ts.StatusID ).ToList();
                    }
                }

                return mStatusIdCache;
            }
        }

        /// <summary>
        /// Takes Id2 of each assignment row for the tool; a missing ToolId queries with -1.
        /// </summary>
        public List<int> AssignedEmpIdCache
        {
            get
            {
                if ( mAssignedEmpIdCache == null )
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        mAssignedEmpIdCache = new AssignedToolsGetter(conn).FilterByToolId( mCurrentEventLog.ToolId.GetValueOrDefault(-1) ).Select(te => te.Id2).ToList();
                    }
                }

                return mAssignedEmpIdCache;
            }
        }

        private void OnCategoryUpdated(int categoryId)
        {
            // The cache is keyed by master tool id, so any category change clears it whole.
            lock (mMasterToolToCategoryDictionaryLock)
                mMasterToolToCategoryDictionary.Clear();
        }

        /// <summary>
        /// Memoizes categories per master tool id. The query runs inside the lock, so two callers
        /// asking for the same uncached id do not both query and then both Add the same key.
        /// Callers receive the cached list instance itself.
        /// </summary>
        private List<int> GetCategoriesForMasterTool(int masterToolId)
        {
            lock (mMasterToolToCategoryDictionaryLock)
            {
                if (!mMasterToolToCategoryDictionary.TryGetValue(masterToolId, out var value))
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        value = new CategoryMasterToolsDb(conn).GetCategoriesForMasterTool(masterToolId);
                        mMasterToolToCategoryDictionary.Add(masterToolId, value);
                    }
                }

                return value;
            }
        }
        #endregion

        #region Automation Triggers
        /// <summary>
        /// Evaluates a conditional tree for one log. Every node is reset, and the leaf types are
        /// then set in order of cost: the event-data and master tool checks first, then the
        /// category and cache-backed checks that may hit the database. The root's IsTrue value is
        /// the result.
        /// </summary>
        private bool ConditionalEvaluator(AutomationConditional conditional, WcfEventLog eventLog)
        {
            if (eventLog.ToolId == null)
            {
                //I believe this is a data integrity issue. Adding this as a safe guard
                Write(Common.Log.Type.Error, $"Tool ID unexpectedly NULL ... Conditional will return FALSE: {eventLog.LogInfo()}");
                return false;
            }
            if (eventLog.ToolId < 100000)
            {
                //locals would hit the next possible check eventually .... may as well save it some work
                Write(Common.Log.Type.Debug, $"Local Tool ID detected ... Conditional will return FALSE: {eventLog.LogInfo()}");
                return false;
            }

            List<AutomationConditional> conditionals = conditional.GetFlattenedListOfConditionals();
            //set to null each time through (because maximal efficiency design may process the same conditional twice, so need to force re-processing the conditional)
            foreach (AutomationConditional item in conditionals)
                item.IsTrue = null;
            // Grouping by type lets each SetIsTrue call touch only its own entries; a type absent
            // from the tree gives an empty group and its check never runs.
            var conditionalTypeLookup = conditionals.ToLookup(c => c.ConditionalType);

            // True only when the log carries a DataIDIs of data type UserScanSources that is
            // listed. Example: values {4, 7} with DataIDIs 7 from UserScanSources gives true; the
            // same id with another data type gives false.
            SetIsTrue(AutomationConditionalType.StatusTypeIdIs, item =>
                                                            eventLog.DataIDIs.HasValue && eventLog.DataType == EventLogDataTypes.UserScanSources
                                                            && item.ValuesInt.Contains(eventLog.DataIDIs.Value));

            // Reads the current log, which ProcessPendingEventLogs has set to this same eventLog.
            // A tool id absent from the map throws KeyNotFoundException, which the caller's
            // handler logs.
            int masterToolId;
            lock (mToolIdToMasterToolIdDictionaryLock)
                masterToolId = mToolIdToMasterToolIdDictionary[mCurrentEventLog.ToolId.GetValueOrDefault(-1)];
            // True when the tool's master tool id is one of the listed values.
            SetIsTrue(AutomationConditionalType.MasterToolId, item =>
                                                            item.ValuesInt.Any(v => v == masterToolId));

            //the cheap checks already decided the outcome, so skip the database backed ones
            if (conditional.IsTrue.HasValue)
                return conditional.IsTrue.Value;

            // True when any category of the master tool is listed; the category query runs only if
            // a Category conditional exists.
            SetIsTrue(AutomationConditionalType.Category, item =>
                                                            GetCategoriesForMasterTool(masterToolId).Any(cId => item.ValuesInt.Contains(cId)));
            // NotAssignedToEmp is true when the tool has no assignees at all, or when any listed
            // employee is not among the assignees; an empty value list with assignees present
            // gives false.
            SetIsTrueIfAnyMissing(AutomationConditionalType.NotAssignedToEmp, () => AssignedEmpIdCache);
            // StatusTypeActive is false when the tool has no statuses; with statuses present, an
            // empty value list matches any status, otherwise one listed status must be present.
            SetIsTrueIfAnyPresent(AutomationConditionalType.StatusTypeActive, () => StatusIdCache);
            // Same rule as NotAssignedToEmp, applied to statuses. Example: statuses {2, 5} with
            // values {5, 9} gives true because 9 is absent; values {5} gives false; no statuses at
            // all gives true.
            SetIsTrueIfAnyMissing(AutomationConditionalType.StatusTypeInactive, () => StatusIdCache);
            // True when the tool has an overdue maintenance whose type is listed, or any overdue
            // maintenance when the list is empty. Types are made distinct before matching.
            SetIsTrueIfAnyPresent(AutomationConditionalType.MaintenanceTypeOverdue,
                                    () => ToolMaintenanceOverdueCache.Select( tm => tm.MasterMaintenance.MaintenanceTypeId )
                                                                    .Distinct()
                                                                    .ToList());

            return conditional.IsTrue.Value;

            // Overwrites IsTrue on every entry of the given type; types never passed here keep the
            // null set by the reset.
            void SetIsTrue(AutomationConditionalType conditionalType, Func<AutomationConditional, bool> isTrueFunction)
            {
                foreach (AutomationConditional entry in conditionalTypeLookup[conditionalType])
                    entry.IsTrue = isTrueFunction(entry);
            }

            // The cache arrives as a delegate, so its database query runs only when an entry of
            // this type exists. Repeated calls reuse the cached list.
            void SetIsTrueIfAnyPresent(AutomationConditionalType conditionalType, Func<List<int>> getCache)
            {
                SetIsTrue(conditionalType, item =>
                {
                    var cache = getCache();
                    if (!cache.Any())
                        return false;
                    bool hasValues = item.ValuesInt != null && item.ValuesInt.Count() > 0;
                    return !hasValues || item.ValuesInt.Any(value => cache.Contains(value));
                });
            }

            // Mirror of SetIsTrueIfAnyPresent for absence: no cached ids means true, and an empty
            // value list with cached ids present means false.
            void SetIsTrueIfAnyMissing(AutomationConditionalType conditionalType, Func<List<int>> getCache)
            {
                SetIsTrue(conditionalType, item =>
                {
                    var cache = getCache();
                    if (!cache.Any())
                        return true;
                    bool hasValues = item.ValuesInt != null && item.ValuesInt.Count() > 0;
                    return hasValues && item.ValuesInt.Any(value => !cache.Contains(value));
                });
            }
        }

        /// <summary>
        /// Uses a list of Automation Executors to build up a list of actions, and then executes those actions in a bulk fashion.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="eventLog"></param>
        /// <param name="automationExecutors"></param>
        private void ExecuteActionLists(IDeviceInfoBase info, WcfEventLog eventLog, List<AutomationAction> automationExecutors)
        {
            if( eventLog.ToolId == null )
            {
                Write(Common.Log.Type.Error, "ToolId unexpectedly NULL: " + eventLog.LogInfo());
                return;
            }

            // A single update for the log's tool collects the changes from every action type.
            var update = new WcfToolChangeUpdate( eventLog.ToolId.Value );

            //start by gathering up all the action items that have the relevant type ... then we will process them in bulk
            foreach( var actionGroup in automationExecutors.SelectMany( exec => exec.ActionList )
                                                          .GroupBy( a => a.ActionType, a => a ) )
            {
                //get a collection of all valuesInt across all the actionitems ... distinct it ... then add to the change object
                var actions = actionGroup.Key;
                // Union of values across every action of this type, with null lists treated as
                // empty. Example: {1, 2} and {2, 3} give [1, 2, 3].
                var values = actionGroup.SelectMany( a => a.ValuesInt ?? new List<int>(0) ).Distinct().ToArray();

                switch( actions )
                {
                    // Ignores the action values and assigns the employee recorded on the log.
                    case AutomationActionType.AssignToAffectedEmp:
                        if( eventLog.AffectedEmployeeId != null )
                            update.AssignedEmployeeAdds = new int[] { eventLog.AffectedEmployeeId.Value };
                        else
                            Write(Common.Log.Type.Error, "Affected Employee ID unexpectedly NULL: " + eventLog.LogInfo());
                        break;
                    case AutomationActionType.UnassignFromEmp:
                        // If any action in the group lists no employees, the removal list is an
                        // empty array and the employees listed by the other actions are not used.
                        if( actionGroup.Any( a => a.ValuesInt == null || a.ValuesInt.Count == 0 ) )
                            update.AssignedEmployeeRemoves = new int[0];
                        else
                            update.AssignedEmployeeRemoves = values;
                        break;
                    // Pairs each status id with the AdditionalInfo entry at the same index.
                    // Example: values {3, 8} with info {"a"} give (3, "a") and (8, null) plus a
                    // log line. A null AdditionalInfo gives null data for every id without
                    // logging.
                    case AutomationActionType.SetStatus:
                        var pairs = new List<(int id, string data)>();
                        foreach( var ai in actionGroup )
                        {
                            for( int i = 0; i < ai.ValuesInt.Count; i++ )
                            {
                                if ( ai.AdditionalInfo?.Count <= i )
                                {
                                    Write( $"Unexpected AdditionalInfo count: ValuesInt={string.Join( ",", ai.ValuesInt )}; AdditionalInfo={string.Join( ",", ai.AdditionalInfo )}" );
                                    pairs.Add( (ai.ValuesInt[i],null) );
                                }
                                else
                                {
                                    pairs.Add( (ai.ValuesInt[i], ai.AdditionalInfo?[i]) );
                                }
                            }
                        }
                        // Status ids repeated across actions collapse into one update that keeps
                        // the first non-null data. Example: (3, "a"), (3, null), (3, "b") give one
                        // update for 3 with "a", and the conflict is logged.
                        var bulkAddStatus = pairs.GroupBy( ai => ai.id, ai=>ai.data );

                        var list = new List<WcfToolStatusUpdate>();
                        foreach ( var group in bulkAddStatus )
                        {
                            if ( group.Count( aig=>aig!=null ) > 1 )
                            {
                                Write( $"Duplicate/conflicting AdditionalInfo: StatusId={string.Join( ",", group.Key )}; StatusData={string.Join( ",", group )}" );
                            }
                            list.Add( new WcfToolStatusUpdate( new WcfToolStatus(eventLog.ToolId.GetValueOrDefault(-1), group.Key, DateTime.UtcNow, null, null, group.FirstOrDefault(aig=>aig!=null))
                                                            , null
                                                            , StatusLogReasons.Normal
                                                            ) );
                        }
                        // SetStatus and ClearStatus both fill ToolStatusChanges, and either may
                        // run first, so the second appends instead of overwriting.
                        if( update.ToolStatusChanges != null )
                            update.ToolStatusChanges = update.ToolStatusChanges.Concat( list ).ToArray();
                        else
                            update.ToolStatusChanges = list.ToArray();
                        break;
                    case AutomationActionType.ClearStatus:
                        // One clearing status update per distinct listed status id, stamped with
                        // the current UTC time.
                        var bulkRemoveStatus = values.Select( sid => new WcfToolStatusUpdate( new WcfToolStatus( eventLog.ToolId.GetValueOrDefault(-1), sid, DateTime.UtcNow, (int?)null, null )
                                                                                                    , null
                                                                                                    , StatusLogReasons.Normal
                                                                                                    , clearing: true
                                                                                                    ) );
                        if( update.ToolStatusChanges != null )
                            update.ToolStatusChanges = update.ToolStatusChanges.Concat( bulkRemoveStatus ).ToArray();
                        else
                            update.ToolStatusChanges = bulkRemoveStatus.ToArray();
                        break;
                    // Resets only the tool's maintenances whose master maintenance type is listed.
                    // MaintenanceNow is applied to each before it is sent, and each row costs one
                    // master maintenance query.
                    case AutomationActionType.MaintenanceReset:
                        var maintenances = new List<WcfToolMaintenance>();
                        using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                        {
                            conn.Open();
                            var toolMaintenances = new WcfToolMaintenanceGetter(conn).FilterByToolId(eventLog.ToolId.Value);
                            var masterMaintenanceGetter = new WcfMasterMaintenanceGetter(conn);
                            foreach (var toolMaintenance in toolMaintenances)
                            {
                                var masterMaintenance = masterMaintenanceGetter.GetByPrimaryKey(toolMaintenance.MasterMaintenanceId);
                                if (values.Contains(masterMaintenance.MaintenanceTypeId))
                                {
                                    toolMaintenance.MaintenanceNow(masterMaintenance);
                                    maintenances.Add(toolMaintenance);
                                }
                            }
                        }

                        // When nothing matched, ToolMaintenanceChanges is left unset and only a
                        // log line is written.
                        if (maintenances.Any())
                            update.ToolMaintenanceChanges = maintenances.ToArray();
                        else
                            Write($"ToolID {eventLog.ToolId} doesn't have maintenance types {string.Join(",", values)}");
                        break;
                }
            }

            // Runs even when every action type left the update empty, for example a lone
            // AssignToAffectedEmp with no affected employee.
            new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate> { update }, info.DeviceLocation.Id, info.UserDefinedFieldCache ).Execute( -1, info.EventManager, info.DbConnectionString, true );
        }
        #endregion

        #region Update Compartment Dates

        /// <summary>
        /// Keeps one timestamp per (action, secondary id) pair in the compartment's event list. The
        /// compartment is found by tool id, or else by the log's drawer used as a compartment
        /// number at this device location; logs with neither are skipped.
        /// </summary>
        void UpdateCompartmentEventEntry(IDeviceInfoBase info, WcfEventLog eventLog)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();

                WcfCompartment compartment;
                if (!eventLog.ToolId.HasValue)
                {
                    if (eventLog.Drawer.HasValue)
                        compartment = new WcfCompartmentGetter(conn).GetByDeviceLocationAndCompartmentNumber(info.DeviceLocation.Id, eventLog.Drawer.Value);
                    else
                    {
                        Write(Common.Log.Type.Debug, $"Ignoring null tool id & drawer value for event {eventLog.LogInfo()}");
                        return;
                    }
                }
                else
                {
                    compartment = new WcfCompartmentGetter(conn).GetByToolId(eventLog.ToolId.Value);
                }
                if (compartment == null)
                {
                    Write(Common.Log.Type.Error, $"Expected compartment was null for event {eventLog.LogInfo()}");
                    return;
                }

                var compartmentId = compartment.ID;
                var secondaryID = eventLog.GetCompartmentEventSecondaryId();
                // The compartment event row shares the compartment's id; a missing row starts an
                // empty list, and the row is inserted at the end.
                var compartmentEvent = new WcfCompartmentEventGetter( conn ).GetByPrimaryKey(compartmentId);
                List<CompartmentEvent> eventData = compartmentEvent?.EventData?.Events;
                if (eventData == null)
                    eventData = new List<CompartmentEvent>();

                 // Entries match on both action and secondary id. Example: removals with secondary
                 // ids 1 and 2 keep two entries. A match is overwritten with this log's EventTime
                 // even if the stored time is later.
                 var data = eventData.FirstOrDefault(e=> e.EventAction == (int)eventLog.Action &&
                    e.SecondaryId == secondaryID);
                if (data == null)
                    eventData.Add(new CompartmentEvent() { EventAction = (int)eventLog.Action, SecondaryId = secondaryID, TimeStamp = eventLog.EventTime});
                else
                    data.TimeStamp = eventLog.EventTime;

                var update = new WcfCompartmentEvent(compartmentId, eventData);
                var compartmentEventDb = new CompartmentEventDb(conn);
                // Insert or update is chosen by whether the row existed when it was read above.
                if (compartmentEvent == null)
                    compartmentEventDb.Add(update);
                else
                    compartmentEventDb.Update(update);
            }
        }
        #endregion
    }
}
