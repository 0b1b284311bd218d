/*
 * Base for updaters that need the user-defined field definitions of one target table, loaded on
 * first use and then kept for the life of the instance.
 */
using System.Collections.Generic;
using System.Data.Common;
using Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public abstract class AbstractUdfDb
    {
        protected readonly DbConnection mDbConnection;
        protected readonly UserDefinedFieldTargets mTargetTable;
        protected readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Stays null until UserDefinedFields is first read.
        /// </summary>
        private List<WcfUserDefinedField> mUserDefinedFields = null;

        protected AbstractUdfDb( DbConnection dbConnection, UserDefinedFieldTargets targetTable, IUserDefinedFieldCacheProvider udfCache)
        {
            mDbConnection = dbConnection;
            mTargetTable = targetTable;
            mUdfCache = udfCache;
        }

        protected List<WcfUserDefinedField> UserDefinedFields
        {
            get
            {
                // Takes the list from the cache provider when one was given and otherwise queries
                // the database; a null result is not kept, so the next read loads again.
                if (mUserDefinedFields == null)
                {
                    if (mUdfCache != null)
                    {
                        mUserDefinedFields = mUdfCache.GetUserDefinedFieldCache(mTargetTable);
                    }
                    else
                    {
                        mUserDefinedFields = (new WcfUserDefinedFieldGetter(mDbConnection)).FilterByTargetTable(mTargetTable);
                    }
                }

                return mUserDefinedFields;
            }
        }
    }
}
