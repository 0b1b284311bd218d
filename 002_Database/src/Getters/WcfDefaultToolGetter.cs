using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    /// <summary>
    /// Reads rows of the DefaultTools table into WcfDefaultTool objects, keyed by the integer ID
    /// column.
    /// </summary>
    public class WcfDefaultToolGetter : AbstractGetter<WcfDefaultTool>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "PartNumber",
            "Description",
            "MasterIdDefault",
            "IssueBehavior"
        };

        //Constructor
        public WcfDefaultToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias,
            leftJoinToParent) { }


        public override string Table => "DefaultTools";
        protected override string LocalAlias => "dt";

        /// <summary>
        /// WARNING: Multi-use getter function (more than one row), will return single object as the last of the collection.
        /// </summary>
        /// <param name="partNumber"></param>
        /// <param name="issueBehavior"></param>
        /// <returns></returns>
        public WcfDefaultTool GetByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            // When several rows match, the last row in query order is returned, so the result
            // depends on the getter's ordering; with no match it returns null.
            return FilterByPartNumberAndIssueBehavior(partNumber, issueBehavior).LastOrDefault();
        }

        public List<WcfDefaultTool> FilterByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            var filters = new List<string>
            {
                $"({Alias}.PartNumber = @partNumber AND {Alias}.IssueBehavior = @issueBehavior)"
            };
            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber ?? string.Empty),
                DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, issueBehavior)
            };
            return Get(GetDbQuery(filters), parameters);
        }

        /**
         * Returns all the default tools that have an ID of at least 100 000 (predefined range for ones that are copies of multi-location ones
         * for other locations)
         * Are also assigned to a tool (otherwise they are useless for this purpose)
         */
        public List<WcfDefaultTool> FilterByNonLocalIdsAssignedToTools()
        {
            // The distinct subquery keeps a default tool that many tools share from appearing once
            // per tool in the inner join.
            string additionalJoins = "INNER JOIN (SELECT DISTINCT DefaultToolID FROM Tools) q ON " + Alias + ".ID = q.DefaultToolID";
            // The bound is a constant in the SQL text, not a parameter; IDs of 100000 and above
            // are the copies of multi-location defaults made for other locations.
            string filter = $"{Alias}.ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT}";

            return Get(GetDbQuery(filter, additionalJoins), new List<DbParameter>());
        }

        //Standard method to retrieve all records for sorting and paging, optional parameters filter results
        public List<WcfDefaultTool> GetAll(int offset, int limit, string partNumber, int? issuebehavior, out int count)
        {
            var filters = new List<string>();
            var parameters = new List<DbParameter>();

            if (partNumber != null)
            {
                // The column is left unqualified, so a joined table with a PartNumber or
                // IssueBehavior column would make the name ambiguous.
                filters.Add("PartNumber = @partNumber");
                parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, partNumber));
            }
            if (issuebehavior != null)
            {
                filters.Add("IssueBehavior = @issueBehavior");
                parameters.Add(DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, issuebehavior));
            }

            return GetAll(offset, limit, out count, filters: filters, parameters: parameters);
        }

        public override WcfDefaultTool ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID means the row has no default tool (for example an empty left join), and
            // null is returned in place of an object.
            int? id = ReadNullableInt(dr, "ID") ;
            if (id == null)
            {
                return null;
            }
            var partNumber = ReadString(dr, "PartNumber");
            var description = ReadString(dr, "Description");
            var masterIdDefault = ReadInt(dr, "MasterIdDefault");
            // The stored integer is cast as is, so a value with no matching IssueBehavior member
            // still yields an enum value and does not throw.
            var issueBehavior = (IssueBehavior)ReadInt(dr, "IssueBehavior");

            return new WcfDefaultTool(id.Value, partNumber, description, masterIdDefault, issueBehavior);
        }
    }
}
