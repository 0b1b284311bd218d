/*
 * Supplies fixed SQL fragments, a parent join plus optional select and join text, for a composed
 * query; it has no alias or connection, so refreshing the connection does nothing.
 */
using System.Data.Common;

namespace Database.Getters {
    public class BasicQueryBuilder : IQueryBuilder {
        public string Alias { get; } = string.Empty;
        public BasicQueryBuilder(string joinToParent, string selects = null, string joins = null) {
            JoinToParent = joinToParent;
            Selects = selects;
            Joins = joins;
        }

        public string JoinToParent { get; }
        public string Selects { get; }
        public string Joins { get; }

        public void RefreshDbConnection(DbConnection newConnection) {
            return;
        }
    }
}
