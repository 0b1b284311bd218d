/*
 * Copies reference data from the service into a local database, and also offers on-demand
 * streaming queries against the same service. SyncWithService stores the connection, stream
 * service and receiver, then runs sixty-two step methods in a fixed order. Each step reports a
 * status string, asks the service for one data type through DeserializeStreamRequest, and hands
 * the decoded result to a database updater, either item by item or in one bulk call. All steps
 * append to one shared log buffer and time themselves with one shared stopwatch; the buffer is
 * written to Log once, when the run ends or when it throws. The public Stream, Sync and Pull
 * methods go through StreamDbItems, which re-reads the stream service from the display manager and
 * builds a receiver if none exists, so they work without a prior full sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database;
using System.Data.Common;
using Common;
using System.ServiceModel;
using Database.Update;
using Database.Getters;
using ToolControlSystem.ServiceInterface.StreamHelpers;
using Database.DisplayClasses;
using Database.UserDefinedFields;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.LocalizedEnums;
using static GuiShared.Events;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Steps marked virtual can be replaced by a derived class. Five of them (ROIsSync,
    /// PocketSignaturesSync, DrawerDataSync, DeviceParameterSync and CustomizationSync) are empty
    /// here and act only when overridden. The log, stopwatch, service and receiver fields are
    /// shared by every call without locking, so one instance should run one sync or stream call at
    /// a time.
    /// </summary>
    public class DbSyncer
    {
        /// <summary>
        /// Holds one entry per step: the step name, the download time, the item count and the write
        /// time. SyncWithService writes the whole buffer to Log at the end of a run, or before
        /// rethrowing when a step fails.
        /// </summary>
        protected readonly StringBuilder mLog = new StringBuilder();

        /// <summary>
        /// One stopwatch serves every step. Each phase calls Restart before it measures, so each
        /// logged number covers a single phase and not a running total.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// Decodes the content streams returned by the service. SyncWithService sets it; otherwise
        /// StreamDbItems creates it on first use from mInfo.ServiceInfo.
        /// </summary>
        private StreamReceiver mStreamReceiver;

        /// <summary>
        /// Passed unchanged to the constructors of the updaters that accept it. It is readonly and
        /// is not assigned anywhere in this class.
        /// </summary>
        protected readonly bool mUseServiceDb;

        /// <summary>
        /// Source of the raw database streams. SyncWithService sets it from its argument, but each
        /// StreamDbItems call replaces it with mInfo.StreamInterface.
        /// </summary>
        private IFileStreamService mService;

        /// <summary>
        /// Target connection for every updater and for the user-defined-field reads. Only
        /// SyncWithService sets it, so the sync steps depend on that call having stored it first.
        /// </summary>
        protected DbConnection mDbConnection;

        /// <summary>
        /// Provides the stream service, service info, stream token, service wrapper, GUI type and
        /// the optional user-defined-field cache.
        /// </summary>
        protected IDisplayManagerBase mInfo;

        /// <summary>
        /// Raised once at the start of each step that reports status. Subscribers receive the full
        /// prefixed text built by SynchronizationStatusUpdated.
        /// </summary>
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Only the display manager is taken here. The connection, service and receiver are
        /// supplied later by SyncWithService, or resolved on demand by StreamDbItems.
        /// </summary>
        public DbSyncer(IDisplayManagerBase info)
        {
            mInfo = info;
        }

        /// <summary>
        /// The three arguments are stored in fields first, because every step reads them from
        /// fields and none of the steps takes parameters.
        /// </summary>
        public void SyncWithService(IFileStreamService service, DbConnection dbConnection, WcfServiceInfo serviceInfo)
        {
            mService = service;
            mDbConnection = dbConnection;
            // A fresh receiver is built for each full sync. It replaces any receiver that
            // StreamDbItems created earlier.
            mStreamReceiver = new StreamReceiver(serviceInfo);

            // The steps run one after another, and the first exception stops the rest. Order
            // matters where a step reads what an earlier one wrote. For example,
            // UpdateUserDefinedColumns reads the field definitions stored by
            // UserDefinedFieldsSync, and MasterToolsSync is given the field cache that
            // UpdateUserDefinedColumns refreshed.
            try
            {
                CustomTextSync();
                UserDefinedFieldsSync();
                UpdateUserDefinedColumns();
                LocalFileServersSync();
                LocationGenericsSync();
                LocationTemplatesSync();
                LocationTemplatesGenericsSync();
                ProfilesSync();
                ProfilesGrantingSync();
                ShiftsSync();
                MaintenanceTypesSync();
                StatusTypesSync();
                CertificationsSync();
                UnitsSync();
                VerificationsSync();
                LocationsSync();
                ConfigurationsSync();
                GroupsSync();
                LocationsTreeSync();
                LocationsFavoritesSync();
                MasterToolsSync();
                MasterToolsDataSync();
                MasterToolParentChildsSync();
                MasterToolsCertificationsSync();
                DefaultToolsSync();
                MasterMaintenancesSync();
                EmployeesSync();
                EmployeeCertificationsSync();
                EmployeePinsSync();
                BatteriesSync();
                ROIsSync();
                PocketsSync();
                PocketSignaturesSync();
                DrawerDataSync();
                PalletsSync();
                ToolsSync();
                ToolParentChildsSync();
                ToolStatusSync();
                IssuedToolsSync();
                NotificationsSync();
                ReportsSync();
                ScheduledReportsSync();
                ToolMaintenancesSync();
                ServiceParametersSync();
                DevicesSync();
                EmployeeLocationProfilesSync();
                EmployeesGroupsSync();
                EmployeeLocationContactsSync();
                GroupsLocationsProfilesSync();
                AuditTypesSync();
                AuditTypesLocationsSync();
                AuditTypesMaintenanceTypesSync();
                AuditTypesStatusTypesSync();
                DeviceParameterSync();
                CustomizationSync();
                CompartmentsSync();
                WorkOrderWhiteListSync();
                AssignedToolsSync();
                CategoriesSync();
                Categories_MasterToolsSync();
                AutomationsSync();
                IssueRulesSync();

                // Refreshes the cache again after every table is written, so it matches the final
                // database contents. When the display manager has no cache, the null-conditional
                // call skips this.
                mInfo.UserDefinedFieldCache?.RefreshCache(mDbConnection);
            }
            catch (Exception e)
            {
                // The partial log is written before the exception. That way the failing step's
                // name, its timings and any per-item failure line are recorded first; the bare
                // throw then rethrows while keeping the original stack trace.
                Log.Write(mLog.ToString());
                Log.Write(e);
                throw;
            }

            // On success, the same accumulated buffer is written once.
            Log.Write(mLog.ToString());
        }

        /// <summary>
        /// Example: for GUIStrings.Units, subscribers receive the localized synchronization word,
        /// then ": ", then the localized units label.
        /// </summary>
        protected void SynchronizationStatusUpdated(string update)
        {
            StatusUpdated?.Invoke(GUIStrings.Synchronization + ": " + update);
        }

        /// <summary>
        /// Wraps the call in a lambda so that the service and receiver checks in the Func overload
        /// run before the request goes out.
        /// </summary>
        private T StreamDbItems<T>(WcfDbStreamRequest request, ConditionLocations location)
        {
            return StreamDbItems<T>(() => DeserializeStreamRequest<T>(request), location);
        }

        /// <summary>
        /// Same as the request overload, but for a plain data-type request. dataKey becomes the
        /// request's DataKey, and null means no key is sent.
        /// </summary>
        private T StreamDbItems<T>(DbStreamDataTypes requestType, ConditionLocations location, int? dataKey = null)
        {
            return StreamDbItems<T>(() => DeserializeStreamRequest<T>(requestType, dataKey), location);
        }

        /// <summary>
        /// Common gate for every public streaming call. The stream service is re-read on each call,
        /// so a connection replaced in the display manager is picked up. When there is no
        /// connection, it throws ToolControlException with ServiceConnectionRequiredFailure and the
        /// caller's location.
        /// </summary>
        private T StreamDbItems<T>(Func<object> streamFunc, ConditionLocations location)
        {
            mService = mInfo.StreamInterface ?? 
                throw new ToolControlException(new(ConditionCodes.ServiceConnectionRequiredFailure, location, GUIStrings.ServiceConnectionRequired));

            // Public streaming can happen without SyncWithService, so a missing receiver is built
            // here from the service info. If the service info is also null, it throws with
            // InexplicableRuntimeOrBugFailure.
            if (mStreamReceiver == null)
            {
                if (mInfo.ServiceInfo == null)
                {
                    throw new ToolControlException(new(ConditionCodes.InexplicableRuntimeOrBugFailure,
                            location,
                            "ServiceInfo unexpectedly NULL"));
                }
                mStreamReceiver = new StreamReceiver(mInfo.ServiceInfo);
            }

            // Both overloads build the delegate from DeserializeStreamRequest<T> with the same T.
            // The cast therefore only undoes the boxing to object.
            return (T)streamFunc();
        }

        /// <summary>
        /// Maps an item type to the keyed stream data type used by StreamItem and StreamItems; only
        /// these three item types are supported. Lazy builds the dictionary once, on the first
        /// lookup, and its default mode lets only one thread run the factory.
        /// </summary>
        private static readonly Lazy<Dictionary<Type, DbStreamDataTypes>> mDataTypesSupportingPrimaryKeyDict =
            new Lazy<Dictionary<Type, DbStreamDataTypes>>(() => new Dictionary<Type, DbStreamDataTypes>()
            {
                { typeof(WcfPersonalTool), DbStreamDataTypes.ToolByPrimaryKey },
                { typeof(WcfToolDisplay), DbStreamDataTypes.ToolDisplayHomeTab_ByPrimaryKey },
                { typeof(WcfToolProcessHistory), DbStreamDataTypes.ToolProcessHistory_ByPrimaryKey },
            });

        /// <summary>
        /// Example: GetDataType&lt;WcfToolDisplay&gt;() returns ToolDisplayHomeTab_ByPrimaryKey.
        /// Any unmapped type throws NotImplementedException before a request reaches the service.
        /// </summary>
        private DbStreamDataTypes GetDataType<T_ITEM>()
        {
            if (mDataTypesSupportingPrimaryKeyDict.Value.TryGetValue(typeof(T_ITEM), out var result))
                return result;

            throw new NotImplementedException($"Item type {typeof(T_ITEM)} is not implemented");
        }

        /// <summary>
        /// Fetches one item by its primary key. Example: StreamItem&lt;WcfPersonalTool&gt;(42)
        /// sends ToolByPrimaryKey with DataKey 42 and the BaseItemStreamSvcReqByPrimaryKey
        /// location.
        /// </summary>
        public T_ITEM StreamItem<T_ITEM>(int key)
        {
            try
            {
                return StreamDbItems<T_ITEM>(GetDataType<T_ITEM>(), ConditionLocations.BaseItemStreamSvcReqByPrimaryKey, dataKey: key);
            }
            catch (ToolControlException e) when (e.Condition.Condition == ConditionCodes.RecordNotFound)
            {
                // A RecordNotFound condition becomes default, which is null for class types, so
                // callers see a missing key as an absent item. Any other condition code still
                // propagates.
                return default;
            }
        }

        /// <summary>
        /// Sends the same keyed data type as StreamItem, but with no DataKey, and expects a list
        /// back. An unmapped item type throws NotImplementedException.
        /// </summary>
        public List<T_ITEM> StreamItems<T_ITEM>()
        {
            return StreamDbItems<List<T_ITEM>>(GetDataType<T_ITEM>(), ConditionLocations.BaseItemStreamSvcReqGetAll);
        }

        // Dedicated
        public List<EventDisplay> SyncDisplayEventLogs(WcfDbEventStreamRequest request)
        {
            // The event filter travels inside a generic request as EventData, tagged with the
            // EventDisplay data type.
            var tmpRequest = new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.EventDisplay,
                EventData = request
            };

            return StreamDbItems<List<EventDisplay>>(tmpRequest, ConditionLocations.SYSTEM_CURRENTLY_UNUSED_9);
        }
        public List<WcfEmployeeToken> SyncEmployeeTokens()
        {
            // Uses the plain data-type request with no key, so all employee tokens the service
            // returns come back as one list.
            return StreamDbItems<List<WcfEmployeeToken>>(DbStreamDataTypes.EmployeeToken, ConditionLocations.SYSTEM_CURRENTLY_UNUSED_8);
        }

        public List<WcfToolQuantityMonitor> SyncToolQuantityMonitors(int locationId, int? masterToolId = null)
        {
            // The location id is always sent. The master tool id is optional and goes out as null
            // when omitted.
            var request = new WcfDbToolQuantityMonitorStreamRequest()
            {
                DataType = DbStreamDataTypes.WcfToolQuantityMonitor,
                LocationId = locationId,
                MasterToolId = masterToolId
            };

            return StreamDbItems<List<WcfToolQuantityMonitor>>(request, ConditionLocations.CLIENT_HELPER_FUNCTION_8);
        }

        public List<WcfTrackingBag> StreamTrackingBags()
        {
            // Keyless request that returns every tracking bag the service sends, as one list.
            return StreamDbItems<List<WcfTrackingBag>>(DbStreamDataTypes.TrackingBag, ConditionLocations.TrackingBagLocation);
        }

        public WcfServiceParameters StreamParameters()
        {
            // Returns a single parameters object rather than a list. This is the same data type
            // that ServiceParametersSync downloads and writes locally.
            return StreamDbItems<WcfServiceParameters>(DbStreamDataTypes.ServiceParameters, ConditionLocations.ServiceParamMsgDispatch);
        }

        public List<WcfToolDisplay> StreamWcfToolDisplay_DropOffCandidates(int filterByEmployeeId, int requestingEmployeeId)
        {
            // This request object is passed to the WcfDbStreamRequest overload, so it must be
            // usable as a WcfDbStreamRequest. Both employee ids go in through its constructor.
            var stream = new WcfToolDisplay_DropOffCandidate_StreamRequest(filterByEmployeeId, requestingEmployeeId);

            return StreamDbItems<List<WcfToolDisplay>>(stream, ConditionLocations.GuiOpRecordCreateOrFind);
        }


        public List<WcfToolDisplay> StreamWcfToolDisplay_IssuedToolLockOut(int filterByEmployeeId)
        {
            // Same pattern with a single employee filter, passed through the request type's
            // constructor.
            var stream = new WcfToolDisplay_IssuedToolLockOut_StreamRequest(filterByEmployeeId);

            return StreamDbItems<List<WcfToolDisplay>>(stream, ConditionLocations.EmpDrawerDataExceptionCatcher);
        }

        public List<WcfCustomization> StreamCustomizations(int? employeeId = null, int? locationId = null, int? customId = null)
        {
            // Any of the three filters may be null, and each is forwarded exactly as given.
            var tmpStream = new WcfCustomizationStreamRequest()
            {
                DataType = DbStreamDataTypes.Customization,
                LocationId = locationId,
                EmployeeId = employeeId,
                CustomizationId = customId
            };

            return StreamDbItems<List<WcfCustomization>>(tmpStream, ConditionLocations.CLIENT_HELPER_FUNCTION_8);
        }

        public WcfMasterToolData StreamMasterToolData(int masterToolId)
        {
            // The master tool id travels as DataKey. The service answers with a list, and only its
            // first element is returned, or null when the list is empty.
            var request = new WcfDbStreamRequest()
            {
                DataType = DbStreamDataTypes.MasterToolData,
                DataKey = masterToolId,
            };

            return StreamDbItems<List<WcfMasterToolData>>(request, ConditionLocations.DataSyncHelperFunction7).FirstOrDefault();
        }

        public WcfEmployeeUpdate GetEmployeeUpdateFromBadge(string badge)
        {
            // Looks up an employee update by badge. The first entry of the returned list is used,
            // or null when the list is empty.
            var request = new WcfEmployeeUpdateStreamRequest(badge);
            return StreamDbItems<List<WcfEmployeeUpdate>>(request, ConditionLocations.SYSTEM_CURRENTLY_UNUSED_6).FirstOrDefault();
        }


        /// <summary>
        /// Convenience overload that builds a WcfDbStreamRequest from a data type and an optional
        /// key. The sync steps call this directly, bypassing the checks in StreamDbItems, so they
        /// rely on the fields SyncWithService set.
        /// </summary>
        protected T DeserializeStreamRequest<T>(DbStreamDataTypes type, int? dataKey = null)
        {
            return DeserializeStreamRequest<T>(new WcfDbStreamRequest()
            {
                DataType = type,
                DataKey = dataKey
            });
        }

        protected T DeserializeStreamRequest<T>(WcfDbStreamRequest request)
        {
            // The calling step has already appended its name, so this adds the download phase to
            // the same log entry.
            mLog.Append("Downloading ");
            mStopWatch.Restart();

            // The result is assigned inside the closure, because the wrapper takes a parameterless
            // action. If the action never reaches the assignment, default(T) is returned.
            T data = default;

            // The service call runs inside the display manager's service wrapper under the
            // WcfStreamFunctionDbSvc location. The stream token is sent with every request.
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.WcfStreamFunctionDbSvc, () =>
            {
                // The using block disposes the content stream as soon as ExtractData returns, so
                // the receiver must finish decoding inside this block.
                using (Stream contentStream = mService.DbStream(request, mInfo.StreamToken))
                {
                    data = mStreamReceiver.ExtractData<T>(contentStream);
                }
            });

            mStopWatch.Stop();
            // The download time for this step; no newline is added, because the write phase
            // continues the same entry.
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec. ");

            return data;
        }

        /// <summary>
        /// Adds the items one at a time, so a failure can name the exact item through
        /// ILoggable.LogInfo. Only ProfilesSync, NotificationsSync and ScheduledReportsSync use
        /// this path.
        /// </summary>
        private void WriteItemsToDb<T>(List<T> itemList, IDbUpdater<T> db) where T : class, ILoggable
        {
            // A null list logs an empty count and writes nothing, yet still logs an elapsed time.
            // An empty list logs 0 and also writes nothing.
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();
            if (itemList != null)
            {
                foreach (var item in itemList)
                {
                    try
                    {
                        db.Add(item);
                    }
                    catch (Exception)
                    {
                        // On failure, the elapsed time and the failing item's log text are
                        // recorded, and the exception is rethrown, which ends the whole sync.
                        mStopWatch.Stop();
                        mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                        mLog.AppendLine("ERROR: failed to add: " + item?.LogInfo());
                        throw;
                    }
                }
            }

            mStopWatch.Stop();
            // The newline closes this step's log entry.
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// Hands the whole list to the updater in one call. Unlike WriteItemsToDb, a failure
        /// records no per-item detail, and T has no constraints.
        /// </summary>
        protected void WriteItemsToDbBulk<T>(List<T> itemList, IDbUpdaterBulk<T> db)
        {
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();
            // Null handling matches WriteItemsToDb: nothing is written, but the count and time are
            // still logged.
            if (itemList != null)
            {
                try
                {
                    db.Add(itemList);
                }
                catch (Exception)
                {
                    mStopWatch.Stop();
                    mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                    // Only a generic failure line is logged, because the bulk updater does not
                    // reveal which element failed.
                    mLog.AppendLine("ERROR: failed to bulk add");
                    throw;
                }
            }

            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// Most table steps follow this shape: report status, put the step name in the log,
        /// download one data type, then write it through its updater. A resulting entry reads like
        /// "LocalFileServersSync Downloading took 12 msec. Writing 3 items to db took 4 msec."
        /// </summary>
        private void LocalFileServersSync()
        {
            SynchronizationStatusUpdated(GUIStrings.LocalFileServers);
            mLog.Append("LocalFileServersSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocalFileServer>>(DbStreamDataTypes.LocalFileService),
                new LocalFileServerDb(mDbConnection, mUseServiceDb));
        }

        private void ConfigurationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.SystemConfiguration);
            mLog.Append("ConfigurationsSync ");
            // ConfigDb takes only the connection, unlike most updaters here, which also receive
            // mUseServiceDb.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfConfig>>(DbStreamDataTypes.Configuration),
                new ConfigDb(mDbConnection));
        }

        private void LocationGenericsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.SubLocations);
            mLog.Append("LocationGenericsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocationGeneric>>(DbStreamDataTypes.LocationGeneric),
                new LocationGenericDb(mDbConnection, mUseServiceDb));
        }

        private void LocationTemplatesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Template);
            mLog.Append("LocationTemplatesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfTemplate>>(DbStreamDataTypes.Template),
                new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        private void LocationTemplatesGenericsSync()
        {
            SynchronizationStatusUpdated($"{EnumStrings.HotLinkTargetTypes_LocationsTab} - {GUIStrings.Template}");
            mLog.Append("LocationTemplatesGenericsSync ");
            // Template generics reuse LocationTemplateDb. For the generic call to compile, that
            // type must also implement IDbUpdaterBulk for WcfTemplate_Generic.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfTemplate_Generic>>(DbStreamDataTypes.TemplateGeneric),
                new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        private void ProfilesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Profiles);
            mLog.Append("ProfilesSync ");
            // Profiles take the per-item path, so a failing profile is named in the log.
            WriteItemsToDb(DeserializeStreamRequest<List<WcfProfile>>(DbStreamDataTypes.Profile),
                new ProfileDb(mDbConnection, mUseServiceDb));
        }

        private void ShiftsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Shifts);
            mLog.Append("ShiftsSync ");
            // Shifts are downloaded and written in bulk, before the maintenance and status types
            // in the step order.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfShift>>(DbStreamDataTypes.Shifts),
                new ShiftsDb(mDbConnection, mUseServiceDb));
        }

        private void CustomTextSync()
        {
            SynchronizationStatusUpdated(GUIStrings.CustomText);
            mLog.Append("CustomTextSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfCustomText>>(DbStreamDataTypes.CustomText),
                new CustomTextDb(mDbConnection, mUseServiceDb));
        }

        private void MaintenanceTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MaintenanceTypes);
            mLog.Append("MaintenanceTypesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfMaintenanceType>>(DbStreamDataTypes.MaintenanceType),
                new MaintenanceTypeDb(mDbConnection, mUseServiceDb));
        }

        private void StatusTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.StatusTypes);
            mLog.Append("StatusTypesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfStatusType>>(DbStreamDataTypes.StatusType),
                new StatusTypeDb(mDbConnection, mUseServiceDb));
        }

        private void CertificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Certifications);
            mLog.Append("CertificationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfCertification>>(DbStreamDataTypes.Certification),
                new CertificationDb(mDbConnection, mUseServiceDb));
        }

        private void UnitsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Units);
            mLog.Append("UnitsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfUnit>>(DbStreamDataTypes.Unit),
                new UnitDb(mDbConnection, mUseServiceDb));
        }

        private void VerificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Verifications);
            mLog.Append("VerificationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfVerification>>(DbStreamDataTypes.Verification),
                new VerificationDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Virtual, so a derived class can change how locations are stored. It runs before groups,
        /// the location tree and the favorites in the step order.
        /// </summary>
        protected virtual void LocationsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("LocationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocation>>(DbStreamDataTypes.Location),
                new LocationDb(mDbConnection, mUseServiceDb));
        }

        private void GroupsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_GroupsTab);
            mLog.Append("GroupsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfGroup>>(DbStreamDataTypes.Group),
                new GroupDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void BatteriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            // BatteryDb receives only the connection. A derived class may override this step.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfBattery>>(DbStreamDataTypes.Battery),
                new BatteryDb(mDbConnection));
        }

        private void LocationsFavoritesSync()
        {
            SynchronizationStatusUpdated($"{EnumStrings.HotLinkTargetTypes_LocationsTab}: {GUIStrings.Favorites}");
            mLog.Append("LocationsFavoritesSync ");
            // Relation data arrives as WcfIdRelation pairs. The relation steps differ only in the
            // requested data type and the updater that stores the pairs.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.LocationFavorites),
                new LocationsFavoritesDb(mDbConnection));
        }

        private void LocationsTreeSync()
        {
            SynchronizationStatusUpdated(GUIStrings.LocationTree);
            mLog.Append("LocationsTreeSync ");
            // The tree arrives as closure rows, and it is written after the locations themselves.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfLocationClosure>>(DbStreamDataTypes.LocationTree),
                new LocationTreeDb(mDbConnection));
        }

        private void MasterToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterTool);
            mLog.Append("MasterToolsSync ");
            // Receives the user-defined-field cache that UpdateUserDefinedColumns refreshed
            // earlier in the run. The cache may be null.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfMasterTool>>(DbStreamDataTypes.MasterTools),
                new MasterToolDb(mDbConnection, mUseServiceDb, mInfo.UserDefinedFieldCache));
        }

        private void MasterToolsDataSync()
        {
            // Runs for every GUI type except AdminClient; for AdminClient, neither a status event
            // nor a log entry is produced.
            if (mInfo.GuiType != GuiTypes.AdminClient)
            {
                // Not needed for consoles
                SynchronizationStatusUpdated(GUIStrings.MasterTool + ": " + GUIStrings.Data);
                mLog.Append("MasterToolsDataSync ");
                WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfMasterToolData>>(DbStreamDataTypes.MasterToolData),
                    new MasterToolsDataDb(mDbConnection));
            }
        }

        private void MasterToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterToolKitTemplates);
            mLog.Append("MasterToolParentChildsSync ");
            WriteItemsToDbBulk(
                DeserializeStreamRequest<List<WcfMasterToolParentChild>>(DbStreamDataTypes.MasterToolParentChild),
                new MasterToolsParentChildDb(mDbConnection));
        }

        private void MasterToolsCertificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterTool + "-" + GUIStrings.Certifications);
            mLog.Append("MasterToolsCertificationsSync ");
            // Links master tools to certifications, and runs after both MasterToolsSync and
            // CertificationsSync in the step order.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.MasterTool_Certifications),
                new MasterTools_CertificationsDb(mDbConnection));
        }

        private void DefaultToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.DefaultPartNumberDescription);
            mLog.Append("DefaultToolsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfDefaultTool>>(DbStreamDataTypes.DefaultTool),
                new DefaultToolDb(mDbConnection, mUseServiceDb));
        }

        private void MasterMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterMaintenance);
            mLog.Append("MasterMaintenancesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfMasterMaintenance>>(DbStreamDataTypes.MasterMaintenance),
                new MasterMaintenanceDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void EmployeesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab);
            mLog.Append("EmployeesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfEmployee>>(DbStreamDataTypes.Employee),
                new EmployeeDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void EmployeeCertificationsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + "-" + GUIStrings.Certifications);
            mLog.Append("EmployeeCertificationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.EmployeeCertifications),
                new EmployeeCertificationsDb(mDbConnection));
        }

        protected virtual void EmployeePinsSync()
        {
            // The status label is the employees tab text followed by "+".
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + "+");
            mLog.Append("EmployeePinsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfEmployeePin>>(DbStreamDataTypes.EmployeePin),
                new EmployeePinsDb(mDbConnection));
        }

        protected virtual void ToolsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            // Virtual, like the other tool-related steps, so a derived client can change how tools
            // are stored.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfTool>>(DbStreamDataTypes.Tool),
                new ToolsDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfToolsParentChild>>(DbStreamDataTypes.ToolParentChild),
                new ToolsParentChildDb(mDbConnection));
        }

        protected virtual void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfDevice>>(DbStreamDataTypes.Device),
                new DeviceDb(mDbConnection));
        }

        private void EmployeeLocationProfilesSync()
        {
            SynchronizationStatusUpdated($"{EnumStrings.HotLinkTargetTypes_EmployeesTab} - {EnumStrings.HotLinkTargetTypes_LocationsTab}");
            mLog.Append("EmployeeLocationProfilesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfProfileToLocation>>(DbStreamDataTypes.Employee_Location_Profile),
                new EmployeeLocationProfilesDb(mDbConnection));
        }

        private void EmployeesGroupsSync()
        {
            SynchronizationStatusUpdated($"{EnumStrings.HotLinkTargetTypes_EmployeesTab} - {EnumStrings.HotLinkTargetTypes_GroupsTab}");
            mLog.Append("EmployeesGroupsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.Employee_Group),
                new EmployeesGroupsDb(mDbConnection));
        }

        protected virtual void IssuedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            // IssuedToolDb receives only the connection. This step runs after ToolsSync and
            // ToolStatusSync in the order.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIssuedTool>>(DbStreamDataTypes.IssuedTools),
                new IssuedToolDb(mDbConnection));
        }

        private void EmployeeLocationContactsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ResponsibleEmployee);
            mLog.Append("EmployeeLocationContactsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.Location_Employees),
                new LocationsContactsDb(mDbConnection));
        }

        private void GroupsLocationsProfilesSync()
        {
            SynchronizationStatusUpdated($"{EnumStrings.HotLinkTargetTypes_GroupsTab} - {EnumStrings.HotLinkTargetTypes_LocationsTab}");
            mLog.Append("GroupsLocationsProfilesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfProfileToLocation>>(DbStreamDataTypes.Group_Location_Profile),
                new GroupsLocationsProfilesDb(mDbConnection));
        }

        protected virtual void ToolStatusSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfToolStatus>>(DbStreamDataTypes.ToolStatus),
                new ToolStatusDb(mDbConnection));
        }

        protected virtual void NotificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Notifications);
            mLog.Append("NotificationsSync ");
            // Notifications use the per-item path, so the failing notification is named in the
            // log.
            WriteItemsToDb(DeserializeStreamRequest<List<WcfNotification>>(DbStreamDataTypes.Notification),
                new NotificationsDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ScheduledReportsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ScheduledReports);
            mLog.Append("ScheduledReportsSync ");
            // Scheduled reports also use the per-item path, and run after ReportsSync.
            WriteItemsToDb(DeserializeStreamRequest<List<WcfScheduledReport>>(DbStreamDataTypes.ScheduledReport),
                new ScheduledReportDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ToolMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfToolMaintenance>>(DbStreamDataTypes.ToolMaintenance),
                new ToolMaintenanceDb(mDbConnection));
        }

        protected virtual void ServiceParametersSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ServiceConfiguration);
            mLog.Append("ServiceParametersSync ");
            var dao = new ServiceParametersDb(mDbConnection);
            // A single parameters object, not a list, so neither generic writer is used here.
            var newParameters = DeserializeStreamRequest<WcfServiceParameters>(DbStreamDataTypes.ServiceParameters);
            mStopWatch.Restart();
            // The stored parameters are validated before the downloaded ones are applied.
            // Validation and update are timed and logged separately.
            dao.ValidateServiceParameters();
            mStopWatch.Stop();
            mLog.Append($"Validation took {mStopWatch.ElapsedMilliseconds} msec. ");
            mStopWatch.Restart();
            dao.UpdateServiceParameters(newParameters);
            mStopWatch.Stop();
            mLog.Append($"Update took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        private void ProfilesGrantingSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ProfileGranting);
            mLog.Append("ProfilesGrantingSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfProfileGranting>>(DbStreamDataTypes.ProfileGranting),
                new ProfilesGrantingDb(mDbConnection));
        }

        protected virtual void ReportsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Reports);
            mLog.Append("ReportsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfReport>>(DbStreamDataTypes.Report),
                new ReportDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void PalletsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfPallet>>(DbStreamDataTypes.Pallet),
                new PalletsDb(mDbConnection));
        }

        /// <summary>
        /// Empty here; this step does nothing unless a derived class overrides it.
        /// </summary>
        protected virtual void ROIsSync()
        {
        }

        protected virtual void CompartmentsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Compartments);
            mLog.Append("CompartmentsSync ");
            // The third argument tells the updater whether this GUI type has a device database, as
            // reported by HasDeviceDb.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfCompartment>>(DbStreamDataTypes.Compartment),
                new CompartmentDb(mDbConnection, mUseServiceDb, mInfo.GuiType.HasDeviceDb()));
        }

        protected virtual void PocketsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfPocket>>(DbStreamDataTypes.Pocket),
                new PocketsDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Empty here; this step does nothing unless a derived class overrides it.
        /// </summary>
        protected virtual void PocketSignaturesSync()
        {
        }

        /// <summary>
        /// Empty here; this step does nothing unless a derived class overrides it.
        /// </summary>
        protected virtual void DrawerDataSync()
        {
        }

        private void AuditTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes);
            mLog.Append("AuditTypesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfAuditType>>(DbStreamDataTypes.AuditType),
                new AuditTypeDb(mDbConnection, mUseServiceDb));
        }

        private void AuditTypesLocationsSync()
        {
            SynchronizationStatusUpdated($"{GUIStrings.AuditTypes} - {GUIStrings.Location}");
            mLog.Append("AuditTypesLocationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypesLocations),
                new AuditTypesLocationsDb(mDbConnection));
        }

        private void AuditTypesMaintenanceTypesSync()
        {
            SynchronizationStatusUpdated($"{GUIStrings.AuditTypes} - {GUIStrings.MaintenanceTypes}");
            mLog.Append("AuditTypesMaintenanceTypesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypesMaintenanceTypes),
                new AuditTypesMaintenanceTypesDb(mDbConnection));
        }

        private void AuditTypesStatusTypesSync()
        {
            SynchronizationStatusUpdated($"{GUIStrings.AuditTypes} - {GUIStrings.StatusTypes}");
            mLog.Append("AuditTypesStatusTypesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AuditTypesStatusTypes),
                new AuditTypesStatusTypesDb(mDbConnection));
        }

        /// <summary>
        /// Empty here; this step does nothing unless a derived class overrides it.
        /// </summary>
        protected virtual void DeviceParameterSync()
        {
        }

        /// <summary>
        /// Empty here; this step does nothing unless a derived class overrides it.
        /// </summary>
        protected virtual void CustomizationSync()
        {
        }

        /// <summary>
        /// Runs second, right before UpdateUserDefinedColumns, which reads the definitions written
        /// here.
        /// </summary>
        protected virtual void UserDefinedFieldsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.UserDefinedFields);
            mLog.Append("UserDefinedFieldsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfUserDefinedField>>(DbStreamDataTypes.UserDefinedFields),
                new UserDefinedFieldDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Asks each stored field definition to add its own column through the connection. This
        /// runs before the tables whose updaters are given the field cache.
        /// </summary>
        protected virtual void UpdateUserDefinedColumns()
        {
            SynchronizationStatusUpdated($"{GUIStrings.UserDefinedFields}: {GUIStrings.Database}");
            mLog.Append("UpdateUserDefinedColumns ");
            mStopWatch.Restart();

            List<WcfUserDefinedField> tmpUdfList;
            // Without a cache, the definitions are read straight from the database. With a cache,
            // it is refreshed first so it includes the rows just written by UserDefinedFieldsSync.
            if (mInfo.UserDefinedFieldCache == null)
            {
                tmpUdfList = new WcfUserDefinedFieldGetter(mDbConnection).GetAll();
            }
            else
            {
                mInfo.UserDefinedFieldCache.RefreshCache(mDbConnection);
                tmpUdfList = mInfo.UserDefinedFieldCache.GetAllUserDefinedFields(mDbConnection);
            }

            // Only the count is logged here. The elapsed time covers the refresh, the read and all
            // column additions together.
            mLog.Append($"Updating db to add {tmpUdfList.Count} user defined columns ");
            var db = new UserDefinedFieldDb(mDbConnection, mUseServiceDb);
            foreach (var udf in tmpUdfList)
            {
                // Example: with three definitions, AddColumn is called three times in list order.
                // An exception from any call stops the whole sync.
                udf.AddColumn(mDbConnection);
            }
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        protected virtual void WorkOrderWhiteListSync()
        {
            SynchronizationStatusUpdated(GUIStrings.WorkOrderWhiteList);
            mLog.Append("WorkOrderWhiteListSync ");
            // The whitelist arrives as plain strings and is written in bulk.
            var request = DeserializeStreamRequest<List<string>>(DbStreamDataTypes.WorkOrderWhiteList);

            WriteItemsToDbBulk(request, new WorkOrderWhiteListDb(mDbConnection));
        }

        /// <summary>
        /// Fetches the same whitelist without storing it. It goes through StreamDbItems, so it
        /// works without a prior SyncWithService.
        /// </summary>
        public List<string> PullWorkOrderWhiteList()
        {
            return StreamDbItems<List<string>>(DbStreamDataTypes.WorkOrderWhiteList, ConditionLocations.TS_ExpendableUpdateView);
        }

        protected virtual void AssignedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AssignedTools);
            mLog.Append($"AssignedToolsSync ");
            // Relation pairs for assigned tools, written after tools and employees exist in the
            // step order.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.AssignedTools),
                new AssignedToolsDb(mDbConnection));
        }

        /// <summary>
        /// Protected but not virtual, so derived classes can call this step but cannot replace it.
        /// </summary>
        protected void CategoriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Categories);
            mLog.Append($"CategoriesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfCategory>>(DbStreamDataTypes.Categories),
                new CategoryDb(mDbConnection, mUseServiceDb));
        }

        private void Categories_MasterToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Categories + " - " + GUIStrings.MasterTools);
            mLog.Append($"Categories_MasterToolsSync ");
            // Runs directly after CategoriesSync and well after MasterToolsSync, so both sides of
            // each pair have already been written.
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIdRelation>>(DbStreamDataTypes.Categories_MasterTools),
                new CategoryMasterToolsDb(mDbConnection));
        }

        /// <summary>
        /// Not virtual; automations are downloaded and written in bulk near the end of the run.
        /// </summary>
        protected void AutomationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Automations);
            mLog.Append("AutomationsSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfAutomation>>(DbStreamDataTypes.Automations),
                               new AutomationDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// The last step. After it returns, SyncWithService refreshes the field cache and writes
        /// the log.
        /// </summary>
        protected void IssueRulesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.IssueRules);
            mLog.Append("IssueRulesSync ");
            WriteItemsToDbBulk(DeserializeStreamRequest<List<WcfIssueRule>>(DbStreamDataTypes.IssueRules),
                               new IssueRuleDb(mDbConnection));
        }
    }
}
