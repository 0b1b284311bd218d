/*
 * Loads items whose data spans several SQL result sets. A subclass supplies the main query through
 * the usual getter members and a list of MultiQuery entries, captured once in the constructor.
 * GetDbQueries emits the main query first and then one query per entry, all sharing the same
 * filters and extra joins. Get runs them as one batch and lets the base read the first result set
 * into items. It then walks the remaining result sets in entry order and hands each row to that
 * entry's Extractor, which attaches data to an item found by primary key.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Database.Getters {
    public abstract class AbstractMultiQueryGetter<T_GET> : AbstractGetter<T_GET> where T_GET : class, ToolControlSystem.Interfaces.ILoggable {
        protected ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider mUserDefinedFieldCache;
        /// <summary>
        /// GetMultiQueryJoinedGetter runs only after the base constructor has finished, so an
        /// override may rely on anything the base constructor set up; derived field initializers
        /// have also already run by then.
        /// </summary>
        public AbstractMultiQueryGetter(DbConnection dbConnection, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider userDefinedFieldCache = null) : base(dbConnection) {
            mUserDefinedFieldCache = userDefinedFieldCache;
            MultiQueries = GetMultiQueryJoinedGetter();
        }

        /// <summary>
        /// Every joined getter of every entry is refreshed before the base; a getter listed in
        /// several entries is refreshed once per entry.
        /// </summary>
        public override void RefreshDbConnection(DbConnection newConnection) {
            foreach(MultiQuery mq in MultiQueries) {
                foreach(IQueryBuilder jg in mq.JoinedGetters) {
                    jg.RefreshDbConnection(newConnection);
                }
            }
            base.RefreshDbConnection(newConnection);
        }

        /// <summary>
        /// Multi-query getters only work at top level: a non-null parent join from the base makes
        /// any read of this property throw NotSupportedException.
        /// </summary>
        public override string JoinToParent {
            get {
                if (base.JoinToParent != null) {
                    throw new NotSupportedException("Multi-query getters cannot be joined to a parent");
                }
                return null;
            }
        }

        protected abstract int GetPrimaryKey(T_GET item);

        protected virtual List<MultiQuery> MultiQueries { get; set; }
        /// <summary>
        /// Describes one extra result set: the query builders whose selects and joins form its SQL,
        /// the row handler, and an optional ORDER BY that replaces OrderBy when it is non-null.
        /// </summary>
        protected class MultiQuery {
            public List<IQueryBuilder> JoinedGetters;
            /// <summary>
            /// Receives the reader on the current row, all main items keyed by GetPrimaryKey, and
            /// what it returned for the previous row (null on the first row); its return value
            /// becomes lastItem for the next row.
            /// </summary>
            public Func<(DbDataReader dr, IDictionary<int, T_GET> itemDictionary, T_GET lastItem), T_GET> Extractor;
            public string OrderByOverride;
        }


        protected abstract List<MultiQuery> GetMultiQueryJoinedGetter();


        /// <summary>
        /// Item1 is the query text and Item2 its ORDER BY. The list order (main query, then
        /// MultiQueries in order) is the result-set order Get reads back, so the two must stay in
        /// step.
        /// </summary>
        protected List<(string,string)> GetDbQueries(List<string> filters = null, string additionalJoins = null) {
            List<(string, string)> queries = new List<(string, string)>() {
                GetDbQuerySplitOrderBy(filters, additionalJoins)
            };

            if(MultiQueries != null) { 
                queries.AddRange(MultiQueries.Select(
                    jg => (BuildQuery(SelectsGet(jg.JoinedGetters), JoinsGet(jg.JoinedGetters), additionalJoins, filters), jg.OrderByOverride ?? OrderBy)
                ));
            }
            return queries;
        }

        protected override string GetDbQuery(List<string> filters = null, string additionalJoins = null, string orderByOverride = null) {
            // An orderByOverride replaces the ORDER BY of every statement, not just the main one.
            return string.Join("; \n\n", GetDbQueries(filters,additionalJoins).Select(q => q.Item1 + " \n\n" + (orderByOverride ?? q.Item2)));
        }

        protected override List<T_GET> GetAll(int offset, int limit, out int count, string orderByOverride = null, List<string> filters = null, string additionalJoins = null, List<DbParameter> parameters = null) {
            // Every statement, the secondary ones included, goes through the same paging helper
            // with PrimaryKey and the same orderByOverride before being joined into one batch.
            string sql = string.Join("; ", GetDbQueries(filters, additionalJoins).Select(dbQuery => GetPagingQuery_MultiRowItemRead(dbQuery.Item1, dbQuery.Item2, PrimaryKey, orderByOverride)));
            return Get(sql, parameters, offset, limit, out count);
        }

        protected override List<T_GET> Get(string dbQuery, List<DbParameter> parameters = null, Action<DbDataReader> additionalExtract = null) {
            return Get(DalFactory.WrapQueryInTransaction(dbQuery), parameters, additionalExtract, (dr, items) => {
                // ToDictionary throws on a duplicate key, so the main extraction must yield each
                // item only once.
                Dictionary<int, T_GET> itemDictionary = items.ToDictionary(x => GetPrimaryKey(x));
                MultiQueries?.ForEach(mq => { 
                    // Advancing once per entry maps the n-th entry to the (n+1)-th result set; the
                    // first result set belongs to the base extraction.
                    dr.NextResult();
                    // lastItem restarts at null for each result set, so an extractor never carries
                    // an item over from the previous set.
                    T_GET lastItem = null;
                    while (dr.Read()) {
                        try {
                            lastItem = mq.Extractor((dr, itemDictionary, lastItem));
                        } catch (Exception e) {
                            // Logs the failing row before rethrowing; a bare throw keeps the
                            // original stack trace.
                            Log.Write(Log.Type.Error, DataExtractionHelper.LogInfo(dr));
                            throw;
                        }
                    }
                });
            });
        }
    }
}
