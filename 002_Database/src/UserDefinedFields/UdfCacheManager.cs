using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UserDefinedFields
{
    /// <summary>
    /// Caches the UDFs so they don't need to be refreshed with the SQLite database all the time
    /// </summary>
    public class UdfCacheManager : IUserDefinedFieldCacheProvider, IDisposable
    {
        /// <summary>
        /// Connection string
        /// </summary>
        private readonly DbConnectionStringBuilder mDbConnectionStringBuilder;

        /// <summary>
        /// Individual caches
        /// </summary>
        private List<WcfUserDefinedField> mMasterToolUdfCache;

        /// <summary>
        /// Lock object to ensure only once caller at a time
        /// </summary>
        private readonly object mRefreshLockObject = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public UdfCacheManager(DbConnectionStringBuilder dbConnectionStringBuilder, bool delayInitialRefresh = false)
        {
            mDbConnectionStringBuilder = dbConnectionStringBuilder;
            // With a delayed refresh the cache stays null until RefreshCache is called.
            if (!delayInitialRefresh)
            {
                RefreshCache();
            }
        }

        /// <summary>
        /// End all background threads and clean up resources
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Get the cache that matches the target
        /// </summary>
        /// <param name="targetTable">Specify which UDF set to get</param>
        /// <returns>The list of cached UDF values</returns>
        public List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets targetTable)
        {
            // Only the master tool target is cached; every other target returns null.
            switch (targetTable)
            {
                case UserDefinedFieldTargets.MasterTool:
                    return mMasterToolUdfCache;
            }
            return null;
        }

        /// <summary>
        /// This reads straight from the database on each call and never uses or changes the cache.
        /// </summary>
        public List<WcfUserDefinedField> GetAllUserDefinedFields(DbConnection dbConnection)
        {
            return new WcfUserDefinedFieldGetter(dbConnection, null, null).GetAll();
        }

        /// <summary>
        /// Refresh the UDF cache
        /// </summary>
        public virtual void RefreshCache()
        {
            // The lock keeps two refreshes from opening connections and overwriting the cache at
            // once.
            lock (mRefreshLockObject)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mDbConnectionStringBuilder))
                {
                    dbConnection.Open();
                    RefreshCache(dbConnection);
                }
            }
        }

        /// <summary>
        /// Refresh the UDF cache
        /// </summary>
        public virtual void RefreshCache(DbConnection dbConnection)
        {
            // The lock is re-entrant, so the overload above can take it again on the same thread.
            lock (mRefreshLockObject)
            {
                List<WcfUserDefinedField> allUdfs = new WcfUserDefinedFieldGetter(dbConnection, null, null).GetAll();
                // The cache is replaced by a new list rather than changed in place, so a list
                // already handed out stays unchanged; it is ordered by ID.
                mMasterToolUdfCache = allUdfs.Where(udf => udf.TargetTable == UserDefinedFieldTargets.MasterTool)
                    .OrderBy(u => u.ID).ToList();
            }
        }
    }
}
