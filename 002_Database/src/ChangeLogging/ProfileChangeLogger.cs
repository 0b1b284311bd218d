using System.Collections.Generic;
using System.Linq;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Turns a profile update into audit entries for add, delete or migration, rename, protected
    /// flag and permissions.
    /// </summary>
    public static class ProfileChangeLogger
    {
        /// <summary>
        /// Returns all profile changes between the update and the info.
        /// If no previous is specified, assume adding new.
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old">The previous state the Profile was in before it was updated. If null, assume adding new</param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(this WcfProfile update, WcfProfile old, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();

            // log if whole row is new
            if (old == null)
            {
                // A new profile logs only the added entry and its allowed permissions; denied
                // permissions are skipped.
                ret.Add(ProfileLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                // The replacement old state is never read, since the method returns right after.
                old = new WcfProfile{Id = update.Id, Name = update.Name};
                if (update.Permissions != null)
                    foreach (var permission in update.Permissions)
                    {
                        if (!permission.Allowed)
                            continue;
                        ret.Add(ProfileLogBuilder.PermissionEnabled(info.LogTime, info.EmployeeId, update.Id, update.Name, permission.Task));
                    }
                // Returning here keeps a new profile from being checked for delete, rename or
                // protected changes.
                return ret;
            }

            // log if the new state has deleted, even when the row is currently in DB, because of ON CASCADE
            if (update.Delete)
            {
                // With a replacement id the delete is logged as a migration naming both profiles,
                // and no deleted entry is added.
                if (update.ReplacementProfileId != null)
                {
                    var profileGetter = new WcfProfileGetter(info.DbConnection, null, null);
                    var replace = profileGetter.GetByPrimaryKey(update.ReplacementProfileId.Value);
                    ret.Add(ProfileLogBuilder.Migrated(info.LogTime, info.EmployeeId, update.Id, update.ReplacementProfileId.Value,
                        update.Name, replace.Name));
                }
                else
                {
                    ret.Add(ProfileLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, old.Name));
                }

                return ret;
            }

            // log if name is changed
            if (update.Name != old.Name)
                ret.Add(ProfileLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name));

            // This entry carries no employee id, unlike the others.
            if (update.Protected != old.Protected)
                ret.Add(ProfileLogBuilder.ProtectedBitCorrection(info.LogTime, update.Id, update.Name));

            // compare permissions
            if (update.Permissions != null && old.Permissions != null)
                foreach (var permission in update.Permissions)
                {
                    // FirstOrDefault returns null when the old list lacks the task, and reading
                    // Allowed then throws if the element type is a class, so both lists are
                    // expected to hold the same tasks.
                    var oldPermAllowed = old.Permissions.FirstOrDefault(op => op.Task == permission.Task).Allowed;
                    if (oldPermAllowed == permission.Allowed)
                        continue; // no change

                    if (permission.Allowed)
                        ret.Add(ProfileLogBuilder.PermissionEnabled(info.LogTime, info.EmployeeId, update.Id, update.Name, permission.Task));
                    else
                        ret.Add(ProfileLogBuilder.PermissionDisabled(info.LogTime, info.EmployeeId, update.Id, update.Name, permission.Task));
                }

            return ret;
        }
    }
}
