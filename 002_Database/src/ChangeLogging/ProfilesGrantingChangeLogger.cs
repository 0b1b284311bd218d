using System.Collections.Generic;
using System.Linq;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Diffs the target profile ids that one profile grants; a grant is logged only as enabled or
    /// disabled, never as changed.
    /// </summary>
    public static class ProfilesGrantingChangeLogger
    {
        /// <summary>
        /// Returns all log changes for ProfileGrantings between the update and the info.
        /// In this case there is no add or change, since these two changes obfuscate the change.
        /// It's either got killed or got set.
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(this WcfProfilesGrantingUpdate update, WcfProfilesGrantingUpdate old, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();
            var profileDb = new ProfileDb(info);
            var profileGetter = new WcfProfileGetter(info.DbConnection, null, null);
            // Source profile name is read once; each target name costs its own lookup.
            var origProfileName = profileGetter.GetByPrimaryKey(update.ProfileId).Name;

            // log if there is a new entry in profilegrantings
            foreach (var newPg in update.ProfilesGranted)
            {
                // Grants are matched by target id alone, so other fields changing on an existing
                // grant log nothing.
                if (old.ProfilesGranted.FirstOrDefault(pg => pg.TargetProfileId == newPg.TargetProfileId) != null) continue;

                ret.Add(ProfileLogBuilder.ProfileGrantingEnabled(info.LogTime, info.EmployeeId, update.ProfileId, newPg.TargetProfileId,
                    origProfileName, profileGetter.GetByPrimaryKey(newPg.TargetProfileId).Name));
            }

            // log if an entry has been removed from profilegrantings
            foreach (var oldPg in old.ProfilesGranted)
            {
                // The old grants list must not be null; a new grant set is logged by passing an
                // old state with an empty list.
                if (update.ProfilesGranted.FirstOrDefault(pg => pg.TargetProfileId == oldPg.TargetProfileId) != null) continue;

                ret.Add(ProfileLogBuilder.ProfileGrantingDisabled(info.LogTime, info.EmployeeId, update.ProfileId, oldPg.TargetProfileId,
                    origProfileName, profileGetter.GetByPrimaryKey(oldPg.TargetProfileId).Name));
            }
            
            return ret;
        }
    }
}
