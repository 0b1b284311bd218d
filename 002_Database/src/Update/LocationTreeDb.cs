/*
 * Keeps a location hierarchy in the LocationsClosure table, where each row links an ancestor to a
 * descendant with the number of levels between them. Adding a node also writes its depth-zero self
 * row. Writer methods add, move, remap and delete rows with multi-statement SQL batches. Reader
 * methods join the table with Locations to build display trees, parent lists, paths, ancestor
 * lookups and permission answers. Every command runs on the single DbConnection handed to the
 * constructor, and nothing here opens, closes or wraps it in a transaction, so callers control
 * both. Static helpers render LocationTypes lists as inline SQL filters for several of the
 * queries.
 */
using Common;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.EventLog;

namespace Database.Update
{
    /// <summary>
    /// Serves both single-relation adds through IDbUpdater&lt;WcfIdRelation&gt; and whole-list adds
    /// through IDbUpdaterBulk&lt;WcfLocationClosure&gt;. Both write the same LocationsClosure
    /// table.
    /// </summary>
    public class LocationTreeDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfLocationClosure>
    {
        /// <summary>
        /// Shared by every query and by the WcfLocationGetter instances created below. The class
        /// stores it but never disposes it, so its lifetime belongs to the caller.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public LocationTreeDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation relation)
        {
            // Copies every path that ends at the parent and extends it by one level to the new
            // node, then adds the node's self row. For example, if parent 5 holds rows (1,5,1) and
            // (5,5,0), adding 9 writes (1,9,2), (5,9,1) and (9,9,0). If the parent has no rows,
            // only the self row is written, so the node becomes a separate root. Only rows ending
            // at the new node are written, so this suits a node that has no descendants yet.
            string query = @"INSERT INTO LocationsClosure
                    (Ancestor, Descendant, Depth)
                SELECT lc.Ancestor, @locationId, lc.Depth + 1
                    FROM LocationsClosure AS lc
                    WHERE lc.Descendant = @parentId
                UNION ALL
                    SELECT @locationId, @locationId, 0;";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                // Id2 is bound as the node and Id1 as its parent. DoesRelationExist and
                // IsDescendant use the same mapping.
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, relation.Id2));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, relation.Id1));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns every descendant at any depth, not only direct children, nearest levels first.
        /// The node's own self row is excluded. Order within one depth is whatever the database
        /// returns. An unknown id or a leaf gives an empty list.
        /// </summary>
        public List<int> GetListOfChildrenIds(int parentId)
        {
            string query = "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @parentId AND Descendant <> @parentId ORDER BY Depth ASC";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId));

                var result = new List<int>();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(Convert.ToInt32(reader[0]));
                }

                return result;
            }
        }

        /// <summary>
        /// Same rows as the overload above, but each descendant's LocationType is read so the
        /// filter can run in C# after the query. A null filter keeps every row.
        /// </summary>
        public List<int> GetListOfChildrenIds(int parentId, Func<LocationTypes, bool> locationTypeFilter)
        {
            string query = @"
SELECT loc.LocationType, Descendant FROM LocationsClosure 
INNER JOIN Locations AS loc ON loc.ID = Descendant 
WHERE Ancestor = @parentId AND Descendant <> @parentId ORDER BY Depth ASC";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId));

                var result = new List<int>();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The stored integer is cast straight to the enum, so a value that the
                        // enum does not name still reaches the filter.
                        LocationTypes locType = (LocationTypes)Convert.ToInt32(reader[0]);
                        if (locationTypeFilter == null || locationTypeFilter(locType))
                        {
                            result.Add(Convert.ToInt32(reader[1]));
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// True only for a direct parent-child link (Depth = 1). A deeper ancestor returns false.
        /// ExecuteScalar gives null when no row matches.
        /// </summary>
        public bool DoesRelationExist(WcfIdRelation relation)
        {
            string query = @"SELECT 1 FROM LocationsClosure
                    WHERE Ancestor = @parentId AND Descendant = @locationId AND Depth = 1";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, relation.Id2));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, relation.Id1));

                return cmd.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Matches at any depth, including zero. So when Id1 equals Id2 and the self row exists, a
        /// node counts as its own descendant.
        /// </summary>
        public bool IsDescendant(WcfIdRelation relation)
        {
            string query = @"SELECT 1 FROM LocationsClosure
                    WHERE Ancestor = @parentId AND Descendant = @locationId";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, relation.Id2));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, relation.Id1));

                return cmd.ExecuteScalar() != null;
            }
        }

        //--------------------------------------------------------------------------------------------------------
        // Closure Table Functions

        public void Add(List<WcfLocationClosure> links)
        {
            // Builds an in-memory table whose three column names match LocationsClosure, so
            // DalFactory.BulkInsert can send all rows at once. Rows are copied as given, with no
            // check for duplicates or missing self rows. An empty list produces an empty table.
            using (var dt = new DataTable())
            {
                dt.Columns.Add("Ancestor", typeof(int));
                dt.Columns.Add("Descendant", typeof(int));
                dt.Columns.Add("Depth", typeof(int));

                for (int i = 0; i < links.Count; ++i)
                {
                    dt.Rows.Add(links[i].Ancestor, links[i].Descendant, links[i].Depth);
                }

                DalFactory.BulkInsert(mDbConnection, "LocationsClosure", dt);
            }
        }

        /// <summary>
        /// Replaces the current tree with the new tree.
        /// </summary>
        /// <param name="links"></param>
        public void ReplaceTree(List<WcfLocationClosure> links)
        {
            // Every closure row is deleted first, so after the bulk insert the table holds exactly
            // the supplied links. Both steps run as separate commands on the same connection.
            const string query = "DELETE FROM LocationsClosure";

            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            Add(links);
        }

        /// <summary>
        /// Shortens by one level every path that runs from a strict ancestor of the node, through
        /// the node, to one of its descendants, then drops the node's own downward rows. Example
        /// with chain 1→5→9: the ancestor set is {1} and the descendant set is {9}, so (1,9,2)
        /// becomes (1,9,1), and the delete removes (5,9,1). Node 9 is then a direct child of 1,
        /// while 5 keeps its self row and its upward rows.
        /// </summary>
        public void MoveChildrenUpOneLevel(int locationId)
        {
            const string query = @"
UPDATE LocationsClosure SET Depth = Depth - 1
WHERE Ancestor IN (SELECT Ancestor FROM LocationsClosure WHERE Descendant = @nodeId AND Depth > 0)
 AND Descendant IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @nodeId AND Descendant <> @nodeId);

DELETE FROM LocationsClosure Where Ancestor = @nodeId AND Descendant <> @nodeId";

            var command = DalFactory.GetDbCommand(query, mDbConnection);
            command.Parameters.Add(DalFactory.GetDbParameter("@nodeId", SqlDbType.Int, locationId));

            // Both statements go in one batch, update before delete. The update's descendant
            // subquery reads the node's downward rows, which the delete removes.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Detaches the node's subtree from everything above it, joins the subtree under newHomeId,
        /// then erases every row naming the node. The depth sum has no +1 because the node itself
        /// disappears. Trace: in 1→5→9, deleting 5 with home 1 first removes (1,5,1) and (1,9,2).
        /// The insert crosses (1,1,0) with (5,5,0) and (5,9,1), giving (1,5,0) and (1,9,1). The
        /// last delete removes the rows with 5, leaving 9 as a child of 1.
        /// IsNewParentCircularReference can tell whether a new parent lies inside the node's own
        /// subtree.
        /// </summary>
        public void DeleteNodeMoveChildren(int locationId, int newHomeId)
        {
            const string query = @"
                DELETE FROM LocationsClosure
                    WHERE Descendant IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @nodeId)
                    AND Ancestor NOT IN (SELECT Descendant FROM LocationsCLosure WHERE Ancestor = @nodeId);

                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                    SELECT supertree.ancestor, subtree.descendant, supertree.Depth+subtree.Depth
                FROM LocationsClosure AS supertree CROSS JOIN LocationsClosure AS subtree
                WHERE subtree.ancestor = @nodeId
                AND supertree.descendant = @newParentId;

                DELETE FROM LocationsClosure WHERE Ancestor = @nodeId OR Descendant = @nodeId";

            // The statements must run in this order. The insert reads the node's subtree rows,
            // which survive the first delete and are removed only by the last.
            var command = DalFactory.GetDbCommand(query, mDbConnection);
            command.Parameters.Add(DalFactory.GetDbParameter("@nodeId", SqlDbType.Int, locationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@newParentId", SqlDbType.Int, newHomeId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Add a self-referential closure row.
        /// </summary>
        /// <param name="locationId"></param>
        public void AddSelfRelation(int locationId)
        {
            // Writes only the depth-zero row, so the node has no parent and counts as a root to
            // GetTreeRootId. Calling it twice for one id tries to insert a second identical row.
            var query = "INSERT INTO LocationsClosure (Ancestor, Descendant, Depth) SELECT @locationId, @locationId, 0;";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Move the specified subtree as a child of the specified parent ID.
        /// </summary>
        /// <param name="locationId">Move all children of this node.</param>
        /// <param name="newParentId">New parent ID for the specified node.</param>
        public void MoveSubTree(int locationId, int newParentId)
        {
            // The first delete removes every path from outside the subtree into it. The rows
            // inside the subtree stay, so the subtree keeps its shape. The insert then crosses
            // each path ending at the new parent with each path from the node, adding one level
            // for the new link. Example: moving 9, which has child 12, under 7 where 7 is a child
            // of 1 gives (1,9,2), (1,12,3), (7,9,1) and (7,12,2).
            const string query = @"
                DELETE FROM LocationsClosure
                    WHERE Descendant IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @nodeId)
                    AND Ancestor NOT IN (SELECT Descendant FROM LocationsCLosure WHERE Ancestor = @nodeId);

                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                    SELECT supertree.ancestor, subtree.descendant, supertree.Depth+subtree.Depth+1
                FROM LocationsClosure AS supertree CROSS JOIN LocationsClosure AS subtree
                WHERE subtree.ancestor = @nodeId
                AND supertree.descendant = @parentId;";

            // Both statements run as one batch through a single ExecuteNonQuery call.
            var command = DalFactory.GetDbCommand(query, mDbConnection);
            command.Parameters.Add(DalFactory.GetDbParameter("@nodeId", SqlDbType.Int, locationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, newParentId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Move all children of old to be children of new.  Delete old node.
        /// </summary>
        /// <param name="oldLocationId"></param>
        /// <param name="newLocationId"></param>
        public void RemapSubTree(int oldLocationId, int newLocationId)
        {
            // The first delete clears any place newLocationId already held in the tree. The first
            // insert gives it each of old's downward rows with itself as ancestor, keeping depths.
            // The second insert gives it each of old's upward rows with itself as descendant. The
            // last delete then removes every row that names old, including rows the inserts
            // produced from old's self row. Rows linking old's ancestors to its descendants do not
            // name old and stay as they are.
            const string query = @"
                DELETE FROM LocationsClosure WHERE Ancestor = @newLocationId OR Descendant = @newLocationId;

                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT @newLocationId, oldTree.Descendant, oldTree.Depth
                    FROM LocationsClosure oldTree
                    WHERE oldTree.Ancestor = @oldLocationId;

                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT oldTree.Ancestor, @newLocationId, oldTree.Depth
                    FROM LocationsClosure oldTree
                    WHERE oldTree.Descendant = @oldLocationId;

                DELETE FROM LocationsClosure WHERE Ancestor = @oldLocationId OR Descendant = @oldLocationId;
";

            var command = DalFactory.GetDbCommand(query, mDbConnection);
            command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// It is important to expect multiple Leaf nodes to be present (multiple rows actually in the Locations table with the ID of this node).
        /// </summary>
        /// <param name="leafId"></param>
        /// <param name="newParentId"></param>
        public void MoveLeaf(int leafId, int newParentId)
        {
            // Removes every upward row of the leaf except its self row. It then copies each path
            // ending at the new parent, the parent's self row included, one level deeper. With
            // parent 7 holding (1,7,1) and (7,7,0), the leaf gets (1,leaf,2) and (7,leaf,1). Rows
            // where the leaf is an ancestor of other nodes are not touched.
            const string query = @"
                DELETE FROM LocationsClosure WHERE Descendant = @leafId AND Ancestor <> @leafId;

                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                    SELECT ancestor, @leafId, Depth+1
                FROM LocationsClosure AS tree 
                WHERE tree.Descendant = @parentId";

            var command = DalFactory.GetDbCommand(query, mDbConnection);
            command.Parameters.Add(DalFactory.GetDbParameter("@leafId", SqlDbType.Int, leafId));
            command.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, newParentId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes every row that ends at the location, its self row included. Rows where it is the
        /// ancestor of another node are kept.
        /// </summary>
        public void DeleteLeaf(int locationId)
        {
            const string query = "DELETE FROM LocationsClosure WHERE Descendant = @locationId";

            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The outer join keeps a row only when its descendant has no ancestor other than that
        /// row's own ancestor. Only the self row of a node with no ancestors qualifies. A row
        /// (a,n,d) with d &gt; 0 is rejected by n's self row, and a self row of a non-root node is
        /// rejected by its parent's row.
        /// </summary>
        public NameId GetTreeRootId()
        {
            const string query = @"SELECT loc.Id, loc.Name FROM LocationsClosure AS lc
                    LEFT OUTER JOIN LocationsClosure AS anc
                    ON anc.descendant = lc.descendant AND anc.ancestor <> lc.ancestor
                    INNER JOIN Locations loc ON loc.Id = lc.Ancestor
                    WHERE anc.ancestor IS NULL";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            using (var rdr = cmd.ExecuteReader())
            {
                // If several roots exist, the first row read wins, and the query has no ORDER BY.
                // The inner join to Locations also drops a root that has no Locations row.
                if (rdr.Read())
                    return new NameId(Convert.ToInt32(rdr[0]), Convert.ToString(rdr[1]));
            }

            // Null means no root was found, for example when the table is empty.
            return null;
        }

        /// <summary>
        /// True when the proposed child is already an ancestor of the proposed parent at any depth.
        /// That includes the child and parent being the same id, because of the depth-zero self
        /// row. The COUNT result goes to DalFactory.CheckIfCommandReturnsNonZero.
        /// </summary>
        public bool IsNewParentCircularReference(int childLocationId, int parentLocationId)
        {
            const string query = "SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = @childId AND Descendant = @parentId";
            using (DbCommand cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@childId", SqlDbType.Int, childLocationId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentLocationId));

                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        public List<LocationTreeDisplay> GetOrgLocationTreeForGeneralHomeLocation()
        {
            // The condition selects the location types for which IsValidGeneralHomeLocation holds.
            return GetOrgLocationTreeForLocationTypeCondition(lt => lt.IsValidGeneralHomeLocation());
        }

        /// <summary>
        /// The predicate is not sent as a parameter. It is turned into a literal OR list of type
        /// values and spliced into the WHERE text, so the SQL changes with the condition.
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForLocationTypeCondition(Func<LocationTypes, bool> locationTypeCondition)
        {
            string query = @"	
                    SELECT DISTINCT loc.ID, loc.Name, prtTree.Ancestor, loc.LocationType, loc.CustomerID, depthTree.Depth
                    -- filtLoc will be filtered in the WHERE to just the active locations of interest (LOI)
                    FROM Locations filtLoc
                    -- We must find all steps in the tree between the LOI and root
                    -- ... Join to the LocationsClosure table to find all LOI ancestors including the LOI itself
                    INNER JOIN LocationsClosure filtTree ON filtTree.Descendant = filtLoc.ID
                    -- Find the locations for all ancestors
                    -- ... these will be the locations in the display tree
                    -- NOTE: This can generate multiple entries for common ancestors
                    -- ... don't forget to SELECT DISTINCT
                    INNER JOIN Locations AS loc ON loc.ID = filtTree.Ancestor
                    -- Find parents for all display tree locations
                    -- NOTE: This will filter out the root location since it has no parent
                    INNER JOIN LocationsClosure prtTree ON prtTree.Depth = 1 AND prtTree.Descendant = filtTree.Ancestor
                    -- Find depth from root for all display tree locations
                    -- ... this will be used to enforce the required order
                    INNER JOIN LocationsClosure AS depthTree ON depthTree.Ancestor = 1 AND depthTree.Descendant = prtTree.Descendant
                    -- filter to active and desired type(s)
                    WHERE " + GenerateLocationTypesSqlFilter("filtLoc", locationTypeCondition) + @" AND filtLoc.Deactivated = 0
                    -- order by depth from root to meet display tree build requirements ...
                    -- ... then order by parent ID to group the siblings
                    ORDER BY depthTree.Depth, prtTree.Ancestor";

            // The root row is added first because the parent join excludes it. It is its own
            // parent and is always typed OrgLocation, whatever is stored. The reader's depth column is
            // selected but not used.
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                // The root row goes in first, before any query row, so the result starts with the
                // tree's top entry.
                var ret = new List<LocationTreeDisplay>();
                // force to add ROOT LOCATION
                WcfLocation locRoot = new Getters.WcfLocationGetter(mDbConnection, null, null).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                // If the root location cannot be loaded, the list holds only the query rows.
                if (locRoot != null)
                {
                    ret.Add(new LocationTreeDisplay(locRoot.Id, locRoot.DisplayName, locRoot.Id, LocationTypes.OrgLocation, locRoot.CustomerId, false));
                }

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // The column order is id, name, parent id, type and customer id. A NULL
                        // customer becomes null, and the deactivated flag is always passed as
                        // false.
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                        Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                        (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false));
                    }
                }

                return ret;
            }
        }

        public List<LocationTreeDisplay> GetOrgLocationTreeExcludeTargetBranch(int targetId, bool includeToolCribAndSubLocations)
        {
            // Direct children only (tree.Depth = 1), of type OrgLocation, optionally together with crib
            // types through the static snippet. Anything in the target's subtree, target included,
            // is dropped. This stops a node from being offered as a parent inside its own branch.
            string query = $@"SELECT tree.Descendant, loc.Name, tree.Ancestor, loc.LocationType, loc.CustomerId FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = tree.Descendant
                INNER JOIN LocationsClosure AS depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {EventLog.ROOT_LOCATION_ID}
                WHERE tree.Depth = 1 AND (loc.LocationType = {(int)LocationTypes.OrgLocation} {(includeToolCribAndSubLocations ? includeToolCribSnippet : string.Empty)})
                  AND loc.Deactivated = 0
                  AND tree.Descendant NOT IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @targetLocationId)
                ORDER BY depthTree.Depth, tree.Ancestor";

            // Only targetId is a bound parameter. The root id and type values are inlined by the
            // interpolated string. The depthTree join limits rows to nodes under the root and
            // supplies the depth used for ordering.
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, targetId));

                var ret = new List<LocationTreeDisplay>();
                // force to add ROOT LOCATION
                WcfLocation locRoot = new Getters.WcfLocationGetter(mDbConnection, null, null).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                if (locRoot != null)
                {
                    ret.Add(new LocationTreeDisplay(locRoot.Id, locRoot.DisplayName, locRoot.Id, LocationTypes.OrgLocation, locRoot.CustomerId, false));
                }

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                        Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                        (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false));
                    }
                }

                return ret;
            }
        }

        public List<LocationTreeDisplay> GetOrgLocationTreeForToolCribSub(int targetId, bool excludeTargetSubBranch)
        {
            // Anchors the listing at the target's nearest OrgLocation, ToolCrib or ToolCribSub
            // ancestor, the target included. The anchor falls back to the root id when there is
            // none.
            int toolCribLocationId = GetParentLocationLoggingForLocationId(targetId);
            // depthTree includes the anchor's depth-zero self row, so the anchor itself is listed
            // with its own parent when its type passes the filter. Unlike the root-based readers,
            // no root row is forced in here. The type filter keeps types for which
            // ToolCribSub.IsParentTypeValid holds.
            string query = @"SELECT tree.Descendant, loc.Name, tree.Ancestor, loc.LocationType, loc.CustomerId FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = tree.Descendant
                INNER JOIN LocationsClosure AS depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = @toolCribLocationId
                WHERE tree.Depth = 1 AND " + GenerateLocationTypesSqlFilter("loc", lt => LocationTypes.ToolCribSub.IsParentTypeValid(lt)) + @"
                  AND loc.Deactivated = 0
                  " + (excludeTargetSubBranch ? "AND tree.Descendant NOT IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @targetLocationId)" : string.Empty) + @"
                ORDER BY depthTree.Depth, tree.Ancestor";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                // The target parameter is added only when the exclusion clause is in the SQL text,
                // which keeps parameters and text in step.
                if (excludeTargetSubBranch)
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, targetId));
                }
                cmd.Parameters.Add(DalFactory.GetDbParameter("@toolCribLocationId", SqlDbType.Int, toolCribLocationId));

                var ret = new List<LocationTreeDisplay>();

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                        Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                        (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false));
                    }
                }

                return ret;
            }
        }

        public List<LocationTreeDisplay> GetOrgLocationTreeForLockerHub()
        {
            // Only OrgLocation and ToolCribSub locations are listed, each with its direct parent.
            string query = $@"SELECT tree.Descendant, loc.Name, tree.Ancestor, loc.LocationType, loc.CustomerId FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = tree.Descendant
                INNER JOIN LocationsClosure AS depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {EventLog.ROOT_LOCATION_ID}
                WHERE tree.Depth = 1 AND (loc.LocationType = {(int)LocationTypes.OrgLocation} OR loc.LocationType = {(int)LocationTypes.ToolCribSub}) AND loc.Deactivated = 0
                ORDER BY depthTree.Depth, tree.Ancestor";

            // The root row is forced in first as in the other tree readers. No branch is excluded
            // and the query takes no parameters.
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                var ret = new List<LocationTreeDisplay>();
                // force to add ROOT LOCATION
                WcfLocation locRoot = new Getters.WcfLocationGetter(mDbConnection, null, null).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                if (locRoot != null)
                {
                    ret.Add(new LocationTreeDisplay(locRoot.Id, locRoot.DisplayName, locRoot.Id, LocationTypes.OrgLocation, locRoot.CustomerId, false));
                }

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                                Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                                (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false));
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// baseTree yields the base and all its descendants, and tree pairs each of them with its
        /// direct parent. Rows come out by distance from the base, then grouped by parent. The base
        /// appears too, with its parent, unless it has no depth-one row.
        /// </summary>
        public List<LocationTreeDisplay> GetLocationTreeDisplay(int baseLocationId, bool includeDeactivated = false)
        {
            // Since all the getters use INNER joins, we still need to special case ROOT.
            string query = $@"SELECT tree.Descendant, loc.Name, tree.Ancestor, loc.LocationType, loc.CustomerId, loc.Deactivated
                FROM LocationsClosure baseTree
                INNER JOIN Locations AS loc ON Id = baseTree.Descendant
				INNER JOIN LocationsClosure AS tree ON baseTree.Descendant = tree.Descendant AND tree.Depth = 1 
                WHERE baseTree.Ancestor = @baseLocationId {(includeDeactivated ? "" : "AND loc.Deactivated = 0")}
                ORDER BY baseTree.Depth, tree.Ancestor";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@baseLocationId", SqlDbType.Int, baseLocationId));

                var ret = new List<LocationTreeDisplay>();

                // The root has no depth-one row, so the join above never returns it. It is added
                // by hand before the query rows, so it stays first.
                if (baseLocationId == 1) // force to add ROOT LOCATION
                {
                    WcfLocation locRoot = new Getters.WcfLocationGetter(mDbConnection, null, null).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                    if (locRoot != null)
                    {
                        ret.Add(new LocationTreeDisplay(locRoot.Id, 
                                                        locRoot.DisplayName, 
                                                        locRoot.Id, 
                                                        LocationTypes.OrgLocation, 
                                                        locRoot.CustomerId, 
                                                        false));
                    }
                }

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Unlike the other tree readers, the sixth column carries the real
                        // Deactivated flag into the display entry.
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                            Convert.ToString(rdr[1]),
                                                            Convert.ToInt32(rdr[2]),
                                                            (LocationTypes)Convert.ToInt32(rdr[3]),
                                                            Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                            Convert.ToBoolean(rdr[5])));
                    }
                }

                return ret;
            }
        }

        public int GetCountOfWorkLocationsUnderLocationId(int locId)
        {
            // Counts active WorkLocation nodes at any depth under locId, the location
            // itself included.
            string query = $@"SELECT COUNT(*) FROM
LocationsClosure tree
INNER JOIN Locations loc ON loc.ID = tree.Descendant
WHERE tree.Ancestor = @locId AND loc.LocationType = {(int)LocationTypes.WorkLocation} AND loc.Deactivated = 0";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locId", SqlDbType.Int, locId));

                // COUNT(*) always returns one row, so the scalar is never null and an empty result
                // converts to 0.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns direct children only, because the depth-one test sits in the join. The location
        /// itself is not included, and every row's ancestor is locId. No ORDER BY is applied.
        /// </summary>
        public List<LocationTreeDisplay> GetChildLocationTreeDisplayNoParent(int locId)
        {
            string query = @"SELECT tree.Descendant, loc.Name, tree.Ancestor, loc.LocationType, loc.CustomerId FROM LocationsClosure tree
INNER JOIN Locations AS loc ON (Id = Descendant AND tree.Depth = 1)
WHERE tree.Ancestor = @locId AND loc.Deactivated = 0";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locId", SqlDbType.Int, locId));

                var ret = new List<LocationTreeDisplay>();
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                        Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                        (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false));
                    }
                }

                return ret;
            }
        }

        public List<LocationTreeDisplay> GetWorkLocationRootDisplay(int employeeId)
        {
            // Lists each active node under the literal root id 1 with its direct parent, plus that
            // root itself, whose only row is its self row. The two DISTINCT subqueries return each
            // location at most once per side, so the left joins cannot duplicate tree rows.
            // Sorting by LocationType DESC puts higher type values first among siblings. The
            // eighth column, tree.Depth, is not read below.
            string query = @"SELECT 
	tree.Descendant,
	loc.Name,
	tree.Ancestor,
	loc.LocationType,
	loc.CustomerID,
	elp.LocationId,
	glp.LocationId,
    tree.Depth
FROM LocationsClosure tree
INNER JOIN LocationsClosure depthTree ON depthTree.Ancestor = 1 AND depthTree.Descendant = tree.Descendant
INNER JOIN Locations loc ON loc.Id = tree.Descendant

LEFT JOIN
(
SELECT DISTINCT
	LocationId
FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
WHERE elp.EmployeeId = @targetEmployeeId AND (p.LocationInfoView = 1 OR p.LocationWorkIssueTo = 1)
) elp ON elp.LocationId = loc.ID

LEFT JOIN
(
SELECT DISTINCT
	glp.LocationId
FROM Employees_Groups eg INNER JOIN Groups_Locations_Profiles glp ON eg.GroupId = glp.GroupId
INNER JOIN Profiles p ON glp.ProfileId = p.ID
WHERE eg.EmployeeId = @targetEmployeeId AND (p.LocationInfoView = 1 OR p.LocationWorkIssueTo = 1)
) glp ON glp.LocationId = loc.ID

WHERE (tree.Depth = 1 OR loc.ID = 1) AND loc.Deactivated = 0 
ORDER BY depthTree.Depth, tree.Ancestor, LocationType DESC";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, employeeId));

                var ret = new List<LocationTreeDisplay>();

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Enabled is true only when the employee, directly or through a group, has
                        // a profile with LocationInfoView or LocationWorkIssueTo set on that exact
                        // location. Profiles on ancestors do not count.
                        ret.Add(new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                        Convert.ToString(rdr[1]),
                                                        Convert.ToInt32(rdr[2]),
                                                        (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                        false)
                        {
                            Enabled = !Convert.IsDBNull(rdr[5]) || !Convert.IsDBNull(rdr[6])
                        });
                    }
                }

                return ret;
            }
        }

        public LocationTreeDisplay GetSingleLocationTreeDisplay(int locId)
        {
            // The left join keeps a location with no parent row, such as the root. COALESCE then
            // reports the location as its own parent.
            string query = @"SELECT loc.ID as Descendant, loc.Name, COALESCE(tree.Ancestor, loc.ID) as Ancestor, loc.LocationType, loc.CustomerId FROM Locations AS loc
LEFT JOIN LocationsClosure tree ON (Id = tree.Descendant AND tree.Depth = 1)
WHERE loc.ID = @locId";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locId", SqlDbType.Int, locId));

                using (var rdr = cmd.ExecuteReader())
                {
                    // Only the first row is used. Null is returned when no Locations row has the
                    // id.
                    if (rdr.Read())
                    {
                        return new LocationTreeDisplay(Convert.ToInt32(rdr[0]),
                                                                Convert.ToString(rdr[1]),
                                                                Convert.ToInt32(rdr[2]),
                                                                (LocationTypes)Convert.ToInt32(rdr[3]),
                                                        Convert.IsDBNull(rdr[4]) ? null : Convert.ToString(rdr[4]),
                                                                false);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public bool IsAParent(int locId)
        {
            // Any direct child row makes this true, whether or not the child is deactivated.
            string query = @"SELECT 1 FROM LocationsClosure AS lc
WHERE lc.Ancestor = @locId AND lc.Depth = 1";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locId", SqlDbType.Int, locId));

                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public int GetAdminAncestorId(int id)
        {
            // Finds the nearest OrgLocation ancestor, the node itself included, by taking the smallest
            // depth. Returns -1 when there is none.
            string query = DalFactory.SelectTop(@"tree.Ancestor FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = Ancestor
                WHERE tree.Descendant = @id AND loc.LocationType = @adminType
                ORDER BY tree.Depth ASC", "1");

            // The type is bound as a parameter. DalFactory.SelectTop wraps the query to return at
            // most one row, the nearest match.
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@adminType", SqlDbType.Int, (int)LocationTypes.OrgLocation));

                // -1 stays when no row is read.
                int idRet = -1;
                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        idRet = Convert.ToInt32(rdr[0]);
                    }
                }

                return idRet;
            }
        }

        public int GetDeviceAncestorId(int id)
        {
            // Reads every ancestor, nearest first, the node itself at depth zero included. The
            // loop returns the first one whose type reports IsDevice.
            string query = @"SELECT loc.LocationType, tree.Ancestor FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = Ancestor
                WHERE tree.Descendant = @id
                ORDER BY tree.Depth ASC";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        try
                        {
                            // A NotImplementedException from IsDevice for some type is logged and
                            // that ancestor is skipped, so the walk goes on upward. -1 is returned
                            // if no ancestor qualifies.
                            if (((LocationTypes)Convert.ToInt32(rdr[0])).IsDevice())
                            {
                                return Convert.ToInt32(rdr[1]);
                            }
                        }
                        catch (NotImplementedException ex)
                        {
                            Log.Write(ex);
                        }
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// The query created here checks if employee has permission to a location; returns 0 -> No|Read|Write|Admin
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="locationId"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public static string CreatePermissionCheckQuery(string employeeId, string locationId, Permissions permission)
        {
            // Takes strings rather than values, so callers can pass parameter names such as
            // @employeeId and bind them afterwards. The permission is written into the text as a
            // column name. The +0 turns the profile flag into a number for MAX. Each branch is an
            // aggregate with no GROUP BY, so it yields exactly one row, and COALESCE makes it 0
            // when nothing matches. Profiles on the location or any ancestor count. Example: a
            // personal profile at 1 with the flag at 0 and a group profile at 5 with it at 1,
            // checking 9 under 5, gives branches 0 and 1, so the result is 1.
            return string.Format(@"SELECT MAX(perm) FROM (
            SELECT COALESCE(Max(P.{0}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
            INNER JOIN Profiles P ON elp.ProfileId = P.ID
            WHERE tree.Descendant = {1} AND
            elp.EmployeeId = {2}

            UNION

            SELECT COALESCE(Max(P.{3}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
            INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
            INNER JOIN Profiles p ON p.ID = glp.ProfileId
            WHERE tree.Descendant = {4} AND
            eg.EmployeeId = {5}
            ) q", permission, locationId, employeeId, permission, locationId, employeeId);
        }

        public bool PermissionCheck(int employeeId, int locationId, Permissions task)
        {
            // The placeholders passed into the template are the same names bound just below.
            using (var cmd = DalFactory.GetDbCommand(CreatePermissionCheckQuery("@employeeId", "@locationId", task), mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        public bool PermissionCheck(int employeeId, Permissions task)
        {
            // Ignores location entirely. Each branch counts the employee's profile assignments,
            // personal or through groups, where the flag equals 1. The outer MAX of the two counts
            // is nonzero when either is.
            string query = string.Format(@"SELECT MAX(c) FROM
(
SELECT COUNT(*) AS c FROM
  Employees_Locations_Profiles elp
  INNER JOIN Profiles p ON elp.ProfileId = p.ID
WHERE elp.EmployeeId = @employeeId AND p.{0} = 1

UNION

SELECT COUNT(*) AS c FROM
  Employees_Groups eg
  INNER JOIN Groups_Locations_Profiles glp ON eg.GroupId = glp.GroupId
  INNER JOIN Profiles p ON glp.ProfileId = p.ID
WHERE eg.EmployeeId = @employeeId AND p.{1} = 1
) q", task, task);
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        public bool ValidWorkLocationCheck(int employeeId)
        {
            const Permissions info = Permissions.LocationInfoView | Permissions.LocationWorkIssueAllowed | Permissions.VerifyLocations;
            // Checks whether the employee's profile on any ancestor grants the flag over at least
            // one active WorkLocation location anywhere in the tree.
            string query = string.Format(@"SELECT MAX(perm) FROM (
            SELECT COALESCE(Max(P.{0}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
            INNER JOIN Profiles P ON elp.ProfileId = P.ID
			INNER JOIN Locations L ON tree.Descendant = L.ID
            WHERE L.LocationType = {1} AND L.Deactivated = 0 AND
            elp.EmployeeId = @employeeId

            UNION

            SELECT COALESCE(Max(P.{2}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
            INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
            INNER JOIN Profiles p ON p.ID = glp.ProfileId
			INNER JOIN Locations L ON tree.Descendant = L.ID
            WHERE L.LocationType = {3} AND L.Deactivated = 0 AND
            eg.EmployeeId = @employeeId
            ) q", info, (int)LocationTypes.WorkLocation, info, (int)LocationTypes.WorkLocation);
            // No location is bound. Each branch pairs every profile assignment of the employee
            // with every active WorkLocation beneath the assigned location.
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        public bool ValidWorkLocationCheck_Local(int employeeId, int localId)
        {
            const Permissions info = Permissions.LocationInfoView | Permissions.LocationWorkIssueAllowed | Permissions.VerifyLocations;
            // Narrows the check in ValidWorkLocationCheck to active WorkLocation nodes that are
            // direct children of localId, through the localTree join. The granting profile may sit
            // on that WorkLocation or any ancestor, localId itself or higher included.
            string query = string.Format(@"SELECT MAX(perm) FROM (
            SELECT COALESCE(Max(P.{0}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
            INNER JOIN Profiles P ON elp.ProfileId = P.ID
			INNER JOIN Locations L ON tree.Descendant = L.ID
            INNER JOIN LocationsClosure localTree ON localTree.Descendant = L.ID AND localTree.Ancestor = @localId AND localTree.Depth = 1
            WHERE
                L.LocationType = {1} 
                AND L.Deactivated = 0 
                AND elp.EmployeeId = @employeeId
                

            UNION

            SELECT COALESCE(Max(P.{2}+0), 0) AS perm
            FROM LocationsClosure tree
            INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
            INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
            INNER JOIN Profiles p ON p.ID = glp.ProfileId
			INNER JOIN Locations L ON tree.Descendant = L.ID
            INNER JOIN LocationsClosure localTree ON localTree.Descendant = L.ID AND localTree.Ancestor = @localId AND localTree.Depth = 1
            WHERE 
                L.LocationType = {3}
                AND L.Deactivated = 0
                AND eg.EmployeeId = @employeeId
            ) q", info, (int)LocationTypes.WorkLocation, info, (int)LocationTypes.WorkLocation);
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@localId", SqlDbType.Int, localId));
                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        public bool ProfileCheck(int employeeId, int locationId)
        {
            // Checks only that some profile is assigned to the employee on the location or an
            // ancestor, personally or through a group. The profile's flags are not consulted. Each
            // count is zero or more, and the larger one decides.
            string query = @"SELECT MAX(perm) FROM (
            SELECT COUNT(*) AS perm
            FROM LocationsClosure tree
            INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
            WHERE tree.Descendant = @locationId AND elp.EmployeeId = @employeeId

            UNION

            SELECT COUNT(*) AS perm
	        FROM LocationsClosure tree
	        INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	        INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	        WHERE tree.Descendant = @locationId AND eg.EmployeeId = @employeeId
            ) q";
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                return DalFactory.CheckIfCommandReturnsNonZero(cmd);
            }
        }

        /// <summary>
        /// Returns a getter function that performs a database query to get the parent location logging value for the
        /// ID passed to the getter, caching the result per ID.
        /// </summary>
        /// <returns></returns>
        public Func<int?, int?> GetParentLocationLoggingForLocationId_CachedGetter()
        {
            // A new cache is created on each call of this method. Lookups are shared only by
            // callers of the one delegate returned. A null id returns null without querying.
            var cache = new DbCache<int>(GetParentLocationLoggingForLocationId);

            return id => id.HasValue ? (int?)cache.Get(id.Value) : null;
        }

        public int GetParentLocationLoggingForLocationId(int locationId)
        {
            // Finds the nearest ancestor, the location itself included at depth zero, whose type
            // is OrgLocation, ToolCrib or ToolCribSub. For a WorkLocation 9 under ToolCribSub 7
            // under ToolCrib 5, the depth-one row wins, giving 7.
            string query = DalFactory.SelectTop(@"
  tree.Ancestor
FROM LocationsClosure tree
  INNER JOIN Locations loc ON loc.ID = tree.Ancestor
WHERE tree.Descendant = @targetLocationId
  AND " + GenerateNonMoveableLocationTypesSqlFilter("loc") + @"
ORDER BY Depth ASC", "1");

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                // ExecuteScalar returns null when no ancestor matches, and the cast then lets the
                // root id stand in as the result.
                return (int?)cmd.ExecuteScalar() ?? EventLog.ROOT_LOCATION_ID;
            }
        }

        public List<WcfIdRelation> GetParentChildList()
        {
            const string query = "SELECT Ancestor, Descendant FROM LocationsClosure WHERE Depth = 1";
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                var links = new List<WcfIdRelation>();

                // GetTreeRootId runs and disposes its own reader before this command's reader
                // opens. The root is entered as a pair of itself, since it has no depth-one row.
                var root = GetTreeRootId();
                if (root != null)
                    links.Add(new WcfIdRelation { Id1 = root.Id, Id2 = root.Id });

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Id1 is the parent and Id2 the child, the same mapping that
                        // Add(WcfIdRelation) expects.
                        links.Add(new WcfIdRelation
                        {
                            Id1 = Convert.ToInt32(reader["Ancestor"]),
                            Id2 = Convert.ToInt32(reader["Descendant"]),
                        });
                    }
                }

                return links;
            }
        }

        public List<WcfLocationClosure> GetCompleteLinkList()
        {
            // Returns every row, self rows included, in the same WcfLocationClosure shape that the
            // bulk Add and ReplaceTree accept.
            const string query = "SELECT Ancestor, Descendant, Depth FROM LocationsClosure";
            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                var links = new List<WcfLocationClosure>();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        links.Add(new WcfLocationClosure
                        {
                            Ancestor = Convert.ToInt32(reader[0]),
                            Descendant = Convert.ToInt32(reader[1]),
                            Depth = Convert.ToInt32(reader[2])
                        });
                    }
                }

                return links;
            }
        }

        public string GetLocationPath(int endLocationId, int rootLocationId = -1)
        {
            // A negative root id means the tree root is looked up instead.
            if (rootLocationId < 0)
            {
                rootLocationId = GetTreeRootId().Id;
            }

            // Ancestors come back nearest first, so each name is prepended to build the path from
            // the top down.
            string query = @"SELECT tree.Ancestor, loc.Name FROM LocationsClosure tree
                INNER JOIN Locations AS loc ON Id = Ancestor
                WHERE tree.Descendant = @endLocationId
                ORDER BY tree.Depth ASC";

            using (var cmd = DalFactory.GetDbCommand(query, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@endLocationId", SqlDbType.Int, endLocationId));

                string path = string.Empty;

                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string loc = Convert.ToString(rdr[1]);

                        // Example: for 9 under 5 under 1 with names Bin, Shelf and Site, the path
                        // grows Bin, then Shelf/Bin, then Site/Shelf/Bin. If the path so far is
                        // blank or whitespace, the next name replaces it instead of being
                        // prepended.
                        if (string.IsNullOrWhiteSpace(path))
                        {
                            path = loc;
                        }
                        else
                        {
                            path = loc + "/" + path;
                        }

                        // The walk stops after adding the root's name. A rootLocationId of 5 in
                        // the example above gives Shelf/Bin, and an id never met keeps every
                        // ancestor.
                        if (Convert.ToInt32(rdr[0]) == rootLocationId)
                        {
                            break;
                        }
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Generates a query stringified as Column ID, StorageLoc with each row giving the location path for the
        /// specified @locationId
        /// </summary>
        /// <returns></returns>
        public static string GetStorageLocations()
        {
            //the select subquery of this statement is broken out so that the stored value is derived from the properties of the ancestor node
            //the outer select subquery is for concatenating values from a single column into a single string
            switch (DalFactory.SQLEngine)
            {
                // Excludes OrgLocation and WorkLocation ancestors from the path. FOR XML
                // PATH joins names deepest-ancestor-first, and STUFF drops the leading slash. When
                // every ancestor is excluded, the node's own name is used.
                case DalFactory.SQLEngineType.SQLServer:
                    // The returned text expects the caller to bind @locationId. It yields one row
                    // per node at or below that location, with columns ID and StorageLoc. Grouping
                    // by descendant and name keeps each node to a single row.
                    return string.Format(@"
SELECT tree.Descendant as ID,
COALESCE(STUFF((	SELECT '/' + aLoc.Name
					FROM LocationsClosure as aTree
						INNER JOIN Locations as aLoc on aLoc.ID = aTree.Ancestor
					WHERE tree.Descendant = aTree.Descendant
							AND aLoc.LocationType != {0} 
							AND aLoc.LocationType != {1}

					ORDER BY aTree.Depth DESC
					FOR XML PATH('')), 1, 1, ''), loc.Name) as StorageLoc
FROM Locations as loc
	INNER JOIN LocationsClosure as tree on tree.Descendant = loc.ID
WHERE tree.Ancestor = @locationId
GROUP BY tree.Descendant, loc.Name", (int)LocationTypes.OrgLocation, (int)LocationTypes.WorkLocation);
                case DalFactory.SQLEngineType.SQLite:
                    // The left join keeps nodes with no qualifying ancestor. For those,
                    // GROUP_CONCAT sees only NULLs and returns NULL, so COALESCE falls back to the
                    // node's own name, as in the SQL Server branch. The inner ORDER BY supplies
                    // the ancestor names deepest-first.
                    return string.Format(@"
SELECT ID, COALESCE(GROUP_CONCAT(aName,'/'), Name) as StorageLoc

FROM (

    SELECT loc.ID, loc.Name, ancestor.aName
    FROM Locations as loc
	    INNER JOIN LocationsClosure as tree on tree.Descendant = loc.ID AND tree.Ancestor = @locationId
		LEFT JOIN (
			SELECT aTree.Descendant, aLoc.Name as aName, aTree.Depth as Depth
			FROM LocationsClosure as aTree
				INNER JOIN Locations as aLoc on aLoc.ID = aTree.Ancestor
			WHERE aLoc.LocationType != {0} 
				AND aLoc.LocationType != {1}
		) as ancestor on tree.Descendant = ancestor.Descendant

    ORDER BY ancestor.Depth DESC
) as data

GROUP BY ID", (int)LocationTypes.OrgLocation, (int)LocationTypes.WorkLocation);
            }

            // Any engine other than the two handled above ends here.
            throw new NotSupportedException();
        }

        public static List<LocationTypes> GetNonMoveableLocationTypes()
        {
            // A fresh list is built on each call, so a caller may change it without affecting
            // others. These types anchor GetParentLocationLoggingForLocationId.
            return new List<LocationTypes>() { LocationTypes.OrgLocation, LocationTypes.ToolCrib, LocationTypes.ToolCribSub };
        }

        public static List<LocationTypes> GetGeneralHomeLocationTypes()
        {
            // Holds the same three types as the non-moveable list, but as a separate list, so
            // changing one leaves the other as it is.
            return new List<LocationTypes>() { LocationTypes.OrgLocation, LocationTypes.ToolCrib, LocationTypes.ToolCribSub };
        }

        public static List<LocationTypes> GetToolStorageQueryFilterLocationTypes()
        {
            return new List<LocationTypes>()
            {
                LocationTypes.ToolCrib,
                LocationTypes.ToolCribSub,
            };
        }

        public static string GenerateToolStorageQueryFilterLocationTypes(string locationTableAlias)
        {
            // Renders the ToolCrib and ToolCribSub types as an OR group against the given table
            // alias.
            return GenerateGenericLocationTypesSqlFilterFromList(locationTableAlias, GetToolStorageQueryFilterLocationTypes());
        }

        public static string GenerateNonMoveableLocationTypesSqlFilter(string locationTableAlias)
        {
            // Produces the filter used by GetParentLocationLoggingForLocationId to stop at the
            // nearest non-moveable ancestor.
            return GenerateGenericLocationTypesSqlFilterFromList(locationTableAlias, GetNonMoveableLocationTypes());
        }

        /// <summary>
        /// Added to the OrgLocation type check by GetOrgLocationTreeExcludeTargetBranch. It starts with
        /// OR so that it sits inside the same parentheses.
        /// </summary>
        private static readonly string includeToolCribSnippet = $"OR loc.LocationType = {(int)LocationTypes.ToolCrib} OR loc.LocationType = {(int)LocationTypes.ToolCribSub}";

        private static string GenerateLocationTypesSqlFilter(string locationTableAlias, Func<LocationTypes, bool> condition)
        {
            // The predicate is first turned into the list of LocationTypes values for which it
            // holds, then rendered like any fixed list.
            return GenerateGenericLocationTypesSqlFilterFromList(locationTableAlias, condition.ValuesWhereTrue<LocationTypes>());
        }

        private static string GenerateGenericLocationTypesSqlFilterFromList(string locationTableAlias, List<LocationTypes> locTypes)
        {
            // For alias loc and types n1 and n2, this produces (loc.LocationType = n1 OR
            // loc.LocationType = n2). The values are inlined as integers. The parentheses keep the
            // OR group together when it is combined with other terms by AND.
            return "(" + string.Join(" OR ", locTypes.Select(lt => $"{locationTableAlias}.LocationType = {(int)lt}")) + ")";
        }
    }
}
