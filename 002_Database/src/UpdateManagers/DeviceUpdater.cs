/*
 * Adds or updates a device record keyed by serial number, creating the supporting location,
 * location-tree link and tool entries when the device is new. On a client that is neither the
 * service nor admin, a device whose serial differs from the local device's serial is treated as
 * added for the first time and stripped of its tool and version details. A new device gets a
 * location, a parent relation and, unless it is added for the first time, a tool built from a
 * default tool and a master tool. A known device is reactivated if its location was deactivated;
 * otherwise it keeps its stored location and tool. LogChanges compares against mPreviousItem,
 * which ManageUpdate fills.
 */
using System;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class DeviceUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateDevice;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly WcfDeviceUpdate mUpdate;
        private WcfDevice mPreviousItem;
        private readonly bool mIsService;
        private readonly bool mIsAdminClient;
        /// <summary>
        /// Serial number of the device this code runs on; it is compared case-insensitively in
        /// ManageUpdate.
        /// </summary>
        private readonly string mCurrentDeviceSerialNumber;
        /// <summary>
        /// Passed to the master tool database and getter when a master tool has to be created.
        /// </summary>
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public DeviceUpdater(WcfDeviceUpdate update, string mySerialNumber, IUserDefinedFieldCacheProvider udfCache, bool isService = false, bool isAdmin = false)
        {
            mUpdate = update;
            mIsService = isService;
            mIsAdminClient = isAdmin;
            mCurrentDeviceSerialNumber = mySerialNumber;
            mUdfCache = udfCache;
        }

        public string GetUpdateType()
        {
            return nameof(DeviceUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfDeviceUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsService);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // The parent-location logging ID comes from the update's InventoryLocationId.
            // ManageUpdate sets that value for new devices and overwrites it with the stored value
            // for known active devices.
            var parentLocationLoggingId = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(mUpdate.Device.InventoryLocationId);
            return DeviceChangeLogger.LogChanges(mUpdate.Device, mPreviousItem, logInfo, parentLocationLoggingId);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var isDeviceAddedFirstTime = false;
            // Only the onboard client path applies this rewrite; the service and the admin client
            // store the device fields as sent.
            if (!mIsService && !mIsAdminClient)
            {
                //if the serial number doesn't match, this is a new device being added to the system. clear its tool id
                if (!mUpdate.Device.SerialNumber.Equals(mCurrentDeviceSerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    mUpdate.Device.ToolId = null;
                    mUpdate.Device.SoftwareVersion = string.Empty;
                    mUpdate.Device.OsVersion = null;
                    mUpdate.Device.HwInfo = null;
                    // tell the onboard db to ignore any changes to this field in service
                    mUpdate.Device.LastConnect = null;
                    // A device added for the first time skips tool creation in the new-device
                    // branch below.
                    isDeviceAddedFirstTime = true;
                }
                else
                {
                    // For the local device, the software version is replaced with a fixed string
                    // regardless of what the update carried.
                    mUpdate.Device.SoftwareVersion = "9.18.1.0403";
                }
            }

            var deviceDb = new DeviceDb(logInfo.DbConnection);
            var locDb = new LocationDb(logInfo.DbConnection, mIsService);
            var locGetter = new WcfLocationGetter(logInfo.DbConnection);
            var deviceGetter = new WcfDeviceGetter(logInfo.DbConnection);
            mPreviousItem = deviceGetter.GetByPrimaryKey(mUpdate.Device.SerialNumber);
            // The previous device's location is loaded only for a known device; the reactivation
            // branch reads its Deactivated flag.
            var addedLoc = mPreviousItem == null ? null : locGetter.GetByPrimaryKey(mPreviousItem.InventoryLocationId);
            // Parsing the serial number supplies the location type and the default part number and
            // description used for the tool entry.
            var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(mUpdate.Device.SerialNumber);

            if (mPreviousItem == null)
            {
                // On the service database the location ID is -1 instead of the client's
                // InventoryLocationId. Both the name and the customer ID are the serial number.
                var loc = new WcfLocation(deviceInfo.Type)
                {
                    Id = mIsService ? -1 : mUpdate.Device.InventoryLocationId,
                    Name = mUpdate.Device.SerialNumber,
                    CustomerId = mUpdate.Device.SerialNumber
                };

                WcfLocation existingLocation = locGetter.GetByPrimaryKey(loc.Id);
                if (mIsService)
                {
                    //Add locations should not contain any detail locations
                    var validationErrors = WcfLocationValidator.Validate(loc, existingLocation, logInfo.DbConnection);
                    // Any validation error aborts the update before any location or device row is
                    // written.
                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocation, validationErrors);
                    }
                }

                // Marks that a location row already exists, which decides below between moving a
                // subtree and adding a fresh relation.
                var hasLocationRows = false;

                if (existingLocation == null)
                {
                    locDb.Add(loc);
                }
                else
                {
                    hasLocationRows = true;
                    // A row carrying the temporary name from LocationUpdater.GetTempLocationName
                    // is overwritten with the real location; an existing row with any other name
                    // is left as it is.
                    if (existingLocation.Name == LocationUpdater.GetTempLocationName(loc.Id))
                    {
                        //the location was a temporary create via an add update. remove to allow an update update
                        locDb.Update(loc);
                    }
                }

                if (mUpdate.ParentLocationId.HasValue)
                { //if the parent id is not inserted, this should create the location as a sibling of the parent.
                    var locTreeDb = new LocationTreeDb(logInfo.DbConnection);
                    var rel = new WcfIdRelation() { Id1 = mUpdate.ParentLocationId.Value, Id2 = loc.Id };
                    // If the parent relation already exists, the tree is left unchanged.
                    if (!locTreeDb.DoesRelationExist(rel))
                    {
                        //don't insert if the relation already exists
                        if (hasLocationRows)
                        {
                            locTreeDb.MoveSubTree(loc.Id, mUpdate.ParentLocationId.Value);
                        }
                        else
                        {
                            //if there is no location on the server the database didn't find this relationship, just add it
                            locTreeDb.Add(rel);
                        }
                    }

                    // The device is pointed at loc.Id, the same ID used for the location row
                    // above.
                    mUpdate.Device.InventoryLocationId = loc.Id;
                    if (!isDeviceAddedFirstTime)
                    {
                        AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, loc.Id, deviceInfo);
                    }
                }
                else
                {
                    // A new device must come with a parent location ID.
                    throw new ArgumentException("ParentLocationId does not have value for new device");
                }

                // The device row is added last, after its location, tree relation and any tool
                // entry, so its ToolId and InventoryLocationId refer to rows already written.
                deviceDb.Add(mUpdate.Device);
            }
            else
            {
                // A known device whose location is deactivated is being added back. The location
                // is reactivated, and the device is updated with its fields as sent, apart from a
                // restored ToolId.
                if (addedLoc.Deactivated)
                {
                    //reactivate this location. It is being added back. This shouldn't ever be false for the add loc, but check just in case
                    addedLoc.Deactivated = false;
                    locDb.Update(addedLoc);
                    //reactivate the tool for this device
                    if (mUpdate.Device.ToolId.HasValue || mPreviousItem.ToolId.HasValue)
                    {
                        // The previous tool is reactivated and reused, so the device keeps its
                        // earlier tool ID instead of receiving a new one.
                        if (mPreviousItem.ToolId.HasValue)
                        {
                            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
                            var tool = toolGetter.GetByPrimaryKey(mPreviousItem.ToolId.Value);
                            tool.Deactivated = false;
                            var toolDb = new ToolsDb(logInfo.DbConnection, mIsService);
                            toolDb.Update(tool);
                            mUpdate.Device.ToolId = tool.ID;
                        }
                        else
                        {
                            Log.Write(Log.Type.Error, "Expected to have a previous tool id and did not, creating it");
                            // Falls back to creating a fresh tool entry at the reactivated
                            // location when only the update carried a tool ID.
                            AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, addedLoc.Id, deviceInfo);
                        }
                    }

                    deviceDb.Update(mUpdate.Device);
                }
                else
                {
                    // For an active known device, the stored location and tool IDs take precedence
                    // over whatever the update carried.
                    mUpdate.Device.InventoryLocationId = mPreviousItem.InventoryLocationId;
                    mUpdate.Device.ToolId = mPreviousItem.ToolId;
                    deviceDb.Update(mUpdate.Device);
                }
            }
        }

        /// <summary>
        /// Makes sure a default tool exists for the model's part number with Device issue behavior,
        /// creating it together with a master tool when none is stored. It then adds a tool row at
        /// the device location and sets the device's ToolId to that tool. DefaultTool, MasterTool
        /// and Tool objects already on the update are reused rather than built again.
        /// </summary>
        private void AddToolEntryForDeviceUpdate(System.Data.Common.DbConnection dbConnection, LogInfo logInfo, int deviceLocationId, DeviceInfo deviceInfo)
        {
            //now insert the tool entry
            //The default tool will be based on the reed chamber location, so create it based on the device model
            string partNumber = deviceInfo.DefaultPartNumber;
            var defaultToolDb = new DefaultToolDb(dbConnection, mIsService);
            var defaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);
            var defaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(partNumber, IssueBehavior.Device);
            if (defaultTool == null)
            {
                if (mUpdate.DefaultTool == null)
                {
                    // New IDs are -1 on the service and the next available local ID on a client;
                    // the same rule applies to the master tool and the tool below.
                    mUpdate.DefaultTool = new WcfDefaultTool(mIsService ? -1 : defaultToolGetter.GetNextAvailableLocalId(), partNumber, deviceInfo.DefaultDescription, -1, IssueBehavior.Device);
                }

                //create a master tool entry to go with default tool
                var masterToolDb = new MasterToolDb(dbConnection, mIsService, mUdfCache);
                if (mUpdate.MasterTool == null)
                {
                    var newId = mIsService ? -1 : new WcfMasterToolGetter(dbConnection, mUdfCache).GetNextAvailableLocalId();
                    mUpdate.MasterTool = new WcfMasterTool
                    {
                        Id = newId,
                        Deactivated = false,
                        Description = mUpdate.DefaultTool.Description,
                        PartNumber = mUpdate.DefaultTool.PartNumber,
                        IssueBehavior = IssueBehavior.Device
                    };
                }

                // The master tool is added before the default tool so that the default tool's
                // MasterIdDefault can take its ID.
                masterToolDb.Add(mUpdate.MasterTool);
                if (mIsService)
                {
                    //The changes are not applied yet, but LogChanges only needs the original info. The changes will be updated separately.
                    RecordedEvents.AddRange(MasterToolChangeLogger.LogChanges(mUpdate.MasterTool, null, logInfo, null));
                }

                mUpdate.DefaultTool.MasterIdDefault = mUpdate.MasterTool.Id;
                defaultToolDb.Add(mUpdate.DefaultTool);
                // From here on, the newly created default tool stands in for the missing stored
                // one.
                defaultTool = mUpdate.DefaultTool;
            }

            var toolDb = new ToolsDb(dbConnection, mIsService);
            if (mUpdate.Tool == null)
            {
                var localId = mIsService ? -1 : new WcfToolGetter(logInfo.DbConnection).GetNextAvailableLocalId();
                // The tool is built from the default tool's master ID and ID, placed at the device
                // location, and given the update's ParentLocationId.
                mUpdate.Tool = new WcfTool(defaultTool.MasterIdDefault, defaultTool.Id, deviceLocationId, mUpdate.ParentLocationId, id: localId);
            }

            toolDb.Add(mUpdate.Tool);
            // The device row written afterwards by the caller carries this tool ID.
            mUpdate.Device.ToolId = mUpdate.Tool.ID;
        }
    }
}
