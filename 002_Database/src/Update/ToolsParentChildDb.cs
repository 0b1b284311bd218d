/*
 * Maintains parent–child links between tools in ToolsParentChild, where each row carries a
 * TopParentId for the root of its chain. A single Add detaches, clears or upserts a link,
 * depending on which ID is -1. A bulk Add inserts rows without checking for existing links.
 * Deletes work by child or by deactivated parent. An upsert only changes ParentId, so TopParentId
 * on moved rows and their descendants can go stale until RefreshAllTopParentIds rebuilds it for
 * the whole table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    // ===============================================================================================================
    public class ToolsParentChildDb : IDbUpdater<WcfToolsParentChild>, IDbUpdaterBulk<WcfToolsParentChild>
    {
        // private constructor attributes
        private readonly DbConnection mDbConnection;

        // ===============================================================================================================
        public ToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        // ===============================================================================================================
        public void Add(WcfToolsParentChild toolParentChild)
        {
            // A ParentId of -1 detaches the child by removing its link. This check comes first, so
            // when both IDs are -1 the child branch runs.
            if (toolParentChild.ParentId == -1) // if we were passed a child with no parent
            {
                using var subCmd = DalFactory.GetDbCommand("DELETE FROM ToolsParentChild where ChildId = @targetId", mDbConnection);
                subCmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, toolParentChild.ChildId));
                subCmd.ExecuteNonQuery();
            }
            else if (toolParentChild.ChildId == -1) // we are trying to set a parent with no children
            {
                // A ChildId of -1 removes every link under the parent, leaving it with no
                // children.
                using var subCmd = DalFactory.GetDbCommand("DELETE FROM ToolsParentChild where ParentId = @targetId",
                    mDbConnection);
                subCmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, toolParentChild.ParentId));
                subCmd.ExecuteNonQuery();
            }
            else
            {
                // When no top parent is given, the direct parent is used as the top. This value is
                // written back into the object passed in.
                toolParentChild.TopParentId = toolParentChild.TopParentId ?? toolParentChild.ParentId;

                // Upserts on ChildId. An existing row gets only its new ParentId and keeps its old
                // LocationGenericsId and TopParentId. The INSERT runs only when the child has no
                // row. Example: child 20 under parent 5, moved to parent 10, keeps its old
                // TopParentId until a refresh.
                using var cmd = DalFactory.GetDbCommand(
                    @"UPDATE ToolsParentChild SET ParentId = @parentId WHERE ChildId = @childId;
            INSERT INTO ToolsParentChild (ParentId, ChildId, LocationGenericsId, TopParentId)
            SELECT @parentId, @childId, @locationGenericsId, @topParentId
            WHERE NOT EXISTS(SELECT 1 FROM ToolsParentChild WHERE ChildId = @childId);", mDbConnection);

                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, toolParentChild.ParentId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@childId", SqlDbType.Int, toolParentChild.ChildId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationGenericsId", SqlDbType.Int,
                    toolParentChild.LocationGenericsId ?? (object)DBNull.Value));
                // TopParentId was filled in just above, so it always has a value here.
                cmd.Parameters.Add(DalFactory.GetDbParameter("@topParentId", SqlDbType.Int,
                    toolParentChild.TopParentId!.Value));

                cmd.ExecuteNonQuery();
            }
        }

        // ===============================================================================================================
        public void Add(List<WcfToolsParentChild> links)
        {
            using var linksTable = new DataTable();
            linksTable.Columns.Add("ParentId", typeof(int));
            linksTable.Columns.Add("ChildId", typeof(int));
            linksTable.Columns.Add("LocationGenericsId", typeof(int));
            linksTable.Columns.Add("TopParentId", typeof(int));

            // Applies the same top-parent default as the single Add, again written back into each
            // list item. Rows are inserted as they are, with no check for children that already
            // have a link.
            for (var i = 0; i < links.Count; i++)
            {
                links[i].TopParentId = links[i].TopParentId ?? links[i].ParentId;
                linksTable.Rows.Add(links[i].ParentId, links[i].ChildId, links[i].LocationGenericsId,
                    links[i].TopParentId!.Value);
            }

            DalFactory.BulkInsert(mDbConnection, "ToolsParentChild", linksTable);
        }

        // ===============================================================================================================
        public void Delete(WcfToolsParentChild item)
        {
            // Matches on ChildId only and ignores the item's ParentId, so every link of that child
            // is removed whatever its parent.
            using var cmd = DalFactory.GetDbCommand("DELETE FROM ToolsParentChild WHERE ChildId = @targetId",
                mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, item.ChildId));
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public void DeleteAllWithParentsAssignedToDeactivatedTools()
        {
            // Drops links whose parent tool is deactivated. Links where only the child is
            // deactivated remain.
            using var cmd = DalFactory.GetDbCommand(
                @"
DELETE FROM ToolsParentChild
WHERE ParentId IN (
  SELECT ParentId FROM ToolsParentChild pc
  INNER JOIN Tools
    ON (Tools.ID = pc.ParentId and Tools.Deactivated = 1 ))", mDbConnection);
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public void RefreshAllTopParentIds()
        {
            // The anchor takes rows whose parent is never a child, that is roots, and uses that
            // parent as the top. The recursive step gives each child row its parent row's top.
            // Example: links 1→2 and 2→3 give (1,2,top 1), then (2,3,top 1). The temp table is
            // filled before the DELETE because the CTE reads the live table. Links that no root
            // reaches, such as a cycle, are not copied back. The DalFactory fragments supply the
            // temp-table and recursive-CTE syntax.
            using var cmd = DalFactory.GetDbCommand(
                $@"
                -- Make a temp table to create the refreshed table
                {DalFactory.CREATE_TEMP_TABLE}ToolsParentChildTEMP
                (
	                ParentId            int		NOT NULL,
	                ChildId		        int		NOT NULL,
                    LocationGenericsId  int,
	                TopParentId         int		NOT NULL
                );                

                -- use recursion to copy the data from the table into the temp table and refresh the top parent id
                {DalFactory.RECURSIVE} kit_hierarchy AS (
                    SELECT  tpc.ParentId,
                            tpc.ChildId,
                            tpc.LocationGenericsId,
                            tpc.ParentId AS TopParentId
                    FROM ToolsParentChild tpc
                    LEFT JOIN ToolsParentChild prnt ON tpc.ParentId = prnt.ChildId
                    WHERE prnt.ChildId IS NULL
 
                    UNION ALL
   
                    SELECT  tpc.ParentId,
                            tpc.ChildId,
                            tpc.LocationGenericsId,
			                prnt.TopParentId
                    FROM ToolsParentChild tpc
                    INNER JOIN kit_hierarchy AS prnt ON tpc.ParentId = prnt.ChildId
                )
                INSERT INTO {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP(ParentId, ChildId, LocationGenericsId, TopParentId) 
                SELECT ParentId, ChildId, LocationGenericsId, TopParentId
                FROM kit_hierarchy;

				-- Empty the current table (this is faster than updating every existing row)
                DELETE FROM ToolsParentChild;
					
                -- copy everything from the temp table
				INSERT INTO ToolsParentChild (ParentId, ChildId, LocationGenericsId, TopParentId)
				SELECT ParentId, ChildId, LocationGenericsId, TopParentId FROM {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP;
					
                -- we are now finished with the temp table so drop it
				DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}ToolsParentChildTEMP;
            ", mDbConnection);
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public List<int> GetChildIdListForParentId(int parentId)
        {
            // Returns direct children only, with no grandchildren. The list is empty when the
            // parent has no children.
            using var childIdCmd = DalFactory.GetDbCommand("SELECT ChildId FROM ToolsParentChild WHERE ParentId = @parentId", mDbConnection);
            childIdCmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId));

            var childIds = new List<int>();
            using var reader = childIdCmd.ExecuteReader();
            while (reader.Read())
                childIds.Add(Convert.ToInt32(reader[0]));

            return childIds;
        }
    }
}
