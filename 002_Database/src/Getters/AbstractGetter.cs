/*
 * Builds SQL SELECT queries for one table and a tree of joined child getters, runs them on a
 * shared DbConnection and maps rows into T_GET items. Each getter's alias is its parent's alias
 * plus its own, and every column is selected as Alias_Column, so the Read* helpers can find a
 * given table's values in a row that mixes several joined tables. Selects and Joins recurse
 * through JoinedGetters, BuildQuery adds FROM, the joins and the WHERE filters around them, and
 * Get runs the text and passes each row to ExtractFromDataReader. The paged variants wrap the
 * query in CTEs that add a TotalRows column. Extended filters let a subclass add filters,
 * parameters and joins for one call and undo them afterwards.
 */
using Common;
using Database.Update;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Database.Getters
{
    /// <summary>
    /// T_GET is constrained to a class so that null can be returned for a lookup that found no
    /// item.
    /// </summary>
    public abstract class AbstractGetter<T_GET, T_PK>: IQueryBuilder, IGetter<T_GET, T_PK>
        where T_GET : class
    {
        #region Constructor

        /// <summary>
        /// The same connection is passed to every joined getter by RefreshDbConnection, so the
        /// whole getter tree runs on one connection.
        /// </summary>
        protected DbConnection mDbConnection;
        /// <summary>
        /// Tail of the join condition, appended after "LEFT JOIN Table AS Alias ON Alias."; null
        /// means this getter has no join to a parent and JoinToParent returns null.
        /// </summary>
        private readonly string mLeftJoinToParent;

        /// <summary>
        /// LocalAlias and GetJoinedGetters are virtual calls made from this base constructor, so
        /// they run before the subclass constructor body and must not depend on state that body
        /// sets. Alias is assigned first so that GetJoinedGetters can already read it.
        /// </summary>
        protected AbstractGetter(DbConnection dbConnection, string inheritedAlias, string leftJoinToParent)
        {
            this.mDbConnection = dbConnection;
            this.Alias = FormatAlias(inheritedAlias, LocalAlias);
            this.mLeftJoinToParent = leftJoinToParent;

            this.JoinedGetters = GetJoinedGetters();
        }

        /// <summary>
        /// Recurses into every joined getter so that no getter in the tree keeps the old
        /// connection.
        /// </summary>
        public virtual void RefreshDbConnection(DbConnection newConnection)
        {
            this.mDbConnection = newConnection;

            foreach (var jg in this.JoinedGetters)
            {
                jg.RefreshDbConnection(newConnection);
            }
        }

        /// <summary>
        /// For example, inherited "wo" and local "t" give "wo_t", while a null inherited alias
        /// gives just "t".
        /// </summary>
        protected static string FormatAlias(string inheritedAlias, string localAlias)
        {
            if (inheritedAlias == null)
                return localAlias;
            return inheritedAlias + "_" + localAlias;
        }

        #endregion

        #region Database

        public abstract string Table { get; }
        protected abstract string LocalAlias { get; }
        public string Alias{ get; }
        /// <summary>
        /// For example, Table "Tools", Alias "t" and leftJoinToParent "ID = wo.ToolID" give "LEFT
        /// JOIN Tools AS t ON t.ID = wo.ToolID".
        /// </summary>
        public virtual string JoinToParent
        {
            get
            {
                if (mLeftJoinToParent == null)
                    return null;
                return this.LeftJoin + "." + mLeftJoinToParent;
            }
        }

        protected virtual string TableWithAlias => this.Table + " AS " + this.Alias;
        /// <summary>
        /// Both join strings end with "ON Alias", so whatever follows must begin with the column,
        /// as JoinToParent does with its ".".
        /// </summary>
        public virtual string LeftJoin => "LEFT JOIN " + this.TableWithAlias + " ON " + this.Alias;
        public virtual string InnerJoin => "INNER JOIN " + this.TableWithAlias + " ON " + this.Alias;

        /// <summary>
        /// Built once in the constructor and not rebuilt later.
        /// </summary>
        protected List<IQueryBuilder> JoinedGetters { get; }
        /// <summary>
        /// Override to return child getters whose selects and joins are merged into this getter's
        /// query.
        /// </summary>
        protected virtual List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>(0);
        }
    
        public string Selects => this.SelectsGet(this.JoinedGetters);
        /// <summary>
        /// Each own column n becomes "Alias.n AS Alias_n", so alias "t" and column "Name" give
        /// "t.Name AS t_Name". The child select blocks follow the own columns, and null children or
        /// null blocks are dropped. All entries are joined with a trailing comma.
        /// </summary>
        protected internal string SelectsGet(List<IQueryBuilder> joinedGetters)
        {
            var joinedGetterSelects = joinedGetters?.Select(je => je?.Selects).Where(sel => sel != null) ?? new List<string>(0);
            return this.ClassNameAndAliasCommentHeader(this.ColumnNames.Select(n => this.Alias + "." + n + " AS " + this.Alias + "_" + n).Concat(joinedGetterSelects), ",");
        }
        protected abstract List<string> ColumnNames { get; }
        private string ClassNameAndAliasCommentHeader(IEnumerable<string> querySegment, string additionalSeparator = null)
        {
            // The title uses the runtime subclass name and the alias, so generated SQL shows which
            // getter produced each block.
            return SQLCommentHeader(querySegment, this.GetType().Name + " (" + this.Alias + ")", additionalSeparator);
        }
        /// <summary>
        /// Splits on any line-break style so that each line gets indented. A null or empty segment
        /// is returned unchanged, with no header.
        /// </summary>
        private string SQLCommentHeader(string querySegment, string commentTitle)
        {
            if (String.IsNullOrEmpty(querySegment))
                return querySegment;

            return SQLCommentHeader(querySegment.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None), commentTitle);
        }
        private string SQLCommentHeader(IEnumerable<string> querySegment, string commentTitle, string additionalSeparator = null)
        {
            // Each line gets three leading spaces and a trailing space, and lines are joined by
            // the separator plus a newline. For example, ["a","b"] with "," gives "   a ,\n   b ".
            var querySegmentFormatted = String.Join(additionalSeparator + "\n", querySegment.Select(txt => "   " + txt + " "));
            return "\n" + "/*** " + commentTitle + " ***/" + "\n" + querySegmentFormatted;
        }
    
        public string Joins => this.JoinsGet(this.JoinedGetters);
        /// <summary>
        /// Every direct child's own join comes before any child's nested joins, so a child's table
        /// is joined before any grandchild join that refers to its alias. A null list gives an
        /// empty string.
        /// </summary>
        protected string JoinsGet(List<IQueryBuilder> joinedGetters)
        {
            if (joinedGetters == null)
                return String.Empty;
            return ClassNameAndAliasCommentHeader(joinedGetters.Select(jg => jg?.JoinToParent).Concat(joinedGetters.Select(je => je?.Joins)).Where(join => join != null), null);
        }
        /// <summary>
        /// Column name used by ORDER BY and by the paging GROUP BY; it must name a column in the
        /// select list, because the paged queries only see Data_CTE's columns.
        /// </summary>
        internal abstract string PrimaryKey { get; }

        /// <summary>
        /// When not null, this filter is put first in every query built by BuildQuery.
        /// </summary>
        protected virtual string Filter_AllQueries => null;
        protected virtual string OrderBy => "ORDER BY " + this.PrimaryKey;
        protected string GetDbQuery(string filter = null, string additionalJoins = null)
        {
            return this.GetDbQuery(filter == null ? null : new List<string>() { filter }, additionalJoins);
        }

        /// <summary>
        /// orderByOverride replaces only the ORDER BY; the filters and joins stay as built.
        /// </summary>
        protected virtual string GetDbQuery(List<string> filters = null, string additionalJoins = null, string orderByOverride = null)
        {
            var splitQuery = this.GetDbQuerySplitOrderBy(filters, additionalJoins);
            return splitQuery.queryNoOrderBy + " \n\n" + (orderByOverride ?? splitQuery.orderBy);
        }
        /// <summary>
        /// ORDER BY is returned on its own so the paging wrappers can place it outside the CTE that
        /// holds the query.
        /// </summary>
        protected (string queryNoOrderBy, string orderBy) GetDbQuerySplitOrderBy(List<string> filters = null, string additionalJoins = null)
        {
            return (BuildQuery(Selects, Joins, additionalJoins, filters), OrderBy);
        }
        
        protected string BuildQuery(string selects, string joins, string additionalJoins, List<string> filters)
        {
            // The all-queries filter is inserted into the list the caller passed, not into a copy,
            // so that list holds it afterwards.
            if (this.Filter_AllQueries != null)
            {
                if (filters == null)
                    filters = new List<string>(1);
                filters.Insert(0, this.Filter_AllQueries);
            }

            string filtersAsString = null;
            // Filters are ANDed. For example, ["a=1","b=2"] gives "WHERE \n   a=1 AND \n b=2"; an
            // empty or null list gives no WHERE clause.
            if (filters?.Count > 0)
                filtersAsString = "WHERE \n   " + String.Join(" AND \n ", filters);

            // The extra joins are written directly before the WHERE text under the Filter header,
            // so they follow the getter-tree joins in the FROM clause.
            return "SELECT \n" + selects + " \n\nFROM " + this.TableWithAlias + " \n" + SQLCommentHeader((joins ?? "") , "Joins") + " \n" + SQLCommentHeader(additionalJoins + "\n" + filtersAsString, "Filter") + " ";
        }
        /// <summary>
        /// Used when each item is one row: OFFSET/FETCH pages rows directly, and cross joining
        /// Count_CTE adds the total row count to every row.
        /// </summary>
        private string GetPagingDbQuery_SingleRowItemRead(string dbQuery, string orderBy)
        {
            return @"
                    WITH Data_CTE  
                    AS 
                    ( 
                        " + dbQuery + @"
                    ), 
                    Count_CTE 
                    AS 
                    ( 
                        SELECT COUNT(*) AS TotalRows FROM Data_CTE 
                    ) 
                    SELECT * 
                    FROM Data_CTE 
                    CROSS JOIN Count_CTE
                    " + orderBy + @" 
                    OFFSET @offset ROWS 
                    FETCH NEXT @limit ROWS ONLY";
        }
        /// <summary>
        /// Used when one item spans several rows. Paging is applied to the distinct primary keys,
        /// and every row for the chosen keys is returned, so an item is never split across pages.
        /// TotalRows counts keys, not rows. For example, offset 10 and limit 5 pick the 11th to
        /// 15th keys in order and return all their rows. Without orderByOverride, keys are paged in
        /// primary key order and the final rows follow OrderBy.
        /// </summary>
        protected string GetPagingQuery_MultiRowItemRead(string query, string orderBy, string primaryKey, string orderByOverride)
        {
            return @"
                        WITH Data_CTE AS
                        (
                            " + query + @"
                        ),
                        Grouped_CTE AS 
                        ( 
                            SELECT " + primaryKey + @" FROM Data_CTE
                            GROUP BY " + primaryKey + @" 
                        ), 
                        Count_CTE AS 
                        ( 
                            SELECT COUNT(*) AS TotalRows FROM Grouped_CTE 
                        ) 
                        SELECT * 
                        FROM Data_CTE 
                        CROSS JOIN Count_CTE
                        WHERE " + primaryKey + @" IN  (
                            SELECT " + primaryKey + @" FROM Grouped_CTE
                            " + (orderByOverride ?? "ORDER BY " + primaryKey) + @" 
                            OFFSET @offset ROWS 
                            FETCH NEXT @limit ROWS ONLY)
                        " + (orderByOverride ?? orderBy);
        }
        private string GetByPrimaryKeyDbQuery(T_PK key, out List<DbParameter> parameters)
        {
            // Each tuple's SQL text becomes one WHERE term, and its parameter is collected unless
            // it is null.
            var primaryKeyFilters = GetPrimaryKeyFilters(key);
            parameters = primaryKeyFilters.Select(pk => pk.Item2).Where(p => p != null).ToList();
            return this.GetDbQuery(primaryKeyFilters.Select(pk => pk.Item1).ToList());
        }

        #endregion

        #region Extended Filtering

        /// <summary>
        /// Splits an extended-filter key into path segments, so "tool-name" becomes
        /// ["tool","name"]. GetParameterName joins a path back into a key.
        /// </summary>
        public const char PARAMETER_PATH_DELIMITER = '-';
        public static List<string> GetParameterPath(string parameterName)
        {
            return parameterName.Split(PARAMETER_PATH_DELIMITER).ToList();
        }
        public static string GetParameterName(IEnumerable<string> parameterPath)
        {
            return String.Join(PARAMETER_PATH_DELIMITER.ToString(), parameterPath);
        }
        /// <summary>
        /// Each key/value pair is resolved to a handler that may add to filters, parameters and
        /// additionalJoins and register undo actions in postQueryClean. getter then runs, using
        /// those same lists. The finally block runs the undo actions even when the query throws. A
        /// key that no handler accepts throws NotSupportedException before any query runs. A null
        /// extendedFiltering runs getter unchanged.
        /// </summary>
        protected (List<T_GET> data, int count) ExtendedFilteringWrapper(List<KeyValuePair<string, string>> extendedFiltering, Func<(List<T_GET> data, int count)> getter , List<string> filters, List<DbParameter> parameters, List<string> additionalJoins)
        {
            List<Action> postQueryClean = null;
            try
            {
                if (extendedFiltering != null)
                {
                    postQueryClean = new List<Action>();
                    foreach (var ef in extendedFiltering)
                    {

                        // The returned action runs at once; work meant for after the query has to
                        // be placed in postQueryClean by the handler.
                        var cleanupTask = (GetExtendedFilteringHandler(GetParameterPath(ef.Key), ef.Value, filters, parameters, additionalJoins, postQueryClean))
                            ?? throw new NotSupportedException("Parameter extension " + ef.Key + " not supported.");
                        cleanupTask();
                    }

                }

                return getter();
            }
            finally
            {
                postQueryClean?.ForEach(t => t?.Invoke());
            }
        }

        /// <summary>
        /// The first segment becomes the root and the rest the residual path. An empty path returns
        /// null, which the wrapper turns into NotSupportedException.
        /// </summary>
        internal Action GetExtendedFilteringHandler(List<string> parameterPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            if (parameterPath.Count == 0)
                return null;
            return this.GetExtendedFilteringHandler(
                parameterPath[0],
                parameterPath.Skip(1).ToList(),
                filterValue,
                filters,
                parameters,
                additionalJoins,
                cleanupTasks
            );
        }
        /// <summary>
        /// The base class accepts no root; subclasses override this to handle their own roots and
        /// may pass the residual path on to a joined getter.
        /// </summary>
        internal virtual Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            return null;
        }


        #endregion

        #region Get
        protected virtual List<T_GET> Get(string dbQuery, List<DbParameter> parameters = null, Action<DbDataReader> additionalExtract = null)
        {
            return this.Get(dbQuery, parameters, additionalExtract, null);
        }
        /// <summary>
        /// lastItem is handed to each ExtractFromDataReader call, so an override can merge
        /// consecutive rows into one item instead of adding a new one. If a row fails to extract,
        /// its details are logged and the exception is rethrown. postReadAction gets the reader
        /// after the last row, together with the complete list.
        /// </summary>
        protected List<T_GET> Get(string dbQuery, List<DbParameter> parameters, Action<DbDataReader> additionalExtract, Action<DbDataReader, List<T_GET>> postReadAction)
        {
            try
            {
                using (var cmd = DalFactory.GetDbCommand(dbQuery, this.mDbConnection))
                {
                    parameters?.ForEach(p => cmd.Parameters.Add(p));
                    using (var dr = cmd.ExecuteReader())
                    {
                        var items = new List<T_GET>();
                        T_GET lastItem = default(T_GET);
                        while (dr.Read())
                        {
                            try
                            {
                                lastItem = this.ExtractFromDataReader(dr, items, lastItem);
                                additionalExtract?.Invoke(dr);
                            }
                            catch
                            {
                                Log.Write(Log.Type.Error, DataExtractionHelper.LogInfo(dr));
                                throw;
                            }
                        }

                        postReadAction?.Invoke(dr, items);

                        return items;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        protected List<T_GET> Get(string dbQueryPaging, List<DbParameter> parameters, int offset, int limit, out int count)
        {
            if (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLite)
                throw new NotSupportedException();

            if (parameters == null)
                parameters = new List<DbParameter>();
            parameters.Add(DalFactory.GetDbParameter("@offset", SqlDbType.Int, offset));
            parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, Math.Max(1, limit)));

            int? totalRows = null;

            // Every row carries the same TotalRows, so only the first row is read.
            var data = this.Get(dbQueryPaging, parameters, dr =>
            {
                if (totalRows == null)
                    totalRows = Convert.ToInt32(dr["TotalRows"]);

            });
            // No rows came back, for example because the offset is past the end. The query is run
            // again on cloned parameters with offset 0 and limit 1 just to read TotalRows. For
            // example, with 30 items and offset 40, the first read is empty and the second gives
            // count 30. An empty result both times gives count 0.
            if(totalRows == null)
            {
                // Cloning requires every parameter to implement ICloneable, and it leaves the
                // caller's list unchanged.
                List<DbParameter> limitParameters = parameters.Cast<ICloneable>().Select(p => p.Clone() as DbParameter).ToList();

                limitParameters.First(p => p.ParameterName == "@offset").Value = 0;
                limitParameters.First(p => p.ParameterName == "@limit").Value = 1;

                Get(dbQueryPaging, limitParameters, dr =>
                {
                    if (totalRows == null)
                        totalRows = Convert.ToInt32(dr["TotalRows"]);

                });
            }
            count = totalRows.GetValueOrDefault();
            return limit == 0 ? new List<T_GET>(0) : data;
        }
        #endregion

        #region Public Methods

        public List<T_GET> GetAll()
        {
            // Unpaged read of every row that Filter_AllQueries allows, ordered by OrderBy.
            return Get(dbQuery: GetDbQuery(filter: null), parameters: null);
        }

        public List<T_GET> GetAll(int offset, int limit, out int count)
        {
            return this.GetAll(offset, limit, out count, (string)null, null, null);
        }
        /// <summary>
        /// The wrapper is chosen by SingleItemRequiresMutipleReads. In the single-row wrapper,
        /// orderByOverride replaces OrderBy; in the multi-row wrapper, it orders both the key page
        /// and the final rows.
        /// </summary>
        protected virtual List<T_GET> GetAll(int offset, int limit, out int count, string orderByOverride = null, List<string> filters = null, string additionalJoins = null, List<DbParameter> parameters = null)
        {
            var(queryNoOrderBy, orderBy) = this.GetDbQuerySplitOrderBy(filters, additionalJoins);
            var dbQueryPaging = SingleItemRequiresMutipleReads 
                ? GetPagingQuery_MultiRowItemRead(queryNoOrderBy, orderBy, this.PrimaryKey, orderByOverride)
                : GetPagingDbQuery_SingleRowItemRead(queryNoOrderBy, orderByOverride ?? orderBy);
            return this.Get(dbQueryPaging, parameters, offset, limit, out count);
        }
        protected List<T_GET> GetAll(int offset, int limit, out int count, List<string> additionalJoins, string orderByOverride = null, List<string> filters = null, List<DbParameter> parameters = null)
        {
            // The join strings are joined with Environment.NewLine, so additionalJoins must not be
            // null.
            return GetAll(offset, limit, out count, orderByOverride, filters, String.Join(Environment.NewLine, additionalJoins), parameters);
        }
        protected (List<T_GET>, int) GetAll(int offset, int limit, List<string> additionalJoins, string orderByOverride = null, List<string> filters = null, List<DbParameter> parameters = null)
        {
            return (this.GetAll(offset, limit, out int count, additionalJoins, orderByOverride, filters, parameters), count);
        }
        /// <summary>
        /// Returns the first item, or null when the key matched no row.
        /// </summary>
        public T_GET GetByPrimaryKey(T_PK key)
        {
            string query = GetByPrimaryKeyDbQuery(key, out List<DbParameter> parameters);
            var items = this.Get(query, parameters);
            return items.Count == 0 ? default(T_GET) : items.First();
        }
        public DbCache<T_GET, T_PK> GetPrimaryKeyCache()
        {
            // The DbCache's loader calls GetByPrimaryKey, so each lookup it makes runs one query.
            return new DbCache<T_GET, T_PK>(id => this.GetByPrimaryKey(id));
        }
        public List<T_GET> FilterByPrimaryKeys(IEnumerable<T_PK> keys)
        {
            // Runs one query per key. Keys that match no item are dropped, and the result follows
            // the order of the keys.
            return keys.Select(key => this.GetByPrimaryKey(key)).Where(t => t != null).ToList();
        }

        protected List<T_GET> FilterByAlternate(string columnName, int filterBy, string tableNameOverride = null)
        {
            // tableNameOverride replaces this getter's alias as the qualifier, so a column of a
            // joined table can be filtered.
            string whereClause = (tableNameOverride ?? this.Alias) + "." + columnName + " = @filterBy";

            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@filterBy", SqlDbType.Int, filterBy)
            };

            return Get(GetDbQuery(whereClause), parameters);
        }
        protected T_GET GetByAlternate(string columnName, int target)
        {
            var items = FilterByAlternate(columnName, target, null);
            return items.Count == 0 ? default(T_GET) : items.First();
        }

        #endregion

        public abstract T_GET ExtractFromDataReader(DbDataReader dr);

        /// <summary>
        /// The query yields IsEmpty 1 for a table with no rows and 0 otherwise; the result comes
        /// from DalFactory.CheckIfCommandReturnsNonZero on that command.
        /// </summary>
        public bool IsTableEmpty()
        {
            using (DbCommand dbCommand = DalFactory.GetDbCommand("SELECT CASE WHEN EXISTS(SELECT 1 FROM " + Table + ") THEN 0 ELSE 1 END AS IsEmpty;", mDbConnection))
            {
                return DalFactory.CheckIfCommandReturnsNonZero(dbCommand);
            }
        }

        /// <summary>
        /// When true, the paged read groups by PrimaryKey, and the three-argument
        /// ExtractFromDataReader is expected to merge rows that belong to the same item.
        /// </summary>
        protected virtual bool SingleItemRequiresMutipleReads => false;
        /// <summary>
        /// By default every row becomes a new item, which is also returned as the next lastItem.
        /// </summary>
        public virtual T_GET ExtractFromDataReader(DbDataReader dr, List<T_GET> items, T_GET lastItem)
        {
            var item = this.ExtractFromDataReader(dr);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Each tuple pairs a WHERE term with its parameter; a null parameter is allowed and is
        /// skipped.
        /// </summary>
        internal abstract List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(T_PK key);
        /// <summary>
        /// Every Read helper reads the column named Alias_name, matching the select list. The
        /// nullable variants return null for DBNull; the others need a non-null value.
        /// </summary>
        protected int? ReadNullableInt(DbDataReader dr, string name)
        {
            return Convert.IsDBNull(dr[this.Alias + "_" + name]) ? (int?)null : Convert.ToInt32(dr[this.Alias + "_" + name]);
        }

        protected int ReadInt(DbDataReader dr, string name)
        {
            return Convert.ToInt32(dr[this.Alias + "_" + name]);
        }
        protected ulong ReadULong(DbDataReader dr, string name)
        {
            return Convert.ToUInt64(dr[this.Alias + "_" + name]);
        }
        protected string ReadString(DbDataReader dr, string name)
        {
            return Convert.IsDBNull(dr[this.Alias + "_" + name]) ? null : Convert.ToString(dr[this.Alias + "_" + name]);
        }

        protected DateTime ReadDateTime(DbDataReader dr, string name)
        {
            return Convert.ToDateTime(dr[this.Alias + "_" + name]);
        }
        protected DateTime? ReadNullableDateTime(DbDataReader dr, string name)
        {
            return Convert.IsDBNull(dr[Alias + "_" + name]) ? (DateTime?)null : Convert.ToDateTime(dr[this.Alias + "_" + name]);
        }
        protected bool ReadBoolean(DbDataReader dr, string name)
        {
            return Convert.ToBoolean(dr[this.Alias + "_" + name]);
        }
        /// <summary>
        /// DBNull is read as false.
        /// </summary>
        protected bool ReadNullableBooleanAsBoolean(DbDataReader dr, string name)
        {
            return !Convert.IsDBNull(dr[this.Alias + "_" + name]) && Convert.ToBoolean(dr[this.Alias + "_" + name]);
        }
        protected decimal ReadDecimal(DbDataReader dr, string name)
        {
            return Convert.ToDecimal(dr[this.Alias + "_" + name]);
        }
        protected decimal? ReadNullableDecimal(DbDataReader dr, string name)
        {
            return Convert.IsDBNull(dr[this.Alias + "_" + name]) ? (decimal?)null : Convert.ToDecimal(dr[this.Alias + "_" + name]);
        }
        /// <summary>
        /// Returns null when the id column is DBNull; the display name itself may be null.
        /// </summary>
        protected WcfNameId ReadNameId(DbDataReader dr, string name_Id, string name_DisplayName)
        {
            int? id = this.ReadNullableInt(dr, name_Id);
            return id == null ? null : new WcfNameId(id.Value, this.ReadString(dr, name_DisplayName));
        }

        protected double ReadDouble(DbDataReader dr, string name)
        {
            return Convert.ToDouble(dr[this.Alias + "_" + name]);
        }

     
    }

    /// <summary>
    /// Variant with an int key held in the ID column. The alias and join arguments are optional so
    /// that a root getter can be created with just a connection.
    /// </summary>
    public abstract class AbstractGetter<T_GET> : AbstractGetter<T_GET, int> where T_GET : class
    {
        protected AbstractGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Filters on the table column Alias.ID, while PrimaryKey uses the selected name Alias_ID,
        /// because the paged queries only see the select list.
        /// </summary>
        internal override List<Tuple<String, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            var sqlFilters = new List<Tuple<String, DbParameter>>
            {
                new Tuple<String, DbParameter>($"{Alias}.ID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };

            return sqlFilters;
        }

        /// <summary>
        /// For alias "t", this gives "t_ID".
        /// </summary>
        internal override string PrimaryKey => $"{Alias}_ID";

        public virtual int GetMaxId()
        {
            return GetMaxId("ID");
        }

        /// <summary>
        /// COALESCE gives 0 for an empty table, so GetMaxId() + 1 gives 1 as the first id.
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
            // The query text comes from QueryStrings.NextAvailableLocalizedIDQuery for this table
            // and column, and its scalar result is converted to int.
            using (var command = DalFactory.GetDbCommand(QueryStrings.NextAvailableLocalizedIDQuery(Table, idColumnName), mDbConnection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns null when ID is DBNull, for example when a LEFT JOIN found no row for this
        /// getter.
        /// </summary>
        public int? ExtractIdFromDataReader(DbDataReader dr)
        {
            return ReadNullableInt(dr, "ID");
        }
    }
}
