/*
 * Reads relation rows that link an owner id to a customization, keyed by owner id plus
 * customization type. The subclass names the owner column, which feeds the column list, the
 * composite primary key, the key filters and FilterByOwnerId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters {
    public abstract class AbstractWcfCustomizationRelationGetter : AbstractGetter<WcfCustomizationRelation, (int ownerId, CustomizationTypes type)> {
        private readonly string mOwnerIdColumnName;
        public AbstractWcfCustomizationRelationGetter(DbConnection dbConnection, string ownerIdColumnName, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) {
            mOwnerIdColumnName = ownerIdColumnName;
            ColumnNames = new List<string>() { mOwnerIdColumnName, "CustomizationType", "CustomizationId" };
        }

        protected override List<string> ColumnNames { get; }

        /// <summary>
        /// Example with alias a and owner column ToolId: "a_ToolId, a_CustomizationType", the
        /// aliased output names of both key columns.
        /// </summary>
        internal override string PrimaryKey { get { return Alias + '_' + mOwnerIdColumnName + ", " + Alias + "_CustomizationType"; } }

        /// <summary>
        /// Both conditions apply together; the enum is sent as its int value.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int ownerId, CustomizationTypes type) key) {
            return new List<Tuple<string, DbParameter>>() {
                new Tuple<string, DbParameter>(Alias + "." + mOwnerIdColumnName + " = @ownerId", DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, key.ownerId)),
                new Tuple<string, DbParameter>(Alias + ".CustomizationType = @type", DalFactory.GetDbParameter("@type", SqlDbType.Int, (int)key.type)),
            };
        }


        public List<WcfCustomizationRelation> FilterByOwnerId(int ownerId) {
            string filter = Alias + "." + mOwnerIdColumnName + " = @ownerId";
            List<DbParameter> parameters = new List<DbParameter>() {
                DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, ownerId)
            };

            return Get(GetDbQuery(filter), parameters, null);
        }

        public override WcfCustomizationRelation ExtractFromDataReader(DbDataReader dr) {
            // A null owner id means no relation row, for instance an unmatched left join from a
            // parent, and yields null rather than a relation.
            int? ownerId = ReadNullableInt(dr, mOwnerIdColumnName);
            if (ownerId == null) {
                return null;
            }
            CustomizationTypes type = (CustomizationTypes)ReadInt(dr, "CustomizationType");
            // Arguments go in the order owner id, customization id, type; the type read above is
            // cast from its stored int.
            return new WcfCustomizationRelation(ownerId.Value, ReadInt(dr, "CustomizationId"), type);
        }
    }
}
