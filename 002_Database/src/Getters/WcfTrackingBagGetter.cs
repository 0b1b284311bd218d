/*
 * Loads tracking bags together with their tools in process and their tag. Rows repeat a bag once
 * per joined tool in process and are ordered by bag id. ExtractFromDataReader therefore folds
 * consecutive rows with the same id into one bag. The tools-in-process getter is created in
 * GetJoinedGetters and kept in a field that the filter and extract methods use later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static Database.DalFactory;

namespace Database.Getters
{
    public class WcfTrackingBagGetter : AbstractGetter<WcfTrackingBag>
    {
        #region Fields

        /// <summary>
        /// Set only in GetJoinedGetters. The methods below read its Alias and call its extraction,
        /// so they depend on that call having run.
        /// </summary>
        private WcfToolInProcessGetter mWcfToolsInProcessGetter;

        #endregion

        #region Constructors

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID"
        };

        public WcfTrackingBagGetter(DbConnection dbConnection,
                                    string inheritedAlias = null,
                                    string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {}

        #endregion

        #region Overrides

        public override string Table { get; } = "TrackingBags";
        protected override string LocalAlias { get; } = "tb";

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Links each tool in process by its TrackingID to this bag's ID.
            mWcfToolsInProcessGetter = new WcfToolInProcessGetter(mDbConnection, Alias, "TrackingID = " + Alias + ".ID");

            return new List<IQueryBuilder>
            {
                mWcfToolsInProcessGetter,
                GetTagJoinedGetter()
            };
        }

        private string TagTableAlias => Alias + "_TagTable";

        /// <summary>
        /// Tags has no getter of its own, so the LEFT JOIN and the selected Tag column are written
        /// as raw SQL. The column is named Alias_Tag, matching the Alias_Column form.
        /// </summary>
        private IQueryBuilder GetTagJoinedGetter()
        {
            return new BasicQueryBuilder("LEFT JOIN Tags as " + TagTableAlias + " ON " + TagTableAlias + ".TrackingID = " + Alias + ".ID",
                                         TagTableAlias + ".Tag AS " + Alias + "_Tag");
        }

        /// <summary>
        /// Keeping a bag's rows together is what lets the multi-row extraction merge them by
        /// comparing each row with the previous item.
        /// </summary>
        protected override string OrderBy => "ORDER BY " + Alias + "_ID";

        #endregion

        #region Methods

        /// <summary>
        /// Finds bags with a tool in process at the given location, keeping only tools that neither
        /// hold excludedStatus nor are personal tools with that status's flag set. Each exclusion
        /// puts its condition in the join and then requires the joined row to be missing, so for
        /// status 3 a personal tool with flag bit 8 set is dropped. Rows of excluded tools are
        /// filtered out, so a returned bag lists only the tools that passed.
        /// </summary>
        public List<WcfTrackingBag> FilterByToolInProcessLocationIdAndNotToolStatus(int includedLocationId, ToolStatuses excludedStatus)
        {
            WcfToolStatusGetter statusGetter = new WcfToolStatusGetter(mDbConnection, Alias, null);
            WcfPersonalToolGetter personalToolGetter = new WcfPersonalToolGetter(mDbConnection, Alias, null);

            List<string> whereClauses = new List<string>
            {
                mWcfToolsInProcessGetter.Alias + ".LocationID = @includedLocationId",
                statusGetter.Alias + ".StatusID IS NULL",
                personalToolGetter.Alias + ".StatusFlags IS NULL"
            };
            string joinClause = $@"
                {statusGetter.LeftJoin}.ToolID = {mWcfToolsInProcessGetter.Alias}.ToolID AND {statusGetter.Alias}.StatusID = @excludedStatusId
                {personalToolGetter.LeftJoin}.Id = {mWcfToolsInProcessGetter.Alias}.PersonalToolID AND (({personalToolGetter.Alias}.StatusFlags & @excludedStatusFlag) <> 0)
                ";

            List<DbParameter> parameters = new List<DbParameter>
            {
                GetDbParameter("@includedLocationId", SqlDbType.Int, includedLocationId),
                GetDbParameter("@excludedStatusId", SqlDbType.Int, (int)excludedStatus),
                GetDbParameter("@excludedStatusFlag", SqlDbType.BigInt, Math.Pow(2, (int)excludedStatus))
            };

            return Get(GetDbQuery(whereClauses, joinClause), parameters);
        }

        /// <summary>
        /// A null tag returns null without a query; otherwise returns the first bag with that tag,
        /// or null.
        /// </summary>
        public WcfTrackingBag GetByTag(string tag)
        {
            if (tag == null)
                return null;

            string whereClause = TagTableAlias + ".Tag = @tag";

            List<DbParameter> parameters = new List<DbParameter>
            {
                GetDbParameter("@tag", SqlDbType.NVarChar, tag)
            };

            return Get(GetDbQuery(whereClause), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Bags with no tool in process at all.
        /// </summary>
        public List<WcfTrackingBag> FilterByNoToolInProcess()
        {
            string whereClause = mWcfToolsInProcessGetter.Alias + ".ID IS NULL";

            return Get(GetDbQuery(whereClause));
        }

        /// <summary>
        /// Marks that one bag may span several rows; the single-row overload below throws, leaving
        /// the three-argument overload to build bags.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        public override WcfTrackingBag ExtractFromDataReader(DbDataReader dr)
        {
            throw new NotSupportedException();
        }

        public override WcfTrackingBag ExtractFromDataReader(DbDataReader dr, List<WcfTrackingBag> items, WcfTrackingBag lastItem)
        {
            WcfTrackingBag trackingBag;

            int id = ReadInt(dr, "ID");
            // A new id starts a new bag that takes Tag from its first row; a repeated id adds to
            // lastItem.
            if (lastItem?.Id != id)
            {
                trackingBag = new WcfTrackingBag(id) {Tag = ReadString(dr, "Tag")};
                items.Add(trackingBag);
            }
            else
                trackingBag = lastItem;

            WcfToolInProcess toolInProcess = mWcfToolsInProcessGetter.ExtractFromDataReader(dr);
            if (toolInProcess != null)
            {
                if (trackingBag.ToolsInProcess == null)
                    trackingBag.ToolsInProcess = new List<WcfToolInProcess>();

                trackingBag.ToolsInProcess.Add(toolInProcess);
                // Re-sorted after each add, so the list stays in Id order whatever order the rows
                // arrive in.
                trackingBag.ToolsInProcess = trackingBag.ToolsInProcess.OrderBy(t => t.Id).ToList();
            }

            return trackingBag;
        }

        #endregion
    }
}
