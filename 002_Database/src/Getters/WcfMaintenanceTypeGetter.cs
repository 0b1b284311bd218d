/*
 * Loads MaintenanceTypes rows together with their custom text. GetJoinedGetters creates a
 * WcfCustomTextGetter under this getter's alias, joined on the row's CustomTextID.
 * ExtractFromDataReader then reuses that same instance to read the text columns from each row.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfMaintenanceTypeGetter : AbstractGetter<WcfMaintenanceType>
    {
        public override string Table { get; } = "MaintenanceTypes";
        protected override string LocalAlias { get; } = "mnttyp";
        protected override List<string> ColumnNames { get; } = new List<string> {"ID"};

        public WcfMaintenanceTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        private WcfCustomTextGetter mWcfCustomTextGetter;

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The field is assigned here, so GetJoinedGetters must run before
            // ExtractFromDataReader uses it; the condition links the text row's ID to this table's
            // CustomTextID.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter
            };
        }

        /// <summary>Extracts the object</summary>
        /// <param name="dr">The open datareader</param>
        /// <returns>The specific object filled with values</returns>
        public override WcfMaintenanceType ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            // A row without an ID returns null before the custom text is read.
            if (id == null) return null;

            return new WcfMaintenanceType()
            {
                Id = id.Value,
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
