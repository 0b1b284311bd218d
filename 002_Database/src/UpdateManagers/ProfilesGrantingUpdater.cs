/*
 * Replaces the set of profiles granted by one profile. ManageUpdate requires a granted list and an
 * existing profile that has not been replaced. It snapshots the current grants as mPreviousItem,
 * then writes the new list in one call. Validate always returns no errors, so these checks in
 * ManageUpdate are the only guard. LogChanges compares the request against the snapshot.
 */
using System;
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class ProfilesGrantingUpdater : IDbUpdateManager
    {
        private readonly WcfProfilesGrantingUpdate mUpdate;
        private WcfProfilesGrantingUpdate mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGrantingUpdated;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ProfilesGrantingUpdater(WcfProfilesGrantingUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ProfilesGrantingUpdater);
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
            return ProfilesGrantingChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ToolControlSystem.ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            if (mUpdate.ProfilesGranted == null)
            {
                // Only null is rejected; an empty array passes through to the write.
                throw new System.ArgumentNullException(nameof(mUpdate.ProfilesGranted));
            }
            ProfilesGrantingDb dbProfilesGrantingRemote = new ProfilesGrantingDb(logInfo.DbConnection);
            WcfProfile profile = new WcfProfileGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ProfileId);
            if (profile == null)
            {
                throw new System.ArgumentException(string.Format("ProfileId {0} not found", mUpdate.ProfileId));
            }
            // A profile with ReplacementProfileId set may not receive new grants.
            if (profile.ReplacementProfileId != null)
            {
                throw new System.ArgumentException(
                    string.Format("ProfileId {0} ({1}) has been replaced", mUpdate.ProfileId, profile.Name));
            }
            // The snapshot is taken before the write, so it holds the grants as they were. For
            // example, stored grants 2 and 3 replaced by 3 and 4 leave mPreviousItem holding 2 and
            // 3.
            mPreviousItem = new WcfProfilesGrantingUpdate()
            {
                ProfileId = mUpdate.ProfileId,
                ProfilesGranted = dbProfilesGrantingRemote.GetProfilesGrantingForId(mUpdate.ProfileId).ToArray()
            };
            dbProfilesGrantingRemote.UpdateProfilesGrantingForMaster(mUpdate.ProfileId, mUpdate.ProfilesGranted);
        }
    }
}
