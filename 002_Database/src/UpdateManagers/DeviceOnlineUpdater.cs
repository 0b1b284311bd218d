/*
 * Records whether a device is online by adding or removing a DeviceOffline status on the tool
 * linked to the device, which is found by serial number. Going online deletes that status. Going
 * offline adds it only when the tool does not already have one, so repeated offline reports leave
 * a single row. Validation and change logging return empty lists.
 */
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class DeviceOnlineUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateDeviceOnline;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly string mDeviceSerialNumber;
        private readonly bool mIsOnline;
        private readonly bool mUseDbIdentity;

        public DeviceOnlineUpdater(string deviceSerialNumber, bool isOnline, bool useDbIdentity = false)
        {
            mDeviceSerialNumber = deviceSerialNumber;
            mIsOnline = isOnline;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(DeviceOnlineUpdater);
        }

        public string GetUpdateInfo()
        {
            return $"Device {mDeviceSerialNumber} is {(mIsOnline ? "Online" : "Offline")}";
        }

        public string GetPreviousInfo()
        {
            // Returns null rather than "(Empty)", because no previous status is read.
            return null;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new ToolStatusDb(logInfo.DbConnection);
            var deviceGetter = new WcfDeviceGetter(logInfo.DbConnection);
            var device = deviceGetter.GetByPrimaryKey(mDeviceSerialNumber);
            // Requires the device to exist and to have a tool ID; a null device or a null ToolId
            // throws here.
            var toolId = device.ToolId.Value;
            // The same status object serves the delete, the lookup by tool and status ID, and the
            // add.
            var toolStatus = new WcfToolStatus(toolId, (int)ToolStatuses.DeviceOffline, logInfo.LogTime, employeeId: null);
            if (mIsOnline)
            {
                db.Delete(toolStatus);
            }
            else
            {
                var localDeviceOffline = new WcfToolStatusGetter(logInfo.DbConnection).GetByToolIdAndStatusId(toolStatus.ToolID, toolStatus.StatusID);

                if (localDeviceOffline == null)
                {
                    db.Add(toolStatus);
                }
            }
        }
    }
}
