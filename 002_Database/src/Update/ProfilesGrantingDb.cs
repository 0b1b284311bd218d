/*
 * Stores which profiles may grant which other profiles, one row per (GrantingProfileId,
 * TargetProfileId) pair in ProfilesGranting, and answers lookups over those pairs. Every method
 * runs its SQL on the one connection passed to the constructor, and builds its commands and
 * parameters through DalFactory. Writes go in one of two ways: as a bulk copy of a DataTable, or
 * as a full replacement of one granting profile's target set that is first staged in a temporary
 * table. Reads turn each result row into a WcfProfileGranting, except the employee lookup, which
 * returns NameId entries headed by a clear entry.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ProfilesGrantingDb : IDbUpdaterBulk<WcfProfileGranting>
    {
        /// <summary>
        /// Shared by every command the class creates; nothing in the class opens or closes it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public ProfilesGrantingDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        /// <summary>
        /// Bulk-copies the pairs as new rows. Nothing is compared with rows already stored, so the
        /// given pairs are added and existing ones stay as they are.
        /// </summary>
        public void Add(List<WcfProfileGranting> grantList)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("GrantingProfileId", typeof(int));
                dt.Columns.Add("TargetProfileId", typeof(int));

                for (var x = 0; x < grantList.Count; x ++)
                    dt.Rows.Add(grantList[x].GrantingProfileId, grantList[x].TargetProfileId);

                DalFactory.BulkInsert(mDbConnection, "ProfilesGranting", dt);
            }
        }

        /// <summary>
        /// Makes the stored targets of masterProfileId equal to the TargetProfileId values in
        /// grants. The targets go into a temporary table first, and then one statement reconciles
        /// ProfilesGranting against it. Only TargetProfileId is read from each grant;
        /// masterProfileId stands in for its GrantingProfileId. An empty array leaves the temporary
        /// table empty, so every grant of the master is removed.
        /// </summary>
        public void UpdateProfilesGrantingForMaster(int masterProfileId, WcfProfileGranting[] grants)
        {
            // Set only once the temporary table exists, so the finally block drops it only when
            // creation succeeded and a failed CREATE is not followed by a failing DROP.
            var tempCreated = false;
            try
            {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("TargetProfileId", typeof(int));
                for (var x = 0; x < grants.Length; x++)
                    dt.Rows.Add(grants[x].TargetProfileId);

                // create a temp table to hold the new grants
                using (var createCmd = DalFactory.GetDbCommand(
                    $@"
                {DalFactory.CREATE_TEMP_TABLE}TempProfilesGranting
                (
                    TargetProfileId  int
                );                
            ", mDbConnection))
                {
                    createCmd.ExecuteNonQuery();
                    tempCreated = true;
                }


                // Bulk-copies the targets into the temporary table, with the same prefix that the
                // DROP below prepends.
                DalFactory.BulkInsert(mDbConnection, $"{DalFactory.TEMP_TABLE_PREFIX}TempProfilesGranting", dt);
            }

            // Databases with MERGE change only the rows that differ; otherwise the master's rows
            // are deleted and rewritten in one batch.
            if (DalFactory.SupportsMerge)
            {
                // The ON clause matches on both columns, and the NOT MATCHED BY SOURCE branch
                // repeats the master filter, so rows of other granting profiles are never matched
                // or deleted. Example: stored targets {2,3} and new targets {3,4} insert 4, delete
                // 2 and leave 3 untouched.
                using (var dbc = DalFactory.GetDbCommand(
                    @"
                MERGE ProfilesGranting AS pg
                USING
                (SELECT * FROM #TempProfilesGranting) AS Source
                    ON (pg.TargetProfileId = Source.TargetProfileId AND pg.GrantingProfileId = @masterProfileId)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (GrantingProfileId, TargetProfileId)
                    VALUES (@masterProfileId, Source.TargetProfileId)
                    WHEN NOT MATCHED BY SOURCE AND pg.GrantingProfileId = @masterProfileId THEN DELETE;", mDbConnection))
                {
                    dbc.Parameters.Add(DalFactory.GetDbParameter(
                        "@masterProfileId", SqlDbType.Int, masterProfileId));
                    dbc.ExecuteNonQuery();
                }
            }
            else
            {
                // Reaches the same end set by deleting every row of the master and inserting one
                // row per temporary row, so pairs that stay are removed and inserted again.
                using (var dbc = DalFactory.GetDbCommand(
                    @"DELETE FROM ProfilesGranting WHERE GrantingProfileId = @masterProfileId;
                    INSERT INTO ProfilesGranting (GrantingProfileId, TargetProfileId)
                        SELECT @masterProfileId, TargetProfileId FROM TempProfilesGranting;", mDbConnection))
                {
                    dbc.Parameters.Add(DalFactory.GetDbParameter(
                        "@masterProfileId", SqlDbType.Int, masterProfileId));
                    dbc.ExecuteNonQuery();
                }                
            }

            }
            finally
            {
            // drop the temp table we created
            if (tempCreated)
            using (var deleteCmd = DalFactory.GetDbCommand($"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempProfilesGranting;", mDbConnection))
            {
                // Dropped explicitly so a second call on the same connection can create the table
                // again, also when a step above throws.
                deleteCmd.ExecuteNonQuery();
            }
            }
        }

        /// <summary>
        /// Removes every pair in which the profile appears on either side, both the profiles it
        /// grants and the profiles that grant it.
        /// </summary>
        public void RemoveAllProfilesGranting(int targetProfileId)
        {
            using (var dbc = DalFactory.GetDbCommand(
                @"DELETE FROM ProfilesGranting WHERE GrantingProfileId = @targetProfileId OR TargetProfileId = @targetProfileId",
                mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter(
                    "@targetProfileId", SqlDbType.Int, targetProfileId));

                dbc.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns every stored pair, or an empty list when there are none.
        /// </summary>
        public List<WcfProfileGranting> GetProfilesGrantingList()
        {
            using (var dbc = DalFactory.GetDbCommand("SELECT * FROM ProfilesGranting", mDbConnection))
            {
                var retVal = new List<WcfProfileGranting>();
                using (DbDataReader dr = dbc.ExecuteReader())
                {
                    while (dr.Read())
                        retVal.Add(ExtractFromDataReader(dr));
                }
                return retVal;
            }
        }
        
        /// <summary>
        /// Returns only the pairs in which profileId is the granting side.
        /// </summary>
        public List<WcfProfileGranting> GetProfilesGrantingForId(int profileId)
        {
            using (var dbc = DalFactory.GetDbCommand("SELECT * FROM ProfilesGranting WHERE GrantingProfileId = @profileId", mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId));

                var retVal = new List<WcfProfileGranting>();
                using (DbDataReader dr = dbc.ExecuteReader())
                {
                    while (dr.Read())
                        retVal.Add(ExtractFromDataReader(dr));
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returns pairs granted by profileId whose target profile has a nonzero Protected value.
        /// The inner join also drops pairs whose target has no Profiles row.
        /// </summary>
        public List<WcfProfileGranting> GetProtectedProfilesGranting(int profileId)
        {
            using (var dbc = DalFactory.GetDbCommand(@"SELECT pg.* FROM ProfilesGranting pg INNER JOIN Profiles p ON p.Id = pg.TargetProfileId
WHERE GrantingProfileId = @profileId AND p.Protected <> 0", mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId));

                var retVal = new List<WcfProfileGranting>();
                using (DbDataReader dr = dbc.ExecuteReader())
                {
                    while (dr.Read())
                        retVal.Add(ExtractFromDataReader(dr));
                }
                return retVal;
            }
        }

        /// <summary>
        /// Lists the profiles an employee may grant at a location. It takes the profiles held at
        /// any location recorded as an ancestor of it in LocationsClosure, directly or through a
        /// group, then every target those profiles grant, named from Profiles. UNION and DISTINCT
        /// collapse profiles held both ways and targets granted by several held profiles.
        /// </summary>
        public List<NameId> GetProfilesGrantableByEmployeeAtLocation(int employeeId, int locationId)
        {
            using (var dbc = DalFactory.GetDbCommand(
                @"SELECT fp.Id, fp.Name FROM
(
  SELECT DISTINCT pg.TargetProfileId FROM
  (
    /* Gets profiles assigned through locations */
    SELECT P.Id
    FROM LocationsClosure tree
      INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
      INNER JOIN Profiles P ON elp.ProfileId = P.ID
    WHERE tree.Descendant = @targetLocationId AND elp.EmployeeId = @targetEmployeeId

    UNION

    /* Gets profiles assigned through groups */
    SELECT P.Id
    FROM LocationsClosure tree
       INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
       INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       INNER JOIN Profiles p ON p.ID = glp.ProfileId
    WHERE tree.Descendant = @targetLocationId AND eg.EmployeeId = @targetEmployeeId
  ) AS HeldProfiles

  INNER JOIN ProfilesGranting pg ON pg.GrantingProfileId = HeldProfiles.Id
) AS GrantableIds
  INNER JOIN Profiles AS fp ON GrantableIds.TargetProfileId = fp.ID",
                mDbConnection))
            {
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, employeeId));
                dbc.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));

                var retVal = new List<NameId>();
                // An entry with id -1 and the localized clear text always comes first, so the list
                // has at least one entry even when nothing is grantable. Example: if the employee
                // holds profile 3 at a parent location and 3 grants 7 and 8, the result is [(-1,
                // clear), (7, ...), (8, ...)].
                retVal.Add(new NameId(-1, $"({GUIStrings.Clear})"));
                using (DbDataReader dr = dbc.ExecuteReader())
                {
                    // Columns are read by position: 0 is fp.Id and 1 is fp.Name, as in the outer
                    // SELECT list.
                    while (dr.Read())
                        retVal.Add(new NameId(System.Convert.ToInt32(dr[0]), System.Convert.ToString(dr[1])));
                }
                return retVal;
            }
        }

        /// <summary>
        /// Reads both ids by column name, so it works for any query that returns these two columns,
        /// including the pg.* join.
        /// </summary>
        static WcfProfileGranting ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfProfileGranting
            {
                GrantingProfileId = System.Convert.ToInt32(dr["GrantingProfileId"]),
                TargetProfileId = System.Convert.ToInt32(dr["TargetProfileId"])
            };
        }
    }
}
