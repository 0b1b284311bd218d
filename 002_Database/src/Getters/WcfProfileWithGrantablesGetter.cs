/*
 * Reads each profile together with the profiles it may grant, by left joining ProfilesGranting to
 * Profiles so that one profile spans one row per grantable target. A WcfProfileGetter, created in
 * GetJoinedGetters and sharing this getter's alias, supplies the table, key and profile columns.
 * GetJoinedGetters must therefore run before Table, PrimaryKey or the key filters are used.
 * Because one item needs several rows, the base is told to call the three-argument
 * ExtractFromDataReader, which folds consecutive rows of one profile into a single item.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Database.Getters
{
    public class WcfProfileWithGrantablesGetter : AbstractGetter<ToolControlSystem.Wcf.WcfProfileWithGrantables>
    {
        protected override string LocalAlias { get; } = "pwg";

        /// <summary>
        /// Empty because every column comes from the profile getter or the ProfilesGranting join.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>(0);

        private WcfProfileGetter mWcfProfileGetter;

        public WcfProfileWithGrantablesGetter(DbConnection dbConnection)
                : base(dbConnection, inheritedAlias: null, leftJoinToParent: null)
        {
        }

        public override string Table => mWcfProfileGetter.Table;

        protected override string TableWithAlias => $"{Table} AS {mWcfProfileGetter.Alias}";

        internal override string PrimaryKey => mWcfProfileGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfProfileGetter.GetPrimaryKeyFilters(key);

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfProfileGetter = new WcfProfileGetter(mDbConnection, Alias, leftJoinToParent: null);

            // The left join keeps profiles that grant nothing, as a single row with a null
            // TargetProfileId.
            return new List<IQueryBuilder>
            {
                mWcfProfileGetter,
                new BasicQueryBuilder(joinToParent: $"LEFT JOIN ProfilesGranting ON ProfilesGranting.GrantingProfileId = {mWcfProfileGetter.Alias}.ID",
                                      selects: $"ProfilesGranting.TargetProfileId AS {Alias}_TargetProfileId")
            };
        }

        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// Single-row extraction cannot build an item whose grantables span several rows, so only
        /// the overload below is used.
        /// </summary>
        public override ToolControlSystem.Wcf.WcfProfileWithGrantables ExtractFromDataReader(DbDataReader dr) => throw new NotSupportedException();

        public override ToolControlSystem.Wcf.WcfProfileWithGrantables ExtractFromDataReader(
                DbDataReader dr, List<ToolControlSystem.Wcf.WcfProfileWithGrantables> items, ToolControlSystem.Wcf.WcfProfileWithGrantables lastItem)
        {
            int? profileId = mWcfProfileGetter.ExtractIdFromDataReader(dr);
            if (profileId is null)
            {
                return null;
            }

            ToolControlSystem.Wcf.WcfProfileWithGrantables profileWithGrantables;
            // A new item starts whenever the profile id differs from the previous item's; a null
            // lastItem also counts as different. Rows for one profile must therefore arrive
            // together. Rows (1,5), (1,7), (2,null) give profile 1 granting 5 and 7, and profile 2
            // granting nothing.
            if (lastItem?.Profile.Id != profileId)
            {
                profileWithGrantables = new ToolControlSystem.Wcf.WcfProfileWithGrantables
                {
                    Profile = mWcfProfileGetter.ExtractFromDataReader(dr, profileId),
                    GrantableProfiles = new List<ToolControlSystem.Wcf.WcfProfileGranting>(),
                };
                // The item is added to items when it is created, so later rows for the same
                // profile only extend it.
                items.Add(profileWithGrantables);
            }
            else
            {
                profileWithGrantables = lastItem;
            }

            // A null target comes from a profile with no ProfilesGranting row and adds nothing to
            // the list.
            int? targetProfileId = ReadNullableInt(dr, nameof(ToolControlSystem.Wcf.WcfProfileGranting.TargetProfileId));
            if (targetProfileId is not null)
            {
                profileWithGrantables.GrantableProfiles.Add(new ToolControlSystem.Wcf.WcfProfileGranting
                {
                    GrantingProfileId = profileId.Value,
                    TargetProfileId = targetProfileId.Value,
                });
            }

            return profileWithGrantables;
        }
    }
}
