/*
 * Builds each WcfCustomizationUpdate from one customization plus the employee IDs and location IDs
 * it is a default for. The first query joins customizations with the employee relation, and
 * ExtractFromDataReader creates one update per customization ID and appends employee IDs. A second
 * query joins the location relation and adds location IDs to the updates already created, looked
 * up by ID. GetJoinedGetters must run before GetMultiQueryJoinedGetter, Table, PrimaryKey and the
 * extractors, because all of them read mCustomizationGetter, which only GetJoinedGetters creates.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCustomizationUpdateGetter : AbstractMultiQueryGetter<WcfCustomizationUpdate>
    {
        public WcfCustomizationUpdateGetter(DbConnection dbConnection) : base(dbConnection) { }

        /// <summary>
        /// These three getters stay null until the join methods create them, so members that read
        /// them fail if called earlier.
        /// </summary>
        private WcfCustomizationGetter mCustomizationGetter;
        private WcfCustomizationRelation_Employee_Getter mCustomizationRelation_Employee_Getter;
        private WcfCustomizationRelation_Location_Getter mCustomizationRelation_Location_Getter;

        protected override string LocalAlias { get; } = "cu";
        /// <summary>
        /// The list is empty because this getter has no table of its own. Table, the aliased table
        /// name and the primary key are all borrowed from the customization getter.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>(0);

        public override string Table { get { return mCustomizationGetter.Table; } }
        /// <summary>
        /// The customization getter's alias is used here, so joins and filters written against that
        /// alias resolve in the combined query.
        /// </summary>
        protected override string TableWithAlias { get { return Table + " AS " + mCustomizationGetter.Alias; } }

        internal override string PrimaryKey => mCustomizationGetter.PrimaryKey;
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mCustomizationGetter.GetPrimaryKeyFilters(key);

        protected override int GetPrimaryKey(WcfCustomizationUpdate item)
            => item.Customization.ID;

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mCustomizationGetter = new WcfCustomizationGetter(mDbConnection, Alias);
            // The relation's CustomizationId is tied to the customization's ID, which puts the
            // employee links on the same rows as their customization.
            mCustomizationRelation_Employee_Getter = new WcfCustomizationRelation_Employee_Getter(mDbConnection,
                Alias, $"CustomizationId = {mCustomizationGetter.Alias}.ID");
            return new List<IQueryBuilder> { mCustomizationGetter, mCustomizationRelation_Employee_Getter };
        }
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            mCustomizationRelation_Location_Getter = new WcfCustomizationRelation_Location_Getter(mDbConnection,
                Alias, $"CustomizationId = {mCustomizationGetter.Alias}.ID");
            return new List<MultiQuery>
            {
                new MultiQuery
                {
                    // This second pass reuses the same customization getter, so its IDs match the
                    // keys of the items built in the first pass.
                    JoinedGetters = new List<IQueryBuilder> { mCustomizationGetter, mCustomizationRelation_Location_Getter },
                    Extractor = x => ExtractFromDataReader_CustomizationRelation_Location(x.dr, x.itemDictionary, x.lastItem)
                }
            };
        }

        /// <summary>
        /// A missing row is treated as a deletion. The returned update carries the requested ID
        /// with Delete set, and its name, type and data are fixed filler values.
        /// </summary>
        public WcfCustomizationUpdate GetPendingUpdate(int id)
        {
            WcfCustomizationUpdate item = GetByPrimaryKey(id);
            if (item == null)
            {
                item = new WcfCustomizationUpdate()
                {
                    Customization = new WcfCustomization(id, "delete", CustomizationTypes.OperationalPermissions, null, "delete"),
                    Delete = true
                };
            }
            return item;
        }

        /// <summary>
        /// One customization can span several rows, one per linked employee or location, so even a
        /// single-item read must consume every row.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Rows cannot be mapped one at a time here; only the overload that receives the running
        /// list and the last item is used.
        /// </summary>
        public override WcfCustomizationUpdate ExtractFromDataReader(DbDataReader dr) => throw new NotSupportedException();
        /// <summary>
        /// Rows must arrive grouped by customization ID, because a new item starts whenever the ID
        /// differs from lastItem's. For example, rows (4, e1), (4, e2), (9, none) give update 4
        /// with employees [e1, e2] and update 9 with EmployeeIds left null. An ID that reappeared
        /// after a different one would create a second item.
        /// </summary>
        public override WcfCustomizationUpdate ExtractFromDataReader(DbDataReader dr, List<WcfCustomizationUpdate> items, WcfCustomizationUpdate lastItem)
        {
            WcfCustomizationUpdate item;
            int? id = mCustomizationGetter.ExtractIdFromDataReader(dr);
            if (id == null)
                return null;
            else if (lastItem == null || lastItem.Customization.ID != id)
            {
                item = new WcfCustomizationUpdate()
                {
                    Customization = mCustomizationGetter.ExtractFromDataReader(dr, id.Value),
                };

                items.Add(item);
            }
            else
                item = lastItem;

            WcfCustomizationRelation rel = mCustomizationRelation_Employee_Getter.ExtractFromDataReader(dr);
            if (rel != null)
            {
                if (item.EmployeeIds == null)
                    item.EmployeeIds = new List<int>();
                // The Contains check drops repeated employee IDs when the same link shows up on
                // more than one row.
                if (!item.EmployeeIds.Contains(rel.OwnerId))
                    item.EmployeeIds.Add(rel.OwnerId);
            }
            return item;
        }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an ID the first pass did not
        /// create. As in the employee pass, LocationIds stays null when no location link is read.
        /// </summary>
        private WcfCustomizationUpdate ExtractFromDataReader_CustomizationRelation_Location(DbDataReader dr, IDictionary<int, WcfCustomizationUpdate> itemDictionary, WcfCustomizationUpdate lastItem)
        {
            WcfCustomizationUpdate item;
            int? id = mCustomizationGetter.ExtractIdFromDataReader(dr);
            if (id == null)
                return null;
            else if (lastItem == null || lastItem.Customization.ID != id)
                item = itemDictionary[id.Value];
            else
                item = lastItem;

            WcfCustomizationRelation rel = mCustomizationRelation_Location_Getter.ExtractFromDataReader(dr);
            if (rel != null)
            {
                if (item.LocationIds == null)
                    item.LocationIds = new List<int>();
                if (!item.LocationIds.Contains(rel.OwnerId))
                    item.LocationIds.Add(rel.OwnerId);
            }
            return item;
        }
    }
}
