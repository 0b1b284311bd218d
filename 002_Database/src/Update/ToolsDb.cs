/*
 * Writes tool records and their RFID tag rows to the Tools and Tags tables, and runs a few read
 * queries over them, all through one shared DbConnection. Inserts can be single or bulk, with the
 * single insert either supplying the ID or letting the database generate it, depending on
 * mUseIdentityPK. Update, Deactivate and Delete keep a tool's row in Tags in step with its Tag
 * value. The ClearTagNotAssignedToTool and ClearUniqueFieldsNotAssignedToId methods free a tag,
 * CustomerId or ColorTag from every other tool. A caller can run them before assigning that value
 * to one tool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System.Linq;
using Database.DisplayClasses;

namespace Database.Update
{
    /// <summary>
    /// Every command is built by DalFactory on mDbConnection, so the connection must be usable
    /// before any method here is called.
    /// </summary>
    public class ToolsDb : IDbUpdaterFull<WcfTool>, IDbUpdaterBulk<WcfTool>, IDbDeleteById
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the single-tool Add omits the ID column, lets the database generate it and
        /// writes the new ID back into the tool object; the bulk Add does not consult this flag.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public ToolsDb(DbConnection dbConnection, bool useIdentityPK)
        {
            this.mDbConnection = dbConnection;
            this.mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Rows are added positionally, so each value list must follow the column order declared
        /// for its table.
        /// </summary>
        public void Add(List<WcfTool> tools)
        {
            using (DataTable dtTools = new DataTable())
            {
                dtTools.Columns.Add("ID", typeof(int));
                dtTools.Columns.Add("Deactivated", typeof(bool));
                dtTools.Columns.Add("PocketID", typeof(int));
                dtTools.Columns.Add("MasterToolID", typeof(int));
                dtTools.Columns.Add("DefaultToolID", typeof(int));
                dtTools.Columns.Add("HomeLocationID", typeof(int));
                dtTools.Columns.Add("DeviceLocationID", typeof(int));
                dtTools.Columns.Add("CustomerID", typeof(string));
                dtTools.Columns.Add("SerialNumber", typeof(string));
                dtTools.Columns.Add("User01", typeof(string));
                dtTools.Columns.Add("User02", typeof(string));
                dtTools.Columns.Add("Quantity", typeof(decimal));
                dtTools.Columns.Add("QuantityThreshold", typeof(decimal));
                dtTools.Columns.Add("ColorTag", typeof(int));

                // Tag rows carry only the tag and the tool's own ID, with LocationID and
                // MasterToolID left null, so the tool IDs in the list must already be final when
                // this runs.
                using (DataTable dtTags = new DataTable())
                {
                    dtTags.Columns.Add("Tag", typeof(string));
                    dtTags.Columns.Add("ToolID", typeof(int));
                    dtTags.Columns.Add("LocationID", typeof(int));
                    dtTags.Columns.Add("MasterToolID", typeof(int));
                    for (int i = 0; i < tools.Count; i++)
                    {
                        dtTools.Rows.Add(tools[i].ID,
                            tools[i].Deactivated,
                            tools[i].PocketID,
                            tools[i].MasterToolID,
                            tools[i].DefaultToolID,
                            tools[i].HomeLocationID,
                            tools[i].DeviceLocationID,
                            tools[i].CustomerID,
                            tools[i].SerialNumber,
                            tools[i].User01,
                            tools[i].User02,
                            tools[i].Quantity,
                            tools[i].QuantityThreshold,
                            tools[i].ColorTag);

                        // Tools without a tag get no Tags row; for a list where no tool has a tag,
                        // only the Tools bulk insert runs.
                        if (tools[i].Tag != null)
                        {
                            dtTags.Rows.Add(tools[i].Tag, tools[i].ID, null, null);
                        }
                    }

                    // Tools are inserted before Tags so the tool IDs referenced by the tag rows
                    // already exist when the tags arrive.
                    DalFactory.BulkInsert(mDbConnection, "Tools", dtTools);
                    if (dtTags.Rows.Count > 0)
                    {
                        DalFactory.BulkInsert(mDbConnection, "Tags", dtTags);
                    }
                }
            }
        }

        public void Add(WcfTool tool)
        {

            // In identity mode the ID goes through a table variable instead of a bare OUTPUT: the
            // Tags insert can reuse it via @toolId, and the trailing SELECT returns it. The
            // assignment SELECT produces no result set, so the trailing SELECT is the first one
            // ExecuteScalar sees. Trace with mUseIdentityPK false, ID 42 and Tag "A": one Tools
            // row with ID 42 and one Tags row ("A", 42) are inserted and nothing is read back.
            using (DbCommand command = DalFactory.GetDbCommand(@"
            " + (mUseIdentityPK ? @"
            DECLARE @toolId int
            DECLARE @table table (id int)
            " : string.Empty) + @"
            INSERT INTO Tools
            (
                " + (mUseIdentityPK ? string.Empty : @"ID, ") + @"
                Deactivated,
                PocketID,
                MasterToolID,
                DefaultToolID,
                HomeLocationID,
                DeviceLocationID,
                CustomerID,
                SerialNumber,
                User01,
                User02,
                Quantity,
                QuantityThreshold,
                ColorTag
            )
            " + (mUseIdentityPK ? @"OUTPUT INSERTED.ID into @table" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : @"@id, ") + @"
                @Deactivated,
                @PocketID,
                @MasterToolID,
                @DefaultToolID,
                @HomeLocationID,
                @DeviceLocationID,
                @CustomerID,
                @SerialNumber,
                @User01,
                @User02,
                @Quantity,
                @QuantityThreshold,
                @ColorTag
            );
            " + (mUseIdentityPK ? "SELECT @toolId = id from @table;" : string.Empty) + @"

            " +
             (tool.Tag != null ? @"
                INSERT INTO Tags
                (
                    Tag,
                    ToolId
                )
                VALUES
                (
                    @tag,
                    " + (mUseIdentityPK ? "@toolId" : "@id") + @"
                )
            " : string.Empty) + @"

            " + (mUseIdentityPK ? "SELECT id from @table;" : string.Empty) + @"

            ", mDbConnection))
            {
                // AddParams always adds @tag, even when the Tags insert was left out of the text
                // because Tag is null.
                this.AddParams(command, tool);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, tool.ID));
                    command.ExecuteNonQuery();
                }
                else
                {

                    // Overwrites the caller's tool.ID with the generated value, so the caller sees
                    // the stored ID after the call; the cast expects the database to return an
                    // int.
                    tool.ID = (int)command.ExecuteScalar();
                }

            }
        }

        private void AddParams(DbCommand command, WcfTool tool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@Deactivated", SqlDbType.Bit, tool.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@PocketID", SqlDbType.Int, tool.PocketID.HasValue ? tool.PocketID.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@MasterToolID", SqlDbType.Int, tool.MasterToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@DefaultToolID", SqlDbType.Int, tool.DefaultToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@HomeLocationID", SqlDbType.Int, tool.HomeLocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@DeviceLocationID", SqlDbType.Int, tool.DeviceLocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@CustomerID", SqlDbType.NVarChar, tool.CustomerID ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@SerialNumber", SqlDbType.NVarChar, tool.SerialNumber ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@User01", SqlDbType.NVarChar, tool.User01 ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@User02", SqlDbType.NVarChar, tool.User02 ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@Quantity", SqlDbType.Decimal, tool.Quantity));
            command.Parameters.Add(DalFactory.GetDbParameter("@QuantityThreshold", SqlDbType.Decimal, tool.QuantityThreshold.HasValue ? tool.QuantityThreshold.Value : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@ColorTag", SqlDbType.Int, tool.ColorTag.HasValue ? (object)tool.ColorTag.Value : DBNull.Value));

            command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tool.Tag ?? (object)DBNull.Value));

        }

        /// <summary>
        /// Rewrites every column from the object, then brings the Tags row in line with tool.Tag. A
        /// null Tag deletes the tool's tag rows. A non-null Tag is an upsert: if a row exists,
        /// UPDATE changes it and the INSERT's NOT EXISTS check skips. If none exists, UPDATE
        /// touches zero rows and INSERT adds one. For example, tool 7 with no tag row and Tag "B"
        /// ends with exactly one row ("B", 7).
        /// </summary>
        public void Update(WcfTool tool)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE Tools
                SET
                    Deactivated = @Deactivated,
                    PocketID = @PocketID,
                    MasterToolID = @MasterToolID,
                    DefaultToolID = @DefaultToolID,
                    HomeLocationID = @HomeLocationID,
                    DeviceLocationID = @DeviceLocationID,
                    CustomerID = @CustomerID,
                    SerialNumber = @SerialNumber,
                    User01 = @User01,
                    User02 = @User02,
                    Quantity = @Quantity,
                    QuantityThreshold = @QuantityThreshold,
                    ColorTag = @ColorTag
                    
                WHERE ID = @targetId;

            " +
           (tool.Tag == null ? @"
                DELETE FROM Tags WHERE ToolID=@targetId;
            " :
            @"
                    UPDATE Tags 
                    SET
                        Tag = @tag
                    WHERE ToolID=@targetId;

                    INSERT INTO Tags
                    (
                        Tag,
                        ToolID
                    )
                    SELECT @tag, @targetId
                    WHERE NOT EXISTS(
                        SELECT 1 FROM Tags
                        WHERE ToolID=@targetId);
            ") + @"
            ", mDbConnection))
            {
                this.AddParams(command, tool);

                // @targetId is separate from the column parameters because AddParams has no ID
                // parameter; the WHERE clause and both Tags statements key on it.
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, tool.ID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Changes only Quantity; a toolId with no matching row updates nothing and raises no
        /// error.
        /// </summary>
        public void UpdateQuantity(int toolId, decimal quantity)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE Tools
                SET
                    Quantity = @Quantity 
                    
                WHERE ID = @targetId;
            ", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@Quantity", SqlDbType.Decimal, quantity));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, toolId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null pocketId is sent as DBNull, which clears the tool's pocket.
        /// </summary>
        public void UpdatePocket(int toolId, int? pocketId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET PocketId = @pocketId WHERE ID = @targetId;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId.HasValue ? pocketId.Value : (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, toolId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Both DeviceLocationId and HomeLocationID receive the same new location in one statement,
        /// so the two columns cannot end up pointing at different locations from this call.
        /// </summary>
        public void UpdateToolResponsibility(int toolId, int newLocationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
                UPDATE Tools
                SET
                    DeviceLocationId = @newLocationId,
                    HomeLocationID = @newLocationId

                WHERE ID = @targetId;
            ", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, toolId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Tag rows are deleted first, in the same command, so no Tags row is left pointing at the
        /// removed tool ID.
        /// </summary>
        public void Delete(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM Tags WHERE ToolId = @targetId;
                  DELETE FROM Tools WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Mutates the caller's object before saving: Tag set to null makes Update delete the
        /// tool's tag rows, and ColorTag null writes NULL to that column. The object passed in
        /// reflects the deactivated state after the call.
        /// </summary>
        public void Deactivate(WcfTool tool)
        {
            tool.Deactivated = true;
            tool.Tag = null;
            tool.ColorTag = null;
            Update(tool);
        }

        /// <summary>
        /// Deletes every Tags row holding this tag that belongs to another tool or to no tool,
        /// leaving only the row for toolId if there is one. A null tag returns before any database
        /// work.
        /// </summary>
        public void ClearTagNotAssignedToTool(int toolId, string tag)
        {
            if (tag == null)
            {
                return;
            }

            using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM Tags Where Tag = @targetTag AND (ToolID IS NULL OR ToolID <> @toolId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetTag", SqlDbType.NVarChar, tag ?? (object)DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Two independent statements: each non-null value is cleared from every other tool, while
        /// the tool with ID id keeps its own. Trace: id 7 and colorTag 3 set ColorTag to NULL on
        /// any other tool holding 3. If both arguments are null, nothing runs.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string customerId, int? colorTag)
        {
            if (customerId != null)
            {
                using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET CustomerId = NULL WHERE CustomerId = @customerId AND ID <> @id", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                    command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId ?? (object)DBNull.Value));
                    command.ExecuteNonQuery();
                }
            }
            if (colorTag.HasValue)
            {
                using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET ColorTag = NULL WHERE ColorTag = @colorTag AND ID <> @id", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                    command.Parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, colorTag.HasValue ? colorTag.Value : (object)DBNull.Value));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// ExecuteScalar returns null when no tool has this color tag, giving a null result. If
        /// several match, only the first returned row is used, and with no ORDER BY which one that
        /// is depends on the database.
        /// </summary>
        public int? GetToolIdFromColorTag(int colorTag)
        {
            int? id = null;
            using (DbCommand readCommand = DalFactory.GetDbCommand("Select t.ID From Tools t Where t.ColorTag = @colorTag", mDbConnection))
            {
                readCommand.Parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, colorTag));
                object result = readCommand.ExecuteScalar();
                if (result != null)
                    id = Convert.ToInt32(result);
            }
            return id;
        }

        /// <summary>
        /// Clears PocketID on every tool currently in the pocket, not just one.
        /// </summary>
        public void RemoveToolFromPocket(int pocketId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = NULL WHERE PocketID = @pocketId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns IDs of non-deactivated tools sharing the master tool; an empty list when none
        /// match.
        /// </summary>
        public List<int> GetActiveIdForMasterToolId(int masterToolId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT t.ID
FROM Tools as t
WHERE t.Deactivated = 0 AND t.MasterToolID = @masterToolId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<int> result = new List<int>();
                    while (reader.Read())
                    {
                        result.Add(Convert.ToInt32(reader["ID"]));
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Counts active tools whose home location appears as a Descendant of the given location in
        /// LocationsClosure. Whether the location itself is counted depends on the closure table
        /// holding a row pairing it with itself. COUNT yields 0 when nothing matches.
        /// </summary>
        public int GetManagedToolCountForLocation(int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT
   COUNT(t.Id)
FROM Tools t
WHERE
   t.Deactivated = 0 AND
   t.HomeLocationID IN
   (
     Select Descendant
     FROM LocationsClosure tree
     WHERE tree.Ancestor = @targetLocationID
   )
", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", SqlDbType.Int, locationId));
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public List<ToolTagStateData> GetToolTagStateData()
        {
            // Each IssueBehavior that ValuesWhereTrue yields for the negated
            // ValidToIssueOrReturnFromRfidCabinet test becomes a clause such as "(mt.IssueBehavior
            // <> 2)". The clauses are ANDed, so tools whose master tool has any of those behaviors
            // are dropped. The values come from the enum cast to int, not from caller input.
            IEnumerable<string> validBehaviorClauses = EnumHelpers.ValuesWhereTrue<IssueBehavior>((ib) => !IssueBehaviorHelper.ValidToIssueOrReturnFromRfidCabinet(ib))
                .Select(ib => string.Format("(mt.IssueBehavior <> {0})", (int)ib));

            // INNER JOIN on Tags keeps only tagged tools. The LEFT JOIN on ToolsParentChild with
            // ParentId IS NULL keeps only tools that are not listed as a child. A tool with
            // several tag or IssuedTools rows would appear once per combination.
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT
  t.ID
 ,Tags.Tag
 ,it.ToolID
 ,mt.PartNumber
 ,mt.Description
FROM Tools as t
INNER JOIN Tags ON Tags.ToolID = t.ID
INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
LEFT JOIN IssuedTools it ON it.ToolID = t.ID
LEFT JOIN ToolsParentChild tpc ON t.ID = tpc.ChildId
WHERE t.Deactivated = 0 AND tpc.ParentId IS NULL AND " + string.Join(" AND ", validBehaviorClauses) + @"
ORDER BY Tags.Tag ASC", mDbConnection))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<ToolTagStateData> result = new List<ToolTagStateData>();
                    while (reader.Read())
                    {
                        // Columns are read by position, so the SELECT list order must stay ID,
                        // Tag, issued ToolID, PartNumber, Description. Issued is true whenever the
                        // LEFT JOIN found an IssuedTools row for the tool.
                        result.Add(new ToolTagStateData
                        {
                            ID = Convert.ToInt32(reader[0]),
                            Tag = Convert.ToString(reader[1]),
                            Issued = !Convert.IsDBNull(reader[2]),
                            PartNumber = Convert.ToString(reader[3]),
                            Description = Convert.ToString(reader[4])
                        });
                    }
                    return result;
                }
            }
        }
    }
}
