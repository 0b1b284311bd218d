using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.Update;

namespace Database.Getters
{
    /// <summary>
    /// Getter whose primary key is a single int "ID" column.
    /// </summary>
    public abstract class AbstractGetter<T_GET> : AbstractGetter<T_GET, int> where T_GET : class
    {
        protected AbstractGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override List<Tuple<String, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            var sqlFilters = new List<Tuple<String, DbParameter>>
            {
                new Tuple<String, DbParameter>($"{Alias}.ID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };

            return sqlFilters;
        }

        internal override string PrimaryKey => $"{Alias}_ID";

        public virtual int GetMaxId()
        {
            return GetMaxId("ID");
        }

        /// <summary>
        /// Returns 0 on an empty table thanks to COALESCE, so a caller adding 1 gets 1 as the first
        /// id.
        /// </summary>
        protected int GetMaxId(string idColumnName)
        {
            //CommandString is restricted to being from a local list.
            using (var command = DalFactory.GetDbCommand($"SELECT COALESCE(MAX({idColumnName}),0) FROM {Table}", mDbConnection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public virtual int GetNextAvailableLocalId()
        {
            return GetNextAvailableLocalId("ID");
        }

        protected int GetNextAvailableLocalId(string idColumnName)
        {
            using (var command = DalFactory.GetDbCommand(QueryStrings.NextAvailableLocalizedIDQuery(Table, idColumnName), mDbConnection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public int? ExtractIdFromDataReader(DbDataReader dr)
        {
            return ReadNullableInt(dr, "ID");
        }
    }
}
