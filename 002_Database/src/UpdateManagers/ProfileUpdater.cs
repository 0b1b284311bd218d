/*
 * Adds, updates or deletes one profile while guarding the default profiles. ManageUpdate first
 * rejects any request that alters a protected name's default configuration, or that sets Protected
 * on another profile. It then loads the stored profile, forbids renaming to or from a protected
 * name, and chooses add, delete or update. A delete refuses replaced or protected profiles,
 * removes the profile's grants, and keeps the events returned by ProfileDb.Delete in
 * RecordedEvents.
 */
using System.Collections.Generic;
using System.Linq;
using Database.ChangeLogging;
using Database.Constants;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class ProfileUpdater : IDbUpdateManager
    {
        private readonly WcfProfile mUpdate;
        private WcfProfile mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfileUpdated;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ProfileUpdater(WcfProfile update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ProfileUpdater);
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
            return ProfileChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfProfileValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Ensure required protected profiles' configurations are unchanged
            if (ProfileDefaults.ProtectedNames.Any(pd => string.Equals(pd, mUpdate.Name, System.StringComparison.OrdinalIgnoreCase)))
            {
                // Names are compared ignoring case. First throws if no creator carries the name,
                // and the generated default must match the update or an ArgumentException follows.
                var def = ProfileDefaults.ProtectedNameCreators
                    .First(pnc => string.Equals(pnc.Name, mUpdate.Name, System.StringComparison.OrdinalIgnoreCase)).Generator();
                if (!def.ProfilesMatch(mUpdate))
                {
                    throw new System.ArgumentException("Cannot update protected profile " + mUpdate.Name + " to non-default values");
                }
            }
            else if (mUpdate.Protected)
            {
                // A profile whose name is not in the protected list may not carry the Protected
                // flag.
                throw new System.ArgumentException($"Cannot set protected bit for non protected profile {mUpdate.Name}");
            }

            // In db-identity mode ProfileDb is built from the whole LogInfo; otherwise it gets
            // only the connection, with the flag false.
            ProfileDb dbProfile = mUseDbIdentity ? new ProfileDb(logInfo) : new ProfileDb(logInfo.DbConnection, mUseDbIdentity);
            WcfProfileGetter dbProfileGetter = new WcfProfileGetter(logInfo.DbConnection);
            if (!mUseDbIdentity)
            {
                // Called only outside db-identity mode, and before the previous item is read.
                dbProfile.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            }
            mPreviousItem = dbProfileGetter.GetByPrimaryKey(mUpdate.Id);

            // Allow no name change on a protected profile
            if (mPreviousItem != null && ProfileDefaults.ProtectedNames.Any(pd => string.Equals(pd, mUpdate.Name, System.StringComparison.OrdinalIgnoreCase)
                                                                              || string.Equals(pd, mPreviousItem.Name, System.StringComparison.OrdinalIgnoreCase)))
            {
                // Checked when either the old or the new name is protected. Renaming a protected
                // profile, or renaming another profile to a protected name, throws. A change of
                // letter case alone passes.
                if (!string.Equals(mUpdate.Name, mPreviousItem.Name, System.StringComparison.OrdinalIgnoreCase))
                {
                    throw new System.ArgumentException("Attempt to change name on default profile " + mPreviousItem.Name);
                }
            }

            if (mPreviousItem == null)
            {
                if (mUpdate.Delete == true)
                {
                    // Deleting a missing profile throws in db-identity mode; otherwise the request
                    // returns without writing anything.
                    if (mUseDbIdentity)
                    {
                        throw new System.ArgumentException(string.Format("Cannot delete non-existing profile id {0}", mUpdate.Id));
                    }
                    else
                    {
                        return;
                    }
                }
                dbProfile.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete == true)
                {
                    // A stored ReplacementProfileId marks a profile that has already been deleted,
                    // so a second delete is refused.
                    if (mPreviousItem.ReplacementProfileId != null)
                    {
                        throw new System.ArgumentException(string.Format("Cannot delete already deleted profile id {0}", mUpdate.Id));
                    }
                    else if (mPreviousItem.Protected)
                    {
                        throw new System.ArgumentException(string.Format("Cannot delete protected profile {0} ({1})", mPreviousItem.Id, mPreviousItem.Name));
                    }
                    // The replacement is looked up only when one is requested. An id with no
                    // stored profile passes null to Delete.
                    var replaceementProfile = mUpdate.ReplacementProfileId == null ? null
                                            : dbProfileGetter.GetByPrimaryKey(mUpdate.ReplacementProfileId.Value);
                    // Remove any profile granting
                    new ProfilesGrantingDb(logInfo.DbConnection).RemoveAllProfilesGranting(mUpdate.Id);
                    RecordedEvents.AddRange(dbProfile.Delete(mUpdate, replaceementProfile));
                }
                else
                {
                    dbProfile.Update(mUpdate);
                }
            }
        }
    }
}
