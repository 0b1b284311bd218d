/*
 * Reads saved customizations and finds them by owner, or by the location or employee for which
 * they are a default. The default lookups join a relation getter for LocationDefaultCustomizations
 * or EmployeeDefaultCustomizations, created with this getter's Alias. The join matches the
 * relation's CustomizationID to this table's Id. ExtractFromDataReader is split in two so that
 * WcfCustomizationUpdateGetter can read the ID once and then build the customization from the same
 * row.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCustomizationGetter : AbstractGetter<WcfCustomization>
    {
        public override string Table { get; } = "Customizations";
        protected override string LocalAlias { get; } = "c";
        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "CustomizationType", "Name", "OwnerId", "SerializedData" };

        public WcfCustomizationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : 
                base(dbConnection, inheritedAlias, leftJoinToParent) { }

        public List<WcfCustomization> FilterByOwnerId(int ownerId, bool includeShared)
        {
            // With includeShared, rows whose OwnerId is NULL are added, and the parentheses keep
            // the OR grouped when other filters are ANDed on. Both branches still bind @ownerId.
            string filter = includeShared ? $"({Alias}.OwnerID = @ownerId OR {Alias}.OwnerId IS NULL)" : $"{Alias}.OwnerID = @ownerId";
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, ownerId)
            };
            return Get(GetDbQuery(filter), parameters);
        }
        public List<WcfCustomization> FilterByDefaultForLocationId(int locationId)
        {
            // Passing this getter's Alias lets the relation getter build a join that refers back
            // to this table.
            var relGetter = new WcfCustomizationRelation_Location_Getter(mDbConnection, Alias);
            string filter = relGetter.Alias + ".LocationID = @locationId";
            // The relation row's CustomizationID must equal this customization's Id. The filter
            // then keeps only links for the requested location.
            string join = relGetter.InnerJoin + ".CustomizationID = " + Alias + ".Id";
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };
            return Get(GetDbQuery(filter, join), parameters);
        }
        public List<WcfCustomization> FilterByDefaultForEmployeeId(int employeeId)
        {
            // This mirrors the location lookup, using the employee relation table and its
            // EmployeeID column.
            var relGetter = new WcfCustomizationRelation_Employee_Getter(mDbConnection, Alias);
            string filter = relGetter.Alias + ".EmployeeID = @employeeId";
            string join = relGetter.InnerJoin + ".CustomizationID = " + Alias + ".Id";
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId)
            };
            return Get(GetDbQuery(filter, join), parameters);
        }

        /// <summary>
        /// Name, type, owner and data are read from the current row. OwnerId stays nullable, and
        /// CustomizationType is cast to its enum without validation.
        /// </summary>
        public WcfCustomization ExtractFromDataReader(DbDataReader dr, int id)
        {
            WcfCustomization item = new WcfCustomization(id,
                ReadString(dr, "Name"),
                (CustomizationTypes)ReadInt(dr, "CustomizationType"),
                ReadNullableInt(dr, "OwnerId"),
                ReadString(dr, "SerializedData"));
            return item;
        }
        public override WcfCustomization ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID yields null, so a row carrying no customization produces no object.
            int? id = ExtractIdFromDataReader(dr);
            if (id == null)
                return null;

            return ExtractFromDataReader(dr, id.Value);
        }
    }
}
