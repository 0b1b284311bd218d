/*
 * Reads certifications with their PinRequired flag and custom text, joining custom text on
 * CustomTextID. It can also list the certifications linked to one master tool. A row with a null
 * ID yields null, so this getter can be left-joined.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCertificationGetter : AbstractGetter<WcfCertification>
    {
        private WcfCustomTextGetter mWcfCustomTextGetter;
        public override string Table { get; } = "Certifications";

        protected override string LocalAlias { get; } = "cert";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "PinRequired",
        };

        public WcfCertificationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");
            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter,
            };
        }

        /// <summary>
        /// The inner join to MasterTools_Certifications keeps only certifications linked to the
        /// given master tool. The condition sits in the join rather than a WHERE clause, and
        /// nothing is passed as filters. The link table alias mtc is fixed, not derived from Alias.
        /// </summary>
        public List<WcfCertification> FilterByMasterToolId(int masterToolId)
        {
            var joinToParent =
                "INNER JOIN MasterTools_Certifications mtc ON " + Alias + ".ID = mtc.CertificationID AND mtc.MasterToolID = @masterToolID";
            var parameters = new List<DbParameter> {
                DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, masterToolId),
            };
            return Get(GetDbQuery(null, joinToParent), parameters);
        }

        public override WcfCertification ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means no certification was joined for this row, so custom text is not read
            // and null is returned.
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;
            return new WcfCertification()
            {
                Id = (int)id,
                PinRequired = ReadBoolean(dr, "PinRequired"),
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
