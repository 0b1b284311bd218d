/*
 * Maps rows of the CompartmentEvents table into WcfCompartmentEvent objects, keyed by
 * CompartmentID rather than by a separate ID column. The base getter builds and runs the queries
 * from Table, LocalAlias and ColumnNames. This class supplies the key column, a parameterised key
 * filter and the row-to-object mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfCompartmentEventGetter : AbstractGetter<WcfCompartmentEvent>
    {
        public override string Table { get; } = "CompartmentEvents";
        protected override string LocalAlias { get; } = "ce";
        protected override List<string> ColumnNames { get; } = new List<string> { "CompartmentID", "DataSerialized" };

        public WcfCompartmentEventGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) :
            base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key is CompartmentID, so a compartment has at most one event row under this getter's
        /// key lookups.
        /// </summary>
        internal override string PrimaryKey => Alias + "_CompartmentID";
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => new List<Tuple<string, DbParameter>>()
        {
            new Tuple<string, DbParameter>(Alias + ".CompartmentID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
        };

        public override int GetMaxId() => GetMaxId("CompartmentID");
        /// <summary>
        /// New local IDs cannot be allocated here because the key is borrowed from Compartments;
        /// callers get NotSupportedException.
        /// </summary>
        public override int GetNextAvailableLocalId() => throw new NotSupportedException();

        /// <summary>
        /// This overload is for callers that have already read the key, so only DataSerialized is
        /// read from the row.
        /// </summary>
        public WcfCompartmentEvent ExtractFromDataReader(DbDataReader dr, int id)
        {
            return new WcfCompartmentEvent(id, ReadString(dr, "DataSerialized"));
        }
        public override WcfCompartmentEvent ExtractFromDataReader(DbDataReader dr)
        {
            // A row with a null CompartmentID yields null instead of an event object.
            int? id = ReadNullableInt(dr, "CompartmentID");
            if (id == null)
                return null;

            return ExtractFromDataReader(dr, id.Value);
        }
    }
}
