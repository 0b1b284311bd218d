/*
 * Reads compartment rows and finds them by location, by location plus compartment number, by tool,
 * or by whether the held tool is deactivated. Each lookup builds SQL filter strings with matching
 * DbParameter values and passes them through GetDbQuery to the base Get, which maps every row
 * through ExtractFromDataReader. The deactivated-tool lookup creates a WcfToolGetter with this
 * getter's Alias, so both tables are named consistently in one query.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCompartmentGetter : AbstractGetter<WcfCompartment>
    {
        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "LocationID", "CompartmentNumber", "Type", "ToolID" };

        public WcfCompartmentGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
                base(dbConnection, inheritedAlias, leftJoinToParent) { }

        public override string Table => "Compartments";
        protected override string LocalAlias => "cmpt";

        /// <summary>
        /// The returned builder is seeded with this getter's JoinToParent, so callers can compose
        /// their own compartment filters on top of it.
        /// </summary>
        public BasicQueryBuilder GetCompartmentQueryBuilderForFiltering()
        {
            return new BasicQueryBuilder(JoinToParent);
        }

        public List<WcfCompartment> FilterByDeviceLocation(int deviceLocationId)
        {
            List<string> filters = new List<string> { Alias + ".LocationID = @locationId" };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId)
            };
            return Get(GetDbQuery(filters), parameters);
        }
        /// <summary>
        /// Both filters must hold. If several rows match, only the first is kept, and null is
        /// returned when none match.
        /// </summary>
        public WcfCompartment GetByDeviceLocationAndCompartmentNumber(int deviceLocationId, int compartmentNumber)
        {
            List<string> filters = new List<string> { Alias + ".LocationID = @locationId", Alias + ".CompartmentNumber = @compartmentNumber" };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId),
                DalFactory.GetDbParameter("@compartmentNumber", SqlDbType.Int, compartmentNumber)
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }
        /// <summary>
        /// Returns null when no compartment holds the tool, and the first row when several do.
        /// </summary>
        public WcfCompartment GetByToolId(int toolId)
        {
            List<string> filters = new List<string> { Alias + ".ToolID = @toolId" };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        /// <summary>
        /// No parameters are needed because the filter compares against the literal 1.
        /// </summary>
        public List<WcfCompartment> FilterByContainsDeactivatedTool()
        {
            var toolGetter = new WcfToolGetter(mDbConnection, Alias);

            string filter = toolGetter.Alias + ".Deactivated = 1";
            // Links tool ID to this compartment's ToolId, so only compartments whose tool row has
            // Deactivated = 1 pass the filter.
            string join = toolGetter.InnerJoin + ".ID = " + Alias + ".ToolId";

            return Get(GetDbQuery(filter, join));
        }

        public override WcfCompartment ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            int locationId = ReadInt(dr, "LocationID");
            int number = ReadInt(dr, "CompartmentNumber");

            // The stored integer is cast straight to CompartmentTypes. An integer with no matching
            // member still casts without error.
            CompartmentTypes type = (CompartmentTypes)ReadInt(dr, "Type");
            // ToolID is nullable, so a compartment with no tool gets a null toolId.
            int? toolId = ReadNullableInt(dr, "ToolID");

            // The constructor takes type before number, which is the reverse of the column order
            // above.
            return new WcfCompartment(id.Value, locationId, type, number, toolId);
        }
    }
}
