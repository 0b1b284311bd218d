/*
 * Reads Verifications rows, with their custom text joined in through a WcfCustomTextGetter created
 * in GetJoinedGetters. It can also look up a verification by name. ExtractFromDataReader reads the
 * scalar columns and the joined text from the same row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static Database.DalFactory;
using static System.String;

namespace Database.Getters
{
    public class WcfVerificationGetter : AbstractGetter<WcfVerification>
    {
        #region Fields

        /// <summary>
        /// Created in GetJoinedGetters on CustomTextID and used during extraction.
        /// </summary>
        private WcfCustomTextGetter mWcfCustomTextGetter;

        #endregion

        #region Constructors

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Name",
            "Description",
            "ImageUpdated",
            "SoundUpdated",
            "DualUserVerify",
            "Options"
        };

        public WcfVerificationGetter(DbConnection dbConnection,
                                     string inheritedAlias = null,
                                     string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {}

        #endregion

        #region Overrides

        public override string Table { get; } = "Verifications";
        protected override string LocalAlias { get; } = "v";

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, "ID = " + Alias + ".CustomTextID");

            return new List<IQueryBuilder>
            {
                mWcfCustomTextGetter
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null name is sent as the empty string, so it matches only a row whose Name is empty.
        /// Returns the first match or null.
        /// </summary>
        public WcfVerification GetByName(string name)
        {
            var whereClauses = new List<string> { Alias + ".Name = @name" };
            var parameters = new List<DbParameter>
            {
                GetDbParameter("@name", SqlDbType.NVarChar, name ?? Empty)
            };

            return Get(GetDbQuery(whereClauses), parameters).FirstOrDefault();
        }

        public override WcfVerification ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
                return null;

            // ImageUpdated and SoundUpdated may be null. Options is the stored int cast to
            // VerificationOptions as is.
            var verification = new WcfVerification
            {
                Id = id.Value,
                Name = ReadString(dr, "Name"),
                Description = ReadString(dr, "Description"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                SoundUpdated = ReadNullableDateTime(dr, "SoundUpdated"),
                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr),
                DualUserVerify = ReadBoolean(dr, "DualUserVerify"),
                Options = (VerificationOptions) ReadInt(dr, "Options")
            };

            return verification;
        }

        #endregion
    }
}
