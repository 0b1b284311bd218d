/*
 * Keeps the Profiles table and the protected default profiles in line with the code's definitions.
 * FillProfilesTableWithMissingTasks adds a bit column for each Permissions name the table lacks,
 * and then rewrites the protected profiles. InitializeDefaultProfiles, which runs only on the
 * service database, creates or corrects protected profiles and then their granting rights. The two
 * helper methods compute those updates without writing anything, and any logs they produce go to
 * the optional StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Database.ChangeLogging;
using Database.Constants;
using Database.Getters;
using Database.UpdateManagers;
using ToolControlSystem.Enums;
using Database.Update;
using ToolControlSystem.Wcf;
using System.Data;

namespace Database.TableFillers
{
    public static class ProfilesTableFiller
    {
        /// <summary>
        /// Permission names map directly to column names, so a newly added Permissions value
        /// becomes a new column the next time this runs.
        /// </summary>
        public static void FillProfilesTableWithMissingTasks(DbConnection dbConnection, bool isServiceDb, StringBuilder logs)
        {
            bool addedColumns = false;
            string[] permissions = Enum.GetNames(typeof(Permissions));
            foreach (string perm in permissions)
            {
                if (!DbModificationHelper.DbColumnExists("Profiles", perm, dbConnection))
                {
                    logs?.AppendLine($"Adding: {perm}");
                    int defaultPermVal = 0; // 0 = unchecked
                    // NOT NULL with a named default of 0 gives every existing profile the new
                    // permission unchecked.
                    string addCmd = $"ALTER TABLE Profiles ADD {perm} bit CONSTRAINT DF_Profiles_{perm} DEFAULT {defaultPermVal} NOT NULL";
                    using (var command = DalFactory.GetDbCommand(addCmd, dbConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                    addedColumns = true;
                }
            }

            // When columns were added, each protected profile is overwritten with its generator's
            // output at the id of the active profile with that name, so protected profiles get
            // their defined values for the new permissions.
            if (addedColumns)
            {
                ProfileDb profileDb = new ProfileDb(dbConnection, isServiceDb);
                foreach (var protectedProfileInfo in ProfileDefaults.ProtectedNameCreators)
                {
                    WcfProfile updatedProfile = protectedProfileInfo.Generator();
                    updatedProfile.Id = profileDb.GetActiveIdByName(protectedProfileInfo.Name);
                    profileDb.Update(updatedProfile);
                }
            }
        }

        /// <summary>
        /// Profiles are fixed before grantings because grantings refer to protected profiles by id.
        /// </summary>
        public static void InitializeDefaultProfiles(DbConnection dbConnection, bool isServiceDb, StringBuilder logs)
        {
            if (isServiceDb)
            {
                WcfProfileGetter profileGetter = new WcfProfileGetter(dbConnection, null, null);
                List<WcfProfile> profiles = profileGetter.FilterByActive();

                var logInfo = new LogInfo(dbConnection, -1, DateTime.UtcNow);

                foreach (var protectedProfileUpdate in GetUpdatesToProtectedProfiles(profiles, logs))
                {
                    ProfileUpdater profileUpdater = new ProfileUpdater(protectedProfileUpdate, isServiceDb);
                    profileUpdater.ManageUpdate(logInfo);
                }

                var dbGrantingProfiles = new ProfilesGrantingDb(dbConnection);

                // Active profiles are read again because the first phase may have added protected
                // profiles whose ids are needed here.
                var updates = GetUpdatesToProtectedProfilesGranting(profileGetter.FilterByActive(), dbGrantingProfiles, logs);
                foreach (var update in updates)
                {
                    var updater = new ProfilesGrantingUpdater(update, isServiceDb);
                    updater.ManageUpdate(logInfo);
                }
            }
            else
            {
                throw new NotSupportedException("Only supported on service");
            }
        }

        /// <summary>
        /// Names are compared case-insensitively. A missing protected profile is queued as the
        /// generator output with its default id, while a mismatched one is queued with the existing
        /// id so that the write targets that row. Profiles that are still marked Protected but
        /// whose name is no longer in the protected list have the flag cleared on the object passed
        /// in, and that object is queued.
        /// </summary>
        public static List<WcfProfile> GetUpdatesToProtectedProfiles(List<WcfProfile> existingProfiles, StringBuilder logs)
        {
            List<WcfProfile> updates = new List<WcfProfile>();

            foreach (var protectedProfile in ProfileDefaults.ProtectedNameCreators)
            {
                WcfProfile existingProfile = existingProfiles.FirstOrDefault(ep => string.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase));
                WcfProfile expectedProfile = protectedProfile.Generator();
                if (existingProfile == null)
                {
                    logs?.AppendLine($"Protected profile {protectedProfile.Name} did not exist");
                    updates.Add(expectedProfile);
                }
                else if (!existingProfile.ProfilesMatch(expectedProfile))
                {
                    logs?.AppendLine($"Protected profile {protectedProfile.Name} does not match expected");
                    expectedProfile.Id = existingProfile.Id;
                    updates.Add(expectedProfile);
                }
            }

            //Are there any profiles that are marked as protected but shouldn't be?  Account for possible deleted profiles
            foreach (WcfProfile existingProtectedProfile in existingProfiles.Where(ep => ep.Protected && !ProfileDefaults.ProtectedNames.Any(pn => string.Equals(pn, ep.Name, StringComparison.OrdinalIgnoreCase))).ToList())
            {
                existingProtectedProfile.Protected = false;
                logs?.AppendLine($"Profile {existingProtectedProfile.Name} is protected and should not be.  Updating");
                updates.Add(existingProtectedProfile);
            }

            return updates;
        }
        /// <summary>
        /// For each protected profile, the expected target ids come from its grantable names and
        /// are compared with the targets of its current protected grantings. Every protected
        /// profile and every grantable name must appear in existingProfiles, since both are looked
        /// up there. A mismatch is found when the counts differ or when an actual id is not
        /// expected. For example, expected {3,5} against actual {3,4} gives equal counts but Except
        /// yields {4}, so an update is queued.
        /// </summary>
        public static List<WcfProfilesGrantingUpdate> GetUpdatesToProtectedProfilesGranting(List<WcfProfile> existingProfiles, ProfilesGrantingDb dbGrantingProfiles, StringBuilder logs)
        {
            List<WcfProfilesGrantingUpdate> updates = new List<WcfProfilesGrantingUpdate>();

            foreach (var protectedProfile in ProfileDefaults.ProtectedNameCreators)
            {
                WcfProfile existing = existingProfiles.FirstOrDefault(ep => string.Equals(ep.Name, protectedProfile.Name, StringComparison.OrdinalIgnoreCase));
                List<int> expectedGrantingProtectedIds = new List<int>();
                foreach (string expectedName in protectedProfile.GrantableProtectedProfileNames)
                {
                    expectedGrantingProtectedIds.Add(existingProfiles.First(ep => string.Equals(ep.Name, expectedName, StringComparison.OrdinalIgnoreCase)).Id);
                }

                List<WcfProfileGranting> actualGrantings = dbGrantingProfiles.GetProtectedProfilesGranting(existing.Id);
                List<int> actualGrantingProtectedIds = actualGrantings.Select(pg => pg.TargetProfileId).ToList();

                if (actualGrantingProtectedIds.Count != expectedGrantingProtectedIds.Count || actualGrantingProtectedIds.Except(expectedGrantingProtectedIds).Count() > 0)
                {
                    logs?.AppendLine($"Protected profile {protectedProfile.Name} does not have expected protected granting rights.  Correcting");
                    WcfProfilesGrantingUpdate thisUpdate = new WcfProfilesGrantingUpdate() { ProfileId = existing.Id };
                    // The full granting list is loaded, the current protected targets are removed
                    // and the expected ones are appended, so non-protected grants are kept
                    // unchanged.
                    List<WcfProfileGranting> profilesGranting = dbGrantingProfiles.GetProfilesGrantingForId(existing.Id);
                    profilesGranting.RemoveAll(pg => actualGrantingProtectedIds.Contains(pg.TargetProfileId));
                    List<WcfProfileGranting> newValues = expectedGrantingProtectedIds.Select(pg => new WcfProfileGranting { GrantingProfileId = existing.Id, TargetProfileId = pg }).ToList();

                    profilesGranting.AddRange(newValues);
                    thisUpdate.ProfilesGranted = profilesGranting.ToArray();
                    updates.Add(thisUpdate);
                }
            }
            
            return updates;
        }
    }
}
