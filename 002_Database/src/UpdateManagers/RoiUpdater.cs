/*
 * Updates one existing ROI record and nothing more. ManageUpdate loads the stored ROI by ID and
 * writes the update only if that ROI exists; otherwise it logs an error without throwing.
 * LogChanges returns no events. Validation uses WcfRoiValidator on the update alone, without the
 * database.
 */
using System.Collections.Generic;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class RoiUpdater : IDbUpdateManager
    {
        private readonly bool mUseDbIdentity;
        private readonly WcfRoi mUpdate;
        private WcfRoi mPreviousItem;
        private readonly bool mWritePendingUpdates;
        private readonly int mDeviceLocationId;
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.RoiChanged;

        /// <summary>
        /// Nothing here adds to it, so RecordedEvents stays empty.
        /// </summary>
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        // public method(s)
        public RoiUpdater(WcfRoi update, bool useDbIdentity, int deviceLocationId)
        {
            mUseDbIdentity = useDbIdentity;
            mUpdate = update;
            // Derived as the inverse of mUseDbIdentity rather than passed in.
            mWritePendingUpdates = !mUseDbIdentity;
            mDeviceLocationId = deviceLocationId;
        }

        public string GetUpdateType()
        {
            return nameof(RoiUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";

        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfRoiValidator.Validate(mUpdate);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            RoiDb dbRoi = new RoiDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfRoiGetter(logInfo.DbConnection)
                .GetByPrimaryKey(mUpdate.ID);
            // There is no add path, so an unknown ID leaves the table unchanged and only logs the
            // error.
            if (mPreviousItem != null)
            {
                dbRoi.Update(mUpdate);
            }
            else
            {
                Log.Write(Log.Type.Error,
                    string.Format("Roi ID {0} not found in db.  No update performed.",
                                                            mUpdate.ID));
            }
        }
    }
}
