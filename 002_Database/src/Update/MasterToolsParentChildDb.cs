/*
 * Writes parent/child links between master tools into MasterToolsParentChild. Each link carries a
 * location generics id and minimum and reload quantities. Rows go in one at a time through a
 * parameterized INSERT or in bulk via DalFactory.BulkInsert. Links are removed by parent id or by
 * child id, so a caller can clear a parent's whole child list or detach a child from every parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace Database.Update
{
    public class MasterToolsParentChildDb : IDbUpdater<WcfMasterToolParentChild>, IDbUpdaterBulk<WcfMasterToolParentChild>
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Inserts one link; nothing here checks for an existing identical parent and child pair.
        /// </summary>
        public void Add(WcfMasterToolParentChild kitTool)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO MasterToolsParentChild
            (
                ParentId,
                ChildId,
                LocationGenericsId,
                MinQuantity,
                ReloadQuantity
            )
            VALUES
            (
                @parentId,
                @childId,
                @locationGenericsId,
                @minQuantity,
                @reloadQuantity
            )", mDbConnection))
            {
                AddParameters(command, kitTool);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses the same column names as the single-row INSERT and fills them positionally.
        /// MinQuantity and ReloadQuantity are typed decimal, matching the Decimal parameters of the
        /// single-row Add.
        /// </summary>
        public void Add(List<WcfMasterToolParentChild> kitTools)
        {
            using (var kitToolsToAdd = new DataTable())
            {
                kitToolsToAdd.Columns.Add("ParentId", typeof(int));
                kitToolsToAdd.Columns.Add("ChildId", typeof(int));
                kitToolsToAdd.Columns.Add("LocationGenericsId", typeof(int));
                kitToolsToAdd.Columns.Add("MinQuantity", typeof(decimal));
                kitToolsToAdd.Columns.Add("ReloadQuantity", typeof(decimal));
                
                for (int i = 0; i < kitTools.Count; i++)
                {
                    kitToolsToAdd.Rows.Add(new object[] { kitTools[i].ParentId, kitTools[i].ChildId, kitTools[i].LocationGenericsId, kitTools[i].MinQuantity, kitTools[i].ReloadQuantity });
                }

                DalFactory.BulkInsert(mDbConnection, "MasterToolsParentChild", kitToolsToAdd);
            }
        }

        /// <summary>
        /// LocationGenericsId and ReloadQuantity are sent as DBNull.Value when null; ParentId,
        /// ChildId and MinQuantity are bound directly.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfMasterToolParentChild kitTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, kitTool.ParentId));
            command.Parameters.Add(DalFactory.GetDbParameter("@childId", SqlDbType.Int, kitTool.ChildId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationGenericsId", SqlDbType.Int, kitTool.LocationGenericsId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@minQuantity", SqlDbType.Decimal, kitTool.MinQuantity));
            command.Parameters.Add(DalFactory.GetDbParameter("@reloadQuantity", SqlDbType.Decimal, kitTool.ReloadQuantity ?? (object)DBNull.Value));
        }

        /// <summary>
        /// Removes every link where the given id is the parent; the master tool rows themselves are
        /// untouched.
        /// </summary>
        public void DeleteByParentId(int parentId)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsParentChild WHERE MasterToolsParentChild.ParentId = @targetId;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, parentId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every link where the given id is the child, across all parents.
        /// </summary>
        public void DeleteByChildId(int childId)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsParentChild WHERE MasterToolsParentChild.ChildId = @targetId;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, childId));
                command.ExecuteNonQuery();
            }
        }
    }
}
