/*
 * Turns WcfToolDisplayGetter query results into ToolDisplay objects. Each public query hands a
 * lambda to a private Get. That Get builds a WcfToolDisplayGetter on the current connection with
 * the status types from a shared ToolDisplayCache, runs the query, and maps each result through
 * ToolDisplayFactory. The cache is created on first use with whatever connection is current at
 * that moment and is kept for the getter's lifetime. RefreshDbConnection changes only the
 * connection used by later queries. The connection-string overload opens a temporary connection,
 * swaps it in for one query, and then restores the previous one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolDisplayGetter : IGetter<ToolDisplay>, IGetter<ToolDisplay, int>
    {
        private readonly IUserDefinedFieldCacheProvider mUserDefinedFieldCache;
        /// <summary>
        /// Not readonly, so RefreshDbConnection and the connection-string overload can replace it
        /// between queries.
        /// </summary>
        private DbConnection mDbConnection;
        /// <summary>
        /// Either supplied by the constructor or created lazily by GetInfoCache.
        /// </summary>
        private ToolDisplayCache mInfoCache;

        public ToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mDbConnection = dbConnection;
            mUserDefinedFieldCache = userDefinedFieldCache;
        }

        /// <summary>
        /// A cache supplied here is used as is, so the lazy creation in GetInfoCache never runs.
        /// </summary>
        public ToolDisplayGetter(DbConnection dbConnection, ToolDisplayCache cache, IUserDefinedFieldCacheProvider userDefinedFieldCache) : this(dbConnection, userDefinedFieldCache)
        {
            mInfoCache = cache;
        }

        /// <summary>
        /// Allows for a single long-lived ToolDisplayGetter object to exist on one thread, but serve arbitrary DbConnection instances on many threads.
        /// </summary>
        /// <param name="newConnection"></param>
        public void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
        }

        /// <summary>
        /// Built at most once. Later connection changes do not rebuild it, so its contents reflect
        /// the connection that was current on first use.
        /// </summary>
        private ToolDisplayCache GetInfoCache()
        {
            if (mInfoCache == null)
            {
                mInfoCache = new ToolDisplayCache(mDbConnection, mUserDefinedFieldCache);
            }
            return mInfoCache;
        }

        #region IGetter<ToolDisplay, int> Members

        public ToolDisplay GetByPrimaryKey(Int32 key)
        {
            // Returns null when no tool has the key, through the single-item Get below.
            return Get(getter => getter.GetByPrimaryKey(key));
        }

        public DbCache<ToolDisplay, Int32> GetPrimaryKeyCache()
        {
            // Each miss in the returned cache runs a separate GetByPrimaryKey query.
            return new DbCache<ToolDisplay, int>(id => GetByPrimaryKey(id));
        }

        public List<ToolDisplay> FilterByPrimaryKeys(IEnumerable<Int32> keys)
        {
            return Get(getter => getter.FilterByPrimaryKeys(keys)).ToList();
        }


        public List<ToolDisplay> GetAll()
        {
            return Get(getter => getter.GetAll()).ToList();
        }

        public List<ToolDisplay> GetAll(Int32 offset, Int32 limit, out Int32 count)
        {
            Int32 countOfAll = 0;
            // The total comes out of the lambda through a local and is copied afterward, because an
            // out parameter cannot be captured in a lambda.
            List<ToolDisplay> itemlist = Get(getter => getter.GetAll(offset, limit, out countOfAll)).ToList();
            count = countOfAll;
            return itemlist;
        }

        #endregion

        #region IGetter<ToolDisplay> Members

        /// <summary>
        /// The query runs while the temporary connection is open; only the conversion to
        /// ToolDisplay is deferred until the caller enumerates.
        /// </summary>
        public IEnumerable<ToolDisplay> FilterByPrimaryKeys(DbConnectionStringBuilder dbConnectionString, IEnumerable<int> keys)
        {
            return Get(dbConnectionString, getter => getter.FilterByPrimaryKeys(keys.Cast<int>()));
        }

        #endregion


        public ToolDisplay GetByToolIdAndLocationId(int toolId, int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.GetByToolIdAndLocationId(toolId, locId, includeDeactivated));
        }


        public List<ToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByMasterToolIdAndLocationId(masterToolId, locId, includeDeactivated)).ToList();
        }

        public List<ToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            return Get(getter => getter.FilterByDrawerNumber(drawerNumber)).ToList();
        }

        public List<ToolDisplay> FilterByLocationId(int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByLocationId(locId, includeDeactivated)).ToList();
        }
        
        public List<ToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return Get(getter => getter.FilterByIssuedToEmployeeAndLocationId(employeeId, locationId)).ToList();
        }

        public List<ToolDisplay> FilterByActiveNotAssignedToCompartment()
        {
            return Get(getter => getter.FilterByActiveNotAssignedToCompartment()).ToList();
        }

        /// <summary>
        /// Wraps a single result in a list of zero or one items so the list-based Get can be
        /// reused. FirstOrDefault then yields null for a missing tool.
        /// </summary>
        private ToolDisplay Get(Func<WcfToolDisplayGetter, WcfToolDisplay> getItem)
        {
            return Get(getter =>
            {
                var tool = getItem(getter);
                if (tool == null)
                {
                    return new List<WcfToolDisplay>();
                }
                else
                {
                    return new List<WcfToolDisplay> { tool };
                }
            }).FirstOrDefault();
        }

        private IEnumerable<ToolDisplay> Get(Func<WcfToolDisplayGetter, List<ToolControlSystem.Wcf.WcfToolDisplay>> getItems)
        {
            // The cache must exist before the getter is built, because the getter takes its status
            // types.
            ToolDisplayCache toolDisplayCache = GetInfoCache();
            // The status types are copied into a new list for every query.
            var toolDisplayGetter = new WcfToolDisplayGetter(mDbConnection, mUserDefinedFieldCache, toolDisplayCache.StatusTypes.ToList());

            // getItems executes here, but Select is deferred. Each ToolDisplay is created only
            // when the caller enumerates, and public list methods force this with ToList.
            return getItems(toolDisplayGetter).Select(i => ToolDisplayFactory.CreateToolDisplay(i, toolDisplayCache));
        }

        private IEnumerable<ToolDisplay> Get(DbConnectionStringBuilder dbConnectionString,
                                             Func<WcfToolDisplayGetter, List<ToolControlSystem.Wcf.WcfToolDisplay>> getItems)
        {
            // This connection is used only for this call; the previous current connection is
            // restored before it is disposed.
            DbConnection previousConnection = mDbConnection;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                // The swap goes through RefreshDbConnection, so the private Get below sees the
                // temporary connection.
                RefreshDbConnection(dbConnection);

                try
                {
                    return Get(getter => getItems(getter));
                }
                finally
                {
                    // Runs even when the query throws, so the getter never keeps a connection that
                    // the using block is about to dispose.
                    RefreshDbConnection(previousConnection);
                }
            }
        }
   }
}
