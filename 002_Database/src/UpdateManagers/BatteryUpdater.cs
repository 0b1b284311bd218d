/*
 * Writes battery status in one of two modes, chosen by which constructor is used. In device mode
 * ManageUpdate snapshots every stored battery into mPreviousItem and empties the table. It then
 * re-adds only batteries that report present and pass validation, and queues a BatteryStatus
 * pending update for the device location. In location mode it hands the whole list to BatteryDb to
 * update states for one location and reads no previous state. LogChanges produces no events in
 * either mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class BatteryUpdater : IDbUpdateManager
    {
        /// <summary>
        /// True only when built with EventLogInfo; it selects the replace-everything path in
        /// ManageUpdate.
        /// </summary>
        private readonly bool mIsDevice;
        private readonly List<WcfBattery> mBatteryStatuses;
        private List<WcfBattery> mPreviousItem;
        /// <summary>
        /// Used only in location mode and left at 0 in device mode, where the location comes from
        /// mEventLogInfo instead.
        /// </summary>
        private readonly int mDeviceLocationId;
        private readonly EventLogInfo mEventLogInfo;

        public ConditionLocations ConditionLocation => ConditionLocations.BatteriesExist | ConditionLocations.LocationExists;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public BatteryUpdater(List<ToolControlSystem.Wcf.WcfBattery> batteryStatuses, int deviceLocationId)
        {
            mIsDevice = false;
            mBatteryStatuses = batteryStatuses;
            mDeviceLocationId = deviceLocationId;
        }
        public BatteryUpdater(List<ToolControlSystem.Wcf.WcfBattery> batteryStatuses, EventLogInfo eventInfo)
        {
            mIsDevice = true;
            mEventLogInfo = eventInfo;
            mBatteryStatuses = batteryStatuses;
        }


        public string GetPreviousInfo()
        {
            // Null in location mode and before ManageUpdate runs, which gives "(Empty)".
            if (mPreviousItem != null)
            {
                var builder = new StringBuilder();
                foreach (var item in mPreviousItem)
                {
                    builder.AppendLine(item.LogInfo());
                }
                return builder.ToString();
            }
            return "(Empty)";
        }

        public string GetUpdateInfo()
        {
            if (mBatteryStatuses != null)
            {
                var builder = new StringBuilder();
                foreach (var item in mBatteryStatuses)
                {
                    builder.AppendLine(item.LogInfo());
                }
                return builder.ToString();
            }
            return "(Empty)";
        }

        public string GetUpdateType()
        {
            return "BatteryUpdater";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var updateDb = new BatteryDb(logInfo.DbConnection);
            var getter = new WcfBatteryGetter(logInfo.DbConnection);
            if (mIsDevice)
            {
                mPreviousItem = getter.GetAll();
                updateDb.DeleteAll();
                // Batteries whose state is not present are dropped without a log entry, so after
                // the DeleteAll above they simply have no row.
                foreach (var battery in mBatteryStatuses.Where(batt => batt.BatteryState.IsBatteryPresent()))
                {
                    var errs = WcfBatteryValidator.Validate(battery);
                    // An invalid battery is logged and skipped rather than stopping the update, so
                    // the rest of the list is still stored.
                    if (errs.Count == 0)
                    {
                        updateDb.Add(battery);
                    }
                    else
                    {
                        Log.Write(Log.Type.Error, $"Invalid connected battery: {string.Join(",", errs)}\n {battery.LogInfo()}");
                    }
                }
                var pendingDb = new PendingUpdateDb(logInfo.DbConnection);
                // A single pending update is recorded under the device location from
                // mEventLogInfo, with 0 as its number argument.
                pendingDb.UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.BatteryStatus, 0, logInfo.LogTime) { LocationId = mEventLogInfo.DeviceLocationId });
            }
            else
            {
                // In location mode mEventLogInfo is null, so no pending update is queued on this
                // path.
                updateDb.UpdateBatteryStatesForLocation(mDeviceLocationId, mBatteryStatuses);
            }
        }



        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var errs = new List<ValidationError>();
            // A null list gives no errors. Errors from every battery are gathered, so one bad
            // entry fails validation here even though device-mode ManageUpdate would only skip it.
            if (mBatteryStatuses != null)
            {
                foreach (var battery in mBatteryStatuses)
                {
                    errs.AddRange(WcfBatteryValidator.Validate(battery));
                }
            }
            return errs;
        }
    }
}
