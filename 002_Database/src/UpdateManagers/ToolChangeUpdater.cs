/*
 * Applies a batch of tool change requests to the database as one update manager. ManageUpdate
 * first loads each tool's stored state, then widens the batch with kit children and kit parents
 * that the changes touch, creates master and default tool records that new tools need, builds one
 * tool update per request and writes them all through a single ToolUpdater. UpdateCache wraps each
 * request with its loaded previous tool, the tool update built for it and a lazily resolved issue
 * behavior, and mUpdateCache is the shared list that every step reads and extends. The steps
 * depend on their order: previous tools must be loaded before kit handling and issue behavior
 * lookup, master and default ids must be set before tool updates are built, and new tool ids are
 * assigned before the post-id actions patch kit links. Afterwards compartment assignments are
 * applied, pending update rows are written for devices, and change events are gathered for
 * LogChanges to return.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    /// <summary>
    /// Validate checks the requests, ManageUpdate performs the whole batch, and LogChanges and
    /// ResultingPendingUpdates expose what ManageUpdate produced, so both hold results only after
    /// ManageUpdate has run.
    /// </summary>
    public class ToolChangeUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Working state for one request. Id follows ChangeUpdate.Id, so it changes when
        /// CreateToolUpdates gives a new tool its id, and GetById lookups on mUpdateCache rely on
        /// it.
        /// </summary>
        private class UpdateCache : I_IdObject
        {
            public UpdateCache(WcfToolChangeUpdate update, Action<WcfToolChangeUpdate> postIdAssignAction = null)
            {
                ChangeUpdate = update;
                // The action runs once CreateToolUpdates has settled this request's id;
                // AddNewChildrenToUpdateCache uses it to write a new child's id back into its
                // parent's kit link.
                PostIdAssignAction = postIdAssignAction;
            }

            public int Id => ChangeUpdate.Id;
            public WcfToolChangeUpdate ChangeUpdate { get; }
            public Action<WcfToolChangeUpdate> PostIdAssignAction { get; set; }

            /// <summary>
            /// PreviousTool stays null for a new tool, while IsPreviousToolValid still becomes
            /// true, so LoadPreviousTools can tell a loaded new tool apart from an entry not yet
            /// loaded.
            /// </summary>
            public WcfToolUpdate PreviousTool { get; private set; }
            public bool IsPreviousToolValid { get; private set; }

            public void PreviousToolSet(WcfToolUpdate previousTool)
            {
                PreviousTool = previousTool;
                IsPreviousToolValid = true;
            }

            /// <summary>
            /// Set by CreateToolUpdates; it stays null when a request is cancelled there, which
            /// keeps that request out of execution, status building and pending updates.
            /// </summary>
            public WcfToolUpdate ToolUpdate { get; set; }

            /// <summary>
            /// True only for requests that received a fresh local tool id; HandlePendingUpdates
            /// inserts their pending rows instead of updating existing ones.
            /// </summary>
            public bool NewLocalTool { get; set; }

            /// <summary>
            /// Filled on the first GetIssueBehavior call and then reused, so cache lists passed in
            /// later calls have no effect once a value is stored.
            /// </summary>
            private IssueBehavior? mIssueBehavior;

            /// <summary>
            /// Resolution order is the new tool's master info, then the master tool found by id,
            /// then the default tool found by id, then the master tool looked up by this tool's id.
            /// The lists are optional caches searched before the database. If no source gives a
            /// value, reading Value on the empty nullable throws InvalidOperationException.
            /// </summary>
            public IssueBehavior GetIssueBehavior(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, List<WcfMasterTool> masterTools = null, List<WcfDefaultTool> defaultTools = null)
            {
                if (!mIssueBehavior.HasValue)
                {
                    mIssueBehavior = ChangeUpdate.NewToolMasterInfo != null ? ChangeUpdate.NewToolMasterInfo.IssueBehavior : GetIssueBehaviorFromMasterTool(masterTools, dbConnection, udfCache) ?? GetIssueBehaviorFromDefaultTool(defaultTools, dbConnection) ?? new WcfMasterToolGetter(dbConnection, udfCache).GetByToolId(ChangeUpdate.Id)?.IssueBehavior;
                }
                return mIssueBehavior.Value;
            }

            private IssueBehavior? GetIssueBehaviorFromMasterTool(List<WcfMasterTool> itemCache, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
            {
                // Takes the first positive master id from the built update, the requested change
                // and the stored tool, so null, zero and -1 are skipped; for example {null, -1,
                // 12} yields 12.
                var masterToolId = new List<int?>() {ToolUpdate?.Tool?.MasterToolID, ChangeUpdate.ToolChange?.MasterToolID, PreviousTool?.Tool?.MasterToolID}.FirstOrDefault(id => id > 0);

                if (!masterToolId.HasValue)
                {
                    return null;
                }

                // The passed list is searched first and the database is queried only when the list
                // is null or lacks the id.
                var masterTool = itemCache?.GetById(masterToolId.Value) ?? new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(masterToolId.Value);
                if (masterTool == null)
                {
                    return null;
                }

                return masterTool.IssueBehavior;
            }

            private IssueBehavior? GetIssueBehaviorFromDefaultTool(List<WcfDefaultTool> itemCache, DbConnection dbConnection)
            {
                // Same search as for the master tool, using default tool ids from the built
                // update, the requested change and the stored tool in that order.
                var defaultToolId = new List<int?>() {ToolUpdate?.Tool?.DefaultToolID, ChangeUpdate.ToolChange?.DefaultToolID, PreviousTool?.Tool?.DefaultToolID}.FirstOrDefault(id => id > 0);

                if (!defaultToolId.HasValue)
                {
                    return null;
                }

                var defaultTool = itemCache?.GetById(defaultToolId.Value) ?? new WcfDefaultToolGetter(dbConnection).GetByPrimaryKey(defaultToolId.Value);
                if (defaultTool == null)
                {
                    return null;
                }

                return defaultTool.IssueBehavior;
            }
        }

        /// <summary>
        /// Grows during ManageUpdate: new kit children are inserted at the front, while affected
        /// kit parents and existing kit children are appended at the end.
        /// </summary>
        private readonly List<UpdateCache> mUpdateCache;
        /// <summary>
        /// Collects events from full returns, compartment changes and per-tool change logging;
        /// LogChanges hands back this same list.
        /// </summary>
        private readonly List<WcfEventLog> mEventLogs = new List<WcfEventLog>();
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Next free local tool id, set at the start of CreateToolUpdates and advanced both for new
        /// tools and for phantom tools.
        /// </summary>
        private int mNextToolId;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolChangeUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ToolChangeUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mUdfCache = userDefinedFieldCache;
            // Previous tools are not loaded here; ManageUpdate does that as its first step.
            mUpdateCache = updates.Select(u => new UpdateCache(u)).ToList();
            mEventLogInfo = eventLogInfo;
        }

        public string GetUpdateType() => nameof(ToolChangeUpdater);

        /// <summary>
        /// For example 0 requests give "(Empty)", 1 request gives that request's LogInfo, and 3
        /// give "Number of updates = 3".
        /// </summary>
        public string GetUpdateInfo() => mUpdateCache.Count == 0 ? "(Empty)" : mUpdateCache.Count == 1 ? mUpdateCache.First().ChangeUpdate.LogInfo() : $"Number of updates = {mUpdateCache.Count}";

        public string GetPreviousInfo()
        {
            if (mUpdateCache.Count > 1)
            {
                // Counts entries with a non-null previous tool, so new tools are left out; with 2
                // existing tools and 1 new one the text reads "2 / 3". Before previous tools are
                // loaded the count is 0.
                var changeCount = mUpdateCache.Count(u => !ReferenceEquals(u.PreviousTool, null));
                return $"Number of previous tools / updates = {changeCount} / {mUpdateCache.Count}";
            }

            // With one request, shows its stored tool's LogInfo, or "(Empty)" when it is new or
            // not yet loaded.
            return mUpdateCache.Count == 1 ? mUpdateCache.First().PreviousTool?.LogInfo() ?? "(Empty)" : "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Returns the events ManageUpdate collected; the list is empty if ManageUpdate has not
            // run.
            return mEventLogs;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Checks the change requests currently in mUpdateCache; the ToolUpdater built later in
            // ExecuteToolUpdates validates the derived tool updates again before writing.
            return WcfToolChangeUpdateValidator.Validate(mUpdateCache.Select(u => u.ChangeUpdate), logInfo.DbConnection, mUdfCache);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Created here because phantom tool handling during CreateToolUpdates and
            // HandlePendingUpdates both add to this list.
            ResultingPendingUpdates = new List<WcfPendingUpdate>();

            // Must come first: kit handling, issue behavior lookup and the update builders all
            // read PreviousTool.
            LoadPreviousTools(logInfo.DbConnection);

            // So that kits and non-kits can coexist on a sync-card, we must not propagate kit changes directly circularly upward from child to parent,
            // because a kit child might correspond with a non-kit tool and changes to the latter should not affect the other tools on the assy sync-card

            var kitCompleteUpdates = HandleParentChildSpecialFunctions(logInfo.DbConnection);
            // Runs after kit expansion, so children added there are checked as well; it also
            // primes every entry's issue behavior with the new master and default tools.
            var masterDefaultCreated = HandleMasterAndDefaultTools(logInfo.DbConnection);

            // One cached lookup is shared by full-return logging and the change logging at the
            // end.
            Func<int?, int?> parentLoggingIdGetter = (new LocationTreeDb(logInfo.DbConnection)).GetParentLocationLoggingForLocationId_CachedGetter();

            // Only requests that got a ToolUpdate are returned, so cancelled full returns drop out
            // here.
            var updatesToExecute = CreateToolUpdates(logInfo, parentLoggingIdGetter);

            // Statuses are built only after every ToolUpdate exists, because the kit checks read
            // the children's ToolUpdate issue records.
            AddUpdatedToolStatuses(logInfo.DbConnection, updatesToExecute);

            // Throws a validation exception before writing when the ToolUpdater rejects any
            // update.
            ExecuteToolUpdates(logInfo, updatesToExecute);

            // Runs after the tool updates so new tools already carry their final ids when
            // compartments are linked to them.
            HandleCompartmentUpdate(logInfo);

            // Master and default tool pending updates are inserted as new rows, while the kit
            // pending updates found at the start are applied as updates.
            HandlePendingUpdates(logInfo.DbConnection, updatesToExecute, masterDefaultCreated, kitCompleteUpdates);

            // One set of events per executed update, comparing the request with the stored tool
            // loaded at the start.
            mEventLogs.AddRange(updatesToExecute.SelectMany(ute => ToolChangeLogger.LogChanges(ute.ChangeUpdate, ute.PreviousTool, parentLoggingIdGetter, logInfo, mEventLogInfo, mUdfCache)));
        }

        /// <summary>
        /// Loads only entries not yet loaded, so the repeated calls made while the cache grows
        /// fetch just the newly added entries.
        /// </summary>
        private void LoadPreviousTools(DbConnection dbConnection)
        {
            var toolGetter = new WcfToolGetter(dbConnection);
            var toolMaintenanceGetter = new WcfToolMaintenanceGetter(dbConnection);
            var toolStatusGetter = new WcfToolStatusGetter(dbConnection);
            var issuedToolGetter = new IssuedToolDb(dbConnection);
            var kitToolGetter = new WcfToolsParentChildGetter(dbConnection);

            var prevToolsToLoad = mUpdateCache.Where(t => !t.IsPreviousToolValid).ToList();
            foreach (var u in prevToolsToLoad)
            {
                // Id -1 marks a request for a new tool that has no stored record.
                if (u.ChangeUpdate.Id == -1)
                {
                    u.PreviousToolSet(null);
                    continue;
                }

                int prevToolId = u.ChangeUpdate.Id;

                var previousTool = toolGetter.GetByPrimaryKey(prevToolId);
                // An existing id without a stored tool is reported as a corrupt object and aborts
                // the whole batch.
                if (previousTool == null)
                {
                    var validationErrors = new List<ValidationError>()
                    {
                        new ValidationError(u.Id, ValidationErrorTypes.ObjectCorruptError, FieldTypes.ToolId, String.Empty, null)
                    };
                    throw new ToolControlValidationException(ConditionLocations.ToolControlSystem, validationErrors);
                }

                // Snapshot of the stored tool, its maintenances, statuses, issue record and kit
                // links, used for comparisons and as the fallback for fields a request leaves
                // null.
                u.PreviousToolSet(new WcfToolUpdate
                {
                    ToolID = prevToolId,
                    Tool = previousTool,
                    QuantityUpdate = previousTool.Quantity,
                    PocketIdUpdate = previousTool.PocketID,
                    ToolMaintenances = toolMaintenanceGetter.FilterByToolId(prevToolId).ToArray(),
                    ToolStatuses = toolStatusGetter.FilterByToolId(prevToolId).ToArray(),
                    UpdateIssuedTool = true,
                    IssuedTool = issuedToolGetter.GetById(prevToolId),
                    KitTools = kitToolGetter.FilterByParentId(prevToolId).ToArray()
                });
            }
        }

        /// <summary>
        /// The pending updates are taken from the batch as submitted, before new children, affected
        /// parents and kit children are added to it.
        /// </summary>
        private List<WcfPendingUpdate> HandleParentChildSpecialFunctions(DbConnection dbConnection)
        {
            var parentChilds = new WcfToolsParentChildGetter(dbConnection).GetAll();

            var retVal = GetAffectedKitPendingUpdates(parentChilds); // Determine pending updates prior to processing updates because the total effect of the batch is important to know, not the intermediate effects

            AddNewChildrenToUpdateCache(dbConnection, mUpdateCache);
            CheckForKitChildChangesThatAffectParent(dbConnection, parentChilds);
            AddChildrenToUpdateCacheWithParentUpdates(dbConnection);

            return retVal;
        }

        private List<WcfPendingUpdate> GetAffectedKitPendingUpdates(List<WcfToolsParentChild> parentChilds)
        {
            // One timestamp is shared by all kit pending updates of the batch.
            var timeUpdate = DateTime.UtcNow;

            var changeUpdatesWithKits = mUpdateCache
                                       .Where(uc => uc.ChangeUpdate?.KitTools != null)
                                       .ToList();

            // Collects the child ids of all submitted kit links plus the ids of the requests
            // carrying them, drops null and non-positive ids, expands each into its family through
            // GetFamily, and emits one KitToolChange pending update per distinct parent id. For
            // example, request 7 with links to children 8 and null gives ids 8 and 7.
            return changeUpdatesWithKits.SelectMany(uc => uc.ChangeUpdate.KitTools.Select(tpc => tpc.ChildId))
                                        .Concat(changeUpdatesWithKits.Select(ak => ak.Id).Cast<int?>())
                                        .Where(id => id > 0)
                                        .Distinct()
                                        .SelectMany(id => parentChilds.GetFamily(id.Value))
                                        .Select(tpc => tpc.ParentId)
                                        .Distinct()
                                        .Select(id => new WcfPendingUpdate(PendingUpdateTypes.KitToolChange, id, mEventLogInfo.DeviceLocationId, timeUpdate))
                                        .ToList();
        }

        /// <summary>
        /// Creates cache entries for kit links whose child does not exist yet; it recurses because
        /// a new child may carry kit links of its own.
        /// </summary>
        private void AddNewChildrenToUpdateCache(DbConnection dbConnection, List<UpdateCache> updateCaches)
        {
            foreach (var uc in updateCaches.Where(u => u.ChangeUpdate.KitTools?.Any(kt => kt.ChildId == null) == true).ToList())
            {
                // Falls back to the stored tool's locations when the parent's request has no tool
                // change, which needs the parent to be an existing tool.
                var deviceLocationId = uc.ChangeUpdate.ToolChange?.DeviceLocationID ?? uc.PreviousTool.Tool.DeviceLocationID;
                var homeLocationId = uc.ChangeUpdate.ToolChange?.HomeLocationID ?? uc.PreviousTool.Tool.HomeLocationID;
                foreach (var kt in uc.ChangeUpdate.KitTools.Where(kt => kt.ChildId == null).ToList())
                {
                    UpdateCache ucKitItem;

                    if (kt.NewChildTool == null)
                    {
                        // When no full child tool is supplied, a minimal new tool is built from
                        // the link's master id and the parent's locations.
                        ucKitItem = new UpdateCache(new WcfToolChangeUpdate(-1, new WcfTool(kt.ChildMasterId.Value, -1, deviceLocationId, homeLocationId)));

                        // Non-durable kit children start with a quantity of 0; durable ones keep
                        // the quantity set by the WcfTool constructor.
                        if (!IssueBehaviorHelper.IsDurable(ucKitItem.GetIssueBehavior(dbConnection, mUdfCache)))
                        {
                            ucKitItem.ChangeUpdate.ToolChange.Quantity = 0;
                        }
                    }
                    else
                    {
                        ucKitItem = new UpdateCache(kt.NewChildTool);
                    }

                    // The closure keeps this link, so once CreateToolUpdates gives the child its
                    // id, the parent's kit link gets the same ChildId.
                    ucKitItem.PostIdAssignAction = u => kt.ChildId = u.ToolChange.ID;
                    // Inserting at the front puts each new child ahead of its parent in
                    // mUpdateCache, and a grandchild added by the recursive call ahead of both, so
                    // CreateToolUpdates numbers children first.
                    mUpdateCache.Insert(0, ucKitItem);

                    AddNewChildrenToUpdateCache(dbConnection, new List<UpdateCache>() {ucKitItem});
                }
            }
        }

        private void CheckForKitChildChangesThatAffectParent(DbConnection dbConnection, List<WcfToolsParentChild> parentChilds)
        {
            // A request counts as a child change when it changes an issue or quantity, or its tool
            // change differs from the stored tool in quantity or deactivation; for a new tool
            // PreviousTool is null, so any tool change counts.
            var kitChildUpdates = mUpdateCache
                                 .Where(uc => uc.ChangeUpdate.IssuedToolChange != null || uc.ChangeUpdate.QuantityChange != null || (uc.ChangeUpdate.ToolChange != null && (uc.ChangeUpdate.ToolChange.Quantity != uc.PreviousTool?.Tool.Quantity || uc.ChangeUpdate.ToolChange.Deactivated != uc.PreviousTool?.Tool.Deactivated)))
                                 .ToList();

            if (kitChildUpdates.Count == 0)
            {
                return;
            }

            // Parent links are looked up by each changed tool's id; parents already in the batch
            // are skipped and each remaining parent is added once.
            var parentIdsToAdd = kitChildUpdates
                                .Select(uc => parentChilds.GetById(uc.Id))
                                .Where(pc => pc != null && mUpdateCache.GetById(pc.ParentId) == null)
                                .Select(pc => pc.ParentId)
                                .Distinct()
                                .ToList();

            foreach (var id in parentIdsToAdd)
            {
                // The parent joins as an id-only request so its kit statuses are recomputed; its
                // previous tool is loaded just below.
                mUpdateCache.Add(new UpdateCache(new WcfToolChangeUpdate(id)));
            }

            if (parentIdsToAdd.Count > 0)
            {
                LoadPreviousTools(dbConnection);
            }
        }

        /// <summary>
        /// Walks kits level by level: every child of a kit gets the kit's home location, and
        /// children that are kits themselves form the next level. LoadPreviousTools runs between
        /// levels because children appended here need their PreviousTool before the next level
        /// reads it.
        /// </summary>
        private void AddChildrenToUpdateCacheWithParentUpdates(DbConnection dbConnection)
        {
            var toolGetter = new WcfToolGetter(dbConnection);

            var parentToolsQueue = new Queue<UpdateCache>(mUpdateCache.Where(uc => uc.GetIssueBehavior(dbConnection, mUdfCache) == IssueBehavior.Kit));
            var nextParentQueue = new List<UpdateCache>();
            while (parentToolsQueue.Count > 0)
            {
                var ptuc = parentToolsQueue.Dequeue();
                // The kit's home location comes from its tool change, else from the stored tool.
                var homeLocationId = ptuc.ChangeUpdate.ToolChange?.HomeLocationID ?? ptuc.PreviousTool.Tool.HomeLocationID;

                // Requested kit links win over stored ones; a kit with neither has no children to
                // walk.
                foreach (var kt in ptuc.ChangeUpdate.KitTools ?? ptuc.PreviousTool?.KitTools ?? new WcfToolsParentChild[0])
                {
                    if (kt.ChildId > 0)
                    {
                        var ucKitItem = mUpdateCache.GetById(kt.ChildId.Value);

                        if (ucKitItem != null)
                        {
                            if (ucKitItem.ChangeUpdate.ToolChange != null)
                            {
                                if (ucKitItem.ChangeUpdate.ToolChange.HomeLocationID == homeLocationId)
                                {
                                    // The child already shares the kit's home location, so nothing
                                    // changes and it is not queued as a parent.
                                    ucKitItem = null;
                                }
                                else
                                {
                                    // The child's own tool change is kept and only its home
                                    // location is overwritten.
                                    ucKitItem.ChangeUpdate.ToolChange.HomeLocationID = homeLocationId;
                                }
                            }
                            else if (ucKitItem.PreviousTool.Tool.HomeLocationID == homeLocationId)
                            {
                                ucKitItem = null;
                            }
                            else
                            {
                                // A copy of the stored tool with just the home location changed
                                // turns an unchanged child into a tool change.
                                ucKitItem.ChangeUpdate.ToolChange = new WcfTool(ucKitItem.PreviousTool.Tool) {HomeLocationID = homeLocationId};
                            }
                        }
                        else
                        {
                            // A child outside the batch is loaded and added; when its home
                            // location already matches, it joins with no tool change.
                            var childTool = toolGetter.GetByPrimaryKey(kt.ChildId.Value);
                            if (childTool.HomeLocationID == homeLocationId)
                            {
                                childTool = null;
                            }
                            else
                            {
                                childTool.HomeLocationID = homeLocationId;
                            }

                            // Every walked child ends up in the batch, which gives
                            // GetUpdatedKitToolStatuses an entry for each child.
                            ucKitItem = new UpdateCache(new WcfToolChangeUpdate(kt.ChildId.Value, childTool));

                            mUpdateCache.Add(ucKitItem);
                        }

                        // Kit children are held for the next level; the Contains check stops a kit
                        // still waiting in the current level from being queued again.
                        if (ucKitItem?.GetIssueBehavior(dbConnection, mUdfCache) == IssueBehavior.Kit && !parentToolsQueue.Contains(ucKitItem))
                        {
                            nextParentQueue.Add(ucKitItem);
                        }
                    }
                }

                // The current level is done, so the queued children's previous tools are loaded
                // before they are walked.
                if (parentToolsQueue.Count == 0)
                {
                    LoadPreviousTools(dbConnection);

                    nextParentQueue.ForEach(ptrc => parentToolsQueue.Enqueue(ptrc));
                    nextParentQueue.Clear();
                }
            }
        }

        /// <summary>
        /// Gives new tools (tool id -1) their master and default ids. With a master but no default,
        /// a default with the same part number and issue behavior is reused or created; with a
        /// default but no master, the default's master is copied; with neither, a default matching
        /// the new master info is reused, or a master and a default are created. Requests with both
        /// ids set are left alone.
        /// </summary>
        private List<WcfPendingUpdate> HandleMasterAndDefaultTools(DbConnection dbConnection)
        {
            var pendingUpdateDb = new PendingUpdateDb(dbConnection);
            var defaultToolDb = new DefaultToolDb(dbConnection, false);
            var defaultTools = new WcfDefaultToolGetter(dbConnection).GetAll();
            // Next local default id is one past the larger of the highest pending local id and the
            // highest existing id below LOCAL_RESERVED_ID_LIMIT; for example pending 40 and
            // existing local ids {3, 41} give 42.
            var nextDefaultId = 1 + Math.Max(pendingUpdateDb.GetMaxLocalId(PendingUpdateTypes.DefaultTool), defaultTools.Select(dt => dt.Id).Where(id => id < TableCreation.LOCAL_RESERVED_ID_LIMIT).DefaultIfEmpty(0).Max());
            var defaultToolsToAdd = new List<WcfDefaultTool>();

            var masterToolDb = new MasterToolDb(dbConnection, false, mUdfCache);
            var masterTools = new WcfMasterToolGetter(dbConnection, mUdfCache).GetAll();
            var nextMasterId = 1 + Math.Max(pendingUpdateDb.GetMaxLocalId(PendingUpdateTypes.MasterTool), masterTools.Select(mt => mt.Id).Where(id => id < TableCreation.LOCAL_RESERVED_ID_LIMIT).DefaultIfEmpty(0).Max());
            var masterToolsToAdd = new List<WcfMasterTool>();

            var pendingUpdates = new List<WcfPendingUpdate>();

            foreach (var updateCache in mUpdateCache)
            {
                var update = updateCache.ChangeUpdate;
                // Only new tool changes are handled; a null ToolChange is skipped too, since null
                // is not equal to -1.
                if (update.ToolChange?.ID != -1)
                {
                    continue;
                }

                if (update.ToolChange.MasterToolID != -1 && update.ToolChange.DefaultToolID == -1)
                {
                    var masterTool = masterTools.GetById(update.ToolChange.MasterToolID);

                    var defaultTool = defaultTools.GetByPartNumberIssueBehavior(masterTool.PartNumber, masterTool.IssueBehavior);
                    if (defaultTool != null)
                    {
                        update.ToolChange.DefaultToolID = defaultTool.Id;
                        continue;
                    }

                    defaultTool = new WcfDefaultTool(nextDefaultId++, masterTool.PartNumber, masterTool.Description, masterTool.Id, masterTool.IssueBehavior);

                    defaultToolsToAdd.Add(defaultTool);
                    // Adding the new default to the in-memory list lets later requests in the same
                    // batch reuse it instead of creating another.
                    defaultTools.Add(defaultTool);

                    update.ToolChange.DefaultToolID = defaultTool.Id;

                    // Only a created default tool gets a pending update, at the new tool's device
                    // location; created master tools get none.
                    pendingUpdates.Add(new WcfPendingUpdate {UpdateId = defaultTool.Id, TimeUpdated = DateTime.UtcNow, LocationId = update.ToolChange.DeviceLocationID, UpdateType = PendingUpdateTypes.DefaultTool});
                }
                else if (update.ToolChange.MasterToolID == -1 && update.ToolChange.DefaultToolID != -1)
                {
                    var defaultTool = defaultTools.GetById(update.ToolChange.DefaultToolID);

                    update.ToolChange.MasterToolID = defaultTool.MasterIdDefault;
                }
                else if (update.ToolChange.MasterToolID == -1 && update.ToolChange.DefaultToolID == -1)
                {
                    var defaultTool = defaultTools.GetByPartNumberIssueBehavior(update.NewToolMasterInfo.PartNumber, update.NewToolMasterInfo.IssueBehavior);
                    if (defaultTool != null)
                    {
                        update.ToolChange.DefaultToolID = defaultTool.Id;
                        update.ToolChange.MasterToolID = defaultTool.MasterIdDefault;
                        continue;
                    }

                    var masterTool = new WcfMasterTool
                    {
                        Id = nextMasterId++,
                        PartNumber = update.NewToolMasterInfo.PartNumber,
                        Description = update.NewToolMasterInfo.Description,
                        IssueBehavior = update.NewToolMasterInfo.IssueBehavior,
                        IssueUnit = update.NewToolMasterInfo.UnitsId
                    };
                    masterToolsToAdd.Add(masterTool);
                    masterTools.Add(masterTool);

                    update.ToolChange.MasterToolID = masterTool.Id;

                    defaultTool = new WcfDefaultTool(nextDefaultId++, masterTool.PartNumber, masterTool.Description, masterTool.Id, masterTool.IssueBehavior);

                    defaultToolsToAdd.Add(defaultTool);
                    defaultTools.Add(defaultTool);

                    update.ToolChange.DefaultToolID = defaultTool.Id;

                    pendingUpdates.Add(new WcfPendingUpdate {UpdateId = defaultTool.Id, TimeUpdated = DateTime.UtcNow, LocationId = update.ToolChange.DeviceLocationID, UpdateType = PendingUpdateTypes.DefaultTool});
                }
            }

            // Checked after all ids are assigned and before anything is written; because each
            // counter is one past its last id, assigning an id equal to the limit already fails.
            if (nextDefaultId > TableCreation.LOCAL_RESERVED_ID_LIMIT || nextMasterId > TableCreation.LOCAL_RESERVED_ID_LIMIT)
            {
                var validationErrors = new List<ValidationError>()
                {
                    new ValidationError(-1, ValidationErrorTypes.MaximumValue, FieldTypes.Unknown, String.Empty, $"Maximum new id > {TableCreation.LOCAL_RESERVED_ID_LIMIT}")
                };
                throw new ToolControlValidationException(ConditionLocations.ToolChangeUpdater, validationErrors);
            }

            if (masterToolsToAdd.Count > 0)
            {
                // Masters are written before the defaults that reference them.
                masterToolDb.Add(masterToolsToAdd);
            }

            if (defaultToolsToAdd.Count > 0)
            {
                defaultToolDb.Add(defaultToolsToAdd);
            }

            // Primes each entry's issue behavior with lists that already hold the new master and
            // default tools, so later calls need no query for them.
            mUpdateCache.ForEach(uc => uc.GetIssueBehavior(dbConnection, mUdfCache, masterTools, defaultTools));

            return pendingUpdates;
        }

        /// <summary>
        /// Builds one WcfToolUpdate per request: existing tools get merged maintenances, assigned
        /// employees and issue records, while new tools get consecutive local ids.
        /// </summary>
        private List<UpdateCache> CreateToolUpdates(LogInfo logInfo, Func<int?, int?> parentLoggingIdGetter)
        {
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            // The first new id is the larger of the next free local tool id and one past the
            // highest pending local tool id.
            mNextToolId = Math.Max(new WcfToolGetter(logInfo.DbConnection).GetNextAvailableLocalId(), pendingUpdateDb.GetMaxLocalToolId() + 1);

            foreach (var _uc in mUpdateCache)
            {
                var update = _uc.ChangeUpdate;

                try
                {
                    var previousTool = _uc.PreviousTool;
                    List<WcfToolMaintenance> updatedToolMaintenances = null;
                    List<int> assignedToolInfo = null;
                    WcfIssuedTool issuedTool = null;

                    if (previousTool != null)
                    {
                        updatedToolMaintenances = GetUpdatedToolMaintenances(update, previousTool);
                        assignedToolInfo = GetUpdatedAssignedToolInfo(update, logInfo.DbConnection);
                        // A full return of a returnable consumable is handled entirely inside this
                        // call and cancels the request's own update.
                        issuedTool = GetUpdatedToolIssue(logInfo, _uc, parentLoggingIdGetter, out var cancelUpdate);

                        if (cancelUpdate)
                        {
                            // The finally block below still runs, so the post-id action fires
                            // while ToolUpdate stays null.
                            continue;
                        }

                        // The pocket only changes through PocketIdUpdate; otherwise the stored
                        // pocket replaces whatever the tool change holds.
                        if (update.ToolChange != null && update.PocketIdUpdate == null && previousTool.Tool.PocketID != update.ToolChange.PocketID)
                        {
                            update.ToolChange.PocketID = previousTool.Tool.PocketID;
                        }

                        // Issuing a non-durable item lowers stock when no explicit change is
                        // given: issuing 5 sets QuantityChange to -5.
                        if (update.QuantityChange == null && update.IssuedToolChange != null && !IssueBehaviorHelper.IsDurable(update.IssuedToolChange.IssuedTool.IssueBehavior))
                        {
                            var quantityToIssue = update.IssuedToolChange.QuantityToIssue;
                            if (quantityToIssue > 0)
                            {
                                update.QuantityChange = -quantityToIssue;
                            }
                        }
                    }
                    else
                    {
                        // New tools take consecutive ids from mNextToolId. The tool change must be
                        // present here.
                        update.Id = mNextToolId;
                        update.ToolChange.ID = update.Id;
                        _uc.NewLocalTool = true;
                        ++mNextToolId;
                    }

                    // QuantityUpdate is the stored quantity plus the change, for example 10 + (-5)
                    // = 5; it stays null without a change.
                    _uc.ToolUpdate = new WcfToolUpdate
                    {
                        ToolID = update.Id, 
                        Tool = update.ToolChange, 
                        ToolMaintenances = updatedToolMaintenances?.ToArray(), 
                        UpdateIssuedTool = update.IssuedToolChange != null, 
                        IssuedTool = issuedTool,
                        QuantityUpdate = update.QuantityChange == null ? (decimal?)null : (previousTool.Tool.Quantity + update.QuantityChange),
                        PocketIdUpdate = update.PocketIdUpdate,
                        KitTools = update.KitTools,
                        AssignedEmployeeIds = assignedToolInfo?.ToArray()
                    };
                }
                finally
                {
                    // In a finally block, so kit links receive the child id for cancelled requests
                    // too, and also before an exception leaves the loop.
                    _uc.PostIdAssignAction?.Invoke(_uc.ChangeUpdate);
                }
            }

            // Phantom tools draw from the same counter, so the limit is checked only after the
            // whole loop.
            if (mNextToolId > TableCreation.LOCAL_RESERVED_ID_LIMIT)
            {
                var validationErrors = new List<ValidationError>()
                {
                    new ValidationError(-1, ValidationErrorTypes.MaximumValue, FieldTypes.Unknown, String.Empty, $"maximum new toolId > {TableCreation.LOCAL_RESERVED_ID_LIMIT}")
                };
                throw new ToolControlValidationException(ConditionLocations.ToolChangeUpdater, validationErrors);
            }

            // Requests cancelled above have no ToolUpdate and are left out.
            return mUpdateCache.Where(uc => uc.ToolUpdate != null).ToList();
        }

        /// <summary>
        /// Returns null when nothing needs sending; otherwise the stored maintenances with
        /// requested entries replacing those of the same MasterMaintenanceId.
        /// </summary>
        private List<WcfToolMaintenance> GetUpdatedToolMaintenances(WcfToolChangeUpdate update, WcfToolUpdate previousTool)
        {
            var forceMaintenanceEvent = update.ToolMaintenanceChanges.Count() > 0;
            var retVal = new List<WcfToolMaintenance>();

            if (previousTool.ToolMaintenances != null)
            {
                retVal.AddRange(previousTool.ToolMaintenances);
            }

            // Returning a durable item raises every non-null issue count by one, in both the
            // stored and the requested maintenances; for example 4 becomes 5.
            if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0 && IssueBehaviorHelper.IsDurable(update.IssuedToolChange.IssuedTool.IssueBehavior))
            {
                // Increment those issue counts that have non null issue counts

                foreach (var tm in retVal.Where(pm => pm.Issues != null).Union(update.ToolMaintenanceChanges.Where(tm => tm.Issues != null)).ToList())
                {
                    tm.Issues = tm.Issues + 1u;
                    forceMaintenanceEvent = true;
                }
            }

            if (forceMaintenanceEvent)
            {
                update.ForceMaintenanceUpdateEvent = true;
                // Requested maintenances replace stored ones with the same MasterMaintenanceId,
                // and the others are kept.
                retVal.RemoveAll(m => update.ToolMaintenanceChanges.Any(tm => tm.MasterMaintenanceId == m.MasterMaintenanceId));
                retVal.AddRange(update.ToolMaintenanceChanges);
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Decides the issue record to write. Without a stored issue, a returnable consumable's net
        /// quantity goes to a phantom tool, a consumable gets no record, and other behaviors record
        /// the net quantity. With a stored issue, a partial return records what remains, and a full
        /// return of a returnable consumable logs the return, deactivates the phantom tool and
        /// cancels the update.
        /// </summary>
        private WcfIssuedTool GetUpdatedToolIssue(LogInfo logInfo, UpdateCache updateCache, Func<int?, int?> parentLoggingIdGetter, out bool cancelUpdate)
        {
            var update = updateCache.ChangeUpdate;
            var previousTool = updateCache.PreviousTool;

            cancelUpdate = false;
            if (update.IssuedToolChange != null)
            {
                var issueBehavior = updateCache.GetIssueBehavior(logInfo.DbConnection, mUdfCache);
                if (previousTool.IssuedTool == null)
                {
                    if (update.IssuedToolChange.QuantityToIssue > 0)
                    {
                        if (issueBehavior == IssueBehavior.ReturnableConsumable)
                        {
                            // Net issued quantity, for example issue 3 and return 1 gives 2; when
                            // positive it goes to a new phantom tool and this tool gets no issue
                            // record.
                            update.IssuedToolChange.IssuedTool.Quantity = update.IssuedToolChange.QuantityToIssue - update.IssuedToolChange.QuantityToReturn;
                            if (update.IssuedToolChange.IssuedTool.Quantity > 0)
                            {
                                CreatePhantomToolPair(previousTool, update.IssuedToolChange.IssuedTool, logInfo);
                            }

                            return null;
                        }

                        // Consumables get no issue record; other behaviors record a positive net
                        // quantity and otherwise none.
                        if (issueBehavior != IssueBehavior.Consumable)
                        {
                            update.IssuedToolChange.IssuedTool.Quantity = update.IssuedToolChange.QuantityToIssue - update.IssuedToolChange.QuantityToReturn; // Expect this value to be positive
                            if (update.IssuedToolChange.IssuedTool.Quantity > 0)
                            {
                                return update.IssuedToolChange.IssuedTool;
                            }
                        }
                    }

                    return null;
                }

                // Returning more than is issued aborts the batch with an exception.
                if (previousTool.IssuedTool.Quantity < update.IssuedToolChange.QuantityToReturn)
                {
                    throw new ArgumentOutOfRangeException("Cannot return more than is issued");
                }

                if (previousTool.IssuedTool.Quantity != update.IssuedToolChange.QuantityToReturn)
                {
                    if (update.IssuedToolChange.QuantityToReturn > 0)
                    {
                        // A partial return leaves the rest issued, for example 5 issued and 2
                        // returned leaves 3; with nothing returned, the request's own issue record
                        // is used as given.
                        update.IssuedToolChange.IssuedTool.Quantity = previousTool.IssuedTool.Quantity - update.IssuedToolChange.QuantityToReturn;
                    }

                    return update.IssuedToolChange.IssuedTool;
                }

                // Expect issue to be completely returned. Must process possible phantom issue removal and logging

                if (issueBehavior == IssueBehavior.ReturnableConsumable)
                {
                    // Builds a return event from the stored issue record, with the source location
                    // taken from the home location of the tool the record names.
                    var issuedToolPrevious = previousTool.IssuedTool;
                    var sourceLocationId = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(issuedToolPrevious.ToolId).HomeLocationID;
                    var sourceLocationGenericsId = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(sourceLocationId);
                    var phantomIssuedTool = new WcfIssuedTool
                    {
                        EmployeeId = previousTool.IssuedTool.EmployeeId,
                        ToolId = previousTool.IssuedTool.LoggingToolId,
                        LocationId = previousTool.IssuedTool.LocationId,
                        GenericId = previousTool.IssuedTool.GenericId,
                        WorkOrder = previousTool.IssuedTool.WorkOrder
                    };
                    // The full stored issued quantity is logged as both values of the return.
                    mEventLogs.Add(ToolControlSystem.EventLog.DbChange.IssuedToolLogBuilder.Returned(logInfo.LogTime, logInfo.EmployeeId, phantomIssuedTool, sourceLocationId, sourceLocationGenericsId, parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId), issuedToolPrevious.Quantity, issuedToolPrevious.Quantity, mEventLogInfo?.SessionID,mEventLogInfo.DeviceLocationId,false));

                    DestroyPhantomToolPair(previousTool.IssuedTool, previousTool.Tool.DeviceLocationID, logInfo);
                    // Tells CreateToolUpdates to skip this request; other issue behaviors return
                    // null here without cancelling.
                    cancelUpdate = true;
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a zero-quantity tool that copies the parent's master, default, locations, user
        /// fields and serial number and carries the issue record; it is written at once through its
        /// own ToolUpdater and a Tool pending update is stored for the device.
        /// </summary>
        private void CreatePhantomToolPair(WcfToolUpdate parentTool, WcfIssuedTool issuedTool, LogInfo logInfo)
        {
            // Draws from the same counter as new tools, so the limit check in CreateToolUpdates
            // covers phantom tools as well.
            var nextTempId = mNextToolId++;

            var vsiTool = new WcfTool(parentTool.Tool.MasterToolID,
                                      parentTool.Tool.DefaultToolID,
                                      parentTool.Tool.DeviceLocationID,
                                      parentTool.Tool.HomeLocationID,
                                      null,
                                      nextTempId)
            {
                // No Mapped Location / Slot
                Quantity = 0,
                User01 = parentTool.Tool.User01,
                User02 = parentTool.Tool.User02,
                // No differentiator
                // No last maintenance date
                // No time stamp
                SerialNumber = parentTool.Tool.SerialNumber
            };

            // The issue record now belongs to the phantom tool, not to the parent.
            issuedTool.ToolId = vsiTool.ID;

            var vsiUpdate = new WcfToolUpdate
            {
                ToolID = vsiTool.ID,
                UpdateIssuedTool = true,
                IssuedTool = issuedTool,
                Tool = vsiTool,
                ToolStatuses = null,
                ToolMaintenances = parentTool.ToolMaintenances.ToArray()
            };

            var vsiUpdater = new ToolUpdater(vsiUpdate, mUdfCache, false, false);
            vsiUpdater.ManageUpdate(logInfo);

            var vsiEventPendingUpdate = new WcfPendingUpdate
            {
                LocationId = parentTool.Tool.DeviceLocationID,
                ToolId = vsiUpdate.Tool.ID,
                TimeUpdated = DateTime.UtcNow,
                UpdateType = PendingUpdateTypes.Tool
            };

            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            pendingUpdateDb.UpdateForDevice(vsiEventPendingUpdate);
            ResultingPendingUpdates.Add(vsiEventPendingUpdate);
        }

        /// <summary>
        /// Deactivates the tool named by the issue record if it still exists, and stores a Tool
        /// pending update for that id in either case.
        /// </summary>
        private void DestroyPhantomToolPair(WcfIssuedTool issuedTool, int toolDeviceLocationId, LogInfo logInfo)
        {
            var tool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(issuedTool.ToolId);
            if (tool != null)
            {
                tool.Deactivated = true;

                var toolUpdater = new ToolUpdater(new WcfToolUpdate {ToolID = tool.ID, Tool = tool}, mUdfCache, false, false);
                toolUpdater.ManageUpdate(logInfo);
            }

            var toolEventPendingUpdate = new WcfPendingUpdate
            {
                LocationId = toolDeviceLocationId,
                ToolId = issuedTool.ToolId,
                TimeUpdated = DateTime.UtcNow,
                UpdateType = PendingUpdateTypes.Tool
            };

            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            pendingUpdateDb.UpdateForDevice(toolEventPendingUpdate);
            ResultingPendingUpdates.Add(toolEventPendingUpdate);
        }

        private void AddUpdatedToolStatuses(DbConnection dbConnection, List<UpdateCache> updatesToExecute)
        {
            // ToolStatuses stays null for requests without status changes, which also suppresses
            // their ToolStatus pending update.
            updatesToExecute.ForEach(uc => uc.ToolUpdate.ToolStatuses = GetUpdatedToolStatuses(dbConnection, uc)?.ToArray());
        }

        /// <summary>
        /// Kit tools whose master has StatusOnTemplateMismatch set get their kit statuses computed;
        /// all other tools have every stored kit status cleared. Returns null when there are no
        /// changes, otherwise the stored statuses with changed ones removed and non-clearing ones
        /// appended.
        /// </summary>
        private List<WcfToolStatus> GetUpdatedToolStatuses(DbConnection dbConnection, UpdateCache updateCache)
        {
            var toolStatusChangeList = updateCache.ChangeUpdate.ToolStatusChanges.ToList(); // We will assume no multiple changes to a status type in a batch
            var issueBehavior = updateCache.GetIssueBehavior(dbConnection, mUdfCache);

            if (issueBehavior == IssueBehavior.Kit)
            {
                // The master tool comes from the requested change when it names one, otherwise
                // from this tool's id.
                var masterTool = updateCache.ChangeUpdate?.ToolChange?.MasterToolID is int masterToolId  
                                     ? new WcfMasterToolGetter(dbConnection, mUdfCache).GetByPrimaryKey(masterToolId)
                                     : new WcfMasterToolGetter(dbConnection, mUdfCache).GetByToolId(updateCache.Id);
                if (masterTool.StatusOnTemplateMismatch)
                {
                    toolStatusChangeList.AddRange(GetUpdatedKitToolStatuses(dbConnection, updateCache));
                }
                else
                {
                    foreach (var ts in updateCache.PreviousTool?.ToolStatuses?.Select(ts => (ToolStatuses) ts.StatusID).Where(ts => ts.IsKitStatus()) ?? new ToolStatuses[0])
                    {
                        toolStatusChangeList.Add(new WcfToolStatusUpdate(new WcfToolStatus(updateCache.Id, (int) ts, DateTime.UtcNow), null, clearing: true));
                    }
                }
            }
            else
            {
                foreach (var ts in updateCache.PreviousTool?.ToolStatuses?.Select(ts => (ToolStatuses) ts.StatusID).Where(ts => ts.IsKitStatus()) ?? new ToolStatuses[0])
                {
                    toolStatusChangeList.Add(new WcfToolStatusUpdate(new WcfToolStatus(updateCache.Id, (int) ts, DateTime.UtcNow), null, clearing: true));
                }
            }

            if (toolStatusChangeList.Count() == 0)
            {
                return null;
            }

            var existingTS = updateCache.PreviousTool?.ToolStatuses?.ToList() ?? new List<WcfToolStatus>();
            // For example, stored {A, K} with a clearing change for K gives {A}; a setting change
            // for B would give {A, B}.
            existingTS.RemoveAll(s => toolStatusChangeList.Any(c => c.ToolStatus.StatusID == s.StatusID));
            existingTS.AddRange(toolStatusChangeList.Where(c => !c.Clearing).Select(c => c.ToolStatus));

            return existingTS;
        }

        /// <summary>
        /// Returns null when neither list is given. An empty remove list removes every assigned
        /// employee and records the removed ids on the request; for example stored {1, 2} with
        /// removes [2] and adds [3, 3] gives {1, 3}.
        /// </summary>
        private List<int> GetUpdatedAssignedToolInfo(WcfToolChangeUpdate update, DbConnection dbConnection)
        {
            if (update.AssignedEmployeeAdds == null && update.AssignedEmployeeRemoves == null)
            {
                return null;
            }

            var employees = new AssignedToolsGetter(dbConnection).FilterByToolId(update.Id).Select(at => at.Id2).ToList();

            if (update.AssignedEmployeeRemoves?.Length == 0)
            {
                update.AssignedEmployeeRemoves = employees.ToArray();
                employees.Clear();
            }
            else if (update.AssignedEmployeeRemoves != null)
            {
                foreach (var toRemove in update.AssignedEmployeeRemoves)
                {
                    employees.Remove(toRemove);
                }
            }
            if (update.AssignedEmployeeAdds != null)
            {
                employees.AddRange(update.AssignedEmployeeAdds);
            }

            return employees.Distinct().ToList();
        }

        /// <summary>
        /// Compares the kit's children with the template lines of the kit's master tool to derive
        /// the kit statuses: a template mismatch for a child without a matching line or for lines
        /// left over, low quantity for a non-durable child below its line's minimum, and incomplete
        /// when a child has an issued quantity above 0.
        /// </summary>
        private List<WcfToolStatusUpdate> GetUpdatedKitToolStatuses(DbConnection dbConnection, UpdateCache updateCache)
        {
            bool missing = false, quantityFail = false, deactivated = false;
            var children = updateCache.ChangeUpdate?.KitTools ?? updateCache.PreviousTool?.KitTools ?? new WcfToolsParentChild[0];

            var parentMasterToolId = updateCache.ChangeUpdate.ToolChange?.MasterToolID ?? updateCache.PreviousTool.Tool.MasterToolID;
            var masterKitTemplateTools = new WcfMasterToolParentChildGetter(dbConnection).FilterByParentId(parentMasterToolId);

            foreach (var child in children)
            {
                var childUpdate = mUpdateCache.GetById(child.Id);

                var childMasterTooldId = childUpdate.ChangeUpdate.ToolChange?.MasterToolID ?? childUpdate.PreviousTool.Tool.MasterToolID;

                // The first template line for which IsUnique returns false is the child's match.
                var mltc = masterKitTemplateTools.FirstOrDefault(ktt => !ktt.IsUnique(parentMasterToolId, childMasterTooldId, child.LocationGenericsId));
                if (!missing)
                {
                    if (mltc != null)
                    {
                        if (IssueBehaviorHelper.IsDurable(childUpdate.GetIssueBehavior(dbConnection, mUdfCache)))
                        {
                            // A durable child uses up one unit of the line; with MinQuantity 2,
                            // two durable children bring it to 0 and remove the line. This lowers
                            // the loaded template objects themselves.
                            if (--mltc.MinQuantity == 0)
                            {
                                masterKitTemplateTools.Remove(mltc);
                            }
                        }
                        else
                        {
                            // A non-durable child satisfies its line at once, and its quantity is
                            // checked below.
                            masterKitTemplateTools.Remove(mltc);
                        }
                    }
                    else
                    {
                        missing = true;
                    }
                }

                if (!quantityFail && mltc != null && !IssueBehaviorHelper.IsDurable(childUpdate.GetIssueBehavior(dbConnection, mUdfCache)))
                {
                    var quantity = childUpdate.ChangeUpdate.ToolChange?.Quantity ?? childUpdate.PreviousTool.Tool.Quantity;
                    // Compared with the matched line's MinQuantity; a non-durable child's line is
                    // never decremented, so the template value is used.
                    quantityFail = quantity < mltc.MinQuantity;
                }

                // The issue record built for this batch wins; the stored issue counts only when
                // the update does not touch issuing at all.
                if (childUpdate.ToolUpdate?.IssuedTool != null)
                {
                    deactivated |= childUpdate.ToolUpdate.IssuedTool.Quantity > 0;
                }
                else if (childUpdate.ToolUpdate?.UpdateIssuedTool != true)
                {
                    deactivated |= childUpdate.PreviousTool?.IssuedTool?.Quantity > 0;
                }

                if (deactivated && quantityFail && missing)
                {
                    // All three states are already found, so the remaining children cannot change
                    // the outcome.
                    break;
                }
            }

            List<ToolStatuses> toolStatusUpdatesRequired = new List<ToolStatuses>();
            // Template lines left unmatched also count as a template mismatch.
            if (missing || masterKitTemplateTools.Count > 0)
            {
                toolStatusUpdatesRequired.Add(ToolStatuses.KitTemplateMismatch);
            }
            if (quantityFail)
            {
                toolStatusUpdatesRequired.Add(ToolStatuses.KitLowQuantity);
            }
            if (deactivated)
            {
                toolStatusUpdatesRequired.Add(ToolStatuses.KitIncomplete);
            }

            IEnumerable<ToolStatuses> kitToolStatuses = (updateCache.PreviousTool?.ToolStatuses ?? new WcfToolStatus[0]).Select(ts => (ToolStatuses) ts.StatusID).Where(ts => ts.IsKitStatus());

            // Sets required statuses not stored yet and clears stored kit statuses no longer
            // required; for example required {Mismatch, Low} and stored {Low, Incomplete} set
            // Mismatch and clear Incomplete.
            return toolStatusUpdatesRequired.Except(kitToolStatuses).Select(ts => new WcfToolStatusUpdate(new WcfToolStatus(updateCache.Id, (int) ts, DateTime.UtcNow), null)).Concat(kitToolStatuses.Except(toolStatusUpdatesRequired).Select(ts => new WcfToolStatusUpdate(new WcfToolStatus(updateCache.Id, (int) ts, DateTime.UtcNow), null, clearing: true))).ToList();
        }

        private void ExecuteToolUpdates(LogInfo logInfo, List<UpdateCache> updatesToExecute)
        {
            // One ToolUpdater writes every update of the batch together.
            var toolUpdater = new ToolUpdater(updatesToExecute.Select(uc => uc.ToolUpdate).ToList(), mUdfCache, false);

            var errors = toolUpdater.Validate(logInfo);
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolChangeUpdater, errors);
            }

            toolUpdater.ManageUpdate(logInfo);

            if (toolUpdater.ToolsParentChildModified)
            {
                // Runs only when the ToolUpdater reports that parent and child links changed.
                new ToolsParentChildDb(logInfo.DbConnection).RefreshAllTopParentIds();
            }
        }

        private void HandleCompartmentUpdate(LogInfo logInfo)
        {
            // Only requests that carry a compartment number take part.
            var compartmentUpdateRequests = mUpdateCache.Where(u => u.ChangeUpdate?.CompartmentNumberUpdate is int).Select(u => u.ChangeUpdate).ToList();

            if (compartmentUpdateRequests.Count() == 0)
            {
                return;
            }

            var allCompartments = new WcfCompartmentGetter(logInfo.DbConnection).GetAll();

            var compartmentUpdater = new CompartmentUpdater(compartmentUpdateRequests.Select(u =>
                                                            {
                                                                var compartment = allCompartments.FirstOrDefault(c => c.CompartmentNumber == u.CompartmentNumberUpdate);
                                                                // A missing compartment is created as a shadow
                                                                // compartment at this device. Flex hub numbers get
                                                                // no compartment, so compartment is null there and
                                                                // the request is skipped.
                                                                if (compartment == null && !WcfCompartment.IsCompartmentNumberFlexHub(u.CompartmentNumberUpdate.Value))
                                                                {
                                                                    // Create compartment, except the flex hub (for which compartment is not provided by the scanner.
                                                                    compartment = new WcfCompartment(-1, mEventLogInfo.DeviceLocationId, CompartmentTypes.RotaryTambour_Inventory, u.CompartmentNumberUpdate.Value, null);
                                                                }
                                                                // Flex hub numbers without an existing compartment
                                                                // are skipped.
                                                                if (compartment == null)
                                                                {
                                                                    return null;
                                                                }
                                                                // Links the compartment to the request's id, which
                                                                // is final for new tools at this point.
                                                                compartment.ToolID = u.Id;
                                                                return new WcfCompartmentUpdate(compartment);
                                                            })
                                                            .Where(cu => cu != null)
                                                            .ToList(), mEventLogInfo);

            compartmentUpdater.ManageUpdate(logInfo);
            // Compartment events join the batch events that LogChanges returns.
            mEventLogs.AddRange(compartmentUpdater.LogChanges(logInfo));
        }

        /// <summary>
        /// Filled during ManageUpdate with phantom tool rows and every row handled in
        /// HandlePendingUpdates.
        /// </summary>
        public List<WcfPendingUpdate> ResultingPendingUpdates { get; private set; }

        /// <summary>
        /// Rows of new tools join the master and default rows as new records; rows of existing
        /// tools join the kit rows as updates stamped with the current time.
        /// </summary>
        private void HandlePendingUpdates(DbConnection dbConnection, List<UpdateCache> executedUpdates, List<WcfPendingUpdate> pendingUpdatesToAdd, List<WcfPendingUpdate> pendingUpdatesToUpdate)
        {
            pendingUpdatesToAdd.AddRange(executedUpdates.Where(ute => ute.NewLocalTool).SelectMany(ute => CreateToolPendingUpdates(ute.ToolUpdate, ute.PreviousTool)));
            var pendingUpdateDb = new PendingUpdateDb(dbConnection);
            if (pendingUpdatesToAdd.Count > 0)
            {
                pendingUpdateDb.Add(pendingUpdatesToAdd, "PendingUpdates");
            }
            ResultingPendingUpdates.AddRange(pendingUpdatesToAdd);

            pendingUpdatesToUpdate.AddRange(executedUpdates.Where(ute => !ute.NewLocalTool).SelectMany(ute => CreateToolPendingUpdates(ute.ToolUpdate, ute.PreviousTool)));
            if (pendingUpdatesToUpdate.Count > 0)
            {
                pendingUpdateDb.UpdateForDevice(pendingUpdatesToUpdate, DateTime.UtcNow);
            }
            ResultingPendingUpdates.AddRange(pendingUpdatesToUpdate);
        }

        /// <summary>
        /// Emits one pending update for each part of the tool update that is set, all with the same
        /// time and device location.
        /// </summary>
        private List<WcfPendingUpdate> CreateToolPendingUpdates(WcfToolUpdate toolUpdate, WcfToolUpdate previousTool)
        {
            var retVal = new List<WcfPendingUpdate>();
            // The tool's own id is preferred, falling back to ToolID when the update carries no
            // tool.
            var toolId = toolUpdate.Tool?.ID ?? toolUpdate.ToolID;
            var updateTime = DateTime.UtcNow;
            // The stored tool's device location wins, so a new tool uses the one from its update.
            var deviceLocationId = previousTool?.Tool.DeviceLocationID ?? toolUpdate.Tool.DeviceLocationID;

            if (toolUpdate.Tool != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.Tool, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.UpdateIssuedTool)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolIssue, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.ToolMaintenances != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolMaintenanceChange, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.ToolStatuses != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolStatus, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.QuantityUpdate != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolQuantityChange, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.PocketIdUpdate != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolPocketChange, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.KitTools != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.KitToolChange, toolId, deviceLocationId, updateTime));
            }

            if (toolUpdate.AssignedEmployeeIds != null)
            {
                retVal.Add(new WcfPendingUpdate(PendingUpdateTypes.ToolAssignedEmployeeChange, toolId, deviceLocationId, updateTime));
            }

            return retVal;
        }
    }
}
